using System;
using System.IO;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

// The engine keeps static state, so tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Base of the tests: a fresh engine and fresh data folders for each test.
/// </summary>
public abstract class EngineTest : IDisposable
{
	// One parent for the run: the catalogue's database stays open in the folder of the test that opened it
	// first (it lives as long as the program), so the folders go when the run ends.
	static readonly string run = Path.Combine( Path.GetTempPath(), "solar-tests-" + Guid.NewGuid().ToString( "N" ) );
	readonly string folder = Path.Combine( run, Guid.NewGuid().ToString( "N" ) );

	static EngineTest()
	{
		AppDomain.CurrentDomain.ProcessExit += ( sender, e ) =>
		{
			if( Directory.Exists( run ) )
				Directory.Delete( run, true );
		};
	}

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable( "UNITY_PERSISTENT_DATA_PATH", Path.Combine( folder, "persistent" ) );
		Environment.SetEnvironmentVariable( "UNITY_TEMPORARY_CACHE_PATH", Path.Combine( folder, "cache" ) );
		EngineLoop.Reset();
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
	}

	protected static void Frames( int n = 1 )
	{
		for( int i = 0; i < n; i++ )
			EngineLoop.RunFrame();
	}

	// A tap with the mouse at that screen point (pixels, origin at the bottom left).
	protected static void Tap( float x, float y )
	{
		Input.mousePosition = new Vector3( x, y, 0 );
		Input.SetMouseButton( 0, true );
		Frames();
		Input.SetMouseButton( 0, false );
		Frames();
	}

	// A tap on the middle of a control as laid out in a frame (one design unit is a pixel at this dpi).
	protected static void Tap( Control control )
	{
		Frames();
		Tap( Screen.width / 2f + control.position.x, Screen.height / 2f + control.position.y );
	}
}
