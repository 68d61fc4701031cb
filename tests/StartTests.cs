using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
	// The first flight: two legs of 5 s, out to the solar system and in to the Earth.
	const int FirstFlightFrames = 700;

	// As the player starts it, with the clock of a new run.
	static void Start()
	{
		TimeManager.Instance = null;
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
	}

	// The first flight (from the clock of a new run, or from jd), then the tutorial of a first run closed, as a
	// user closes it.
	static void StartAndFly( double? jd = null )
	{
		Start();
		if( jd != null )
			TimeManager.Instance.JD = jd.Value;
		Frames( FirstFlightFrames );
		InterfaceScript.Instance.CloseAll();
		Frames( 60 );
	}

	// One turn of the mouse wheel over the screen's middle (negative zooms out), then time to settle.
	static void Wheel( float turn )
	{
		Input.mousePosition = new Vector3( Screen.width / 2f, Screen.height / 2f, 0 );
		Input.SetAxisRaw( "Mouse ScrollWheel", turn );
		Frames( 1 );
		Input.SetAxisRaw( "Mouse ScrollWheel", 0 );
		Frames( 120 );
	}

	// Zooms on past the stage's limit, as a user does, until the camera follows another stage.
	static string Step( float turn )
	{
		var before = SkyCore.skyViewer.FollowTaggedObject;
		for( int i = 0; i < 10 && SkyCore.skyViewer.FollowTaggedObject == before; i++ )
			Wheel( turn );
		for( int i = 0; i < 600 && SkyCore.skyViewer.cameraManager.Flying; i++ )
			Frames( 1 );
		Frames( 10 );
		return SkyCore.skyViewer.FollowObject.name + "/" + SkyCore.skyViewer.FollowTaggedObject.GetTag();
	}

	// A tap where the body is drawn.
	static void TapWhereDrawn( SolarObject body )
	{
		Vector3D direction = body.GetDirection( SkyCore.skyViewer );
		Vector3D centred = SkyCore.skyViewer.WorldToScreenCenteredPoint( ref direction );
		var point = new Vector3( (float)centred.x + Screen.width / 2f, (float)centred.y + Screen.height / 2f, 0 );
		Assert.InRange( point.x, 0, Screen.width );
		Assert.InRange( point.y, 0, Screen.height );

		Tap( point.x, point.y );
	}

	[Fact]
	public void TheStartSelectsEarthEndsTheFirstFlightAndRunsTheClock()
	{
		Start();
		Frames( 1 );
		Assert.Same( Objects.earth, SkyCore.selection.SelectedObject );
		Assert.True( SkyCore.Instance.InitialFlight );
		double jd = TimeManager.Instance.JD;

		Frames( FirstFlightFrames );
		Assert.False( SkyCore.Instance.InitialFlight );
		Assert.True( TimeManager.Instance.JD > jd );
	}

	[Fact]
	public void WithTheOrreryRestoredTheFirstFlightFramesTheEnlargedEarth()
	{
		PlayerPrefs.SetInt( "OrreryMode", 1 );
		Start();
		Frames( FirstFlightFrames );
		Assert.False( SkyCore.Instance.InitialFlight );
		double framing = SkyCore.InfoTargetDistance( Objects.earth );
		Assert.Equal( framing, SkyCore.skyViewer.cameraManager.CameraDistance, framing * 0.01 );
	}

	[Fact]
	public void ATapWhereMarsIsDrawnSelectsMars()
	{
		StartAndFly();
		// Out from the Earth to the Sun, then as far as that stage goes: Mars comes into view.
		Assert.Equal( "Sun/base", Step( -3 ) );
		Wheel( -3 );

		SolarObject mars = Objects.Instance.SolarObjectByTag( "Mars" );
		TapWhereDrawn( mars );
		Assert.Same( mars, SkyCore.selection.SelectedObject );
	}

	[Fact]
	public void ATapOnALockedBodyOpensTheStoreAndKeepsTheSelection()
	{
		// A day on which Ceres, locked without the premium subscription, is in view at that stage.
		StartAndFly( 2461200.5 );
		Assert.Equal( "Sun/base", Step( -3 ) );
		Wheel( -3 );

		TapWhereDrawn( Objects.Instance.SolarObjectByTag( "Ceres" ) );
		Assert.True( InterfaceScript.Instance.storePanel.IsOpened );
		Assert.Same( Objects.earth, SkyCore.selection.SelectedObject );
	}

	[Fact]
	public void ZoomingOutStepsToTheParentAndTheSunAndZoomingInStepsBack()
	{
		StartAndFly();
		SkyCore.selection.SelectedObject = Objects.moon;
		Frames( FirstFlightFrames );

		string[] outwards = { Step( -3 ), Step( -3 ), Step( -3 ), Step( -3 ) };
		Assert.Equal( new[] { "Earth/base", "Sun/base", "Sun/solar", "Sun/star" }, outwards );
		string[] inwards = { Step( 3 ), Step( 3 ), Step( 3 ), Step( 3 ) };
		Assert.Equal( new[] { "Sun/solar", "Sun/base", "Earth/base", "Moon/base" }, inwards );
	}
}
