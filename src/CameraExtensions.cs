using UnityEngine;

/// <summary>
/// Screen coordinates measured from the centre of the screen, the space the sky's hit tests and
/// captions use.
/// </summary>
public static class CameraExtensions
{
	public static Vector2 ScreenToScreenCenteredPoint(this Camera camera, Vector2 position)
	{
		return new Vector2(position.x - camera.pixelWidth / 2f, position.y - camera.pixelHeight / 2f);
	}
}
