/*
 * Loads small bodies through SolidSurface's LOD loader, choosing between bundled default resources
 * and per-object ones. ConfigureLoader runs the base setup first. It then overrides mesh and
 * texture sources and paths using the object's model type, its elliptical record and PathManager's
 * streaming-assets setting. When high-quality projection is on, UpdateTransformation rebuilds the
 * projection matrix for the mesh material.
 */
using System.IO;
using UnityEngine;

using Evrerel.MathLib;
using Evrerel;
namespace Evrerel.Sky
{
	public class SmallSurface : SolidSurface
	{


		public SmallSurface()
		{



		}

		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();
			EllipticalObject o = ObjectsDB.GetElliptical(solarObject.id);
			var path = PathManager.SmallSurfacePathPrefix();
			// Default models and streaming-assets mode both read from the streaming-assets bundle;
			// only custom models outside that mode use a local bundle.
			lodLoader.meshType = (PathManager.UseStreamingAssets || solarObject.ObjectModelType != ModelType.Custom) ?
				ResourceSourceType.StreamingAssetsAssetBundle : ResourceSourceType.LocalAssetBundle;
			lodLoader.meshPath = solarObject.ObjectModelType != ModelType.Custom ?
				Path.Combine("Planets", "Default") :
				Path.Combine(path, Path.Combine(solarObject.TypeIdentifier, solarObject.tag));
			// An object with its own texture, outside streaming-assets mode, moves the texture
			// source to its local counterpart. Otherwise a local source moves back to streaming
			// assets. In both cases bundle stays bundle and file stays file.
			if (o.hasTexture && !PathManager.UseStreamingAssets)
			{
				if (lodLoader.texturesType == ResourceSourceType.StreamingAssetsAssetBundle)
				{
					lodLoader.texturesType = ResourceSourceType.LocalAssetBundle;
				}
				else if (lodLoader.texturesType == ResourceSourceType.StreamingAssetsFile)
				{
					lodLoader.texturesType = ResourceSourceType.LocalFile;
				}
			}
			else
			{
				if (lodLoader.texturesType == ResourceSourceType.LocalAssetBundle)
				{
					lodLoader.texturesType = ResourceSourceType.StreamingAssetsAssetBundle;
				}
				else if (lodLoader.texturesType == ResourceSourceType.LocalFile)
				{
					lodLoader.texturesType = ResourceSourceType.StreamingAssetsFile;
				}

			}
			// Objects without their own texture fall back to the shared Planets/Default folder.
			lodLoader.texturesPath = !o.hasTexture ?
				Path.Combine("Planets", "Default") :
				Path.Combine(path, Path.Combine(solarObject.TypeIdentifier, solarObject.tag));
		}

		protected override void UpdateTransformation()
		{
			if (SkyCoreBase.ProjectionHighQuality)
			{
				// Offset of the rendered transform from the body's true position; the viewer
				// position passed below is shifted by the same offset.
				Vector3D difference = baseBody.bodyObject.Position - (Vector3D)transform.position;

				var actualDistance = Vector3D.Distance(baseBody.bodyObject.Position, SkyCoreBase.Viewer.Position);
				double sphereRadius = baseBody.bodyObject.SurfaceRadius;
				// For example, a body of radius 5 at distance 100 gives zNear 95 and zFar 10.
				var zNear = actualDistance - sphereRadius;
				var zFar = 2 * sphereRadius;

				SkyCoreBase.UpdateMatrix(
					ref mvp1,
					SkyCoreBase.Viewer.Position - difference,
					transform.localToWorldMatrix,
					zNear, zFar);
				meshRenderer.material.SetMatrix("mvp1", mvp1);
			}

		}
	}
}
