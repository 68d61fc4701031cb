using System;
using System.IO;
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
}
