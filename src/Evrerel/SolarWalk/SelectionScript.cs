/*
 * Tracks which sky object is selected, keeps a stack of earlier selections for stepping back, and
 * turns screen clicks into selections. A click first tests the caption rectangles. If no caption
 * is hit, it searches solar, mission and satellite objects, mostly through SetIfNear, and then
 * scans stars directly. Every change of selection goes through SetSelectedObject, which updates
 * the previous object and the history, plays a category sound and raises UpdateSelection. The
 * history stack is created in Awake, so the history members depend on Awake having run. A
 * selection from search that needs a different time fades the view out, changes the time and
 * selects, then fades back in.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Controls selection of objects
    /// </summary>
    public class SelectionScript : MonoBehaviour, ISelection
    {
        /// <summary>
        /// Raised on selection state changed
        /// </summary>
        public Action UpdateSelection;

        /// <summary>
        /// Raised when StoreButton should check selection
        /// </summary>
        public event Action StoreSelected;

		/// <summary>
		/// Observer camera. Ignore near objects.
		/// </summary>
		public Camera observerCamera;

		/// <summary>
		/// Sky scene camera
		/// </summary>
		public Camera starCamera;

		/// <summary>
		/// Distance scale indep camera
		/// </summary>
		public Camera hudCamera;

		/// <summary>
		/// Scene references. The skyViewer field is used for the visibility, ray and fade calls,
		/// while the projections go through SkyCore.skyViewer.
		/// </summary>
		public SkyViewerScript skyViewer;
        public SolarScript solarScript;
        public SolarWalkStarsScript starsScript;
        public CaptionsScript captionsScript;
        

        /// <summary>
        /// Holds earlier selections. An entry is pushed only when a selection made with
        /// addToHistory replaces a different object, and SelectPrevious pops it. Popped entries are
        /// reselected without pushing, so stepping back never grows the stack.
        /// </summary>
        private Stack<SearchSelectionObject> _selectionHistory;

        /// <summary>
        /// The current selection wrapper, where null means nothing is selected. When it came from a
        /// click search, its Distance and Depth keep the search values.
        /// </summary>
        private SearchSelectionObject _selected;
        /// <summary>
        /// The object selected before the current one, which can also be set through
        /// PreviousSelectedObject. It must be non-null for a selection sound to play.
        /// </summary>
        private SkyObject _previousSelected;

        private SelectionScript _selection;

        /// <summary>
        /// Longitude and latitude in degrees of the direction back toward the camera, expressed in
        /// the selected solar object's rotating frame and refreshed each frame by Update.
        /// </summary>
        private Vector2 _lonLat;

        public void CleanHistory()
        {
            _selectionHistory.Clear();
        }

        /// <summary>
        /// Passes false so the object being replaced is not pushed again. With an empty stack
        /// nothing happens.
        /// </summary>
        public void SelectPrevious()
        {
            if (_selectionHistory.Count > 0)
            {
                SetSelectedObject(_selectionHistory.Pop(), false);
            }
        }

        /// <summary>
        /// Reapplies the same object, so the previous object and the history stay unchanged. A
        /// sound can still play and UpdateSelection is raised again.
        /// </summary>
        public void SelectCurrent()
        {
            if (_selected != null)
            {
                SetSelectedObject(_selected, false);
            }
        }

        public SkyObject PreviousSelectedObject
        {
            get { return _previousSelected; }
            set { _previousSelected = value; }
        }

        public SkyObject PreviousInHistory
        {
            // Peek reads the top entry without removing it. The null-conditional covers a null
            // entry in the stack.
            get { return _selectionHistory.Count > 0 ? _selectionHistory.Peek()?.Obj : null; }
        }

        public SkyObject SelectedObject
        {
            get { return _selected == null ? null : _selected.Obj; }
            // Assigning the same reference only re-raises UpdateSelection. Null clears the
            // selection without pushing to history. Any other object is wrapped with zero distance
            // and depth and pushed to history.
            set
            {
                if (ReferenceEquals(value, SelectedObject))
                {
                    if (UpdateSelection != null) {
                        UpdateSelection();
                    }
                    return;
                }
                if (value == null)
                {
                    SetSelectedObject(null, false);
                    return;
                }
                SetSelectedObject(new SearchSelectionObject(value), true);
            }
        }

        public SkyObjectType SelectedObjectType
        {
            get
            {
                // Falls back to Planet when nothing is selected.
                return (_selected == null || _selected.Obj == null)
                    ? SkyObjectType.Planet
                    : _selected.Obj.type;
            }
        }

        public int SelectedId { get
            {
                return (_selected == null || _selected.Obj == null)
                    ? 0
                    : _selected.Obj.id;
            } }

        /// <summary>
        /// The previous object and the history change only when the selected object actually
        /// changes, including when it is cleared. For example, with A selected, selecting B with
        /// history gives previous = A and stack [A]. SelectPrevious then pops A, giving previous =
        /// B and an empty stack. The very first selection is silent because no previous object
        /// exists yet.
        /// </summary>
        private void SetSelectedObject(SearchSelectionObject obj, bool addToHistory)
        {
            if (_selected != null && (obj == null || !ReferenceEquals(_selected.Obj, obj.Obj)))
            {
                _previousSelected = _selected.Obj;
                if (addToHistory)
                {
                    _selectionHistory.Push(_selected);
                }
            }
            _selected = obj;
            if (obj != null && _previousSelected != null)
            {
                Audio.PlayOneOfCategory(GetSoundCategory(obj.Obj));
            }
            if (UpdateSelection != null) {
                UpdateSelection();
            }
        }

        private void Awake()
        {
            _selectionHistory = new Stack<SearchSelectionObject>();
        }

        // Use this for initialization
        private void Start()
        {

        }

        public bool UnselectWhenOffscreen
        {
            get { return false; }
        }

        // Update is called once per frame
        private void Update()
        {
            // The as cast gives null for selections that are not solar objects, which leaves
            // _lonLat at its last value.
            var solarObject = SelectedObject as SolarObject;
            if (solarObject != null)
            {
                var localRotation = (Quaternion)solarObject.baseObject.GetLocalRotation(
                    TimeManager.Instance.JD);
                // The inverse of the object's rotation at TimeManager.Instance.JD maps the world
                // vector opposite the camera's forward into the object's local frame.
                var direction = Quaternion.Inverse(localRotation) *
                                -observerCamera.transform.forward;

                _lonLat = MathEx.OldDecartToLonLatDeg(direction);
            }

            if (_selected != null && UnselectWhenOffscreen)
            {
                Vector3 screenPos;
                float depth;
                CalcObjectScreenPositionAndDepth(_selected.Obj, out screenPos, out depth);
            }
        }
        public void OnClick(Vector2 pos)
        {
            Click(pos);
        }

        /// <summary>
        /// Returns true whenever some object was hit, even when that object is locked or
        /// unavailable and therefore not selected.
        /// </summary>
        public bool Click(Vector2 pos)
        {
            // Converts pos into the centered coordinates used by the caption positions and by
            // every search below.
            pos=hudCamera.ScreenToScreenCenteredPoint(pos);

            SearchSelectionObject selection = null;
            if (captionsScript != null)
            {
                // The loop never breaks, so when caption rectangles overlap, the last hit in
                // enumeration order wins. Captions with alpha at or below 0.1 are ignored, and in
                // orrery mode only planet captions count.
                foreach (KeyValuePair<SkyObject, Caption> pair in captionsScript.Captions)
                {
	                if (States.isOrreryMode && pair.Key.type != SkyObjectType.Planet) {
		                continue;
	                }
                    if (pair.Value.alpha > 0.1f)
                    {
                        if (!(pair.Key is SolarObject) || (pair.Key as SolarObject).IsSelectable)
                        {
                            // Pads each side by five pixel-scale units. For example, a 100×20
                            // caption with PixelScale 2 gets a margin of 10 and a 120×40 rectangle
                            // centered on its position.
                            float fMargin = pair.Value.PixelScale * 5.0f;

                            float fTextWidth = pair.Value.size.x;
                            float fTextHeight = pair.Value.size.y;

                            float fMarginatedTextWidth = fTextWidth + fMargin * 2.0f;
                            float fMarginatedTextHeight = fTextHeight + fMargin * 2.0f;

                            Rect textRect = new Rect(
                                pair.Value.position.x - fTextWidth * 0.5f - fMargin,
                                pair.Value.position.y - fTextHeight * 0.5f - fMargin,
                                fMarginatedTextWidth, fMarginatedTextHeight);
                            if (textRect.Contains(pos))
                            {
                                Debug.Log("Selection.OnClick caption " + pair.Value.Text + " hit");
                                selection = new SearchSelectionObject(pair.Key);
                            }
                        }
                    }
                }
            }

            // Starts as null, so the first candidate found always wins its comparison.
            SearchSelectionObject nearestObject = null;
            // The object searches run only when no caption was hit.
            if (selection == null)
            {
                SearchSelectionObject nearestSolarObject = CalcNearestSolarObject(pos);
                if (nearestSolarObject != null)
                {
	                if (!States.isOrreryMode || nearestSolarObject.Obj.type == SkyObjectType.Planet) {
		                if (nearestObject == null || nearestObject.Distance > nearestSolarObject.Distance) {
			                nearestObject = nearestSolarObject;
		                }
	                }
                }

                if (!States.isOrreryMode) {
	                SearchSelectionObject nearestMissionObject = CalcNearestMissionObject(pos);
	                if (nearestMissionObject != null) {
		                // A mission or satellite candidate replaces the current best when it is
		                // closer on screen or smaller in depth, that is nearer the viewer in world
		                // space. A nearer object can therefore win even if it lies farther from
		                // the click.
		                if (nearestObject == null || nearestObject.Distance > nearestMissionObject.Distance ||
		                    nearestObject.Depth > nearestMissionObject.Depth) {
			                nearestObject = nearestMissionObject;
		                }
	                }

	                SearchSelectionObject nearestSatelliteObject = CalcNearestSatelliteObject(pos);
	                if (nearestSatelliteObject != null) {
		                if (nearestObject == null || nearestObject.Distance > nearestSatelliteObject.Distance ||
		                    nearestObject.Depth > nearestSatelliteObject.Depth) {
			                nearestObject = nearestSatelliteObject;
		                }
	                }
	                if (nearestObject == null || nearestObject.Distance >
	                    10 * Utils.PixelScale(1)) // don't select nearest star if solar object is close
	                {
		                SearchSelectionObject nearestStarObject = CalcNearestStarObject(pos);
		                if (nearestStarObject != null) {
			                // Stars are compared on screen distance only. Their Depth is
			                // float.MaxValue.
			                if (nearestObject == null || nearestObject.Distance > nearestStarObject.Distance) {
				                nearestObject = nearestStarObject;
			                }
		                }
	                }
                }
            }
            

            if (nearestObject != null)
            {
                selection = nearestObject;
            }

            if (selection != null)
            {
	            // A locked object raises StoreSelected instead of being selected. An object that
	            // is neither locked nor available is ignored without notice.
	            if (selection.Obj.IsLocked()) {
		            if (StoreSelected != null) {
			            StoreSelected();
					}
	            } else if (LockObjectManager.IsObjectAvailable(selection.Obj)) {
		            // SelectedByClick is true only while SetSelectedObject runs, so
		            // UpdateSelection handlers can tell click selections apart from others.
		            SelectedByClick = true;
		            SetSelectedObject(selection, true);
		            SelectedByClick = false;

		            Analytics.LogEvent("SelectObject", "Click", _selected.Obj.type + "-" + _selected.Obj.tag, false);
				}
            }

            return selection != null;
        }

        /// <summary>
        /// Projects the object's direction through SkyCore.skyViewer into centered screen
        /// coordinates, where z &gt; 0 means the object is in front of the camera. Depth is the
        /// squared world distance from the viewer, or 0 for objects behind the camera, which
        /// SetIfNear rejects.
        /// </summary>
        private static void CalcObjectScreenPositionAndDepth(
            SkyObject obj,
            out Vector3 screenPos, out float depth)
        {
            var cameraPos = obj.GetDirection(SkyCore.skyViewer);

            screenPos = (Vector3)SkyCore.skyViewer.WorldToScreenCenteredPoint(ref cameraPos);
            depth = screenPos.z > 0
                        ? (float)Vector3D.SqrDistance(
                            obj.position, SkyCore.skyViewer.Position)
                        : 0;
        }

        private delegate float DistanceHandle(Vector2 screenPosition);

        /// <summary>
        /// Keeps the best candidate in nearestObj across calls. A distance of 0 means the click
        /// lies on the object's disc. Such hits beat any positive-distance candidate, and among
        /// several of them the smaller depth wins. Otherwise a candidate must be within 10
        /// pixel-scale units and closer than the current best. With PixelScale(1) = 1, an object at
        /// 4 replaces one at 7, while one at 12 is ignored.
        /// </summary>
        private void SetIfNear(
            ref SearchSelectionObject nearestObj,
            SkyObject obj, DistanceHandle distance)
        {
            Vector3 screenPos;
            float depth;
            CalcObjectScreenPositionAndDepth(
                obj, out screenPos, out depth);
            if (depth <= 0)
            {
                return;
            }

            var maxDistance = 10 * Utils.PixelScale(1);

            var dist = distance(screenPos);

            if (dist == 0)
            {
                if (nearestObj == null ||
                    nearestObj.Distance > 0 || nearestObj.Depth > depth)
                {
                    nearestObj = new SearchSelectionObject(obj, dist, depth);
                }
                return;
            }

            if (dist <= maxDistance)
            {
                if (nearestObj == null ||
                    nearestObj.Distance > dist)
                {
                    nearestObj = new SearchSelectionObject(obj, dist, depth);
                }
            }
        }

        /// <summary>
        /// Applies only when the followed object is stationary and drawn larger than one pixel. The
        /// normalized position is then dotted with that object's rotated up axis, and anything
        /// below 0.02, about 1.1 degrees above its horizon, counts as hidden.
        /// </summary>
        private bool HiddenByFakeLand(Vector3D objPosition)
        {
            SkyObject followObject = SkyCore.skyViewer.FollowObject;
            bool isEarth = followObject.IsStationarSolarObject(TimeManager.Instance.JD) && skyViewer.PixelSize(followObject) > 1;
            Vector3 upObj = Vector3.up;
            if (isEarth)
            {
                Quaternion rotation = (Quaternion)followObject.GetLocalRotation(TimeManager.Instance.JD);
                upObj = rotation * Vector3.up;
            }
            if (isEarth)
            {
                float fR = Vector3.Dot((Vector3)objPosition.normalized, upObj);
                if (fR < 0.02f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Considers only solar objects that are selectable, visible and not hidden by the horizon
        /// test. The distance runs from the click to the edge of the drawn disc and is clamped at
        /// 0. For example, a 30 px disc clicked 20 px from its centre gives 5.
        /// </summary>
        private SearchSelectionObject CalcNearestSolarObject(Vector2 pos)
        {
            SearchSelectionObject nearestObj = null;
            Objects.Instance.solarObjects.ForEach(obj =>
            {
                if (obj.IsSelectable && skyViewer.IsVisible(obj) && !HiddenByFakeLand(obj.position))
				{
					SetIfNear(ref nearestObj, obj, screenPosition =>
                    {
						float radius = SkyCore.skyViewer.PixelSize(obj) / 2f;
						float distance = ScreenDistance(screenPosition.x, screenPosition.y, ref pos);
						distance = Mathf.Max(0, distance - radius);
						return distance;
                    });
                }
            });
            return nearestObj;
        }

        /// <summary>
        /// Uses the same edge-distance rule as for solar objects, without the IsSelectable check.
        /// </summary>
        private SearchSelectionObject CalcNearestMissionObject(Vector2 pos)
        {
            SearchSelectionObject nearestObj = null;
            Objects.Instance.missionObjects.ForEach(obj =>
            {
                if (skyViewer.IsVisible(obj) && !HiddenByFakeLand(obj.position))
				{
					SetIfNear(ref nearestObj, obj, screenPosition =>
                    {
						float radius = SkyCore.skyViewer.PixelSize(obj) / 2f;
						float distance = ScreenDistance(screenPosition.x, screenPosition.y, ref pos);
						distance = Mathf.Max(0, distance - radius);
						return distance;
                    });
                }
            });
            return nearestObj;
        }

        /// <summary>
        /// Skips null entries and satellites whose IsValidTime is false before the visibility and
        /// horizon checks.
        /// </summary>
        private SearchSelectionObject CalcNearestSatelliteObject(Vector2 pos)
        {
            SearchSelectionObject nearestObj = null;
            foreach (SatelliteSolarObject obj in Objects.Instance.satellitesObj)
            {
                if (obj == null)
                {
                    continue;
                }
                if (!obj.IsValidTime)
                {
                    continue;
                }
                if (!SkyCore.skyViewer.IsVisible(obj))
                {
                    continue;
                }
                if (HiddenByFakeLand(obj.position))
                {
                    continue;
                }
                SetIfNear(ref nearestObj, obj, screenPosition =>
                {
					float radius = SkyCore.skyViewer.PixelSize(obj) / 2f;
					float distance = ScreenDistance(screenPosition.x, screenPosition.y, ref pos);
					distance = Mathf.Max(0, distance - radius);
					return distance;
                });
            }
            return nearestObj;
        }

        private static float ScreenDistance(float x, float y, ref Vector2 pos2)
        {
            x -= pos2.x;
            y -= pos2.y;
            return Mathf.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Stars are stored in layers starsScript.stars[k], each with starCounts[k] entries. A
        /// cheap cone test against the click ray rejects most stars before the full projection. The
        /// result carries Depth float.MaxValue.
        /// </summary>
        private SearchSelectionObject CalcNearestStarObject(Vector2 pos)
        {
            if (starsScript == null || !starsScript.gameObject.activeInHierarchy || !States.isStarsSelectable)
            {
                return null;
            }

            // Sixteen pixel-scale units, which is wider than the 10 used by SetIfNear.
            float maxScreenDistance = 16 * Utils.PixelScale(1);

            float maxMagnitude = StarsScript.MinRadius;
            var cameraPosition = skyViewer.Position + skyViewer.ZeroPoint;
            var pos1 = (Vector3)cameraPosition;
            // Unit world direction of the ray through the clicked point.
            var direction = (Vector3)MathEx.ScreenCenteredToWorldPoint(
                (Vector3D)pos, skyViewer.Rotation, skyViewer.Tan).normalized;
            // The squared cosine of the angle that maxScreenDistance spans at the current field of
            // view. For example, FieldOfView 60, UniversalHeight 1000 and distance 16 give 0.96
            // degrees and cos² ≈ 0.99972.
            float cosX = (float)Math.Pow(Math.Cos(
                                         skyViewer.FieldOfView *
                                         (Math.PI / 180) *
                                         maxScreenDistance /
                                         skyViewer.UniversalHeight), 2);

            SkyObject nearestObject = null;
            float nearestDistance = float.MaxValue;
            for (int k = 0; k != starsScript.stars.Length; ++k)
            {
                // The first inactive layer ends the whole scan, so any later layers are skipped.
                if (!starsScript.stars[k].gameObject.activeInHierarchy)
                {
                    break;
                }
                float starScale = starsScript.stars[k].scale;
                float magnitude = starScale * starsScript.stars[k].Alpha;
                // Layers 0 and 1 are always scanned. From k = 2 on, the first layer whose scale
                // times alpha falls below StarsScript.MinRadius stops the whole scan, not just
                // that layer.
                if (k > 1 && magnitude < maxMagnitude)
                {
                    break;
                }
                int count = starsScript.starCounts[k];
                for (int i = 0; i != count; ++i)
                {
                    var pos2Local = starsScript.GetStarPosition(k, i);
                    var pos2 = pos2Local - pos1;

                    // The projection onto the ray. A negative value means the star is behind the
                    // camera.
                    float t = Vector3.Dot(pos2, direction);
                    if (t < 0)
                    {
                        continue;
                    }

                    // The squared cosine of the angle between the ray and the star. Because t is
                    // not negative, comparing squares keeps the ordering of the angles.
                    float cosY = t * t / pos2.sqrMagnitude;
                    if (cosY < cosX) // distance check
                    {
                        continue;
                    }

                    var starPosition = (Vector3D)pos2Local - cameraPosition;
                    var checkPos = (Vector3)skyViewer.WorldToScreenCenteredPoint(ref starPosition);
                    var worldRadius = starsScript.GetStarRadius(k, i);
                    // Rejects stars behind the camera, outside the centered half-extents of the
                    // screen, or below the horizon of the followed object.
                    if (checkPos.z <= 0 || Mathf.Abs(checkPos.x) >= Screen.width / 2f ||
                        Mathf.Abs(checkPos.y) >= Screen.height / 2f ||
                        HiddenByFakeLand(starPosition))
                    {
                        continue;
                    }

                    // Measures the distance to the star's edge, clamped at 0. The strict less-than
                    // keeps the earlier of two stars at equal distance.
                    float r = Mathf.Max(0, ScreenDistance(checkPos.x, checkPos.y, ref pos) - worldRadius);
                    if (r <= maxScreenDistance && r < nearestDistance)
                    {
                        nearestObject = starsScript.GetStar(k, i);
                        nearestDistance = r;
                    }
                }
            }
            if (nearestObject != null)
            {
                return new SearchSelectionObject(nearestObject, nearestDistance, float.MaxValue);
            }
            return null;
        }

        /// <summary>
        /// Maps an object's type to a sound category name, splitting satellites further by id.
        /// Types not listed give an empty string.
        /// </summary>
        public static string GetSoundCategory(SkyObject obj)
        {
            switch (obj.type)
            {
                case SkyObjectType.Constellation:
                    return "Constellations";
                case SkyObjectType.DeepSpace:
                    return "DSO";
                case SkyObjectType.Planet:
                    return "Planets";
                case SkyObjectType.Satellite:
                    {
                        switch (obj.id)
                        {
                            case 25544: // ISS
                                return "ISS";
							case 37820: // Tiangong
									return "Tiangong";
                            default:
                                return "Satellites";
                        }
                    }
				case SkyObjectType.Star:
                case SkyObjectType.MeteorShower:
				case SkyObjectType.Asteroid:
				case SkyObjectType.Dwarf:
				case SkyObjectType.Comet:
					return "Stars";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Distance is the centered screen distance from the click, with 0 meaning on the object.
        /// Depth is the squared world distance from the viewer. Both default to 0 for selections
        /// that did not come from a click.
        /// </summary>
        private class SearchSelectionObject
        {
            public SkyObject Obj;
            public float Distance;
            public float Depth;

            public SearchSelectionObject(SkyObject obj, float distance = 0, float depth = 0)
            {
                Obj = obj;
                Distance = distance;
                Depth = depth;
            }
        }

        /// <summary>
        /// When the target time differs exactly from the current TimeManager.Instance.JD, the view
        /// fades out, and camera animation is turned off while the time and selection change. It is
        /// turned back on in the fade-in callback. Otherwise both changes apply at once. Either way
        /// the selection is set through SkyCore.selection.
        /// </summary>
        public void SelectObjectFromSearch(SkyObject skyObject, SelectTime selectTime) {
            if (selectTime.TargetJD(skyObject) != TimeManager.Instance.JD) {
                skyViewer.FadeSpaceOutAnimated(fadeOutFinished => {
                    Debug.Log("FadeOutFinished: " + fadeOutFinished);
                    skyViewer.cameraManager.NoAnimation = true;

                    // The time change is applied before the object is assigned as the selection.
                    selectTime.Select(skyObject);
                    SkyCore.selection.SelectedObject = skyObject;

                    skyViewer.FadeSpaceInAnimated(fadeInFinished => {
                        Debug.Log("FadeInFinished: " + fadeInFinished);
                        skyViewer.cameraManager.NoAnimation = false;
                    });
                });
            } else {
                selectTime.Select(skyObject);
                SkyCore.selection.SelectedObject = skyObject;
            }
        }

        public bool SelectedByClick { get; private set; }

        public SelectTime? targetSelectTime = null;
    }
}
