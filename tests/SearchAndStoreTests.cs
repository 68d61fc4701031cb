using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Evrerel.Astro.DL;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class SearchAndStoreTests : EngineTest
{
	// Starts as the player does, without the tutorial, which would take the taps.
	static void Start()
	{
		PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		Frames( 10 );
	}

	// A tap on the row the search view shows for the object of that name.
	static void TapRow( SearchView view, string name )
	{
		Frames();
		var sections = view.CurrentTab.Sections;
		int s = Enumerable.Range( 0, sections.Count ).First( i => sections[i].Items.Any( x => ((SolarWalkSearchItem)x).SkyObject.name == name ) );
		var items = sections[s].Items;
		Tap( view.GetItem( s, Enumerable.Range( 0, items.Count ).First( i => ((SolarWalkSearchItem)items[i]).SkyObject.name == name ) ) );
	}

	// Text typed into the field that has the focus, as the keyboard gives it in a frame.
	static void Type( string text )
	{
		Input.inputString = text;
		Frames( 2 );
	}

	[Fact]
	public void TypingASearchShowsTheTextFindsTitanAndSelectsItTheBackControlLeavesAGroupAndThePanelAndALockedPickOpensTheStore()
	{
		Start();
		// A tap on the sky ends the first flight; the title in the top bar opens the search panel.
		Tap( 100, 100 );
		Tap( InterfaceScript.Instance.topBar.TitleButton );
		Panel panel = InterfaceScript.Instance.searchPanel;
		Assert.True( panel.IsOpened );
		SearchView view = panel.GetComponentInChildren<SearchView>();
		SearchTab top = view.CurrentTab;
		Button back = panel.transform.Find( "SearchBar/BackButton" ).GetComponent<Button>();
		// The tab bar takes a tap right of its buttons.
		Tap( 960, 656 );
		Assert.True( panel.IsOpened );
		TapRow( view, "dwarfs" );
		Assert.Same( top, view.CurrentTab.Parent );
		Tap( back );
		Assert.Same( top, view.CurrentTab );
		Tap( back );
		Assert.False( panel.IsOpened );
		Frames( 30 );

		Tap( InterfaceScript.Instance.topBar.TitleButton );
		Control field = panel.transform.Find( "SearchBar/SearchBar/EditField" ).GetComponent<Control>();
		Tap( field );
		Type( "ti" );
		Type( "tan" );
		Assert.Equal( "titan", field.GetComponentInChildren<SpriteText>().Text );
		TapRow( view, "Titan" );
		Frames( 60 );
		Assert.Equal( "Titan", SkyCore.selection.SelectedObject.name );
		Assert.False( panel.IsOpened );

		Tap( InterfaceScript.Instance.topBar.TitleButton );
		Tap( field );
		Type( "\b\b\b\b\bVesta" );
		TapRow( view, "Vesta" );
		Frames( 60 );
		Assert.True( InterfaceScript.Instance.storePanel.IsOpened );
		Assert.Equal( "Titan", SkyCore.selection.SelectedObject.name );
	}

	/// <summary>
	/// The sleigh is the Santa that Objects.FillSanta makes from 16 to 26 December: the sky and search show
	/// that one in its season and none out of it, whatever the day the test runs.
	/// </summary>
	[Fact]
	public void TheSleighInTheSkyAndInSearchIsTheOneFillSantaMade()
	{
		Start();
		StoreManager.Instance.SetPaidForTests( true );
		try
		{
			Santa santa = Objects.Instance.santa;
			Assert.Same( santa, SkyCore.solar.FindObjectByTag( "Santa" )?.solarObject );
			Tap( Screen.width / 2, Screen.height - 10 );
			SearchView view = InterfaceScript.Instance.searchPanel.GetComponentInChildren<SearchView>();
			view.Search( "Santa" );
			Frames();
			var found = view.CurrentTab[0].Items.Select( x => ((SolarWalkSearchItem)x).SkyObject ).Where( x => x.name == "Santa" );
			Assert.Equal( santa == null ? new SkyObject[0] : new SkyObject[] { santa }, found.Distinct() );
			if( santa == null )
				return;

			TapRow( view, "Santa" );
			Frames( 10 );
			for( int i = 0; i < 2000 && SkyCore.skyViewer.cameraManager.Flying; i++ )
				Frames();
			Frames( 30 );
			Assert.Same( santa, SkyCore.selection.SelectedObject );
			Assert.NotEmpty( SkyCore.solar.FindObjectByTag( "Santa" ).GetComponentsInChildren<SantaSurface>() );
		}
		finally
		{
			StoreManager.Instance.SetPaidForTests( false );
		}
	}

	[Fact]
	public void TheCalendarsTimePickerConfirmsAndIsDismissed()
	{
		Start();
		Tap( InterfaceScript.Instance.topBar.MenuButton );
		Frames( 90 );
		Panel calendar = InterfaceScript.Instance.calendarPanel;
		Assert.True( calendar.IsOpened );
		var events = calendar.GetComponentInChildren<CalendarEventsCategoriesView>();
		Tap( calendar.GetComponentInChildren<CalendarGeneralEventList>().TimePickerButton );
		Frames( 90 );
		var picker = calendar.GetComponentInChildren<CalendarTimePickView>();
		Assert.NotNull( picker );
		Assert.False( events.gameObject.activeSelf );

		picker.TimePickView.timePicker.Time = new TimeStruct( 2461000.5 );
		Tap( picker.TimePickView.confirmButton );
		Frames( 90 );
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
		Frames( 60 );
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
	public void TheStartTakesTheISSsNewElementsFromTheSatellitesServer()
	{
		// The server's category: the shipped one with the ISS half an orbit further on.
		string category = File.ReadAllText( Path.Combine( Application.streamingAssetsPath, "Satellites", "SLW2_v7.json" ) );
		Assert.Contains( "\"meanAnomaly\": 293.0182", category );
		using var server = new LocalServer();
		server.Write( "www/satellites/SLW2_v7.json", category.Replace( "\"meanAnomaly\": 293.0182", "\"meanAnomaly\": 113.0182" ) );
		string url = Environment.GetEnvironmentVariable( "SATELLITES_SERVER_URL" );
		Environment.SetEnvironmentVariable( "SATELLITES_SERVER_URL", server.Url + "/satellites/" );
		try
		{
			// Started as the player starts; the download ends in a later frame.
			PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
			new GameObject( "SkyCore" ).AddComponent<SkyCore>();
			SolarGameObject iss = SkyCore.solar.FindObjectByTag( "25544" );
			SolarObject shippedIss = iss.solarObject;
			// Picked before the refresh lands.
			SkyCore.selection.SelectedObject = shippedIss;
			var clock = Stopwatch.StartNew();
			while( iss.solarObject == shippedIss && clock.Elapsed.TotalSeconds < 10 )
			{
				Thread.Sleep( 10 );
				Frames();
			}
			Frames();

			// The sky shows the new ISS on the same game object, opposite where the shipped one would be.
			SolarObject newIss = Objects.Instance.satellitesObj.Single( x => x.id == 25544 );
			Assert.Same( newIss, iss.solarObject );
			Assert.Same( newIss, SkyCore.selection.SelectedObject );
			Assert.Contains( SkyCore.solar.GetMissions( Objects.earth ), x => x.Mission == newIss );
			Vector3D seen = newIss.realPosition - Objects.earth.realPosition;
			Vector3D shipped = shippedIss.baseObject.GetHeliocentricEclipticPosition( TimeManager.Instance.JD ) - Objects.earth.realPosition;
			Assert.True( Vector3D.Distance( seen, -shipped ) < 0.01 * seen.magnitude );
		}
		finally
		{
			Environment.SetEnvironmentVariable( "SATELLITES_SERVER_URL", url );
			// The catalogue outlives the test: the next tests get the shipped ISS back.
			string downloaded = Path.Combine( Application.temporaryCachePath, "Satellites" );
			if( Directory.Exists( downloaded ) )
				Directory.Delete( downloaded, true );
			SatellitesCollection.LoadCategory( SolarScript.MainCategoryName, false, true );
		}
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

		using var server = new LocalServer();
		server.Write( "couch/evrerel-horizons.json", JsonSerializer.Serialize( docs ) );
		string url = Paths.CouchServerURL;
		try
		{
			Paths.CouchServerURL = server.Url;
			Start();
			var clock = Stopwatch.StartNew();
			while( !ObjectsDB.GetElliptical( 2000253 ).fromServer && clock.Elapsed.TotalSeconds < 20 )
			{
				Thread.Sleep( 10 );
				Frames();
			}
			Frames();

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
		}
	}
}
