/*
 * Draws the star field as batched quad meshes and keeps the two most recently selected stars out
 * of them; those are shown by StarGameObject instances instead. Start caches each buffer's
 * vertices and uv2, with four vertices per star. Update shifts the meshes against the viewer's
 * zero point, refreshes both selected objects and rescales stars by viewer distance.
 * UpdateSelectedStar recycles the two objects and edits uv2 corners.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class SolarWalkStarsScript : StarsScript
	{
		public StarGameObject   selectedStar;
		public StarGameObject   prevSelectedStar;
		private Vector3[][]     vertices;
		private Vector2[][]     uv2s;
		
		public GameObject       starMeshObjects;

		/// <summary>
		/// -1 means no buffer was touched. UpdateSelectedStar resets both values before each
		/// selection change.
		/// </summary>
		private int unhideBuffer = -1, unhideIndex;
		private int hideBuffer = -1, hideIndex;

		private Vector2 [] unhideUV2;
		private Vector2 [] hideUV2;
	    
	    /// <summary>
	    /// Corner offsets for a star's four vertices. UnhideStar scales them by size, and zeroing
	    /// them collapses the quad.
	    /// </summary>
	    private Vector2[] normalsTemplate = new Vector2[] {
		    new Vector3(-1, -1),
		    new Vector3(-1,  1),
		    new Vector3( 1, -1),
		    new Vector3( 1,  1)
	    };


	    protected override void Start()
	    {
		    base.Start();
		    
		    vertices = new Vector3[stars.Length][];
		    uv2s     = new  Vector2[stars.Length][];
		    
		    for ( var i = 0; i != stars.Length; i++)  {
			    // Mesh.uv2 returns a copy, so these cached arrays keep the values present at
			    // Start.
			    vertices[i]  = starMeshes[i].vertices;
			    uv2s[i]      = starMeshes[i].uv2;
		    }
		    
		    SetStarParameters(1,0);

		    selectedStar.Init(null);
		    prevSelectedStar.Init(null);
	    }

	    protected override void Update()
	    {
		    var viewer = SkyCore.Viewer;

		    // Offsetting the mesh parent by minus the zero point keeps the stars aligned with
		    // objects placed relative to that origin.
		    starMeshObjects.transform.localPosition = -(Vector3)viewer.ZeroPoint; 
		    
			selectedStar.UpdateVisibility ();
			prevSelectedStar.UpdateVisibility();

		    var starsshift = (viewer.Position + viewer.ZeroPoint).magnitude;
		    var starsHA = 704431.9762988542 / starsshift / viewer.UniversalTan;
		    // At a starsHA of 0.0002 the factor is 1. A starsHA of 0.4 gives (0.8−0.4)/0.7998 ≈
		    // 0.5, so scale ≈ 0.75. At 0.8 or above the factor clamps to 0 (scale 0.5). Below
		    // 0.0002 the square-root branch applies: 0.00005 gives 2 (scale 1.5), capped at 3
		    // (scale 2).
		    var scaleXY = MathEx.clamp(starsHA > 0.0002 ? (0.8 - starsHA) / (0.8 - 0.0002) : System.Math.Sqrt(0.0002 / starsHA), 0, 3);
		    var scale = (float)(0.5 + 0.5 * scaleXY);

		    SetStarParameters(scale, 0);

		    BaseUpdate();
	    }

	    protected override void SetAdditionalParams(StarMesh who)
	    {
		    who.meshRenderer.material.SetVector("_CameraPos",
			    (Vector3)(SkyCore.Viewer.Position + SkyCore.Viewer.ZeroPoint));
	    }

	    public Vector3 GetStarPosition(int buffer, int index)
	    {
		    // Each star owns four consecutive vertices, so index 5 reads vertex 20.
		    return vertices[buffer][index << 2];
	    }

	    public float GetStarSize(int buffer, int index)
	    {
		    return uv2s[buffer][(index << 2) + 2].x;
	    }

	    public float GetStarRadius(int buffer, int index)
	    {
		    // Buffers other than 0 and 1 ignore index and return scale times Alpha. The first two
		    // use the star's own size, passed through FirstShaderRadius once it exceeds MinRadius.
		    var baseRadiusScale = stars[buffer].scale;
		    var progressRadiusScale = baseRadiusScale * stars[buffer].Alpha;

		    var rad = progressRadiusScale;
		    
		    if (buffer == 0 || buffer == 1)
		    {
			    rad = GetStarSize(buffer, index) * baseRadiusScale;

			    if (rad > MinRadius)
				    rad = FirstShaderRadius(rad);
		    }

		    return rad;
	    }
	    
	    
	    /// <summary>
	    /// Restores the star's corners in a uv2 copy with half-extent MagnitudeIndex / 4, so 6
	    /// gives ±1.5. UpdateSelectedStar writes the copy back.
	    /// </summary>
	    private void UnhideStar(Star star)
	    {
		    GetStarBufferAndIndex(star.id, out unhideBuffer, out unhideIndex);
		    Debug.Log("UnHide star " + star.Title + ", id = " + star.id + ", unhideBuffer = " + unhideBuffer + ", unhideIndex = " + unhideIndex);
		    
		    unhideUV2   = starMeshes[unhideBuffer].uv2;

		    var val = star.MagnitudeIndex / 2f;
		    val = val / 2;
		    for (var i = 0; i < 4; i++)
			    unhideUV2[(unhideIndex << 2) + i] = normalsTemplate[i] * val;
	    }

	    /// <summary>
	    /// Zeroes the four corners so the quad collapses. If the buffer matches the unhidden one,
	    /// it edits that same array, so a single write-back carries both changes.
	    /// </summary>
	    private void HideStar(Star star)
	    {
		    GetStarBufferAndIndex(star.id, out hideBuffer, out hideIndex);
		    Debug.Log("Hide star " + star.Title  + ", id = " + star.id + ", hideBuffer = " + hideBuffer + ", hideIndex = " + hideIndex);

		    if (hideBuffer == unhideBuffer)
			    hideUV2 = unhideUV2;
		    else
			    hideUV2   = starMeshes[hideBuffer].uv2;

		    for (var i = 0; i < 4; i++)
			    hideUV2[(hideIndex << 2) + i] = Vector2.zero;

	    }


	    /// <summary>
	    /// Call this when the origin moves. It rebuilds both stars' positions from realPosition.
	    /// </summary>
	    public void UpdateStarsPositions(Vector3D zero)
	    {
		    if (prevSelectedStar != null && prevSelectedStar.star != null) 
			    prevSelectedStar.star.position = prevSelectedStar.star.realPosition - zero;
		    if (selectedStar != null && selectedStar.star != null) 
			    selectedStar.star.position = selectedStar.star.realPosition - zero;
	    }



	    public void UpdateSelectedStar(Star star)
	    {
		    unhideBuffer = -1;
		    hideBuffer = -1;
		    unhideUV2 = null;
		    hideUV2 = null;
			// With A selected and B previous, choosing C unhides B, makes A's object the previous
			// one, reuses B's object for C and hides C.
			if (selectedStar == null || selectedStar.star != star)
			{
				if (prevSelectedStar != null && prevSelectedStar.star != null)
				{
					UnhideStar (prevSelectedStar.star);
				}

				var swap = prevSelectedStar;
				prevSelectedStar = selectedStar;
				selectedStar = swap;
				
				selectedStar.Init (star);

				if (star != null)
					HideStar (selectedStar.star);
				
				
				// Edits take effect only when the copies are assigned back. The hide array is
				// skipped when it is the same buffer's array.
				if (unhideUV2 != null) {
					
					if (unhideBuffer == -1)
					{
						Debug.Log("UnhideBuffer -1");
					}
					
					starMeshes [unhideBuffer].uv2 = unhideUV2;
				}
				
				if (hideUV2 != null && hideBuffer != unhideBuffer) {
					
					if (hideBuffer == -1)
					{
						Debug.Log("HideBuffer -1");
					}
					
					starMeshes [hideBuffer].uv2 = hideUV2;
				}
					

	    	}
		}

		private void GetStarBufferAndIndex(int id, out int buffer, out int index)
		{
			var bufferAndIndex = bufferMap[id];
			// The upper bits give the buffer and the low 14 bits the index, so 16390 gives buffer
			// 1, index 6.
			buffer = bufferAndIndex >> 14;
			index = bufferAndIndex - (buffer << 14);
		}
	}
}
