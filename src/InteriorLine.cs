/*
 * A StaticLine whose shared material is set to white with the shader's line width, offering calls
 * that draw a polyline or a single segment.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
public class InteriorLine : StaticLine
{

	protected override void Awake()
	{
		base.Awake();
		meshRenderer.sharedMaterial.color = Color.white;
		meshRenderer.sharedMaterial.SetFloat("_LineWidth", lineWidth);
	}

	public void DrawLine(Vector3[] line)
	{
		GenerateMesh(line);
	}

	public void DrawLine(Vector3 a, Vector3 b)
	{
		GenerateMesh(new[] {a, b});
	}
}
