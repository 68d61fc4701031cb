using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// The observer the sky is drawn for: the camera's pose relative to the zero point, its field of
	/// view and the size and visibility of objects on its screen.
	/// </summary>
	public interface IViewer
	{
		Vector3D Position { get; }
		QuaternionD Rotation { get; }
		Vector3D Forward { get; }
		Vector3D ZeroPoint { get; }
		SkyObject TrackedObject { get; }

		double Tan { get; }
		double UniversalTan { get; }
		double UniversalCos { get; }
		float UniversalFieldOfView { get; }
		float UniversalHeight { get; }
		float MaxFOV { get; }
		double Near { get; }

		bool IsVisible(SkyObject obj);
		bool IsNeeded(SkyObject obj);
		float PixelSize(SkyObject obj);
		double SurfaceRadius(SkyObject obj);
		int LODNumber(SolarObject solarObject);
	}
}
