/*
 * Loads and shades a prefab model for a mission or satellite object. ModelTag picks the model name
 * from a static override, the objects database or a fallback. ConfigureLoader turns that name into
 * the prefab loader's source path. Per frame, UpdateMaterial feeds the light direction, a sunrise
 * and sunset shadow blend and keywords into all child materials. UpdateTransformation applies a
 * database base rotation when the database holds one for this satellite.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class MissionSurface : PrefabSurface
    {
        private SatelliteObject _satelliteDBObject;
        /// <summary>
        /// Looks up the database record only for satellite-type objects and caches it. A null
        /// result is looked up again on the next access.
        /// </summary>
        SatelliteObject SatelliteDBObject
        {
            get
            {
                if(_satelliteDBObject == null &&
                    solarObject.type == SkyObjectType.Satellite)
                {
                    _satelliteDBObject = ObjectsDB.GetSatellite((solarObject as SatelliteSolarObject).id);
                }
                return _satelliteDBObject;
            }
        }

        protected string ModelTag
        {
            get
            {
                var missionObject = solarObject as MissionSolarObject;
                // A static ModelTagFunction, when set, decides the tag for every instance.
                if (ModelTagFunction != null)
                {
                    return ModelTagFunction(missionObject);
                }
                else
                {
                    string missionModelTag;
                    if (!(solarObject is SatelliteSolarObject))
                    {
                        // Non-satellites use the database tag for the orbit valid at the current
                        // JD. When that tag is empty, the object's own tag is used.
                        missionModelTag = ObjectsDB.MissionModelTag(missionObject.id, missionObject.baseObject.OrbitByJD(TimeManager.Instance.JD));
                        if (string.IsNullOrEmpty(missionModelTag))
                        {
                            missionModelTag = missionObject.tag;
                        }
                    }
                    else
                    {
                        // Satellites use the database model tag, or "Default" when there is none.
                        missionModelTag = (SatelliteDBObject != null ? SatelliteDBObject.modelTag : null);
                        if(string.IsNullOrEmpty(missionModelTag))
                        {
                            missionModelTag = "Default";
                        }
                    }
                    return missionModelTag;
                }
            }
        }

        #region extensibility

        public delegate string ModelTagDelegate(MissionSolarObject obj);
        public static ModelTagDelegate ModelTagFunction;

        protected override void ConfigureLoader()
        {
            prefabLoader.LoadingComplete = LoadingComplete;

            var modelPathPrefix = PathManager.MissionSurfacePathPrefix(solarObject);
            ResourceSourceType sourceType = PathManager.UseStreamingAssets ? ResourceSourceType.StreamingAssets : ResourceSourceType.Resources;

            string missionModelTag = ModelTag;

            if (!(solarObject is SatelliteSolarObject))
            {
                // Appends the tag to the prefix and the loader's existing sourcePath.
                prefabLoader.sourcePath = Path.Combine(modelPathPrefix, Path.Combine(prefabLoader.sourcePath, missionModelTag));

                // For the "Santa" tag, the "Missions" path segment is replaced with "Santa".
                if (missionModelTag == "Santa")
                    prefabLoader.sourcePath = prefabLoader.sourcePath.Replace("Missions", "Santa");
            }
            else
            {
                prefabLoader.sourcePath = string.Empty;
                // Because sourcePath was just emptied, Path.Combine reduces to prefix plus the tag
                // and '_', e.g. "Default_". The LOD is taken from the body.
                prefabLoader.sourcePath = Path.Combine(modelPathPrefix, Path.Combine(prefabLoader.sourcePath, missionModelTag + '_'));
                prefabLoader.NeededLOD = baseBody.LODNumber;
            }

            prefabLoader.sourceType = sourceType;
        }

        #endregion

        public Vector2 shadowIntensityOnDarkSide = new Vector2(0.5f, 0.5f);
        public Vector2 shadowIntensityOnLightSide = new Vector2(0.2f, 0.8f);

        protected override void UpdateMaterial()
        {
            Vector3D solarObjectPosition = baseBody.bodyObject.Position;
            // The light direction is converted to this transform's local space before it is sent
            // to the materials.
            var inverseLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);

            transform.UpdateMaterialRecursively((x) =>
            {
                x.SetVector("_LightDir", inverseLight);
            });

            Color c = mainColor;
            //apply fading
            c.a = c.a * opacity * solarObject.ExternalAlpha;
            UpdateColors(c);

            //calc angle to allow beautiful closeup sunset and sunrise
            var vSat = (solarObjectPosition - solarObject.baseObject.Parent(TimeManager.Instance.JD).GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)).normalized;
            var dot = Vector3D.Dot(baseBody.bodyObject.LightDirection, vSat);

            // The lerp factor is clamp01(0.5 + dot). A dot of 0 gives (0.35, 0.65). A dot of 0.5
            // or more gives the light-side value, and -0.5 or less gives the dark-side value.
            var shadow = Vector2.Lerp(shadowIntensityOnDarkSide, shadowIntensityOnLightSide, (float)MathEx.clamp01(0.5 + dot));

            transform.UpdateMaterialRecursively((x) =>
            {
                x.SetVector("_ShadowIntensity", shadow);
            });

            transform.UpdateMaterialRecursively((x) =>
            {
                Helper.SetKeywords(x, keywordsOn, keywordsOff);
            });
        }

        protected override void UpdateTransformation()
        {
            // Если известна доо, более точно выставим ориентацию
            if (SatelliteDBObject != null)
            {
                QuaternionD q = SatelliteDBObject.baseRotation;
                transform.localRotation = q;
            }

            // The database rotation is set before the base update runs.
            base.UpdateTransformation();
        }

        protected override void UpdateColors(Color color) { }

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);

            // Once loading completes, the "Santa" tag also gets a SantaSurface component.
            if (ModelTag == "Santa")
            {
                gameObject.AddComponent<SantaSurface>();
            }
        }
    }
}
