/*
 * Builds a static mesh of N quads once, where each vertex holds random orbit parameters instead of
 * a position, and then each frame passes the belt's current size, camera position, time and fade
 * to two materials that place and move the particles. Awake expresses the belt's radii as
 * fractions of the gap between two reference orbits. Start looks up the two named solar objects.
 * Update rescales those fractions by the objects' current orbit multipliers, so it needs Start to
 * have run. The mesh is generated only when the object has no MeshFilter yet.
 */
using System;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;
public class Belt : MonoBehaviour
{
	/// <summary>
	/// Scale factor applied to every orbital distance before it is passed to the materials or used
	/// for mesh bounds.
	/// </summary>
	const double auScale = 23481.065876628472;

	/// <summary>
	/// Number of particles; each one takes four vertices and six indices, so 2000 gives 8000
	/// vertices.
	/// </summary>
	public int N = 2000;
	/// <summary>
	/// Inner and outer belt radius, in the same units as smallRadius and bigRadius.
	/// </summary>
	public double MinRadius = 2.5;
	public double MaxRadius = 3.6;
	public double yVariance = 0.3;
	/// <summary>
	/// Tags that Start looks up to find the two reference objects whose orbits scale the belt.
	/// </summary>
	public string smallName = "Mars";
	public string bigName = "Jupiter";
	public double smallRadius = 1.523679;
	public double bigRadius = 5.204267;
	protected MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	Material pointMaterial;
	Material stoneMaterial;
	Evrerel.Sky.BaseSolarObject smallBase;
	Evrerel.Sky.BaseSolarObject bigBase;
	/// <summary>
	/// minRelative and maxRelative are where MinRadius and MaxRadius sit between the two orbits;
	/// with the defaults, (2.5 - 1.523679) / 3.680588 ≈ 0.265 and the outer one ≈ 0.564.
	/// </summary>
	double MeanRadius;
	double minRelative;
	double maxRelative;

	void Awake()
	{
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		// The renderer needs at least two materials: index 0 gets the point parameters and index 1
		// the stone parameters.
		pointMaterial = meshRenderer.materials[0];
		stoneMaterial = meshRenderer.materials[1];
		MeanRadius = (MaxRadius + MinRadius) / 2;
		minRelative = (MinRadius - smallRadius) / (bigRadius - smallRadius);
		maxRelative = (MaxRadius - smallRadius) / (bigRadius - smallRadius);
		meshFilter = gameObject.GetComponent<MeshFilter>();
		// An existing MeshFilter keeps its mesh; the belt is generated only when none exists.
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.mesh = new Mesh();
			// Seeded from the tick count, so each run produces a different belt.
			NormalRandom nr = new NormalRandom(Environment.TickCount);
			Vector2[] uv = {new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1)};
			Vector3[] vertices = new Vector3[4 * N];
			Vector3[] normals = new Vector3[4 * N];
			Vector4[] tangents = new Vector4[4 * N];
			Color[] colors = new Color[4 * N];
			int[] indices = new int[6 * N];

			for (int i = 0; i != N; i++)
			{
				// The vertex stores shader inputs rather than a point in space: x is the orbital
				// angle, and y and z are two normal samples.
				float phi = UnityEngine.Random.Range(0, Mathf.PI * 2);
				double y = nr.Next(1);
				// y*y is clamped to at most 0.9, so the square-root factor never drops below about
				// 0.316.
				double x = nr.Next(1) * Math.Sqrt(1 - MathEx.clamp(y * y, 0, 0.9));
				Vector3 pos = new Vector3(phi, (float)y, (float)x);
				for (int j = 0; j != 4; j++)
					vertices[i * 4 + j] = pos;

				// With the defaults, MeanRadius is 3.05 and the half-width is 0.55, so y = 1 maps
				// to 3.6.
				double radius = MeanRadius + y * (MaxRadius - MinRadius) / 2;
				double pow = Math.Pow(radius, 1.5);
				// Angular speed 2π / r^1.5, following Kepler's third law; r = 3.05 gives about
				// 1.18.
				float bigw = (float)(2 * Mathf.PI / pow);
				// Starting angle equals the motion over a random time between -100 and 100 units.
				float ta = bigw * UnityEngine.Random.Range(-100f, 100f);
				float color = UnityEngine.Random.Range(0f, 1f);
				// The normals carry per-particle data: a random colour seed, the angular speed and
				// the phase.
				normals[i * 4 + 0] = new Vector4(color, bigw, ta);
				normals[i * 4 + 1] = new Vector4(color, bigw, ta);
				normals[i * 4 + 2] = new Vector4(color, bigw, ta);
				normals[i * 4 + 3] = new Vector4(color, bigw, ta);

				Vector3 red = new Vector3(1, 0.7f, 0.7f);
				Vector3 green = new Vector3(0.9f, 1, 0.9f);
				Vector3 blue = new Vector3(0.7f, 0.9f, 1);
				// cc in [0,2] picks a blend: below 1 it mixes the reddish and greenish tints,
				// above 1 (after subtracting 1) the greenish and bluish ones.
				float cc = UnityEngine.Random.Range(0.0f, 2.0f);
				if (cc > 1)
				{
					cc -= 1;
					red = green;
					green = blue;
				}

				Vector3 tempColor = red * (1 - cc) + green * cc;
				Color colour = new Color(tempColor.x, tempColor.y, tempColor.z, 1);
				for (int j = 0; j != 4; j++)
					colors[i * 4 + j] = colour;
				// size 0..3 selects a quadrant of the unit square for tangent z and w; size 2 maps
				// corner (0,0) to (0.5,0) and (1,1) to (1,0.5).
				int size = UnityEngine.Random.Range(0, 4);
				for (int j = 0; j != 4; j++)
					tangents[i * 4 + j] = new Vector4(uv[j].x, uv[j].y, 0.5f * (uv[j].x + size / 2), 0.5f * (uv[j].y + size % 2));
			}
			// Two triangles per quad, (0,1,2) and (2,1,3); corners 0 and 3 are opposite in the uv
			// layout.
			for (int i = 0; i != N; i++)
			{
				indices[6 * i] = 4 * i;
				indices[6 * i + 1] = 4 * i + 1;
				indices[6 * i + 2] = 4 * i + 2;
				indices[6 * i + 3] = 4 * i + 2;
				indices[6 * i + 4] = 4 * i + 1;
				indices[6 * i + 5] = 4 * i + 3;
			}
			meshFilter.mesh.vertices = vertices;
			meshFilter.mesh.normals = normals;
			meshFilter.mesh.tangents = tangents;
			meshFilter.mesh.colors = colors;
			meshFilter.mesh.triangles = indices;
			// Bounds are set by hand because the vertex data are shader parameters, not positions.
			SetMeshBounds(MaxRadius);
		}
	}

	void Start()
	{
		smallBase = Objects.Instance.SolarObjectByTag(smallName).baseObject;
		bigBase = Objects.Instance.SolarObjectByTag(bigName).baseObject;
	}

	void Update()
	{
		IViewer skyPoint = SkyCoreBase.Viewer;
		// Keeps the belt centred on the viewer's zero point.
		transform.position = -(Vector3)skyPoint.ZeroPoint;
		float smallK = smallBase.OrbitLocalMultiplier * smallBase.OrbitGlobalMultiplier;
		float bigK = bigBase.OrbitLocalMultiplier * smallBase.OrbitGlobalMultiplier;
		double trueSmallRadius = smallRadius * smallK;
		double trueBigRadius = bigRadius * bigK;
		// Maps the stored fractions onto the current, possibly rescaled orbits.
		double smallActual = trueSmallRadius + (trueBigRadius - trueSmallRadius) * minRelative;
		double bigActual = trueSmallRadius + (trueBigRadius - trueSmallRadius) * maxRelative;
		double actualMean = (bigActual + smallActual) / 2;
		float MeanRadiusTog = (float)(actualMean * auScale);
		float rVariance = (float)((bigActual - smallActual) / 2 * auScale);
		float yVariance = (float)(this.yVariance * auScale * actualMean / MeanRadius);
		float maxd = (float)(actualMean * auScale / skyPoint.UniversalTan);
		Vector3 currentPos = (Vector3)(skyPoint.Position + skyPoint.ZeroPoint);
		// Years elapsed since Julian date 2451545, counted in 365.25-day years.
		float year = (float)((TimeManager.Instance.JD - 2451545) / 365.25);

		double pixSize = SkyUtils.PixelSizeByRadius(skyPoint.UniversalHeight, skyPoint.UniversalTan, smallActual * auScale, currentPos.magnitude);
		double minPixelSize = 10 * Utils.NotRoundedPixelScale(1);
		double maxPixelSize = 15 * Utils.NotRoundedPixelScale(1);
		// Fades in as the inner edge's pixel size grows from 10 to 15 scaled pixels: 12.5 gives
		// 0.5, and anything below 10 gives 0.
		float alpha = (float)MathEx.clamp01((pixSize - minPixelSize) / (maxPixelSize - minPixelSize));

		// Both materials receive identical values so the point and stone passes stay aligned.
		pointMaterial.SetFloat("_MeanRadius", MeanRadiusTog);
		pointMaterial.SetFloat("_rVariance", rVariance);
		pointMaterial.SetFloat("_yVariance", yVariance);
		pointMaterial.SetVector("_CameraPos", (Vector4)currentPos);
		pointMaterial.SetFloat("_MeanDistance", maxd);
		pointMaterial.SetFloat("_Year", year);
		pointMaterial.SetFloat("_Alpha", alpha);

		stoneMaterial.SetFloat("_MeanRadius", MeanRadiusTog);
		stoneMaterial.SetFloat("_rVariance", rVariance);
		stoneMaterial.SetFloat("_yVariance", yVariance);
		stoneMaterial.SetVector("_CameraPos", (Vector4)currentPos);
		stoneMaterial.SetFloat("_MeanDistance", maxd);
		stoneMaterial.SetFloat("_Year", year);
		stoneMaterial.SetFloat("_Alpha", alpha);
		SetMeshBounds(bigActual);
	}

	void SetMeshBounds(double maxRadius)
	{
		// A cube centred on the transform with side 10 * maxRadius * auScale.
		Bounds baseBounds = new Bounds(transform.position, Vector3.one * (float)(10 * maxRadius * auScale));
		meshFilter.mesh.bounds = baseBounds;
	}
}
