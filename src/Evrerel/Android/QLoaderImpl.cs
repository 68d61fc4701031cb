/*
 * Bridges texture loading to an Android Java plugin through Unity's AndroidJavaObject calls. The
 * constructor creates a GameObject that persists across scene loads and carries a
 * TextureManagerDispatcher. It then fetches the plugin object from the Java class's static
 * "instance" method. Every other method forwards its arguments to that plugin by method name and
 * returns the plugin's result. Load-completion callbacks are registered with the plugin by
 * GameObject name and method name rather than by delegate.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Evrerel.Android
{
	public class QLoaderImpl : IQLoaderImpl
	{
		private AndroidJavaObject ETCTexturePlugin = null;
		public GameObject go;
		/// <summary>
		/// Must match the name given to the GameObject in the constructor, because the plugin is
		/// told this name when callbacks are registered.
		/// </summary>
		private string gameObjectName = "QLoaderGameObject";
		
		public QLoaderImpl()
		{
			if(go == null)
			{
				go = new GameObject();
				go.name = "QLoaderGameObject";
				go.AddComponent<TextureManagerDispatcher>();
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
		
			using (AndroidJavaClass ETCTextureClass = new AndroidJavaClass("com.renranix.solarwalk.TextureLoaderPlugin"))
				ETCTexturePlugin = ETCTextureClass.CallStatic<AndroidJavaObject>("instance");
		}
		
		public bool FileExists(string textureName)
		{
			return ETCTexturePlugin.Call<bool>("FileExists", textureName);
		}
		
		public bool LoadTextureData(TextureLoadItem item)
		{
			return ETCTexturePlugin.Call<bool>("LoadTextureData", item.filePath, item.desiredSize, false);
		}
		
		public bool LoadTextureDataSynch(TextureLoadItem item, out int width, out int height, out int format)
		{
			width = 0;
			height = 0;
			format = 0;

			// The final true selects the synchronous load. Size and format are read back only on
			// success, so on failure all three outputs stay 0.
			bool result = ETCTexturePlugin.Call<bool>("LoadTextureData", item.filePath, item.desiredSize, true);
			if (result)
			{
				width = ETCTexturePlugin.Call<int>("GetPictureSize", new object[] { true } );
				// Only one picture size is queried, so height always equals width.
				height = width;
				format = ETCTexturePlugin.Call<int>("GetFormat", new object[] { true } );
			}
			return result;
		}
		
		public bool LoadTexture(Texture2D texture, bool mipmap, bool sync)
		{
			return ETCTexturePlugin.Call<bool>("LoadTexture", texture.GetNativeTextureID(), mipmap, sync);
		}
		
		public bool FreeTexture(int textureID)
		{
			return ETCTexturePlugin.Call<bool>("Free", textureID);
		}
		
		public bool Reset()
		{
			return ETCTexturePlugin.Call<bool>("Reset");
		}
		
		public void RegisterOnDataLoadedCallback(GCHandle handle, string functionName)
		{
			ETCTexturePlugin.Call("SetDataLoadedCallback", gameObjectName, functionName);
		}
		
		public void RegisterOnTextureLoadedCallback(GCHandle handle, string delegateFunction)
		{
			ETCTexturePlugin.Call("SetTextureLoadedCallback", gameObjectName, delegateFunction);
		}
	}
}
