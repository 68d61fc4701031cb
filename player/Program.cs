// The example that does the engine's part: it creates the start object, runs frames and exits.
using System;
using UnityEngine;
using Evrerel.SolarWalk;

static class Program
{
	static int Main( string[] args )
	{
		int frames = args.Length > 0 ? int.Parse( args[0] ) : 60;
		new GameObject( "SkyCore" ).AddComponent<SkyCore>();
		for( int i = 0; i < frames; i++ )
			EngineLoop.RunFrame();
		Console.WriteLine( "ran " + frames + " frames" );
		return 0;
	}
}
