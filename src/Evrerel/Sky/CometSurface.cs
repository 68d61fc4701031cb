/*
 * Points a comet's mesh and texture loaders at the same folder: the comet directory, then the type
 * identifier, then the object's tag for custom models or Default otherwise.
 */
using UnityEngine;
using System.IO;

namespace Evrerel.Sky
{
	public class CometSurface : SmallSurface
	{
		protected override void ConfigureLoader ()
		{
			base.ConfigureLoader ();

            string tempDir = PathManager.CometSurfacePathPrefix();
            lodLoader.meshPath = Path.Combine(tempDir, Path.Combine(solarObject.TypeIdentifier, solarObject.ObjectModelType == ModelType.Custom ? solarObject.tag : "Default"));
			lodLoader.texturesPath = Path.Combine(tempDir, Path.Combine(solarObject.TypeIdentifier, solarObject.ObjectModelType == ModelType.Custom ? solarObject.tag : "Default"));
		}
	}
}
