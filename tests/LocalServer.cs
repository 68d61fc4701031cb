using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

/// <summary>
/// The local server (stubs/servers/servers.py, run by python3) for one test: on a free port, over a root
/// folder of the test's own (files under www, couch documents under couch), gone with its folder on Dispose.
/// </summary>
sealed class LocalServer : IDisposable
{
	readonly Process process;
	readonly List<string> log = new List<string>();

	public readonly string Root = Path.Combine( Path.GetTempPath(), "solar-server-" + Guid.NewGuid().ToString( "N" ) );
	public readonly string Url;

	public LocalServer()
	{
		Directory.CreateDirectory( Root );
		var listener = new TcpListener( IPAddress.Loopback, 0 );
		listener.Start();
		int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
		listener.Stop();
		Url = "http://localhost:" + port;

		var start = new ProcessStartInfo( "python3" ) { RedirectStandardOutput = true, RedirectStandardError = true };
		foreach( string arg in new[] { Script(), port.ToString(), Root } )
			start.ArgumentList.Add( arg );
		process = Process.Start( start );
		process.ErrorDataReceived += ( sender, line ) => { lock( log ) log.Add( line.Data ); };
		process.BeginErrorReadLine();
		if( !( process.StandardOutput.ReadLine() ?? "" ).StartsWith( "serving" ) )
		{
			Dispose();
			throw new InvalidOperationException( "servers.py did not start" );
		}
	}

	static string Script( [CallerFilePath] string file = "" )
	{
		return Path.Combine( Path.GetDirectoryName( Path.GetDirectoryName( file ) ), "stubs", "servers", "servers.py" );
	}

	/// <summary>
	/// The server's log lines so far, one a request.
	/// </summary>
	public string[] Log
	{
		get { lock( log ) return log.Where( line => line != null ).ToArray(); }
	}

	/// <summary>
	/// Writes a file under the root.
	/// </summary>
	public void Write( string path, string text )
	{
		path = Path.Combine( Root, path );
		Directory.CreateDirectory( Path.GetDirectoryName( path ) );
		File.WriteAllText( path, text );
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
		Directory.Delete( Root, true );
	}
}
