/*
 * Tests the interface toolkit without a scene: controls laid out against set screen sizes, a
 * recycling list scrolled by a simulated drag, taps on a button and on tabs, and the tutorial
 * prefab. Most tests add a Driver whose Update reads the mouse and then lays out the root, so each
 * Frames call delivers input and layout as a frame of the program would. Positions are reckoned
 * from the screen centre, while taps use pixels from the bottom left.
 */
using System.Collections.Generic;
using Evrerel;
using Evrerel.Interface;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class InterfaceTests : EngineTest
{
	// Does for a test what the start does each frame: input, then the layout pass.
	class Driver : MonoBehaviour
	{
		public Control root;

		void Update()
		{
			MouseManager.Update();
			if( root != null )
				root.ProceedLayout();
		}
	}

	class NumberList : ListControl
	{
		/// <summary>
		/// Counts of new and recycled item objects, which the scroll test reads.
		/// </summary>
		public int created;
		public int reused;
		readonly List<GameObject> spare = new List<GameObject>();

		public override int ItemCount( int section ) { return 100; }
		public override float GetItemSpace( int section, int index ) { return 40; }

		/// <summary>
		/// Hands out a stashed object first, oldest first, and makes a new one only when none is
		/// spare.
		/// </summary>
		public override Control CreateItem( int section, int index )
		{
			GameObject item;
			if( spare.Count > 0 )
			{
				item = spare[0];
				spare.RemoveAt( 0 );
				reused++;
			}
			else
			{
				item = new GameObject();
				item.AddComponent<Control>();
				created++;
			}
			return item.GetComponent<Control>();
		}

		public override bool WillItemDestroy( Control ctrl, int section, int index )
		{
			// Stashing the object and answering false keeps it alive for CreateItem to hand out
			// again; the reused count shows the list goes along with this.
			spare.Add( ctrl.gameObject );
			return false;
		}
	}

	static Control NewControl( string name, Transform parent )
	{
		var go = new GameObject( name );
		go.transform.parent = parent;
		return go.AddComponent<Control>();
	}

	[Fact]
	public void AControlsRectangleFollowsItsAnchorsAtTwoScreenSizes()
	{
		Screen.width = 1280; Screen.height = 720; Screen.dpi = 96;
		var root = NewControl( "Root", null );
		var corner = NewControl( "Corner", root.transform );
		corner.Anchor = new[] { Control.anchor.MAX_SIDE, Control.anchor.MIN_SIDE };
		corner.DesignSize = new Vector2( 100, 50 );
		corner.BorderMax.x = 10;
		corner.BorderMin.y = 20;
		var fill = NewControl( "Fill", root.transform );
		fill.BorderMin = new Vector2( 5, 6 );
		fill.BorderMax = new Vector2( 7, 8 );

		// At 1280x720, corner's x is 640 - 10 - 50 = 580 and its y is -360 + 20 + 25 = -315; fill
		// spans 1280 - 5 - 7 = 1268 by 720 - 6 - 8 = 706.
		root.Layout( null );
		Assert.Equal( new Vector2( 100, 50 ), corner.size );
		Assert.Equal( new Vector2( 580, -315 ), corner.position );
		Assert.Equal( new Vector2( 1268, 706 ), fill.size );

		Screen.width = 800; Screen.height = 600;
		// At 800x600 the same rules give 400 - 60 = 340 and -300 + 45 = -255, and 788 by 586.
		root.Layout( null );
		Assert.Equal( new Vector2( 340, -255 ), corner.position );
		Assert.Equal( new Vector2( 788, 586 ), fill.size );
	}

	[Fact]
	public void AListCreatesOnlyItsVisibleItemsAndReusesThemWhenScrolled()
	{
		Screen.width = 400; Screen.height = 400;
		var list = new GameObject( "List" ).AddComponent<NumberList>();
		list.Anchor = new[] { Control.anchor.CENTER, Control.anchor.CENTER };
		list.DesignSize = new Vector2( 200, 200 );
		new GameObject( "Driver" ).AddComponent<Driver>().root = list;
		// 200 pixels at 40 per item show indices 0 to 4, so five items are made.
		Frames();
		Assert.Equal( 5, list.created );
		Assert.NotNull( list.GetItem( 0, 4 ) );
		Assert.Null( list.GetItem( 0, 5 ) );

		// A drag of 100 pixels upwards.
		Input.mousePosition = new Vector3( 200, 200, 0 );
		Input.SetMouseButton( 0, true );
		Frames();
		// Ten steps of 10 pixels, one per frame, starting at the screen centre, inside the centred
		// list.
		for( int i = 1; i <= 10; i++ )
		{
			Input.mousePosition = new Vector3( 200, 200 + 10 * i, 0 );
			Frames();
		}
		Input.SetMouseButton( 0, false );
		// Sixty frames let the scroll settle after release.
		Frames( 60 );

		// At scroll 100 the view covers 100 to 300: index 1 (40 to 80) is gone and indices 2 to 7
		// show, six items, so one more is made and the rest come from spares.
		Assert.Equal( 100, list.scrollPosition, 0.5f );
		Assert.Null( list.GetItem( 0, 1 ) );
		Assert.NotNull( list.GetItem( 0, 7 ) );
		Assert.Equal( 6, list.created );
		Assert.True( list.reused >= 2 );
	}

	[Fact]
	public void ATapInsideAButtonRaisesItsClickAndATapOutsideDoesNot()
	{
		Screen.width = 1000; Screen.height = 800;
		var ui = NewControl( "UI", null );
		new GameObject( "Driver" ).AddComponent<Driver>().root = ui;
		var button = new GameObject( "Button" ).AddComponent<Button>();
		button.transform.parent = ui.transform;
		button.Anchor = new[] { Control.anchor.MIN_SIDE, Control.anchor.MIN_SIDE };
		button.BorderMin = new Vector2( 100, 100 );
		// From the bottom left the button spans x 100 to 300 and y 100 to 150, so (150, 120) is
		// inside and (350, 120) lies to its right.
		button.DesignSize = new Vector2( 200, 50 );
		var clicked = new List<Button>();
		button.OnButtonClick += who => clicked.Add( who );
		Frames();

		Tap( 150, 120 );
		Assert.Equal( new[] { button }, clicked );
		Tap( 350, 120 );
		Assert.Single( clicked );

		// A handler that throws gets its tap once, not again each frame.
		button.OnButtonClick += who => { throw new System.InvalidOperationException(); };
		// The tap still reaches the first handler once; the three extra frames would add to the
		// count if the click were raised again.
		Tap( 150, 120 );
		Frames( 3 );
		Assert.Equal( 2, clicked.Count );
	}

	[Fact]
	public void ATabControlSwitchesTabs()
	{
		Screen.width = 1000; Screen.height = 800;
		var ui = NewControl( "UI", null );
		new GameObject( "Driver" ).AddComponent<Driver>().root = ui;
		var tabs = new GameObject( "Tabs" ).AddComponent<TabControl>();
		tabs.transform.parent = ui.transform;
		var events = new GameObject( "Events" ).AddComponent<CheckBox>();
		var categories = new GameObject( "Categories" ).AddComponent<CheckBox>();
		foreach( var box in new[] { events, categories } )
		{
			box.transform.parent = tabs.transform;
			box.Anchor = new[] { Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE };
			box.DesignSize = new Vector2( 100, 40 );
		}
		// Both boxes sit at the top left, 100 by 40, and categories is moved 100 right, so a tap
		// at (150, 780), 20 pixels below the top, lands on it.
		categories.BorderMin.x = 100;
		tabs.AddElement( events, false );
		tabs.AddElement( categories, false );
		// Events starts selected, so the checks below show the tap moved the selection.
		tabs.SelectElement( events );
		Frames();

		Tap( 150, 780 );
		// Selected gives the chosen element's object name.
		Assert.Equal( "Categories", tabs.Selected );
		Assert.True( categories.GetOn() );
		Assert.False( events.GetOn() );
	}

	[Fact]
	public void TheTutorialFillsItsSlidesFromTheLocalizationTable()
	{
		Screen.width = 1280; Screen.height = 720;
		var ui = NewControl( "Interface", null );
		new GameObject( "Driver" ).AddComponent<Driver>().root = ui;
		// Parented after creation; one frame lays it out before Open.
		var view = Object.Instantiate( Resources.Load<GameObject>( "Prefabs/Interface/TutorialView" ) );
		view.transform.parent = ui.transform;
		Frames();
		view.GetComponent<TutorialView>().Open();
		Frames( 30 );

		var slide = view.GetComponentInChildren<TutorialSlide>();
		string title = Localization.Localize( "tutorial_slide_1_title", "tutorial" );
		// Fails if the lookup gives back its own key, which would let the next check pass on the
		// key alone.
		Assert.NotEqual( "tutorial_slide_1_title", title );
		Assert.Equal( title, slide.Title.Text );
		// The prefab's page indicator counts eight slides.
		Assert.Equal( 8, view.GetComponentInChildren<PageIndicator>().pageCount );
	}
}
