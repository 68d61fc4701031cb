using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class StatesTests : EngineTest
{
	[Fact]
	public void SaveThenLoadRoundTripsEverySetting()
	{
		States.magnitude = 0.8f;
		States.isOrreryMode = true;
		States.isSounds = false;
		States.isMusic = false;
		States.isPlanetSounds = false;
		States.isImperial = true;
		States.isFahrenheit = true;
		States.isOrbits = false;
		States.isArtificialObjects = false;
		States.isCaptions = false;
		States.shouldShowTutorial = false;
		States.isStarsSelectable = false;
		States.isCalendarNotificationOn = false;
		States.isVisualEffects = true;
		States.Save();

		// A new run: the settings come back from the file.
		EngineLoop.Reset();
		States.isOrreryMode = false;
		States.isImperial = false;
		States.isSounds = true;
		States.magnitude = 0f;
		States.Load();

		Assert.Equal( 0.8f, States.magnitude );
		Assert.True( States.isOrreryMode );
		Assert.False( States.isSounds );
		Assert.False( States.isMusic );
		Assert.False( States.isPlanetSounds );
		Assert.True( States.isImperial );
		Assert.True( States.isFahrenheit );
		Assert.False( States.isOrbits );
		Assert.False( States.isArtificialObjects );
		Assert.False( States.isCaptions );
		Assert.False( States.shouldShowTutorial );
		Assert.False( States.isStarsSelectable );
		Assert.False( States.isCalendarNotificationOn );
		Assert.True( States.isVisualEffects );
	}

	[Fact]
	public void AStoredValueOtherThanOneReadsAsFalse()
	{
		PlayerPrefs.SetInt( "Captions", 2 );
		States.Load();
		Assert.False( States.isCaptions );
		Assert.True( States.isOrbits );
	}

	[Fact]
	public void VisualEffectsAreForcedOffWithoutHDR()
	{
		PlayerPrefs.SetInt( "VisualEffects", 1 );
		SystemInfo.unsupportedRenderTextureFormats.Add( RenderTextureFormat.ARGBHalf );
		States.Load();
		Assert.False( States.isVisualEffects );
	}
}
