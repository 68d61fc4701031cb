/*
 * Shows one solar object as a spinning 3D body with a text label inside a dock. Create builds the
 * game object and adds this component and an InterfaceBodyProvider. It applies optional per-tag
 * overrides from the static tables, instantiates a body prefab through LoadSurface and CreateBody,
 * and attaches a label prefab. The body starts inactive. Update keeps loading its resources until
 * it is ready, switches it on once, and turns the shared provider's rotation every frame. OnLayout
 * sets the provider's radius from the dock item's size and fades the label in or out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class InterfaceSolarGameObject : DockItem
    {
        public SolarObject solarObject;
        InterfaceBodyProvider bodyProvider;
        BaseBody surfaceBody;
        TransparentSorter transparentSorter;
        SpriteText label;
        int solarLayer;
        /// <summary>
        /// Spin in degrees per second about the up axis; Create multiplies it by +1 or -1 to set
        /// the spin direction.
        /// </summary>
        float rotationSpeed = -10f;
        /// <summary>
        /// Multiplier on the radius computed in OnLayout, taken from customScaleKoef when the tag
        /// has an entry.
        /// </summary>
        float radiusKoef = 1.0f;
        /// <summary>
        /// True turns the body about its own up axis (rotation * spin); false turns it about the
        /// fixed up axis (spin * rotation).
        /// </summary>
        bool rotationOrder = true;
        bool isSantaParticlesDisabled;

        /// <summary>
        /// Starting orientations keyed by solarObject.tag; a tag without an entry keeps the
        /// provider's default rotation.
        /// </summary>
        static Dictionary<string, Quaternion> customRotations = new Dictionary<string, Quaternion> {
            { "Saturn", Quaternion.AngleAxis(-20, Vector3.right) * Quaternion.AngleAxis(35, Vector3.forward) },
            { "Uranus", Quaternion.AngleAxis(-20, Vector3.right) * Quaternion.AngleAxis(35, Vector3.forward) },
            { "20580", Quaternion.AngleAxis(10, Vector3.right) * Quaternion.AngleAxis(-40, Vector3.forward) },
            { "25544", Quaternion.AngleAxis(335, Vector3.right) * Quaternion.AngleAxis(25, Vector3.forward) },
            { "Santa", Quaternion.AngleAxis(65, Vector3.right) * Quaternion.AngleAxis(160, Vector3.up) }
        };

        /// <summary>
        /// Tags whose spin is applied about the fixed up axis instead of the body's own.
        /// </summary>
        static Dictionary<string, bool> customRotationOrders = new Dictionary<string, bool> {
            { "20580", false },
            { "25544", false },
            { "Santa", false }
        };

        /// <summary>
        /// Tags whose spin sign is forced rather than taken from the sign of the object's spin
        /// period.
        /// </summary>
        static Dictionary<string, int> customSpinSing = new Dictionary<string, int> {
            { "20580", -1 },
            { "Santa", -1 },
        };

        /// <summary>
        /// Radius multipliers per tag; any other tag keeps 1.0.
        /// </summary>
        static Dictionary<string, float> customScaleKoef = new Dictionary<string, float> {
            { "Saturn", 0.78f },
            { "Uranus", 0.78f },
            { "20580", 0.71f },
            { "25544", 1.05f },
            { "Santa", 0.78f }
        };

		void Update()
        {
			// Called every frame until the body reports ready, so loading can spread over several
			// frames.
			if (!surfaceBody.IsReady)
            {
				surfaceBody.LoadResources();
			}
            else if (!surfaceBody.gameObject.activeSelf)
            {
				// CreateBody left the body inactive, so on the first ready frame it is switched
				// on, its transform refreshed and fade colouring enabled; the activeSelf check
				// makes this run once.
				surfaceBody.gameObject.SetActive(true);
				surfaceBody.UpdateTransformation();
				surfaceBody.EnabledFadeColor = true;
			}
			if (rotationOrder)
			{
				// Scaling by deltaTime keeps the speed independent of frame rate: at 60 fps and
				// -10 deg/s, each frame turns about -0.167 degrees.
				bodyProvider.rotation = bodyProvider.rotation * Quaternion.AngleAxis(Time.deltaTime * rotationSpeed, Vector3.up);
			}
			else
			{
				bodyProvider.rotation = Quaternion.AngleAxis(Time.deltaTime * rotationSpeed, Vector3.up) * bodyProvider.rotation;
			}

            // Runs every frame because the target child may not exist until the body prefab has
            // loaded; the flag stops further searches.
            DisableSantaParticles();
		}

		public static InterfaceSolarGameObject Create(SolarObject so, TransparentSorter sorter, int interfaceLayer, int solarLayer)
        {
			var go = new GameObject();
            var info = go.AddComponent<InterfaceSolarGameObject>();
			info.solarObject = so;
			info.bodyProvider = go.AddComponent<InterfaceBodyProvider>();
			// The light sits 20000 units along -forward.
			info.bodyProvider.lightPosition = -Vector3.forward * 20000;
            Quaternion customRotation;
            if (customRotations.TryGetValue(so.tag, out customRotation))
                info.bodyProvider.rotation = customRotation;
            bool customRotOrder;
            if (customRotationOrders.TryGetValue(so.tag, out customRotOrder))
                info.rotationOrder = customRotOrder;
            float customScale;
            if (customScaleKoef.TryGetValue(so.tag, out customScale))
                info.radiusKoef = customScale;

            int sign = 1;
            // When the tag is not in the table, TryGetValue sets sign to 0 and this branch
            // replaces it. Mathf.Sign gives -1 for a negative spin period and +1 otherwise, so a
            // period of -17.2 makes rotationSpeed +10.
            if (!customSpinSing.TryGetValue(so.tag, out sign))
            {
                sign = (int)Mathf.Sign((float)info.solarObject.baseObject.SpinPeriod(TimeManager.Instance.JD));
            }
            info.rotationSpeed *= sign;

            info.transparentSorter = sorter;
			// The sorter must be assigned first because CreateBody passes it to the body's Init.
			info.surfaceBody = LoadSurface(info);
            // The body renders on the solar layer while the item and label use the interface
            // layer.
            info.surfaceBody.gameObject.SetLayerRecursively(solarLayer);
			info.transform.localPosition = Vector3.zero;
			info.name = so.tag;
			info.gameObject.layer = interfaceLayer;
			// The label is a DockLabel prefab placed at the item's origin on the same layer and
			// coloured through the style table.
			info.label = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/DockLabel"))).GetComponent<SpriteText>();
			info.label.Text = so.Title;
			info.label.transform.parent = info.transform;
			info.label.transform.localPosition = Vector3.zero;
			info.label.gameObject.layer = info.gameObject.layer;
            UIUtils.ColorizeRecursively(info.label.transform, Styles.Instance.ColorByKey);
            return info;
        }

        private void DisableSantaParticles()
        {
            if (solarObject.tag == "Santa" && !isSantaParticlesDisabled)
            {
                // Returns when the child is not found yet, so the next Update tries again.
                Transform santaSpot = Utils.FindChildRecursively(surfaceBody.transform, "tw_santa_mid");
                if (santaSpot == null)
                {
                    return;
                }

                // The SantaSurface component is looked up two levels above the found child.
                SantaSurface ss = santaSpot.parent.parent.GetComponent<SantaSurface>();
                if (ss == null)
                {
                    return;
                }

                ss.particlesEnabled = false;
                isSantaParticlesDisabled = true;
            }
        }

		public override void OnLayout ()
		{
			// The radius leaves 10 scaled pixels of margin: size.x 100, PixelScale 1 and
			// radiusKoef 0.78 give (100 - 10) / 2 * 0.78 = 35.1.
			bodyProvider.radius = (size.x - 10 * Utils.PixelScale()) / 2 * radiusKoef;
            // Items in the parent named "Horizontal" keep the body centred; in any other parent
            // the body rises by up to 5 scaled pixels as the item becomes selected.
            if (transform.parent.name == "Horizontal")
            {
                surfaceBody.transform.localPosition = Vector3.zero;
                label.BorderMin.y = -11;
            }
            else
            {
                surfaceBody.transform.localPosition = Vector3.up * (selected * 5*Utils.PixelScale());
                label.BorderMin.y = -2;
            }

            if (surfaceBody.IsReady && surfaceBody.gameObject.activeSelf)
            {
                surfaceBody.opacity = 1;
                // lightColorComponent and finalAlpha from the dock item set the body's fade
                // colour.
                Color lightColor = new Color(lightColorComponent, lightColorComponent, lightColorComponent, finalAlpha);
                surfaceBody.UpdateFadeColor(lightColor);
                // The label alpha rises by 2 per second but never above selected, so it snaps down
                // at once when selection drops.
                label.alpha = Mathf.Min(selected, label.alpha + Time.deltaTime / 0.5f);
            }
            else
            {
                // The label stays hidden while the body is not yet visible.
                label.alpha = 0f;
            }
		}

        private static BaseBody LoadSurface(InterfaceSolarGameObject pi)
        {
            // Non-selectable objects get no body.
            if (!pi.solarObject.IsSelectable)
                return null;
            // The tag is tried as a prefab name first. Earth and Sun fall back to low variants
            // without SupportHIEarth, and any tag starting with "67P" uses CometWithPrefab.
            string t = pi.solarObject.tag;
            if (t == "Earth" && !FeatureAvailability.SupportHIEarth)
                t = "EarthLow";
            if (t == "Sun" && !FeatureAvailability.SupportHIEarth)
                t = "SunLow";
            if (t.StartsWith("67P"))
                t = "CometWithPrefab";

            // If no prefab matches the tag, a generic prefab is chosen by object type.
            BaseBody b = CreateBody<SolarBody>(t, pi);
            if (b != null) return b;
            switch (pi.solarObject.type)
            {
                case SkyObjectType.Dwarf:
                    return CreateBody<SolarBody>("Dwarf", pi);
                case SkyObjectType.Asteroid:
                    return CreateBody<SolarBody>("Asteroid", pi);
                case SkyObjectType.Comet:
                    return CreateBody<SolarBody>("Comet", pi);
                case SkyObjectType.Mission:
                    return CreateBody<SolarBody>(pi.solarObject.IsStationaryMission ? "LandingMission" : "Mission", pi);
                case SkyObjectType.Satellite:
                    return CreateBody<SolarBody>("Mission", pi);
                default:
                    // Types with no case of their own choose between two planet prefabs by model
                    // type.
                    if (pi.solarObject.ObjectModelType == ModelType.Simple)
                        return CreateBody<SolarBody>("PlanetBody", pi);
                    else
                        return CreateBody<SolarBody>("PlanetHardBody", pi);
            }
        }

        private static BaseBody CreateBody<T>(string name, InterfaceSolarGameObject pi) where T : BaseBody
        {
            // Prefabs load from Resources under Prefabs/Solar/. A missing prefab returns null,
            // which is how LoadSurface falls back to the generic names.
            GameObject prefab = Resources.Load("Prefabs/Solar/" + name) as GameObject;
            if (prefab == null)
            {
                return null;
            }
            BaseBody body = GameObject.Instantiate(prefab).GetComponent<T>();
            body.transform.parent = pi.gameObject.transform;
            body.Init(pi.solarObject, pi.bodyProvider, pi.transparentSorter);
            // The body starts inactive and transparent; Update activates it once ready and
            // OnLayout sets opacity to 1.
            body.gameObject.SetActive(false);
            body.opacity = 0;
            return body;
        }
    }
}
