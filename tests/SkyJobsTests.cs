/*
 * Drives a started sky frame by frame, as a user would, and checks what the engine's jobs do in
 * response. It covers pinch zoom, the orbits, captions, planet sounds and sounds settings in
 * States taking effect after a frame, the orrery hiding craft and small bodies from view and from
 * taps, a selected star cut out of the star mesh, the belt ring between Mars and Jupiter, and the
 * info panel's interior on the Earth. Each test starts its own sky with StartSky.
 */
using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;
using static SurfaceTests;

public class SkyJobsTests : EngineTest
{
	/// <summary>
	/// Projects the object's direction to screen coordinates centred on the screen's middle, then
	/// shifts by half the screen so a centred (0, 0) becomes (width/2, height/2) in pixels.
	/// </summary>
	static Vector2 ScreenPoint( SkyObject obj )
	{
		Vector3D direction = obj.GetDirection( SkyCore.skyViewer );
		Vector3D centered = SkyCore.skyViewer.WorldToScreenCenteredPoint( ref direction );
		return new Vector2( (float)centered.x + Screen.width / 2f, (float)centered.y + Screen.height / 2f );
	}

	[Fact]
	public void TwoFingersSpreadingApartZoomIn()
	{
		StartSky();
		double before = SkyCore.skyViewer.cameraManager.CameraDistance;
		float x = Screen.width / 2f, y = Screen.height / 2f;
		// Both fingers land in one frame, 100 pixels apart, and spread to 300.
		for( int i = 0; i <= 10; i++ )
		{
			// At i = 0 the fingers are 100 pixels apart (x ± 50); at i = 10 they are 300 apart (x
			// ± 150). Both touches are set every frame so they read as one gesture.
			Input.SetTouches( new Vector2( x - 50 - 10 * i, y ), new Vector2( x + 50 + 10 * i, y ) );
			Frames( 1 );
		}
		// No touches lifts both fingers. The 120 frames let the zoom settle before the camera
		// distance must be at most half of what it was.
		Input.SetTouches();
		Frames( 120 );
		Assert.InRange( SkyCore.skyViewer.cameraManager.CameraDistance, 0, before / 2 );
	}

	[Fact]
	public void PlanetOrbitsFollowTheOrbitsSettingWhileTheSelectionKeepsItsOwn()
	{
		StartSky();
		// The list is read once and checked again after each frame, so these asserts rely on it
		// being updated in place.
		var shown = TrajectoryManager.Instance.GetTrajectoryObjects( SkyCore.skyViewer );
		ITrajectoryObject mars = Objects.Instance.SolarObjectByTag( "Mars" ).TrajectoryObject;
		Assert.Contains( mars, shown );
		Assert.Contains( Objects.earth.TrajectoryObject, shown );

		States.isOrbits = false;
		Frames( 1 );
		// With orbits off, only the Earth's trajectory stays, because the Earth is the selection
		// the start leaves.
		Assert.Equal( new[] { Objects.earth.TrajectoryObject }, shown );

		States.isOrbits = true;
		Frames( 1 );
		Assert.Contains( mars, shown );
	}

	[Fact]
	public void TheOrreryHidesCraftAndSmallBodiesAndTapsSelectPlanetsOnly()
	{
		StartSky();
		// Paid, the craft are unlocked: outside the orrery a tap on the ISS selects it.
		StoreManager.Instance.SetPaidForTests( true );
		try
		{
			SatelliteSolarObject iss = Objects.Instance.satellitesObj.Single( x => x.name == "ISS" );
			Assert.True( SkyCore.skyViewer.IsVisible( iss ) );
			// Taken before the orrery is turned on, so the later tap lands where the ISS was
			// drawn.
			Vector2 issPoint = ScreenPoint( iss );

			InterfaceScript.Instance.SetOrreryMode( true, false );
			Frames( 90 );
			Assert.Equal( 1, Objects.Instance.FakeSizeProgress );
			var craftAndSmall = Objects.Instance.missionObjects.Cast<SolarObject>().Concat( Objects.Instance.satellitesObj ).Concat( Objects.Instance.solarObjects.Where( x => x.type != SkyObjectType.Planet ) );
			Assert.All( craftAndSmall, x => Assert.False( SkyCore.skyViewer.IsVisible( x ) ) );
			Assert.True( SkyCore.skyViewer.IsVisible( Objects.Instance.SolarObjectByTag( "Mars" ) ) );

			// Where the ISS was, a tap now finds only the Earth.
			Tap( issPoint.x, issPoint.y );
			Assert.Same( Objects.earth, SkyCore.selection.SelectedObject );
		}
		finally
		{
			// Turned off even when an assert fails, so later tests start unpaid.
			StoreManager.Instance.SetPaidForTests( false );
		}
	}

	[Fact]
	public void CaptionsShowOnVisiblePlanetsAndGoWhenTurnedOff()
	{
		StartSky();
		// Zoomed out, Neptune is no longer behind the Earth.
		Wheel( -2 );
		var captions = Object.FindObjectOfType<CaptionsScript>().Captions;
		// Captions is keyed by the sky object. The Neptune caption is held so its game object can
		// still be checked after the dictionary empties.
		Caption neptune = captions[Objects.Instance.SolarObjectByTag( "Neptune" )];
		Assert.Equal( 1, neptune.alpha );
		Assert.Equal( "Neptune", neptune.Text );
		Assert.True( neptune.gameObject.activeSelf );

		States.isCaptions = false;
		Frames( 60 );
		Assert.Empty( captions );
		Assert.False( neptune.gameObject.activeSelf );
	}

	/// <summary>
	/// The selected star's model stands in for its quad, and the model of the one selected
	/// before stays until the next change; then that star's quad comes back.
	/// </summary>
	[Fact]
	public void ASelectedStarIsCutOutOfTheStarMeshWhileItsModelStands()
	{
		StartSky();
		var stars = SkyCore.starsScript;
		// The star quads live in uv2, four entries per star, with star i at 4i to 4i + 3. quads is
		// a copy taken before any selection, while quad reads the mesh anew on each call.
		Mesh mesh = stars.stars[0].GetComponent<MeshFilter>().sharedMesh;
		Vector2[] quads = mesh.uv2;
		System.Func<int, Vector2[]> quad = i => mesh.uv2.Skip( 4 * i ).Take( 4 ).ToArray();
		var blank = new Vector2[4];

		SkyCore.selection.SelectedObject = stars.GetStar( 0, 0 );
		Frames( 1 );
		Assert.Equal( blank, quad( 0 ) );
		Assert.Equal( quads.Skip( 4 ).Take( 4 ), quad( 1 ) );

		// Star 1 is now blanked. Star 0's quad is not checked here, because the previous star's
		// model stays until the next change.
		SkyCore.selection.SelectedObject = stars.GetStar( 0, 1 );
		Frames( 1 );
		Assert.Equal( blank, quad( 1 ) );

		SkyCore.selection.SelectedObject = Objects.earth;
		Frames( 1 );
		// Selecting a non-star restores star 0 from the copy. Star 1, the one selected before,
		// stays cut out until the next change.
		Assert.Equal( quads.Take( 4 ), quad( 0 ) );
		Assert.Equal( blank, quad( 1 ) );
	}

	[Fact]
	public void EarthGetsItsSoundsFromTheListAndTheyPlayOnlyWithPlanetSounds()
	{
		StartSky();
		var sounds = SkyCore.solar.FindObjectByTag( "Earth" ).BodyObject.GetComponentsInChildren<AudioSource>( true );
		// Inactive children are included, and ordering by clip name keeps the check independent of
		// the children's order.
		Assert.Equal( new[] { "Earth", "EarthSurface" }, sounds.Select( x => x.clip.name ).OrderBy( x => x ) );
		// The surface sound lies above its place (lon 37.6, lat 55.8 in SpaceSounds.json).
		Vector3 place = sounds.Single( x => x.clip.name == "EarthSurface" ).transform.localPosition;
		// A dot of 1, to four places, between the normalized local position and the lon/lat
		// direction puts the source on the line straight out from that place.
		Assert.Equal( 1, Vector3.Dot( place.normalized, (Vector3)MathEx.LonLatDegToDecart( 37.6, 55.8 ) ), 4 );
		Assert.All( sounds, x => Assert.True( x.isPlaying ) );

		States.isPlanetSounds = false;
		Frames( 1 );
		Assert.All( sounds, x => Assert.False( x.isPlaying ) );
	}

	[Fact]
	public void APickAfterTheFirstPlaysASoundOfItsCategoryOnlyWithSounds()
	{
		StartSky();
		SkyCore.selection.SelectedObject = Objects.Instance.SolarObjectByTag( "Mars" );
		var audio = GameObject.Find( "Audio" ).GetComponent<AudioSource>();
		Assert.Equal( "Planets1", audio.oneShotClip.name );

		States.isSounds = false;
		// With sounds off the star pick plays nothing new, so the last one-shot clip is still the
		// one Mars played.
		SkyCore.selection.SelectedObject = SkyCore.starsScript.GetStar( 0, 0 );
		Assert.Equal( "Planets1", audio.oneShotClip.name );
	}

	[Fact]
	public void TheBeltLiesBetweenTheOrbitsOfMarsAndJupiter()
	{
		StartSky();
		var belt = Object.FindObjectOfType<Belt>();
		// These are distances at the current date, not orbit sizes, so the check holds for where
		// Mars and Jupiter are now.
		double sunToMars = ( Objects.Instance.SolarObjectByTag( "Mars" ).position - Objects.sun.position ).magnitude;
		double sunToJupiter = ( Objects.Instance.SolarObjectByTag( "Jupiter" ).position - Objects.sun.position ).magnitude;
		// The ring the shader draws: its mean radius and half its width, as the belt sets them.
		foreach( Material material in belt.GetComponent<MeshRenderer>().sharedMaterials )
		{
			float mean = (float)Value( material, "_MeanRadius" ), halfWidth = (float)Value( material, "_rVariance" );
			// For every material, both the inner edge (mean minus half width) and the outer edge
			// (mean plus half width) must fall between the two distances.
			Assert.InRange( mean - halfWidth, sunToMars, sunToJupiter );
			Assert.InRange( mean + halfWidth, sunToMars, sunToJupiter );
		}
	}

	static void TapInfoButton()
	{
		Tap( Object.FindObjectOfType<TopBar>().InfoButton );
		Frames( 30 );
	}

	// The top bar's info button, then the interior item of the info panel.
	static InfoView OpenInterior()
	{
		StartSky();
		TapInfoButton();
		Assert.True( InterfaceScript.Instance.IsInfo );
		var info = (InfoView)InterfaceScript.Instance.infoPanel;
		info.OnButtonClick( "MenuInterior" );
		Frames( 150 );
		return info;
	}

	[Fact]
	public void TheInfoPanelsInteriorOpensTheBodyAndClosesItAgain()
	{
		InfoView info = OpenInterior();

		SolarGameObject earth = SkyCore.solar.FindObjectByTag( "Earth" );
		InteriorSurface interior = earth.GetComponentsInChildren<InteriorSurface>( true ).Single();
		Material surface = earth.GetComponentsInChildren<EarthSurface>( true ).Single().meshRenderer.sharedMaterial;
		Assert.True( interior.gameObject.activeSelf );
		Assert.NotNull( interior.o1.GetComponent<MeshFilter>().sharedMesh );
		Assert.NotNull( interior.o2.GetComponent<MeshFilter>().sharedMesh );
		Assert.Equal( "Earth", interior.o2.GetComponent<MeshRenderer>().sharedMaterials[1].mainTexture.name );
		// The surface's stencil compares Equal while the interior shows, and NotEqual once it has
		// closed.
		Assert.Equal( (float)UnityEngine.Rendering.CompareFunction.Equal, Value( surface, "_StencilInteriorComp" ) );

		info.OnButtonClick( "MenuGenInfo" );
		Frames( 150 );
		Assert.False( interior.gameObject.activeSelf );
		Assert.Equal( (float)UnityEngine.Rendering.CompareFunction.NotEqual, Value( surface, "_StencilInteriorComp" ) );
	}

	// General info, then the Info button while the interior still closes.
	[Fact]
	public void LeavingTheInteriorTwiceInASecondGivesTheEarthBackItsSurfaces()
	{
		OpenInterior().OnButtonClick( "MenuGenInfo" );
		Frames( 10 );
		TapInfoButton();
		Frames( 150 );
		SolarGameObject earth = SkyCore.solar.FindObjectByTag( "Earth" );
		// Empty even with inactive children included means the interior was removed, not just
		// hidden. The clouds and aurora must be active again.
		Assert.Empty( earth.GetComponentsInChildren<InteriorSurface>( true ) );
		Assert.True( earth.GetComponentsInChildren<CloudsSurface>( true ).Single().gameObject.activeSelf );
		Assert.True( earth.GetComponentsInChildren<AuroraSurface>( true ).Single().gameObject.activeSelf );
	}
}
