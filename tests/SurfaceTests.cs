using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class SurfaceTests : EngineTest
{
	// 1 January 2025, 2:24 UT: the same sky in every run.
	const double StartJD = 2460676.6;

	/// <summary>
	/// Starts the program as the player does, at a fixed time. A touch skips the first flight,
	/// which leaves the camera framing the Earth; the next closes the tutorial.
	/// </summary>
	internal static void StartSky()
	{
		TimeManager.Instance = null;
		SolarWalkTimeManager.Instance.JD = StartJD;
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		Frames( 1 );
		Tap( 100, 100 );
		Tap( 100, 100 );
		Frames( 30 );
	}

	internal static void Wheel( float wheel )
	{
		Input.mousePosition = new Vector3( 100, 100, 0 );
		Input.SetAxisRaw( "Mouse ScrollWheel", wheel );
		Frames( 1 );
		Input.SetAxisRaw( "Mouse ScrollWheel", 0 );
		Frames( 60 );
	}

	internal static void FlyTo( string tag )
	{
		SkyCore.selection.SelectedObject = Objects.Instance.SolarObjectByTag( tag );
		Frames( 10 );
		for( int i = 0; i < 2000 && SkyCore.skyViewer.cameraManager.Flying; i++ )
			Frames( 1 );
		Frames( 30 );
	}

	// What the engine stand-in keeps of a material value; it has no getters.
	internal static object Value( Material material, string name )
	{
		var values = (Dictionary<string, object>)typeof( Material ).GetField( "properties", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( material );
		object value;
		return values.TryGetValue( name, out value ) ? value : null;
	}

	static SolarGameObject Body( string tag )
	{
		return SkyCore.solar.FindObjectByTag( tag );
	}

	static T Surface<T>( string tag ) where T : BaseSurface
	{
		return Body( tag ).GetComponentsInChildren<T>( true ).Single();
	}

	static void AssertShowsSurface( string tag, bool surface )
	{
		SolarGameObject body = Body( tag );
		float min = body.solarObject.MinAllowablePixelSize;
		Assert.Equal( surface, SkyCore.skyViewer.PixelSize( body.solarObject ) > min );
		Assert.Equal( surface, body.BodyObject.gameObject.activeSelf );
		Assert.Equal( !surface, body.GetComponentsInChildren<PointBody>( true ).Single().gameObject.activeSelf );
	}

	static string MainTexture( BaseSurface surface )
	{
		var texture = (Texture)Value( surface.meshRenderer.sharedMaterial, "_MainTex" );
		return texture == null ? null : texture.name;
	}

	// Whether the loader still holds the surface's texture of that level: a held one is handed out at once.
	static bool LoaderHolds( BaseSurface surface, int lod )
	{
		var loader = surface.GetComponent<LodResourceLoaderObject>();
		return LodResourceLoader.MainLoader.EnqueueLoadTextureAsync( Path.Combine( loader.texturesPath, "Main_" ), lod, null, loader.texturesType ).IsCompleted;
	}

	[Fact]
	public void AFlightSwapsTheNearBodyToItsSurfaceAndTheFarOneToItsPointFreeingItsSurface()
	{
		StartSky();
		var earth = Surface<EarthSurface>( "Earth" );
		var mars = Surface<SolidSurface>( "Mars" );
		AssertShowsSurface( "Earth", true );
		AssertShowsSurface( "Mars", false );
		Assert.True( earth.IsReady );
		Assert.Equal( "Main_3", MainTexture( earth ) );
		Assert.True( LoaderHolds( earth, 3 ) );
		Assert.False( mars.IsReady );

		FlyTo( "Mars" );
		AssertShowsSurface( "Mars", true );
		AssertShowsSurface( "Earth", false );
		Assert.True( mars.IsReady );
		Assert.Equal( "Main_3", MainTexture( mars ) );
		Assert.True( LoaderHolds( mars, 3 ) );
		Assert.False( earth.IsReady );
		Assert.Null( earth.meshFilter.sharedMesh );
		Assert.Null( MainTexture( earth ) );
		Assert.False( LoaderHolds( earth, 3 ) );

		// Back: each body fades on its own (clones of one prefab share no animation).
		FlyTo( "Earth" );
		AssertShowsSurface( "Mars", false );
		Assert.False( mars.IsReady );
	}

	[Fact]
	public void TheLevelOfDetailFollowsTheOnScreenSize()
	{
		StartSky();
		var earth = Surface<EarthSurface>( "Earth" );
		Assert.InRange( SkyCore.skyViewer.PixelSize( Objects.earth ), 384, 768 );
		Assert.Equal( "Main_3", MainTexture( earth ) );

		// The mouse wheel zooms in to twice the size, then out to a quarter of that.
		foreach( var step in new[] { new { wheel = 1f, min = 768f, max = 1536f, lod = 4 }, new { wheel = -3f, min = 64f, max = 384f, lod = 2 } } )
		{
			Wheel( step.wheel );
			Assert.InRange( SkyCore.skyViewer.PixelSize( Objects.earth ), step.min, step.max );
			Assert.Equal( "Main_" + step.lod, MainTexture( earth ) );
			Assert.Equal( "Clouds_" + step.lod, ( (Texture)Value( Surface<CloudsSurface>( "Earth" ).meshRenderer.sharedMaterial, "_CloudsTex" ) ).name );
		}
	}
}
