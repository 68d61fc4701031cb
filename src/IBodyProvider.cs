using UnityEngine;
using Evrerel.MathLib;

/// <summary>
/// What a surface needs to draw a body: its pose, its light and its size on screen.
/// </summary>
public interface IBodyProvider
{
	Vector3D Position { get; }
	QuaternionD Rotation { get; }
	Vector3D LightPosition { get; }
	Vector3D LightDirection { get; }
	float PixelSize { get; }
	double SurfaceRadius { get; }
	double Radius { get; }
	float CurrentRadiusScale { get; }
	bool UseFakeDistance { get; }
	int LODNumber();
	void CalculateMatrix(ref Matrix4x4 mvp1, Transform transform);
}
