/*
 * Keeps shared static state for the fly-to-object info animation and turns it into an opacity for
 * each drawn object. AnimationAlpha picks the fade for the object's kind, then
 * CommonAnimationAlpha fades the selected object in with FlyProgress and the previous one out with
 * its complement.
 */
using static System.Math;
using UnityEngine;

namespace Evrerel.Sky
{

    /// <summary>
    /// This class holds the state of the exploration animation
    /// </summary>
    public static class InfoState
    {
        public static bool isInfoMode;

        public static SkyObject skyObject;
        public static SkyObject prevSkyObject;

        public static float FlyProgress;
        public static bool IsAnimating;

        public static double InfoScreenGap
        {
            get
            {
                // Longer screen side over shorter, times 1.5: 1920x1080 gives about 2.67, and a
                // square screen gives 1.5.
                return 1.5 * Max(Screen.width, Screen.height) / Min(Screen.width, Screen.height);
            }
        }

        public static float infoFade = 1f;
        public static float solarInfoFade = 1f;

        private static float CommonAnimationAlpha(SkyObject obj, float objInfoFade)
        {
            // Outside info mode the selected object stays fully opaque, while the previous one and
            // all others use their kind's fade.
            if (skyObject == obj)
                return isInfoMode ? FlyProgress : 1f;
            if (prevSkyObject == obj)
                return isInfoMode ? 1f - FlyProgress : objInfoFade;
            return objInfoFade;
        }

        public static float AnimationAlpha(SkyObject obj)
        {
            // The fade for this object's type, kept local so the shared static is not changed
            // between objects drawn in the same frame.
            float objInfoFade = infoFade;

            if (obj is SolarObject)
                objInfoFade = BaseSurface.infoFade;
            if (obj is Star)
                objInfoFade = StarMesh.infoFade;

            if (obj.type == SkyObjectType.Mission)
            {
                float res = 0f;
                var mission = obj as SolarObject;
                var skyObjectS = skyObject as SolarObject;
                var prevSkyObjectS = prevSkyObject as SolarObject;
                // A mission takes the highest alpha of itself and of its parent body at the
                // current JD, whether that body is selected or previous, so it fades along with
                // its parent.
                if ((skyObjectS != null) &&
                    (skyObjectS.baseObject == mission.baseObject.Parent(TimeManager.Instance.JD)))
                    res = CommonAnimationAlpha(skyObjectS, objInfoFade);
                if ((prevSkyObjectS != null) &&
                    (prevSkyObjectS.baseObject == mission.baseObject.Parent(TimeManager.Instance.JD)))
                    res = Mathf.Max(res, CommonAnimationAlpha(prevSkyObjectS, objInfoFade));
                return Mathf.Max(res,
                    CommonAnimationAlpha(mission, objInfoFade));
            }

            return CommonAnimationAlpha(obj, objInfoFade);
        }
    }
}
