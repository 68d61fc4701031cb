using System.IO;
using UnityEngine;

namespace Evrerel.Sky.Atlas
{
	/// <summary>
	/// A named place on a body's surface: its size in km, latitude and longitude in degrees, point
	/// on the unit sphere and category index. drawSize, its label size, is computed on load.
	/// </summary>
	public struct FeatureData
	{
		public string name;
		public float realSize;
		public float lat;
		public float lon;
		public Vector3 loc;
		public int kind;
		public float drawSize;

		public void Save( BinaryWriter writer )
		{
			writer.Write( name );
			writer.Write( realSize );
			writer.Write( lat );
			writer.Write( lon );
			writer.Write( loc.x );
			writer.Write( loc.y );
			writer.Write( loc.z );
			writer.Write( kind );
		}

		public void Load( BinaryReader reader )
		{
			name = reader.ReadString();
			realSize = reader.ReadSingle();
			lat = reader.ReadSingle();
			lon = reader.ReadSingle();
			loc = new Vector3( reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() );
			kind = reader.ReadInt32();
		}
	}
}
