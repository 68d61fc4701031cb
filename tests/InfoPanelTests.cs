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

	static void TapInfo()
	{
		Vector2 button = Object.FindObjectOfType<TopBar>().InfoButton.position;
		Tap( button.x + Screen.width / 2f, button.y + Screen.height / 2f );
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
}
