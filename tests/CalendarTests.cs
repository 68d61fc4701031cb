/*
 * Exercises the calendar end to end: a CalendarProvider that reads events written as JSON into its
 * cache folder or downloaded from a LocalServer, its searches, categories and reminders, and the
 * calendar panel driven by simulated taps. Helpers build the events file text, and a local server
 * carries the shipped types and categories beside a test's own events. The server URL and the time
 * zone are process environment variables, so each test that changes one saves it first and
 * restores it in finally. Scene tests call StartScene, then tap and run frames, and wait with
 * FramesUntil for work that ends over several frames, such as downloads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class CalendarTests : EngineTest
{
	// Event type ids as the server writes them (CalendarEventType.TypeByID without its prefix).
	const string FullMoon = "0E0630E6-BCA3-ED56-BE88-517FC647A4A4";
	const string Opposition = "9B7EF054-1CB8-E3C1-83B5-DD73100EF880";
	const string Conjunction = "42A43680-72F3-C465-8032-FC1940762696";
	const string Occultation = "D6F59F02-528F-D5EC-9106-928AA714A25E";
	const string MeteorShower = "7A4EAC91-E739-CA38-A4A2-D61CE0C19C2F";

	// Runs frames until done, for at most ten seconds.
	static void FramesUntil( Func<bool> done )
	{
		// Returns quietly on timeout, so the assertions that follow report what did not happen;
		// the short sleep gives wall-clock time to work that does not run inside frames.
		var clock = Stopwatch.StartNew();
		while( !done() && clock.Elapsed.TotalSeconds < 10 )
		{
			EngineLoop.RunFrame();
			System.Threading.Thread.Sleep( 2 );
		}
	}

	static double JD( DateTime time )
	{
		// Julian Date: 2440587.5 is 1970-01-01 00:00 UTC and each day adds one, so noon on 2
		// January 1970 gives 2440589.0; local and unspecified times are turned to UTC first.
		return 2440587.5 + ( time.ToUniversalTime() - DateTime.UnixEpoch ).TotalDays;
	}

	// One document of the calendar's events file; the first object is the one the event shows.
	static string Event( string id, string name, string media, string type, double start, params string[] objects )
	{
		// Each object id is quoted and joined with commas, e.g. "4-5","4-6".
		string ids = string.Join( ",", objects.Select( o => "\"" + o + "\"" ) );
		// Texts are pasted in without escaping, so names and ids must hold no quote or backslash;
		// with no objects FirstOrDefault gives null, which concatenates as an empty
		// selectedObject, and the start keeps a dot whatever the machine's culture.
		return "{\"doc\":{\"_id\":\"" + id + "\",\"data\":{\"name\":\"" + name + "\",\"media\":\"" + media + "\",\"type\":\"" + type
			+ "\",\"objects\":[" + ids + "],\"selectedObject\":\"" + objects.FirstOrDefault() + "\",\"startDate\":"
			+ start.ToString( CultureInfo.InvariantCulture ) + "}}}";
	}

	static void WriteEvents( string folder, params string[] events )
	{
		Directory.CreateDirectory( folder );
		// Replaces any events.txt already in the folder, wrapping the documents as the rows array.
		File.WriteAllText( Path.Combine( folder, "events.txt" ), "{\"rows\":[" + string.Join( ",", events ) + "]}" );
	}

	// Where the provider keeps its downloads, and reads them first.
	static string CacheFolder
	{
		get { return Path.Combine( Application.temporaryCachePath, "Calendar" ); }
	}

	static void StartScene()
	{
		// Set before SkyCore is added so the pref is in place when the scene starts; Frames then
		// runs its first frame.
		PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		Frames();
	}

	[Fact]
	public void TheProviderLoadsTheShippedEventsSortedByStart()
	{
		var provider = new CalendarProvider();

		var events = provider.GetEvents();
		string shipped = File.ReadAllText( Path.Combine( Application.streamingAssetsPath, "calendar", "events.txt" ) );
		// The count of "_id" keys in the shipped file must equal the events kept, so no shipped
		// event is dropped; OrderBy is stable, so equality with the sorted copy means the list
		// already comes in start order.
		Assert.Equal( shipped.Split( "\"_id\"" ).Length - 1, events.Count );
		Assert.Equal( events.OrderBy( e => e.StartDate ), events );
		Assert.All( events, e => Assert.NotNull( e.TypeOfEvent ) );
		Assert.NotEmpty( provider.GetCategories() );
	}

	[Fact]
	public void EventsWithoutNameMediaOrKnownTypeAndExcludedKindsAreDropped()
	{
		// Kept, by start: typeMedia 2461100, custom 2461150, opposition 2461200, conjunction
		// 2461300. Dropped, all dated 2461000: noName, noMedia (no media and no type to lend one),
		// unknownType, the occultation, the meteor shower and the conjunction whose second object
		// is 1-49669.
		WriteEvents( CacheFolder,
			Event( "conjunction", "Jupiter and Saturn", "m", Conjunction, 2461300, "4-5", "4-6" ),
			Event( "opposition", "Jupiter at opposition", "m", Opposition, 2461200, "4-5" ),
			Event( "typeMedia", "Full Moon", "", FullMoon, 2461100, "4-31" ),
			Event( "custom", "Open day", "m", "", 2461150 ),
			Event( "noName", "", "m", Opposition, 2461000, "4-5" ),
			Event( "noMedia", "Open night", "", "", 2461000 ),
			Event( "unknownType", "Something", "m", "00000000-0000-0000-0000-000000000000", 2461000 ),
			Event( "occultation", "Moon covers Mars", "m", Occultation, 2461000, "4-31", "4-4" ),
			Event( "meteors", "Perseids", "m", MeteorShower, 2461000 ),
			Event( "starConjunction", "Moon near Regulus", "m", Conjunction, 2461000, "4-31", "1-49669" ) );

		var provider = new CalendarProvider();

		// A missing media id is taken from the event's type; a missing type is the custom type.
		Assert.Equal( new[] { "typeMedia", "custom", "opposition", "conjunction" }, provider.GetEvents().Select( e => e.EventID ) );
		// typeMedia sorts first, so index 0 is the event whose media came from its Full Moon type.
		Assert.Equal( "type_FullMoon", provider.GetEvents()[0].MediaID );
	}

	[Fact]
	public void EventsAreFoundByCategoryObjectTextAndToday()
	{
		// The scene (for the catalogue) starts before the file is written, so the shared
		// provider it may create keeps the shipped events for the other tests.
		StartScene();
		// Starts around now: moon a day ago, open in half a day, giant in two days, pair in forty,
		// which is also their sorted order.
		double now = JD( DateTime.UtcNow );
		WriteEvents( CacheFolder,
			Event( "moon", "Full Moon", "m", FullMoon, now - 1, "4-31" ),
			Event( "open", "Open day (observatory)", "m", "", now + 0.5 ),
			Event( "giant", "Giant at opposition", "m", Opposition, now + 2, "4-5" ),
			Event( "pair", "Great pair", "m", Conjunction, now + 40, "4-5", "4-6" ) );
		var provider = new CalendarProvider();
		Func<IEnumerable<CalendarEvent>, string[]> ids = events => events.Select( e => e.EventID ).ToArray();

		// Only the shipped categories that some event belongs to: by object first, then by type.
		var categories = provider.GetCategories();
		// giant and pair are the only events listing 4-5, moon the only one listing 4-31, and
		// giant the only opposition; no other category is expected, though pair and open have
		// types of their own.
		Assert.Equal( new[] { "Jupiter", "The Moon", "Oppositions" }, categories.Select( c => c.Name ) );
		Assert.Equal( new[] { "giant", "pair" }, ids( provider.GetEvents( categories[0] ) ) );
		Assert.Equal( new[] { "giant" }, ids( provider.GetEvents( categories[2] ) ) );

		// Solar object id 5 yields the two events that list 4-5; a null object yields null, not an
		// empty list.
		Assert.Equal( new[] { "giant", "pair" }, ids( provider.GetEvents( (IInfoObject)Objects.Instance.FindSolarObjectById( 5 ) ) ) );
		Assert.Null( provider.GetEvents( (IInfoObject)null ) );

		// Words of the name, the type or an object's title that begin with the text.
		Assert.Equal( new[] { "giant", "pair" }, ids( provider.GetEvents( "jup" ) ) );
		Assert.Equal( new[] { "giant", "pair" }, ids( provider.GetEvents( "g" ) ) );
		Assert.Equal( new[] { "pair" }, ids( provider.GetEvents( "gr" ) ) );
		Assert.Equal( new[] { "giant" }, ids( provider.GetEvents( "gi" ) ) );
		Assert.Empty( provider.GetEvents( "upiter" ) );
		Assert.Equal( new[] { "moon" }, ids( provider.GetEvents( "FULL" ) ) );
		Assert.Equal( new[] { "open" }, ids( provider.GetEvents( "(obs" ) ) );
		Assert.Empty( provider.GetEvents( "[" ) );

		// moon began a day ago and open starts within half a day, so the expected today index is
		// 1, open's place in moon, open, giant, pair.
		Assert.Equal( 1, provider.FindTodayIndex( provider.GetEvents() ) );
	}

	// The server's calendar: the shipped types and categories, and these events.
	static LocalServer CalendarServer( params string[] events )
	{
		var server = new LocalServer();
		// The files sit under www of the server root and are fetched at /calendars/SolarWalk2/v6/,
		// the URL the provider is pointed at below.
		string files = Path.Combine( server.Root, "www", "calendars", "SolarWalk2", "v6" );
		WriteEvents( files, events );
		// Only the events are the test's own; types and categories are copies of the shipped
		// files, so type ids resolve as they do offline.
		foreach( string name in new[] { "eventTypes.txt", "categories.txt" } )
			File.Copy( Path.Combine( Application.streamingAssetsPath, "calendar", name ), Path.Combine( files, name ) );
		// Callers save the old value before calling and restore it in finally, since the variable
		// outlives the test.
		Environment.SetEnvironmentVariable( "CALENDAR_SERVER_URL", server.Url + "/calendars/SolarWalk2/v6/" );
		return server;
	}

	[Fact]
	public void UpdateDataDownloadsTheCalendarAndCompletesWhenNothingChanged()
	{
		// Read before CalendarServer overwrites the variable.
		string url = Environment.GetEnvironmentVariable( "CALENDAR_SERVER_URL" );
		using var server = CalendarServer( Event( "served", "Saturn at opposition", "m", Opposition, 2461317.5, "4-6" ) );
		try
		{
			var provider = new CalendarProvider();
			var results = new List<bool>();

			// UpdateData reports through its callback, and the download ends over frames, hence
			// the wait for the first result.
			provider.UpdateData( results.Add );
			FramesUntil( () => results.Count == 1 );
			Assert.Equal( new[] { true }, results );
			Assert.Equal( new[] { "served" }, provider.GetEvents().Select( e => e.EventID ) );
			// Only Oppositions, the one category the served event falls in.
			Assert.Equal( new[] { "Oppositions" }, provider.GetCategories().Select( c => c.Name ) );

			// The server answers "not modified" for all three files.
			provider.UpdateData( results.Add );
			FramesUntil( () => results.Count == 2 );
			Assert.Equal( new[] { true, true }, results );
			Assert.False( provider.FailedToUpdateData );
			// Three 304 lines in the server's log show each of the three files was asked for again
			// and left as it was; the callback still reports true and the events stay as
			// downloaded.
			Assert.Equal( 3, server.Log.Count( line => line.Contains( "\" 304 " ) ) );
			Assert.Equal( new[] { "served" }, provider.GetEvents().Select( e => e.EventID ) );
		}
		finally
		{
			Environment.SetEnvironmentVariable( "CALENDAR_SERVER_URL", url );
		}
	}

	[Fact]
	public void RemindersComeOnePerTenOClockSlotForTheNext30DaysAndGoWhenSwitchedOff()
	{
		// DateTime.Today is local midnight, so the starts below are local times, which JD turns to
		// UTC.
		DateTime today = DateTime.Today;
		// past is over; first (day 2, 12:00) and second (day 5, 11:00) each expect a reminder at
		// 10:00 that day; sameSlot (day 3, 9:00) is expected to add none beside first's; far, 40
		// days out, lies beyond 30 days.
		WriteEvents( CacheFolder,
			Event( "past", "Full Moon", "m", FullMoon, JD( today.AddDays( -1 ).AddHours( 12 ) ) ),
			Event( "first", "Full Moon", "m", FullMoon, JD( today.AddDays( 2 ).AddHours( 12 ) ) ),
			Event( "sameSlot", "Full Moon", "m", FullMoon, JD( today.AddDays( 3 ).AddHours( 9 ) ) ),
			Event( "second", "Full Moon", "m", FullMoon, JD( today.AddDays( 5 ).AddHours( 11 ) ) ),
			Event( "far", "Full Moon", "m", FullMoon, JD( today.AddDays( 40 ).AddHours( 12 ) ) ) );
		// A reminder that is not the calendar's: switching off must leave it scheduled, and the
		// reminders lambda skips it because its user info lacks the calendar event key.
		var other = new NotificationScript.LocalNotification( DateTime.UtcNow.AddDays( 1 ), "other", "other", new Dictionary<string, string> { { "other", "1" } } );
		Singleton<NotificationScript>.Instance.ScheduleLocalNotifications( new List<NotificationScript.LocalNotification> { other } );
		var provider = new CalendarProvider();
		Func<List<NotificationScript.LocalNotification>> reminders = () => Singleton<NotificationScript>.Instance.ScheduledLocalNotifications
			.Where( n => n.UserInfo.ContainsKey( CalendarProvider.CalendarEventIDKey ) ).ToList();

		// Switched on twice: the reminders are rebuilt, not doubled.
		provider.UpdateCalendarNotifications( true, true );
		provider.UpdateCalendarNotifications( true, true );
		var scheduled = reminders();
		// Exactly these two ids after two calls, so the second call replaced the first call's
		// reminders.
		Assert.Equal( new[] { "first", "second" }, scheduled.Select( n => n.UserInfo[CalendarProvider.CalendarEventIDKey] ) );
		var tenOClock = new[] { today.AddDays( 2 ).AddHours( 10 ), today.AddDays( 5 ).AddHours( 10 ) };
		Assert.All( scheduled.Zip( tenOClock ), pair => Assert.Equal( pair.Second, pair.First.FireDate.ToLocalTime(), TimeSpan.FromSeconds( 1 ) ) );
		Assert.All( scheduled, n => Assert.Equal( "Today: Full Moon", n.Body ) );

		provider.UpdateCalendarNotifications( false, false );
		Assert.Empty( reminders() );
		Assert.Contains( other, Singleton<NotificationScript>.Instance.ScheduledLocalNotifications );
	}

	[Fact]
	public void TheCalendarListsEventsOpensATappedOneAndShowsItsObjectAtItsTime()
	{
		// The server has the shipped events and one of its own, which the start downloads.
		string shipped = File.ReadAllText( Path.Combine( Application.streamingAssetsPath, "calendar", "events.txt" ) );
		// The text between the file's first '[' and last ']', i.e. the shipped rows, appended
		// after the served event so the server lists both.
		string shippedRows = shipped.Substring( shipped.IndexOf( '[' ) + 1, shipped.LastIndexOf( ']' ) - shipped.IndexOf( '[' ) - 1 );
		string url = Environment.GetEnvironmentVariable( "CALENDAR_SERVER_URL" );
		// served starts three days from now, among the events near today.
		using var server = CalendarServer( Event( "served", "Saturn at opposition", "m", Opposition, JD( DateTime.UtcNow ) + 3, "4-6" ), shippedRows );
		StartScene();
		// Paid: events of any date open.
		StoreManager.Instance.SetPaidForTests( true );
		try
		{
			// No event is about the Sun.
			SkyCore.selection.SelectedObject = Objects.sun;
			Tap( InterfaceScript.Instance.topBar.MenuButton );
			Frames( 60 );
			var calendar = (CalendarView)InterfaceScript.Instance.calendarPanel;
			Assert.True( calendar.IsOpened );
			var list = calendar.GetComponentInChildren<CalendarGeneralEventList>();
			// The list first shows the events it already has and gains served only when the
			// download ends.
			FramesUntil( () => list.Events.Any( e => e.EventID == "served" ) );
			Assert.Contains( list.Events, e => e.EventID == "served" );
			var events = calendar.Provider.GetEvents();
			// The list shows the provider's events in the same order, with the same today index.
			Assert.Equal( events, list.Events );
			Assert.Equal( calendar.Provider.FindTodayIndex( events ), list.TodayIndex );

			// A row well inside the list, the first after the today row if there is one.
			var rows = Enumerable.Range( 0, list.ItemCount( 0 ) ).Select( i => list.GetItem( 0, i ) as CalendarEventItemView )
				.Where( row => row != null && Mathf.Abs( row.position.y - list.position.y ) < list.size.y / 2 - 2 * row.size.y ).ToList();
			// Rows are kept only if their centre lies more than two row heights inside the list's
			// half height, so the tap lands on a fully shown row; the row after today's is tapped
			// when it is kept, otherwise the last kept row.
			var tapped = rows.FirstOrDefault( row => list.GetItem( 0, list.TodayIndex + 1 ) == row ) ?? rows.Last();
			Tap( tapped );
			Frames( 80 );

			var details = calendar.GetComponentInChildren<CalendarGeneralEventView>();
			Assert.NotNull( details );
			CalendarEvent shown = details.Event;
			// The tapped row's text and comment must be the name and date the formatter gives the
			// opened event, tying the details to that row.
			Assert.Equal( tapped.Text, calendar.Provider.Formatter.FormatName( shown ) );
			Assert.Equal( tapped.Comment, calendar.Provider.Formatter.FormatDate( shown ) );

			Tap( details.InfoList.ViewButton );
			// The Sun was selected because no event is about it, so a change of selection can only
			// come from the view button.
			FramesUntil( () => SkyCore.selection.SelectedObject != Objects.sun );
			Assert.False( calendar.IsOpened );
			Assert.Same( shown.SelectedObject, SkyCore.selection.SelectedObject );
			// The clock is set to the event's start, to within 0.001 days, about 86 seconds.
			Assert.Equal( shown.StartDate.Value, TimeManager.Instance.JD, 0.001 );
		}
		finally
		{
			StoreManager.Instance.SetPaidForTests( false );
			Environment.SetEnvironmentVariable( "CALENDAR_SERVER_URL", url );
		}
	}

	[Fact]
	public void TheTimePickersDrumsShowAndTakeTheListsLocalTime()
	{
		// The machine's zone is Tokyo's, 9 hours ahead of UTC all year (.NET reads TZ again once its cache is cleared).
		string zone = Environment.GetEnvironmentVariable( "TZ" );
		Environment.SetEnvironmentVariable( "TZ", "Asia/Tokyo" );
		TimeZoneInfo.ClearCachedData();
		try
		{
			StartScene();
			// 20:50 UTC on 21 December is 5:50 on 22 December in Tokyo, which the drums should
			// show.
			TimeManager.Instance.JD = JD( new DateTime( 2026, 12, 21, 20, 50, 0, DateTimeKind.Utc ) );
			Tap( InterfaceScript.Instance.topBar.MenuButton );
			Frames( 60 );
			var calendar = (CalendarView)InterfaceScript.Instance.calendarPanel;
			Tap( calendar.GetComponentInChildren<CalendarGeneralEventList>().TimePickerButton );
			Frames( 90 );
			TimePickView view = calendar.GetComponentInChildren<CalendarTimePickView>().TimePickView;
			DrumTimePicker drums = view.timePicker;

			// The drums show the local time, as the list does; the limits read as the dates they are.
			Assert.Equal( "Dec 22, 2026 5:50", drums.Time.Format( false ) );
			Assert.Contains( " from Jan 1, 1000 ", view.transform.Find( "WarningText" ).GetComponent<SpriteText>().Text );

			// The hour drum, the fourth of five, dragged up a row and a bit.
			float width = drums.size.x * drums.PixelScale;
			// Screen x is the screen centre plus the drums' offset plus (3.5/5 - 0.5) = 0.2 of
			// their width, the middle of the fourth of five equal drums; PixelScale turns design
			// units into pixels.
			Input.mousePosition = new Vector2( Screen.width / 2 + drums.position.x + width * ( 3.5f / 5 - 0.5f ), Screen.height / 2 + drums.position.y );
			Input.SetMouseButton( 0, true );
			Frames();
			// 1.2 rows upward: more than one row so the drum turns, and it is expected to settle
			// exactly one hour later.
			Input.mousePosition += new Vector3( 0, 1.2f * drums.rowHeight * drums.PixelScale, 0 );
			Frames( 2 );
			Input.SetMouseButton( 0, false );
			Frames( 10 );
			Assert.Equal( "Dec 22, 2026 6:50", drums.Time.Format( false ) );

			// 6:50 in Tokyo is 21:50 UTC.
			Tap( view.confirmButton );
			Frames( 90 );
			// A tolerance of 1e-4 days is under 9 seconds.
			Assert.Equal( JD( new DateTime( 2026, 12, 21, 21, 50, 0, DateTimeKind.Utc ) ), TimeManager.Instance.JD, 1e-4 );
		}
		finally
		{
			Environment.SetEnvironmentVariable( "TZ", zone );
			TimeZoneInfo.ClearCachedData();
		}
	}

	[Fact]
	public void WithoutPremiumOnlyEventsOfTheNext30DaysOpenAndOthersOfferTheStore()
	{
		StartScene();
		Tap( InterfaceScript.Instance.topBar.MenuButton );
		Frames( 60 );
		var calendar = (CalendarView)InterfaceScript.Instance.calendarPanel;
		var list = calendar.GetComponentInChildren<CalendarGeneralEventList>();
		// Rows whose event starts before now or more than 30 days on are expected greyed; Single
		// needs each row's formatted date and name to match exactly one event.
		double now = JD( DateTime.UtcNow );
		var rows = Enumerable.Range( 0, list.ItemCount( 0 ) ).Select( i => list.GetItem( 0, i ) as CalendarEventItemView ).Where( row => row != null ).ToList();
		Assert.All( rows, row =>
		{
			var ev = list.Events.Single( e => calendar.Provider.Formatter.FormatDate( e ) == row.Comment && calendar.Provider.Formatter.FormatName( e ) == row.Text );
			Assert.Equal( ev.StartDate < now || ev.StartDate > now + 30, row.IsGrayedOut );
		} );

		// Taps on locked events are counted here through StoreSelected; the handler is removed in
		// finally even when an assertion fails.
		int store = 0;
		Action toStore = () => store++;
		calendar.Provider.StoreSelected += toStore;
		try
		{
			// A greyed row fully inside the list, chosen by the same rule as in the paid test, so
			// the tap reaches it.
			var greyed = rows.First( row => row.IsGrayedOut && Mathf.Abs( row.position.y - list.position.y ) < list.size.y / 2 - 2 * row.size.y );
			Tap( greyed );
			Frames( 80 );
			Assert.Equal( 1, store );
			// No details view opens for a locked event.
			Assert.Null( calendar.GetComponentInChildren<CalendarGeneralEventView>() );
		}
		finally
		{
			calendar.Provider.StoreSelected -= toStore;
		}
	}
}
