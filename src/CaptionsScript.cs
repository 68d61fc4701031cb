/*
 * Places text labels over sky objects each frame: it chooses which objects want a label, projects
 * each to a screen point, fades labels near the screen edges, hides labels that overlap or sit
 * behind a body, and recycles label objects through a pool. Update drives the cycle:
 * RefreshInScreenList rebuilds the want map and releases faded labels, then OnLayoutFromUpdate
 * runs RecalculateCaptions, HideCoveredCaptions, CalculateIntersections and PutCaptions in that
 * order. The want dictionary is the state they share: -1 means no label is wanted, 0 or more is an
 * overlap weight, and a weight above intersectionLimit hides the label. The per-type tables filled
 * in Awake and Start are indexed by the integer value of SkyObjectType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;

public class CaptionsScript : Control
{
    private SkyViewerScript skyViewer;
    private List<SkyObject> starObjects;
    /// <summary>
    /// Object-to-label map. An entry is removed only in RefreshInScreenList, and only once its
    /// label is both unwanted and faded below 0.05 alpha.
    /// </summary>
    private readonly Dictionary<SkyObject, Caption> captions = new Dictionary<SkyObject, Caption>();
    public Dictionary<SkyObject, Caption> Captions {
        get {
            return captions;
        }
    }
    /// <summary>
    /// Per-object state for this frame: -1 means unwanted, 0 means wanted, and each overlap with an
    /// earlier label in sorted adds 5.
    /// </summary>
    private readonly Dictionary<SkyObject, int> want = new Dictionary<SkyObject, int>();
    /// <summary>
    /// Per-type tables with 12 slots each, indexed by (int)SkyObjectType and filled in Awake and
    /// Start.
    /// </summary>
    private readonly List<Vector2> offsetFloat = new List<Vector2>();
    private readonly List<string> colorTag = new List<string>();
    private readonly List<string> sizeTag = new List<string>();
    private readonly List<int> priority = new List<int>();

    /// <summary>
    /// Labels being laid out this frame, ordered by IsCloser, so earlier entries win overlaps.
    /// </summary>
    private readonly List<Caption> sorted = new List<Caption>();

    /// <summary>
    /// Released labels go on the end and are reused from the front, so the pool works first in,
    /// first out.
    /// </summary>
    private readonly LinkedList<Caption> captionsPool = new LinkedList<Caption>();
    /// <summary>
    /// Viewer-relative positions for objects that passed the view-cone test this frame, so
    /// CalculateCaptionCenter can reuse them.
    /// </summary>
    private readonly Dictionary<SkyObject, Vector3D> cachePosition = new Dictionary<SkyObject, Vector3D>();

    /// <summary>
    /// Screen up and screen left. Labels are shifted along unitOffset, and the overlap test
    /// measures distances along both axes.
    /// </summary>
    private Vector2 unitOffset = new Vector2(0.0f, 1.0f);
    private Vector2 orthUnitOffset = new Vector2(-1.0f, 0.0f);

    /// <summary>
    /// Edge margin in design units; it is multiplied by PixelScale wherever it is compared with
    /// pixels.
    /// </summary>
    private Vector2 Border = new Vector2(12, 12);

    private Vector2 leftTop = Vector2.zero;
    private Vector2 rightBottom = Vector2.zero;

    public Camera captionCamera;
    public Camera mainCamera;
    /// <summary>
    /// A weight above this hides a label. Each overlap adds 5, so at the default of 0 a single
    /// overlap is enough to hide one.
    /// </summary>
    private int intersectionLimit;

    /// <summary>
    /// Label height in design units, used to push a label below the body it names.
    /// </summary>
    private const float _captionSizeYForPositioning = 12.0f;

    /// <summary>
    /// Keys are gathered here and removed after the loop, because a Dictionary can't be changed
    /// inside its own foreach.
    /// </summary>
    private readonly List<SkyObject> _toRemove = new List<SkyObject>();
    private readonly List<SkyObject> hidingObjects = new List<SkyObject>();

    /// <summary>
    /// Stars whose labels are still visible. They keep their label and count toward the five-star
    /// limit.
    /// </summary>
    private HashSet<SkyObject> activeStars;

    public bool logObjects;

    public CaptionsScript()
    {
        
    }

    public override void Awake()
    {
        base.Awake();

        //0 - none
        for (int i = 0;i < 12;i++) {
            offsetFloat.Add(Vector2.zero);
            priority.Add(0);
            colorTag.Add(null);
            sizeTag.Add(null);
        }

        colorTag[(int)SkyObjectType.Constellation] = "objectConstellationText";
        colorTag[(int)SkyObjectType.Star] = "objectStarText";
        colorTag[(int)SkyObjectType.DeepSpaceObject] = "objectDSOText";
        colorTag[(int)SkyObjectType.Asteroid] = "objectPlanetText";
        colorTag[(int)SkyObjectType.DwarfPlanet] = "objectPlanetText";
        colorTag[(int)SkyObjectType.Planet] = "objectPlanetText";
        colorTag[(int)SkyObjectType.Meteor] = "objectMeteorText";
        colorTag[(int)SkyObjectType.Minor] = "objectPlanetText";
        colorTag[(int)SkyObjectType.Satellite] = "objectSatelliteText";
        colorTag[(int)SkyObjectType.Mission] = "objectMissionText";
        
        sizeTag[(int)SkyObjectType.Constellation] = "objectConstellationTextSize";
        sizeTag[(int)SkyObjectType.Star] = "objectStarTextSize";
        sizeTag[(int)SkyObjectType.DeepSpaceObject] = "objectDSOTextSize";
        sizeTag[(int)SkyObjectType.Asteroid] = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.DwarfPlanet] = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Planet] = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Meteor] = "objectMeteorTextSize";
        sizeTag[(int)SkyObjectType.Minor] = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Satellite] = "objectSatelliteTextSize";
        sizeTag[(int)SkyObjectType.Mission] = "objectMissionTextSize";
        
        //	0 - none
        priority[(int)SkyObjectType.Constellation] = 6;     // after DSO
        priority[(int)SkyObjectType.DeepSpaceObject] = 7;   // first of all
        priority[(int)SkyObjectType.Star] = 4;              // after Meteors
        priority[(int)SkyObjectType.Asteroid] = 3;          // same priority
        priority[(int)SkyObjectType.DwarfPlanet] = 3;       // same priority
        priority[(int)SkyObjectType.Planet] = 3;            // same priority
        priority[(int)SkyObjectType.Meteor] = 5;
        priority[(int)SkyObjectType.Minor] = 1;
        priority[(int)SkyObjectType.Satellite] = 2;
        priority[(int)SkyObjectType.Mission] = 2;

    }

    private void Start () {
        skyViewer = SkyCore.skyViewer;
        starObjects = new List<SkyObject>(Objects.Instance.map[SkyObjectType.Star]);
        // Ascending magnitude puts the brightest stars first, which lets RefreshInScreenList take
        // labels from the front of the list.
        starObjects.Sort((x, y) => Mathf.Sign(((Star)x).magnitude - ((Star)y).magnitude) > 0 ? 1 : -1);
        activeStars = new HashSet<SkyObject>();

        var scale = skyViewer.Scale;
        // The base step grows with viewer scale and PixelScale. Types without an entry here, such
        // as Mission, keep the zero offset set in Awake.
        var s = (1 + scale) * PixelScale;

        offsetFloat[(int)SkyObjectType.Constellation] = Vector2.zero;
        offsetFloat[(int)SkyObjectType.Star] = unitOffset * s * 10;
        offsetFloat[(int)SkyObjectType.DeepSpaceObject] = unitOffset * s * 10;
        offsetFloat[(int)SkyObjectType.Asteroid] = unitOffset * s * 20;
        offsetFloat[(int)SkyObjectType.DwarfPlanet] = unitOffset * s * 20;
        offsetFloat[(int)SkyObjectType.Planet] = unitOffset * s * 20;
        offsetFloat[(int)SkyObjectType.Meteor] = unitOffset * s * 20;
        offsetFloat[(int)SkyObjectType.Minor] = unitOffset * s * 25;
        offsetFloat[(int)SkyObjectType.Satellite] = unitOffset * s * 15;
    }

    private Vector3 ScreenPointFloat(Vector3 obj, Quaternion inverseCamera, float tan, int screenWidth, int screenHeight)
    {
        Vector3 delta = inverseCamera * obj;
        if (delta.z <= 0)
        {
            return Vector3.back;
        }
        float div = 2 * tan * delta.z;
        if (div <= 0)
        {
            return Vector3.back;
        }
        Vector3 result = new Vector3(delta.x * screenHeight / div + screenWidth / 2, delta.y * screenHeight / div + screenHeight / 2, 1.0f);
        return result;
    }

    /// <summary>
    /// Returns whether the object lies inside the view cone, and caches its viewer-relative
    /// position when it does.
    /// </summary>
    private bool CalculateCaptionFloat(SkyObject obj,
                                       Vector3 forward, float cos)
    {
        Vector3D p = obj.position - skyViewer.Position;

        // cos is the cosine of the cone's half-angle, so a direction whose dot product with
        // forward is below it lies outside the cone.
        if (Vector3.Dot(((Vector3)p).normalized, forward) < cos)
        {
            return false;
        }

        cachePosition[obj] = p;
        return true;
    }

    /// <summary>
    /// Comparison used to sort labels. A negative result puts c1 first, which gives c1 precedence
    /// in CalculateIntersections.
    /// </summary>
    private int IsCloser(Caption c1, Caption c2)
    {
        if (c1 == c2)
        {
            return 0;
        }

        SkyObject obj1 = c1.captionedObject, obj2 = c2.captionedObject;
        if (obj1 == obj2)
        {
            return 0;
        }

        int p1 = priority[(int)obj1.type], p2 = priority[(int)obj2.type];

        int ans = 0;

        // Different priorities decide the order on their own; type-specific rules apply only
        // within one priority value.
        if (p1 != p2)
        {
            return p1.CompareTo(p2);
        }

        switch (obj1.type)
        {
            case SkyObjectType.Star:
                ans = ((Star)obj1).magnitude.CompareTo(((Star)obj2).magnitude);
                break;
            case SkyObjectType.Planet:
                SkyObject commonParent = obj1.GetCommonParent(obj2);
                // If one object is the common parent of the other, the parent sorts first.
                if (commonParent == obj1)
                {
                    return -1;
                }
                else if (commonParent == obj2)
                {
                    return 1;
                }

                // The fixed pair of ids 91 and 92 is always ordered 91 before 92.
                if (obj1.id == 91 && obj2.id == 92)
                {
                    return -1;
                }
                if (obj2.id == 91 && obj1.id == 92)
                {
                    return 1;
                }

                float dz1 = c1.center.z;
                float dz2 = c2.center.z;

                // Depths that differ by less than 0.01 percent count as equal, and then the more
                // opaque label goes first. For example, z values of 10 and 10.0005 differ by
                // 0.00005 relative, so alpha decides.
                float tolerance = Math.Max(Math.Max(Math.Abs(dz1), Math.Abs(dz2)), 0.00001f);
                if (Math.Abs(dz1 - dz2) / tolerance < 0.0001)
                {
                    ans = c2.alpha.CompareTo(c1.alpha);
                }
                else
                {
                    ans = c1.center.z.CompareTo(c2.center.z);
                }
                break;
            case SkyObjectType.Constellation:
                // Brighter constellations sort first, because the comparison is negated.
                ans = -((Constellation)obj1).brightness.CompareTo(((Constellation)obj2).brightness);
                break;
            case SkyObjectType.Mission:
                // Nearer missions and satellites, measured by squared distance from the viewer,
                // sort first.
                var r1 = obj1.position - SkyCore.skyViewer.Position;
                var d1 = r1.sqrMagnitude;
                var r2 = obj2.position - SkyCore.skyViewer.Position;
                var d2 = r2.sqrMagnitude;
                ans = d1.CompareTo(d2);
                break;
            case SkyObjectType.Satellite:
                var r11 = obj1.position - SkyCore.skyViewer.Position;
                var d11 = r11.sqrMagnitude;
                var r22 = obj2.position - SkyCore.skyViewer.Position;
                var d22 = r22.sqrMagnitude;
                ans = d11.CompareTo(d22);
                break;
            default:
                // Smaller depth sorts first.
                ans = c1.center.z.CompareTo(c2.center.z);
                break;
        }

        return ans;
    }

    /// <summary>
    /// Rebuilds want: existing labels start as unwanted, each qualifying object is marked 0, and
    /// labels that are unwanted and almost invisible go back to the pool.
    /// </summary>
    private void RefreshInScreenList()
    {
        Vector3 forward = (Vector3)skyViewer.Forward;
        var cos = (float)skyViewer.UniversalCos;
        var tan = (float)skyViewer.Tan;

        var sCount = 0;

        //prepare
        want.Clear();
        activeStars.Clear();

        // Every existing label begins at -1, so it fades out unless something below wants it
        // again. Its cached position is dropped so that stale data is not reused.
        foreach (var kv in captions)
        {
            SkyObject so = kv.Key;
            want[so] = -1;
            cachePosition.Remove(so);
            
            // A star label that is still visible keeps its place while labels are on and orrery
            // mode is off. Note that it gets no cached position.
            if ( (so.type == SkyObjectType.Star) && (kv.Value.alpha > 0.05) && States.isCaptions && !States.isOrreryMode)
            {
                activeStars.Add(so);
                want[so] = 0;
                ++sCount;
            }
        }

        // dynamic determination of visible objects
        if (States.isCaptions)
        {
            for (var i = 0; i < Objects.Instance.solarObjects.Count; ++i)
            {
                var so = Objects.Instance.solarObjects[i];

                var size = skyViewer.PixelSize(so);
                if (size > 1 && so.IsSelectable && skyViewer.GetFastVisibility(so) && skyViewer.IsVisible(so))
                {
                    if (logObjects)
                        Debug.Log("GOOD object: " + so.Title);
                    if (CalculateCaptionFloat(so, forward, cos))
                        want[so] = 0;
                } else
                {
                    if (logObjects)
                        Debug.Log("BAD object: " + so.Title + ", PixelSize = " + size);
                }
            }

            // Labels are added for stars from the brightest down until five star labels exist,
            // counting the ones kept above. Stars outside the view cone are skipped without
            // counting.
            for (int i = 0; i != starObjects.Count && sCount < 5 && (!States.isOrreryMode); ++i)
            {
                var so = starObjects[i];
                if (!activeStars.Contains(so))
                {
                    if (CalculateCaptionFloat(so, forward, cos))
                    {
                        ++sCount;
                        want[starObjects[i]] = 0;
                    }
                }
            }

            var satellitesSize = Objects.Instance.satellitesObj.Count;
            for (int k = 0; k != satellitesSize; ++k)
            {
                SatelliteSolarObject obj = Objects.Instance.satellitesObj[k];
                if (skyViewer.IsVisible(obj) && CalculateCaptionFloat(obj, forward, cos))
                {
                    want[obj] = 0;
                }
            }
            
            var missionsSize = Objects.Instance.missionObjects.Count;
            for (int k = 0; k < missionsSize; ++k)
            {
                MissionSolarObject obj = Objects.Instance.missionObjects[k];
                if (skyViewer.IsVisible(obj) && CalculateCaptionFloat(obj, forward, cos))
                {
                    want[obj] = 0;
                }
            }
            
            
            SkyViewerScript.TaggedSkyObject taggedObj = SkyCore.skyViewer.FollowTaggedObject;
            SkyObject followObject = SkyCoreBase.SelectedObject;
            
            // The selected object gets no label when the followed tagged object is that same
            // object with the "base" tag.
            if (taggedObj.GetObj() == followObject && taggedObj.GetTag() == "base" && want.ContainsKey(followObject))
            {
                want[followObject] = -1;
            }
        }
            
        _toRemove.Clear();
        foreach (var kv in want)
        {
            SkyObject key = kv.Key;
            if (kv.Value != -1)
            {
                continue;
            }

            Caption caption;
            if (!captions.TryGetValue(key, out caption))
            {
                continue;
            }

            // An unwanted label is released only after it has faded below 0.05. Until then it
            // stays in want at -1, so it keeps fading out.
            if (caption.alpha < 0.05)
            {
                captionsPool.AddLast(caption);
                caption.SetActive(false);
                caption.captionedObject = null;
                
                _toRemove.Add(key);
            }
        }

        for (int i = 0; i < _toRemove.Count; ++i)
        {
            var key = _toRemove[i];
            captions.Remove(key);
            want.Remove(key);
        }
    }
    
    /// <summary>
    /// Returns the screen point for an object's label, shifted below the object by half its
    /// on-screen size plus padding, or by the type's fixed offset.
    /// </summary>
    private Vector3 CalculateCaptionCenter(SkyObject obj, 
        ref QuaternionD skyViewerRotation, ref double tan_half_fov)
    {
        Vector3 offset;
        float pixelSize = -1;
        if (obj is SolarObject || obj is SatelliteSolarObject || obj is DeepSpaceObject)
        {
            pixelSize = skyViewer.PixelSize(obj);
        }

        // With PixelScale 1: at a size of 18, mult is 0.5 * 12 = 6 and the offset is (18 + 12 + 6)
        // / 2 = 18. At a size of 5, mult is 0 and the offset is 8.5. From a size of 24 upward,
        // mult stays at 12.
        var mult = Mathf.Clamp01((pixelSize - _captionSizeYForPositioning * PixelScale) / 
                                 (_captionSizeYForPositioning * PixelScale)) * 
                   _captionSizeYForPositioning * PixelScale;
        var add = _captionSizeYForPositioning * PixelScale;

        if (pixelSize != -1)
        {
            offset = ((Vector3) unitOffset) * (pixelSize + add + mult) / 2;
        }
        else
        {
            offset = offsetFloat[(int) obj.type];
        }

        Vector3D O;
        // Stars kept from the previous frame have no cached position, so theirs is recomputed
        // here.
        if (!cachePosition.TryGetValue (obj, out O))
        {
            O = obj.position - skyViewer.Position;
        }

        Vector3 screenPoint;
        // Missions and satellites get a fixed depth of 1. Other objects get a depth mapped into
        // the caption camera's range, which IsCloser uses for ordering.
        if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite)
        {
            screenPoint = (Vector3) FastWorldToScreenPoint(ref O,
                                                           ref skyViewerRotation, tan_half_fov) - offset;
        }
        else
        {
            screenPoint = (Vector3) SlowWorldToScreenPoint(ref O,
                                                           ref skyViewerRotation, tan_half_fov) - offset;
        }
        return screenPoint;
    }

    /// <summary>
    /// Updates the center and edge fade of every object in want, creates labels only for objects
    /// that would be at least partly visible, then sorts them.
    /// </summary>
    private void RecalculateCaptions()
    {
        QuaternionD skyViewerRotation = skyViewer.Rotation;
        double tan_half_fov = skyViewer.Tan;
        
        sorted.Clear();

        // create list of captions with centers for sorting and calculation of intersections
        Vector3 center;
        foreach (var kv in want)
        {
            SkyObject obj = kv.Key;
            center = CalculateCaptionCenter(obj, ref skyViewerRotation, ref tan_half_fov);

            // The stronger of the two edge fades wins, because Min takes the smaller alpha.
            float alphaFadeX = CalculateAlphaFromScreenPosition(
                                                                Screen.width, center.x, Border.x);
            float alphaFadeY = CalculateAlphaFromScreenPosition(
                                                                Screen.height, center.y, Border.y);
            var alphaFade = Mathf.Min(alphaFadeX, alphaFadeY);

            Caption cCache = null;
            captions.TryGetValue(obj, out cCache);

            // No label is created for an object whose position fades it out completely, so objects
            // far off screen take nothing from the pool.
            if (cCache == null && alphaFade != 0.0f)
            {
                captions[obj] = getOrCreateCaption(obj);
                cCache = captions[obj];
            }

            if (cCache != null)
            {
                cCache.captionedObject = obj;
                cCache.center = center;
                cCache.screenPosAlphaMultiplier = alphaFade;

                sorted.Add(cCache);
            }
        }

        sortedCount = sorted.Count;
        // Stars kept from the previous frame are still in want at 0.
        sorted.Sort((x, y) => IsCloser(x, y));
    }

    /// <summary>
    /// Takes a label from the pool, or builds one from the prefab, and styles it for the object's
    /// type.
    /// </summary>
    private Caption getOrCreateCaption(SkyObject obj)
    {
        Caption c = null;
        if (captionsPool.Count > 0)
        {
            c = captionsPool.First.Value;
            captionsPool.RemoveFirst();
        }
        else
        {
            // A new label is parented under this component and starts inactive. PutCaptions
            // activates it once its alpha rises above zero.
            c = (Instantiate(Resources.Load("Prefabs/CaptionText")) as GameObject).GetComponent<Caption>();
            c.transform.parent = transform;
            c.transform.position = Vector3.zero;
            c.gameObject.SetActive(false);
        }

        c.colorTag = colorTag[(int)obj.type];
        c.characterSizeTag = sizeTag[(int)obj.type];
        c.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        c.Text = obj.type != SkyObjectType.Constellation ? obj.ShortTitle : obj.ShortTitle.ToUpper();
        // Starting at 0 makes every new or reused label fade in, instead of popping up at full
        // opacity.
        c.alpha = 0.0f;
        return c;
    }

    public int sortedCount;
    private float refreshTime;

    private bool NotIntersectSelectedObject(SkyObject selectedObject, SkyObject otherObject) {
        if (selectedObject.type != SkyObjectType.Planet)
            return true;
        if (skyViewer.PixelSize(selectedObject as SolarObject) > 20)
            return true;
        if (otherObject.type != SkyObjectType.Planet)
            return true;
        if (selectedObject.id == 91 && otherObject.id == 92)
            return false;
        if ((otherObject as SolarObject).IsMoon &&
            (otherObject as SolarObject).baseObject.Parent(TimeManager.Instance.JD) != (selectedObject as SolarObject).baseObject)
            return true;
        return false;
    }
    
    /// <summary>
    /// Walks sorted in order and adds 5 to the weight of any later label whose box overlaps a label
    /// that is shown and not hidden.
    /// </summary>
    private void CalculateIntersections()
    {
        for (int i = 0; i < sorted.Count; ++i)
        {
            var obj1 = sorted[i].captionedObject;
            var center1 = sorted[i].center;
            var weight1 = want[obj1];
            // A label that is hidden, unwanted, or has not yet started fading in pushes nothing.
            // This lets established labels keep precedence over new ones.
            if (sorted[i].alpha == 0 || weight1 == -1 || weight1 > intersectionLimit)
            {
                continue;
            }

            var half1 = sorted[i].HalfCaptionArea;

            for (int j = i + 1; j < sorted.Count; ++j)
            {
                var obj2 = sorted[j].captionedObject;
                var center2 = sorted[j].center;
                var weight2 = want[obj2];

                if (weight2 == -1 || weight2 > intersectionLimit)
                {
                    continue;
                }

                var half2 = sorted[j].HalfCaptionArea;

                // Dividing by PixelScale puts the centers in the same design units as
                // HalfCaptionArea.
                Vector3 delta = (center1 - center2) / PixelScale;

                // Boxes overlap only when both the vertical and horizontal gaps are within the
                // summed half-sizes. With halves (40,6) and (30,6), that means |dy| <= 12 and |dx|
                // <= 70.
                var d1 = Mathf.Abs(Vector2.Dot((Vector2) delta, unitOffset));
                if (d1 > half1.y + half2.y)
                {
                    continue;
                }

                var d2 = Mathf.Abs(Vector2.Dot((Vector2) delta, orthUnitOffset));
                if (d2 > half1.x + half2.x)
                {
                    continue;
                }

                weight2 += 5;
                want[obj2] = weight2;
            }
        }
    }

    /// <summary>
    /// Hides labels of objects that sit behind a large visible body, and, when a stationary object
    /// is selected, labels on one side of its axis.
    /// </summary>
    private void HideCoveredCaptions()
    {
        hidingObjects.Clear();

        // Possible occluders are visible bodies above their minimum pixel size that are selectable
        // or moons.
        for (int i = 0; i < Objects.Instance.solarObjects.Count; ++i) {
            var obj = Objects.Instance.solarObjects[i];
            float pixel_size = skyViewer.PixelSize(obj);

            if (pixel_size <= obj.MinAllowablePixelSize)
                continue;
            if (obj.IsSelectable || obj.IsMoon) {
                if (skyViewer.IsVisible(obj))
                {
                    hidingObjects.Add(obj);
                }
            }
        }

        SkyObject selectedObject = SkyCore.skyViewer.FollowObject;
        if (!hidingObjects.Contains(selectedObject) && skyViewer.PixelSize(selectedObject) > 1)
        {
            hidingObjects.Add(selectedObject);
        }

        // The selected object's local Y axis is needed only when it is stationary and larger than
        // one pixel.
        var selectedIsStationarSolarObject =
            selectedObject.IsStationarSolarObject(TimeManager.Instance.JD) && skyViewer.PixelSize(selectedObject) > 1;
        Vector3 selectedAxisY = Vector3.up;
        if (selectedIsStationarSolarObject)
        {
            // axis Y in world = quaternion * vector3.up
            selectedAxisY = (Quaternion) (selectedObject.GetLocalRotation(TimeManager.Instance.JD)) * Vector3.up;
        }

        for (int i = 0; i < sorted.Count; ++i)
        {
            var obj = sorted[i].captionedObject;

            if (want[obj] > intersectionLimit || want[obj] == -1)
            {
                continue;
            }
            // This is the vector from the viewer to the labelled object.
            var objToSelected = obj.position - skyViewer.Position;
            var distObjToSelected = objToSelected.sqrMagnitude;

            for (int j = 0; j < hidingObjects.Count; ++j)
            {
                var hidingObj = hidingObjects[j];

                // Occluders are skipped when the dot product of the sight vector with the
                // occluder's position is negative.
                var behind = Vector3D.Dot(objToSelected, hidingObj.position) < 0;

                if (behind)
                {
                    continue;
                }

                var selectedToParent = skyViewer.Position - hidingObj.position;
                var distSelectedToParent = selectedToParent.sqrMagnitude;

                // Only an occluder no farther than the object, and distinct from it, can cover it.
                if (distSelectedToParent <= distObjToSelected && obj.id != hidingObj.id)
                {
                    var sqparentScreenSize = skyViewer.SurfaceRadius(hidingObj);
                    sqparentScreenSize *= sqparentScreenSize;
                	// https://en.wikipedia.org/wiki/Distance_from_a_point_to_a_line#Vector_formulation
                	double sqdistPointToLine = Vector3D.Cross(objToSelected, selectedToParent).sqrMagnitude / distObjToSelected;

                    // The label is hidden when the occluder's center lies within its radius of the
                    // line of sight and the viewer is outside that radius. The value
                    // intersectionLimit + 1 is the smallest weight that hides.
                    if (sqdistPointToLine < sqparentScreenSize && sqparentScreenSize < distSelectedToParent)
                    {
                        want[obj] = intersectionLimit + 1;
                    }
                }
            }

            if (selectedIsStationarSolarObject && want[obj] <= intersectionLimit && want[obj] != -1)
            {
                float d = Vector3.Dot((Vector3)obj.position.normalized, selectedAxisY);

                const float hideCaptionNearPolesLimit = 0.02f;

                // A component below 0.02 along the axis means the direction lies less than about
                // 1.15 degrees on the positive side of the plane perpendicular to the axis, or
                // anywhere on the negative side.
                if (d < hideCaptionNearPolesLimit)
                {
                    want[obj] = intersectionLimit + 1;
                }
            }
        }
    }

    /// <summary>
    /// Positions each sorted label, sets its clip rectangle, and moves its alpha toward 1 or 0
    /// depending on its weight and edge fade.
    /// </summary>
    private void PutCaptions()
    {
        Quaternion rotationZero = Quaternion.Euler(0, 0, 0);

        for (int i = 0; i < sorted.Count; ++i)
        {
            var caption = sorted[i];
            var obj = caption.captionedObject;
            var center = caption.center;
            var want_factor = want[obj];
            var half = caption.DesignSize;
            
            // BorderMin is the lower-left corner of the label in design units, found from its
            // center minus half its DesignSize.
            caption.BorderMin = new Vector2(center.x, center.y) / PixelScale - half/2;

            // Local positions are measured from the screen center, while center is in pixels from
            // the lower-left corner.
            caption.transform.localPosition = center - new Vector3(Screen.width, Screen.height, 0.0f) / 2;
            // Activity follows the alpha from before this frame's update, so a label that just
            // reached 0 is turned off on the next pass.
            caption.SetActive(caption.alpha > 0);

            caption.transform.localRotation = rotationZero;

            // A point behind the camera has a negative z after projection, and its label is
            // cleared at once without fading.
            if (center.z < 0.0f)
            {
                caption.alpha = 0.0f;
                continue;
            }

            float new_alpha = 1.0f;
            if (want_factor > intersectionLimit || want_factor == -1)
            {
                new_alpha = 0.0f;
            }

            // DesignSize is the full size, so scaling it by PixelScale and halving it gives the
            // half-extents in pixels.
            var wHalf = Mathf.Abs(Vector2.Dot(half, orthUnitOffset)) * PixelScale / 2;
            var hHalf = Mathf.Abs(Vector2.Dot(half, unitOffset)) * PixelScale / 2;
            // This tests whether the label lies fully outside the rectangle inset by Border.
            if (// left
                center.x + wHalf < leftTop.x ||
                // right
                center.x - wHalf >= rightBottom.x ||
                // top
                center.y + hHalf < leftTop.y ||
                // bottom
                center.y - hHalf >= rightBottom.y
            )
            {
                want[obj] = -1;
                want_factor = -1;
            }

            if (new_alpha != 0.0f)
            {
                new_alpha *= caption.screenPosAlphaMultiplier;
            }

            // new_alpha is the target alpha, and the step passed in is 2 * Time.deltaTime.
            MathEx.go_to(ref caption.alpha, new_alpha, 2 * Time.deltaTime);

            if (caption.alpha == 0.0f)
            {
                want[obj] = -1;
            }
        }
    }

    /// <summary>
    /// The order matters. HideCoveredCaptions runs before CalculateIntersections so that hidden
    /// labels can't push visible ones, and PutCaptions needs the final weights.
    /// </summary>
    public void OnLayoutFromUpdate()
    {
        leftTop = Border * PixelScale;
        rightBottom = new Vector2(Screen.width, Screen.height) - leftTop;

        RecalculateCaptions();
        HideCoveredCaptions();
        CalculateIntersections();
        PutCaptions();
    }

    /// <summary>
    /// Returns 1 near the center, falls off linearly beyond 20 percent of screenSize from the
    /// center, and returns 0 within border of the edge. For example, with size 1000, border 12 and
    /// PixelScale 1, an offset of 300 gives 1 - 100/188, about 0.47.
    /// </summary>
    private float CalculateAlphaFromScreenPosition(float screenSize, float coord, float border)
    {
        float borderPercent = 0.2f;
        
        float offset = Mathf.Abs(coord - screenSize / 2);
        float alpha = 1.0f;
        if (offset >= screenSize / 2 - border * PixelScale)
        {
            alpha = 0.0f;
        }
        else
        {
            float tempBoundary = screenSize * borderPercent;
            if (offset > tempBoundary)
            {
                float boundaryLength = tempBoundary - border * PixelScale;
                float offsetRel = offset - tempBoundary;
                alpha = 1.0f - offsetRel / boundaryLength;
            }
        }
        return alpha;
    }

    /// <summary>
    /// Rotates the vector by the inverse of the camera rotation (conjugate times vector times
    /// rotation), divides by depth, and maps the result to pixels. A point behind the camera
    /// returns Vector3D.back.
    /// </summary>
    public static Vector3D FastWorldToScreenPoint(ref Vector3D world, ref QuaternionD cameraRotation,
                                           double tan_half_fov_rad)
    {
        // conjugate(cameraRotation) * world
        double pw = cameraRotation.x * world.x + cameraRotation.y * world.y + cameraRotation.z * world.z;
        double px = cameraRotation.w * world.x - cameraRotation.y * world.z + cameraRotation.z * world.y;
        double py = cameraRotation.w * world.y - cameraRotation.z * world.x + cameraRotation.x * world.z;
        double pz = cameraRotation.w * world.z - cameraRotation.x * world.y + cameraRotation.y * world.x;

        // ... * cameraRotation
        double vz = pw * cameraRotation.z + pz * cameraRotation.w + px * cameraRotation.y - py * cameraRotation.x;
        if (vz <= 0)
        {
            return Vector3D.back;
        }
        double vx = (pw * cameraRotation.x + px * cameraRotation.w + py * cameraRotation.z - pz * cameraRotation.y) / vz;
        double vy = (pw * cameraRotation.y + py * cameraRotation.w + pz * cameraRotation.x - px * cameraRotation.z) / vz;

        float height = Screen.height;
        float width = Screen.width;

        // The vertical field of view sets the scale: when vy equals tan_half_fov_rad, y equals the
        // screen height. Horizontal pixels use the same scale, so the aspect ratio is kept.
        return new Vector3D(width / 2.0 + vx / tan_half_fov_rad * height / 2.0,
                            height / 2.0 + vy / tan_half_fov_rad * height / 2.0, 1);
    }
    
    /// <summary>
    /// Same projection as FastWorldToScreenPoint, but z is the main camera's depth remapped into
    /// the caption camera's clip range. Both cameras must be assigned.
    /// </summary>
    public Vector3D SlowWorldToScreenPoint(ref Vector3D world, ref QuaternionD cameraRotation,
                                           double tan_half_fov_rad)
    {
        // conjugate(cameraRotation) * world
        double pw = cameraRotation.x * world.x + cameraRotation.y * world.y + cameraRotation.z * world.z;
        double px = cameraRotation.w * world.x - cameraRotation.y * world.z + cameraRotation.z * world.y;
        double py = cameraRotation.w * world.y - cameraRotation.z * world.x + cameraRotation.x * world.z;
        double pz = cameraRotation.w * world.z - cameraRotation.x * world.y + cameraRotation.y * world.x;

        // ... * cameraRotation
        double vz = pw * cameraRotation.z + pz * cameraRotation.w + px * cameraRotation.y - py * cameraRotation.x;
        if (vz <= 0)
        {
            return Vector3D.back;
        }
        double vx = (pw * cameraRotation.x + px * cameraRotation.w + py * cameraRotation.z - pz * cameraRotation.y) / vz;
        double vy = (pw * cameraRotation.y + py * cameraRotation.w + pz * cameraRotation.x - px * cameraRotation.z) / vz;

        float height = Screen.height;
        float width = Screen.width;

        var mainCamNear = (double) mainCamera.nearClipPlane;
        var mainCamFar = (double) mainCamera.farClipPlane;
        var mainCamNonL = mainCamFar - mainCamNear;
        var captCamNear = (double) captionCamera.nearClipPlane;
        var captCamFar = (double) captionCamera.farClipPlane;
        var captCamNonL = captCamFar - captCamNear;

        // This gives the main camera's normalized depth from -1 to 1, then maps it linearly onto
        // the caption camera's near-to-far range. With a near plane of 1 and a far plane of 100, a
        // depth of 1 maps to the caption near plane and a depth of 100 maps to the caption far
        // plane.
        vz = (mainCamFar + mainCamNear + 2 * mainCamFar * mainCamNear / -vz) / mainCamNonL;
        vz = (captCamNear + captCamFar + captCamNonL * vz) / 2;

        return new Vector3D(width / 2.0 + vx / tan_half_fov_rad * height / 2.0,
                            height / 2.0 + vy / tan_half_fov_rad * height / 2.0, vz);
    }

    private void Update()
    {
		// want must be rebuilt before layout, because every later step reads it.
		RefreshInScreenList();
    	OnLayoutFromUpdate();
        foreach (SpriteText c in captions.Values) {
            c.Layout(null);
        }
    }

    public override void Layout(Control parent)
    {

    }
}
