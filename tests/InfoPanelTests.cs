using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;
using static SurfaceTests;

public class InfoPanelTests : EngineTest
{
	[Fact]
	public void TheInfoButtonOpensThePanelWithTheSelectionsSections()
	{
		PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		for( int i = 0; i < 10; i++ )
			EngineLoop.RunFrame();

		TopBar topBar = Object.FindObjectOfType<TopBar>();
		topBar.InfoButton.OnButtonClick( topBar.InfoButton );
		for( int i = 0; i < 30; i++ )
			EngineLoop.RunFrame();

		Assert.True( InterfaceScript.Instance.IsInfo );
		Assert.True( Object.FindObjectOfType<InfoView>().IsOpened );
		InfoProvider info = InfoProvider.Instance;
		Assert.Equal( "Earth", info.Tag );
		Assert.Equal( Localization.Localize( "info_Earth", "info" ), info.generalInfoBody );
		Assert.Contains( "GenInfo", info.availableItems );
		Assert.Contains( "Infographics", info.availableItems );
		Assert.Contains( "Calendar", info.availableItems );
		// The panel's "body - section" title stays in the top bar.
		Assert.StartsWith( info.Title + " - ", topBar.Title.Text );
	}

	[Fact]
	public void EarthsInfographicsGiveTheirLabelsAndValues()
	{
		PlayerPrefs.SetInt( "ShouldShowTutorial", 0 );
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		EngineLoop.RunFrame();

		var items = InfographicsProvider.GetInfographicsItems( (IInfoObject)Objects.earth ).ToList();
		var radius = items.First( item => item.Name == "RADIUS" );
		Assert.Equal( Localization.Localize( "RADIUS_TAG_NAME", "infotags" ), radius.LocalizedName );
		Assert.Contains( "6", radius.LocalizedValue );
		Assert.Contains( items, item => item.Name == "DISTANCE_FROM_SUN" );
		Assert.All( items, item => Assert.False( string.IsNullOrEmpty( item.LocalizedValue ) ) );
	}

	/// <summary>
	/// A craft sets no model type of its own and takes the enum's default, which has bodies: a mission picked
	/// in the panel is drawn where it is, and its Figures section shows.
	/// </summary>
	[Fact]
	public void AMissionPickedInTheInfoPanelIsDrawnWhereItIsAndShowsItsFigures()
	{
		StartSky();
		StoreManager.Instance.SetPaidForTests( true );
		try
		{
			Tap( InterfaceScript.Instance.topBar.InfoButton );
			Frames( 30 );
			var info = (InfoView)InterfaceScript.Instance.infoPanel;
			Tap( info.GetComponentsInChildren<Button>().Single( x => x.name == "MenuMissions" ) );
			Frames( 60 );
			var list = info.GetComponentsInChildren<MissionList>().Single();
			Tap( list.GetItem( 0, list.missionItems.FindIndex( x => x.name == "ACE" ) ) );
			Frames( 60 );

			var ace = (SolarObject)SkyCore.selection.SelectedObject;
			Assert.Equal( "ACE", ace.name );
			BaseBody body = SkyCore.solar.GetSolarGameObject( ace ).GetComponentsInChildren<BaseBody>().Single();
			Assert.True( body.IsVisible );
			Assert.True( Vector3.Distance( (Vector3)ace.position, body.transform.position ) < 1e-6f );
			Assert.Contains( "Figures", InfoProvider.Instance.availableItems );
		}
		finally
		{
			StoreManager.Instance.SetPaidForTests( false );
		}
	}

	static void TapInfo()
	{
		Tap( Object.FindObjectOfType<TopBar>().InfoButton );
		Frames( 60 );
	}

	// The Moon's list of infographics is shorter than Mars's, whose panel was open before.
	[Fact]
	public void TheMoonsInfoOpensItsSectionAfterMarss()
	{
		StartSky();
		FlyTo( "Mars" );
		TapInfo();
		TapInfo();
		FlyTo( "Moon" );
		TapInfo();

		var info = (InfoView)InterfaceScript.Instance.infoPanel;
		Assert.True( InterfaceScript.Instance.IsInfo );
		Assert.Equal( "Moon", InfoProvider.Instance.Tag );
		Assert.Equal( SliderState.OPEN, info.SliderState );
	}

	// In portrait the slider moves up and down: the rating banner shows while the slider is closed and
	// goes while it is open, as in landscape.
	[Fact]
	public void ThePortraitRatingBannerFollowsTheSlider()
	{
		Screen.width = 720;
		Screen.height = 1280;
		StartSky();
		TapInfo();
		var info = (InfoView)InterfaceScript.Instance.infoPanel;
		var rate = info.GetComponentsInChildren<RateView>( true ).Single();
		var slide = info.GetComponentsInChildren<Button>().Single( x => x.name == "SlideButton" );
		Assert.Equal( -rate.DesignSize.y, rate.BorderMin.y );

		Tap( slide );
		Frames( 60 );
		Assert.Equal( SliderState.CLOSED, info.SliderState );
		Assert.Equal( 0, rate.BorderMin.y );

		Tap( slide );
		Frames( 60 );
		Assert.Equal( -rate.DesignSize.y, rate.BorderMin.y );
	}
}
