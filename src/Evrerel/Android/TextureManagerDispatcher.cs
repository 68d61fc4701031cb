// Stands in for the receiver of the Android texture plug-in's messages: the desktop player loads
// no textures through the plug-in, so it has no handlers.
using UnityEngine;

namespace Evrerel.Android
{
	/// <summary>
	/// The object named "QLoaderGameObject" that receives the Java texture plugin's messages.
	/// </summary>
	public class TextureManagerDispatcher : MonoBehaviour
	{
	}
}
