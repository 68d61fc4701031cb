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
	readonly string folder = Path.Combine( Path.GetTempPath(), "solar-tests-" + Guid.NewGuid().ToString( "N" ) );

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable( "UNITY_PERSISTENT_DATA_PATH", Path.Combine( folder, "persistent" ) );
		Environment.SetEnvironmentVariable( "UNITY_TEMPORARY_CACHE_PATH", Path.Combine( folder, "cache" ) );
		EngineLoop.Reset();
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		if( Directory.Exists( folder ) )
			Directory.Delete( folder, true );
	}
}
