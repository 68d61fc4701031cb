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
