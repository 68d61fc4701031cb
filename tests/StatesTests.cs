/*
 * Checks that the settings in States survive a Save followed by a Load, that a stored integer
 * other than one loads as false, and that visual effects stay off when the ARGBHalf render texture
 * format is unsupported.
 */
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

public class StatesTests : EngineTest
{
	[Fact]
	public void SaveThenLoadBringsTheSettingsBack()
	{
		States.magnitude = 0.8f;
		States.isOrreryMode = true;
		States.isSounds = false;
		States.isImperial = true;
		States.Save();

		// A new run: the settings come back from the file.
		EngineLoop.Reset();
		// Each field is set to the opposite of the saved value, so every assertion below proves
		// that Load restored it.
		States.isOrreryMode = false;
		States.isImperial = false;
		States.isSounds = true;
		States.magnitude = 0f;
		States.Load();

		Assert.Equal( 0.8f, States.magnitude );
		Assert.True( States.isOrreryMode );
		Assert.False( States.isSounds );
		Assert.True( States.isImperial );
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
