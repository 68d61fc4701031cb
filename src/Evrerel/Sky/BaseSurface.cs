/*
 * Common base for the sky surfaces. Init stores the body and calls ConfigureLoader. Launch pairs
 * OnEnableSurface with Show, or OnDisableSurface with Hide, and Show and Hide report through
 * VisibilityChangeFinished, with OnHideDone deactivating the object. Shader keywords build up in
 * two lists that UpdateMaterial applies to the renderer's shared material, and each Update pushes
 * the stored mvp1 matrix through UpdateTransformation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Sky
{
    public class BaseSurface : MonoBehaviour
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        public BaseBody baseBody;
        protected Matrix4x4 mvp1 = Matrix4x4.identity;
		public SolarObject solarObject {
			get { return baseBody.solarObject; }
		}

        protected List<string> keywordsOn = new List<string>();
        protected List<string> keywordsOff = new List<string>();

        /// <summary>
        /// A keyword moves only when its state changes, so each keyword sits in at most one list,
        /// at most once. DisableKeyword on a keyword that was never enabled does nothing, so that
        /// keyword is never added to keywordsOff.
        /// </summary>
        protected void EnableKeyword(string keyword)
        {
            if (!keywordsOn.Contains(keyword))
            {
                keywordsOn.Add(keyword);
                keywordsOff.Remove(keyword);
            }
        }

        protected void DisableKeyword(string keyword)
        {
            if (keywordsOn.Contains(keyword))
            {
                keywordsOff.Add(keyword);
                keywordsOn.Remove(keyword);
            }
        }

        public static double MagicMissionDistance = 7.0;
        public static float infoFade = 1.0f;
        #region Interface

        public Color mainColor;
        float _opacity;
        public float opacity { set { _opacity = value; } get { return _opacity; } }

        public System.Action VisibilityChangeFinished;

        public virtual void Init(BaseBody baseBody)
        {
            // baseBody is set before ConfigureLoader runs, so subclass overrides of
            // ConfigureLoader can read it.
            this.baseBody = baseBody;
            ConfigureLoader();
        }

        public void Launch(bool open)
        {
            if (open)
            {
                OnEnableSurface();
                Show();
            }
            else
            {
                OnDisableSurface();
                Hide();
            }
        }

        /// <summary>
        /// The default Show and Hide finish at once; subclasses that animate call OnShowDone or
        /// OnHideDone when their animation ends.
        /// </summary>
        protected virtual void Show()
        {
            gameObject.SetActive(true);
            OnShowDone();
        }

        protected virtual void Hide()
        {
            OnHideDone();
        }

        protected void OnShowDone()
        {
            if (VisibilityChangeFinished != null)
                VisibilityChangeFinished();
        }

        protected void OnHideDone()
        {
            // The object is deactivated before listeners are notified, so they already see it
            // inactive.
            gameObject.SetActive(false);
            if (VisibilityChangeFinished != null)
                VisibilityChangeFinished();
        }

        protected virtual void UpdateMaterial()
        {
            Helper.SetKeywords(meshRenderer.sharedMaterial, keywordsOn, keywordsOff);
        }

        protected virtual void ConfigureLoader()
        {
        }

        public virtual void LoadResources()
        {
        }

        public virtual void UnloadResources()
        {
        }

        protected virtual void Update()
        {
            UpdateTransformation();
        }

        public virtual void UpdateTransformation(Matrix4x4 mvp1)
        {
            // The matrix is stored first, so the protected overload, or a subclass override of it,
            // sees the new value.
            this.mvp1 = mvp1;
            UpdateTransformation();
        }

        protected virtual void UpdateTransformation()
        {
            meshRenderer.material.SetMatrix("mvp1", mvp1);
        }

        public virtual bool EnabledFadeColor
        {
            set
            {
                if (value)
                {
                    EnableKeyword("COLOR_POST_EFFECT_ON");
                }
                else
                {
                    DisableKeyword("COLOR_POST_EFFECT_ON");
                }
            }

            get
            {
                return keywordsOn.Contains("COLOR_POST_EFFECT_ON");
            }
        }

        public virtual void UpdateFadeColor(Color color)
        {
            meshRenderer.material.SetColor("_FadeColor", color);
        }

        public virtual void OnEnableSurface() { }
        public virtual void OnDisableSurface() { }

        /// <summary>
        /// Stays false unless a subclass sets it or overrides the getter.
        /// </summary>
        public virtual bool IsReady { get; protected set; }
        #endregion
    }
}
