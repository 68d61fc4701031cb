using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using Evrerel.Astro.DL;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SearchAndStoreTests : EngineTest
{
	readonly ITestOutputHelper output;

	public SearchAndStoreTests( ITestOutputHelper output )
	{
		this.output = output;
	}

	static void Frame( int n = 1 )
	{
		for( int i = 0; i < n; i++ )
			EngineLoop.RunFrame();
	}

	// Starts as the player does, without the tutorial, which would take the taps.
	static void Start()
	{
		PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		Frame( 10 );
	}

	static void Tap( float x, float y )
	{
		Input.mousePosition = new Vector3( x, y, 0 );
		Input.SetMouseButton( 0, true );
		Frame();
		Input.SetMouseButton( 0, false );
		Frame();
	}

	// A tap on the middle of a control as laid out (one design unit is a pixel at this dpi).
	static void Tap( Control control )
	{
		Tap( Screen.width / 2 + control.position.x, Screen.height / 2 + control.position.y );
	}

	// A tap on the row the search view shows for the object of that name.
	static void TapRow( SearchView view, string name )
	{
		Frame();
		var items = view.CurrentTab[0].Items;
		Tap( view.GetItem( 0, Enumerable.Range( 0, items.Count ).First( i => ((SolarWalkSearchItem)items[i]).SkyObject.name == name ) ) );
	}

	[Fact]
	public void ASearchForMarsFindsAndSelectsItAndALockedPickGoesToTheStore()
	{
		Start();
		// The title in the top bar opens the search panel.
		Tap( Screen.width / 2, Screen.height - 10 );
		Panel panel = InterfaceScript.Instance.searchPanel;
		Assert.True( panel.IsOpened );
		SearchView view = panel.GetComponentInChildren<SearchView>();
		var provider = (SolarWalkSearchProvider)view.Provider;

		view.Search( "Mars" );
		Assert.Same( provider.SearchResults, view.CurrentTab );
		TapRow( view, "Mars" );
		Frame( 60 );
		Assert.Equal( "Mars", SkyCore.selection.SelectedObject.name );
		Assert.False( panel.IsOpened );

		int storeSelected = 0;
		provider.StoreSelected += () => storeSelected++;
		Tap( Screen.width / 2, Screen.height - 10 );
		view.Search( "Vesta" );
		TapRow( view, "Vesta" );
		Frame( 60 );
		Assert.Equal( 1, storeSelected );
		Assert.Equal( "Mars", SkyCore.selection.SelectedObject.name );
	}

	[Fact]
	public void TheCalendarsTimePickerConfirmsAndIsDismissed()
	{
		Start();
		Tap( InterfaceScript.Instance.topBar.MenuButton );
		Frame( 90 );
		Panel calendar = InterfaceScript.Instance.calendarPanel;
		Assert.True( calendar.IsOpened );
		var events = calendar.GetComponentInChildren<CalendarEventsCategoriesView>();
		Tap( calendar.GetComponentInChildren<CalendarGeneralEventList>().TimePickerButton );
		Frame( 90 );
		var picker = calendar.GetComponentInChildren<CalendarTimePickView>();
		Assert.NotNull( picker );
		Assert.False( events.gameObject.activeSelf );

		picker.TimePickView.timePicker.Time = new TimeStruct( 2461000.5 );
		Tap( picker.TimePickView.confirmButton );
		Frame( 90 );
		Assert.Equal( 2461000.5, TimeManager.Instance.JD, 0.1 );
		Assert.False( picker.gameObject.activeSelf );
		Assert.True( events.gameObject.activeSelf );
		Assert.True( calendar.IsOpened );
	}

	[Fact]
	public void TheInfoPanelsRatingPromptSubmitsTheStarsChosen()
	{
		Start();
		Tap( InterfaceScript.Instance.topBar.InfoButton );
		Frame( 60 );
		var rate = InterfaceScript.Instance.infoPanel.GetComponentInChildren<RateView>();
		Assert.NotNull( rate );
		var center = GameObject.Find( "PanelManager" ).GetComponent<AlertManager>().RateCenter;
		Assert.True( center.AvailableToShow( "infofact" ) );

		Tap( rate.stars[2] );
		Tap( rate.submit );
		Assert.Equal( 3, PlayerPrefs.GetInt( "RateResult", -1 ) );
		Assert.False( center.AvailableToShow( "infofact" ) );
	}

	[Fact]
	public void ARefreshedSatelliteCategoryReplacesAKnownSatelliteInPlace()
	{
		Start();
		SolarGameObject iss = SkyCore.solar.FindObjectByTag( "25544" );
		SolarObject before = iss.solarObject;

		Objects.Instance.RequestSatellites();
		Frame();

		SolarObject after = Objects.Instance.satellitesObj.Single( x => x.id == 25544 );
		Assert.NotSame( before, after );
		Assert.Same( iss, SkyCore.solar.FindObjectByTag( "25544" ) );
		Assert.Same( after, iss.solarObject );
		Assert.Contains( SkyCore.solar.GetMissions( Objects.earth ), x => x.Mission == after );
		Assert.DoesNotContain( SkyCore.solar.GetMissions( Objects.earth ), x => x.Mission == before );
	}

	static string ServerScript( [CallerFilePath] string testFile = "" )
	{
		return Path.Combine( Path.GetDirectoryName( Path.GetDirectoryName( testFile ) ), "stubs", "servers", "servers.py" );
	}

	// A server row for a catalogue body: its elements dated now, half an orbit on.
	static object HalfAnOrbitOn( EllipticalObject catalogue, out double meanAnomaly )
	{
		double epoch = TimeUtils.GetNowJD();
		double meanMotion = 360 / (catalogue.period * 365.25);
		meanAnomaly = (catalogue.meanAnomaly + meanMotion * (epoch - catalogue.epoch) + 180) % 360;
		double a = catalogue.semiMajorAxis, e = catalogue.eccentricity;
		var elements = new { JD = epoch, PR = catalogue.period * 365.25, A = a, EC = e, IN = catalogue.inclination, OM = catalogue.ascendingNode,
			W = catalogue.argOfPericenter, MA = meanAnomaly, QR = a * (1 - e), Tp = epoch - meanAnomaly / meanMotion, N = meanMotion, TA = 0, AD = a * (1 + e) };
		return new { _id = catalogue.id.ToString(), spk_id = catalogue.id, subtype = "asteroid", name = catalogue.name, info = "", info_url = "", elements = new[] { elements } };
	}

	[Fact]
	public void TheOnlineRefreshTakesAnAsteroidsElementsFromTheServer()
	{
		// Mathilde's and Eros's elements half an orbit from the catalogue's; Eros switches to its served ellipse at
		// the served date.
		EllipticalObject catalogue = ObjectsDB.GetElliptical( 2000253 );
		double meanAnomaly;
		var docs = new[] { HalfAnOrbitOn( catalogue, out meanAnomaly ), HalfAnOrbitOn( ObjectsDB.GetElliptical( 2000433 ), out _ ) };

		string root = Path.Combine( Path.GetTempPath(), "solar-couch-" + Guid.NewGuid().ToString( "N" ) );
		Directory.CreateDirectory( Path.Combine( root, "www" ) );
		Directory.CreateDirectory( Path.Combine( root, "couch" ) );
		File.WriteAllText( Path.Combine( root, "couch", "evrerel-horizons.json" ), JsonSerializer.Serialize( docs ) );
		var listener = new TcpListener( IPAddress.Loopback, 0 );
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();

		var start = new ProcessStartInfo( "python3" ) { RedirectStandardOutput = true, UseShellExecute = false };
		foreach( string arg in new[] { ServerScript(), port.ToString(), root } )
			start.ArgumentList.Add( arg );
		Process server;
		try
		{
			server = Process.Start( start );
		}
		catch( Win32Exception )
		{
			output.WriteLine( "SKIPPED: python3 is not available, so the local couch server (stubs/servers/servers.py) cannot run." );
			Directory.Delete( root, true );
			return;
		}
		string url = Paths.CouchServerURL;
		try
		{
			Assert.StartsWith( "serving", server.StandardOutput.ReadLine() );
			Paths.CouchServerURL = "http://localhost:" + port;
			Start();
			var clock = Stopwatch.StartNew();
			while( !ObjectsDB.GetElliptical( 2000253 ).fromServer && clock.Elapsed.TotalSeconds < 20 )
			{
				Thread.Sleep( 10 );
				Frame();
			}
			Frame();

			EllipticalObject stored = ObjectsDB.GetElliptical( 2000253 );
			Assert.True( stored.fromServer );
			Assert.Equal( meanAnomaly, stored.meanAnomaly, 9 );
			double jd = TimeManager.Instance.JD;
			Vector3D position = Objects.Instance.SolarObjectByTag( catalogue.name ).realPosition;
			Vector3D fromServer = SolarConstructor.CreateBaseSolarObject( stored ).GetHeliocentricEclipticPosition( jd );
			Vector3D fromCatalogue = SolarConstructor.CreateBaseSolarObject( catalogue ).GetHeliocentricEclipticPosition( jd );
			Assert.True( Vector3D.Distance( position, fromServer ) < 1e-6 * position.magnitude );
			// Half an orbit apart: on the other side of the Sun.
			Assert.True( Vector3D.Distance( position, fromCatalogue ) > 2 * 23481.07 );
			// Eros is drawn where its served ellipse puts it, right after the switch to it.
			SolarObject eros = Objects.Instance.SolarObjectByTag( "Eros" );
			Vector3D served = eros.baseObject.orbits[0].bodyMath.GetPosition( jd );
			Assert.True( Vector3D.Distance( eros.realPosition - Objects.sun.realPosition, served ) < 1e-6 * served.magnitude );
		}
		finally
		{
			Paths.CouchServerURL = url;
			server.Kill();
			server.WaitForExit();
			Directory.Delete( root, true );
		}
	}
}
