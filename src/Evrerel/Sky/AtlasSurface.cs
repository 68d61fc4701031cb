/*
 * Draws the names of the current atlas's features as one combined text mesh on a body. Init builds
 * one mesh per feature. Each UpdateTransformation call picks which of those meshes to show, puts
 * an empty mesh in the other slots, and combines all slots into the mesh filter's mesh. Show and
 * Hide fade the alpha through an AnimatedFloat that Update advances, and the material reads that
 * alpha on the next transformation update. A font texture rebuild only sets a flag, and the UVs
 * are regenerated on the following transformation update.
 */
using UnityEngine;
using Evrerel.Sky.Atlas;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class AtlasSurface : BaseSurface
	{
        public Font font;
		public int fontSize;
        private CombineInstance[] combineMeshes;
        private Mesh[] poiMeshes;
		private Mesh emptyMesh;
        private FeatureData[] fdata;
        /// <summary>
        /// Set on every enable and whenever this surface's font texture is rebuilt; UpdateUVS
        /// clears it.
        /// </summary>
        private bool shouldUpdateUV = false;

        public float alpha = 0.0f;
        public string POIName = string.Empty;

        AnimatedFloat showAlpha = new AnimatedFloat();
        public float animationTime = 1f;

        /// <summary>
        /// The feature data, feature meshes and combine slots share one index per feature, sized by
        /// the atlas's feature count at this point; later loops use fdata.Length, so all of them
        /// stay aligned only with the atlas read here.
        /// </summary>
        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            PlanetAtlas atlas = AtlasProvider.Instance.CurrentAtlas;
            var count = atlas.FeatureDataCount;
            poiMeshes = new Mesh[count];
            fdata = new FeatureData[count];
            emptyMesh = new Mesh();
            combineMeshes = new CombineInstance[count];

            for (int i = 0; i < count; i++)
            {
                fdata[i] = atlas.GetFeatureDataByIndex(i);
                poiMeshes[i] = POIMeshBuilder.Instance.MakeMesh(fdata[i], font, fontSize);
            }
        }

		void Awake()
		{
            meshFilter = GetComponent<MeshFilter>();
		}

        void OnEnable()
        {
            // The flag is set on every enable so the UVs are regenerated once, because rebuilds
            // that happened while the surface was disabled were not seen.
            Font.textureRebuilt += MarkUVForRebuild;
            shouldUpdateUV = true;
        }

        void OnDisable()
        {
            Font.textureRebuilt -= MarkUVForRebuild;
        }

        void MarkUVForRebuild(Font rebuiltFont)
        {
            if (font == rebuiltFont)
            {
                shouldUpdateUV = true;
            }
        }

        void UpdateUVS()
        {
            shouldUpdateUV = false;
            for (int i = 0; i < fdata.Length; i++)
            {
                POIMeshBuilder.Instance.UpdateTextMeshUV(ref poiMeshes[i], fdata[i].name, font, fontSize);
            }
        }

		/// <summary>
		/// Finishes at once if the object is already active and no animation is running. Otherwise
		/// it activates the object, starts an alpha animation toward 1 from the current alpha, and
		/// reports completion when that animation finishes.
		/// </summary>
		protected override void Show()
		{
			if (gameObject.activeSelf && !showAlpha.Processing)
				OnShowDone();
			else
			{
				gameObject.SetActive(true);
				showAlpha.StartAnimation(1.0f, alpha, Curve.NonLinear, animationTime);
				showAlpha.OnFinish = OnShowDone;
			}
		}

		/// <summary>
		/// OnHideDone deactivates the object, either right away or when the fade to 0 finishes.
		/// </summary>
		protected override void Hide()
		{
			if (!gameObject.activeSelf && !showAlpha.Processing)
				OnHideDone();
			else
			{
				showAlpha.StartAnimation(0.0f, alpha, Curve.NonLinear, animationTime);
				showAlpha.OnFinish = OnHideDone;
			}
		}

        /// <summary>
        /// This does not call the base Update, so UpdateTransformation runs only when the public
        /// UpdateTransformation(Matrix4x4) is called.
        /// </summary>
        protected override void Update()
        {
            alpha = showAlpha.Update(Time.deltaTime);
        }

        protected override void UpdateTransformation()
        {
			// Inactive surfaces return before the UV rebuild, so a pending flag waits until the
			// next call made while the surface is active.
			if (!gameObject.activeInHierarchy)
				return;

			base.UpdateTransformation();

            if (shouldUpdateUV)
            {
                UpdateUVS();
            }

			float dmul = 0.5f;
            Vector3 origin = transform.position;

			// mul compares the body's pixel size with twice the larger screen dimension; for
			// example, PixelSize 800 on a 1920x1080 screen gives 800 / 3840 ≈ 0.21.
			float mul = this.baseBody.bodyObject.PixelSize / ((float)Mathf.Max(Screen.width, Screen.height) * 2);
			
			meshRenderer.material.SetFloat("PSS", mul);
			meshRenderer.material.SetFloat("_Alpha", alpha);
			meshRenderer.material.SetColor("_Color", mainColor);

            for (int i = 0; i < fdata.Length; i++)
			{
				var f = fdata[i];
				// Kind-0 features whose names start with "Scene" are never drawn; their combine
				// slot holds the empty mesh.
				if (f.kind == 0 && f.name.StartsWith("Scene"))
				{
					combineMeshes[i].mesh = emptyMesh;
					continue;
				}
				
                Vector3 pos = transform.TransformPoint(f.loc);
                Vector3 toObj = (pos - origin).normalized;
                Vector3 toPOI = ((Vector3)((Vector3D)pos - SkyCoreBase.Viewer.Position)).normalized;

                Vector3 viewerForward = (Vector3)SkyCoreBase.Viewer.Forward;
                Vector3 originFromViewer = ((Vector3)((Vector3D)origin - SkyCoreBase.Viewer.Position)).normalized;

				// Both tests need a dot product of at least 0.5, which is within 60 degrees. The
				// feature must lie near the viewer's forward direction, and its direction from the
				// body's origin must point toward the viewer, so it is on the facing side.
				float angleOut1 = Vector3.Dot(viewerForward, toPOI);
				float angleOut2 = Vector3.Dot(-originFromViewer, toObj);
				bool shouldShow = angleOut1 >= dmul && angleOut2 >= dmul;

                // Below 2, the angle tests are ignored and only the size range decides.
                if (mul < 2.0f)
                    shouldShow = true;

                float poiSize = f.drawSize * mul;

                float g2 = 0.1f;
                float g3 = 1.7f;
                // poiSize must stay between 0.1 and 1.7. With mul 0.21, drawSize 2 gives 0.42 and
                // is shown, while drawSize 10 gives 2.1 and is hidden.
                if (poiSize < g2 || poiSize > g3)
                    shouldShow = false;

                if (shouldShow)
                {
                    // Shown meshes use the identity matrix, so their vertices keep the feature
                    // mesh's own coordinates in the combined mesh.
                    combineMeshes[i].transform = Matrix4x4.identity;
					combineMeshes[i].mesh = poiMeshes[i];
                }
                else
                {
                    combineMeshes[i].mesh = emptyMesh;
                }
            }
            // Every slot is assigned in the loop above, so the combined mesh is rebuilt from all
            // features on each call.
            meshFilter.mesh.CombineMeshes(combineMeshes);
        }

		public override bool IsReady { get { return true; } }
	}
}
