/*
 * Turns a CSV gazetteer of named surface features into two binary files and reads them back.
 * LoadDataText walks the text line by line with the ref-string field readers; each reader returns
 * one field and trims it off the front of the line. It filters rows and builds the category list,
 * then sorts categories and features and remaps feature kinds to the sorted category order.
 * ConvertDataTextToBinary chains that parse with the two writers, and LoadDataBinary reads both
 * record streams from the Atlas folder under streaming assets. Each binary file is an Int32 count
 * followed by that many records, written by Save and read by Load.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky.Atlas
{
	public class LocationConverter
	{
		public LocationConverter()
		{
		}

		/// <summary>
		/// Expects src to start with a quote. For "\"Alpha\",12" it returns Alpha and leaves "12",
		/// dropping the closing quote and the separator after it; Math.Min lets a final field leave
		/// an empty string. When the first character is not a quote it returns empty and consumes
		/// nothing. It throws on an empty string or when there is no closing quote.
		/// </summary>
		public static string GetQuotedString( ref string src )
		{
			if( src[ 0 ] != '\"' )
				return string.Empty;

			int second = src.IndexOf( '\"', 1 );
			string res = src.Substring( 1, second - 1 );
			src = src.Substring( Math.Min( second + 2, src.Length ) );

			return res;
		}

		/// <summary>
		/// Parses up to the next comma with the invariant culture's float format; a field with no
		/// comma after it makes IndexOf return -1 and Substring throw.
		/// </summary>
		public static float GetFloat( ref string src )
		{
			int index = src.IndexOf( ',' );
			float res = float.Parse( src.Substring( 0, index ), CultureInfo.InvariantCulture );
			src = src.Substring( index + 1 );
			return res;
		}

		/// <summary>
		/// Splits at the first comma like GetFloat but keeps the raw text, so a value containing a
		/// comma is cut at it.
		/// </summary>
		public static string GetUnquotedString( ref string src )
		{
			int index = src.IndexOf( ',' );
			string res = src.Substring( 0, index );
			src = src.Substring( index + 1 );
			return res;
		}

		/// <summary>
		/// basePath carries no extension: "data/moon" reads data/moon.csv and writes
		/// data/moon_features.bin and data/moon_categories.bin.
		/// </summary>
		public static void ConvertDataTextToBinary( string basePath )
		{
			var fd = new FeatureData[ 0 ];
			var cd = new Category[ 0 ];
			LoadDataText( basePath + ".csv", out fd, out cd );
			WriteFeaturesBinary( basePath + "_features.bin", fd );
			WriteCategoriesBinary( basePath + "_categories.bin", cd );
		}

		public static void LoadDataText( string path, out FeatureData[] featureData, out Category[] categoryData )
		{
			var listFD = new List<FeatureData>();
			var listCD = new List<Category>();
			using( StreamReader sr = new StreamReader( path ) )
			{
				// The first line holds only the size threshold, parsed with the current culture,
				// unlike the per-row floats.
				var line = sr.ReadLine();

				//do not convert feature with size less then this max
				var minSizeFeature = float.Parse( line );

				while( (line = sr.ReadLine()) != null)
				{
					var newFeature = new FeatureData();
					var newCat = new Category();
					var name = GetQuotedString( ref line );
					var features = GetFloat( ref line );
					var lat = GetFloat( ref line );
					var lon = GetFloat( ref line );
					var kind = GetQuotedString( ref line );
					// A two-part kind such as "Crater, craters" becomes its second part with the
					// first letter upper-cased, "Craters"; any other part count keeps the quoted
					// text unchanged.
					var kindPureArray = kind.Split( new[] { ", " }, StringSplitOptions.RemoveEmptyEntries );
					if( kindPureArray.Length == 2 )
					{
						kind = kindPureArray[ 1 ];
						kind = char.ToUpper( kind[ 0 ] ) + kind.Substring( 1 );
					}
					var ccode = GetUnquotedString( ref line );
					var status = GetQuotedString( ref line );
					var sourceText = GetQuotedString( ref line );
					var copyrightURL = GetQuotedString( ref line );

					// All fields are read before filtering, so a dropped row still has to parse
					// fully. Rows below the threshold, not Approved, or with code SF create no
					// category.
					if( features < minSizeFeature ) 
					{
						continue;
					}

					if( status != "Approved" ) 
					{
						continue;
					}
						
					if( ccode == "SF" )
						continue;

					// Drops a row whose name is the last kept name plus a space and one character,
					// e.g. "Alpha A" right after "Alpha"; only the immediately preceding kept
					// feature is compared.
					if( listFD.Count != 0 ) 
					{
						var preName = listFD[ listFD.Count - 1 ].name;
						if( name.StartsWith( preName ) && name.Length == preName.Length + 2 && name[ name.Length - 2 ] == ' ' ) 
						{
							continue;
						}
					}

					//search category;
					bool isFind = false;
					// After the loop c is the matching category's position, or listCD.Count when
					// none matched, which is exactly the index the new category receives below, so
					// kind = c holds in both cases.
					int c = -1;
					for( c = 0; c < listCD.Count; ++c ) 
					{
						if( listCD[ c ].code == ccode ) 
						{
							isFind = true;
							break;
						}
					}

					if( !isFind ) 
					{
						//add new Category
						newCat.code = ccode;
						newCat.name = kind;
						// index keeps the pre-sort position that the remap after sorting depends
						// on.
						newCat.index = listCD.Count;
						listCD.Add( newCat );
					}

					newFeature.name = name;
					newFeature.realSize = features;
					newFeature.lat = lat;
					newFeature.lon = lon;
					newFeature.loc = (Vector3)MathEx.LonLatDegToDecart( newFeature.lon , newFeature.lat - 0.4 );
					newFeature.kind = c;
					listFD.Add( newFeature );
				}
				sr.Close();

				// list categories and sort them by name
				listCD.Sort( new CategoryComparer() );
				// indexes maps pre-sort position to post-sort position: categories B(0) and A(1),
				// sorted into A, B, give indexes [1, 0].
				var indexes = new int[ listCD.Count ];
				var catList = string.Empty;
				for( int i = 0; i < listCD.Count; ++i ) 
				{
					indexes[ listCD[i].index ] = i;
					catList += listCD[ i ].name + "\n";
				}

				var fileName = Path.GetFileName( path );
				path = Path.GetDirectoryName( path );
				// The sorted names go one per line to a file beside the CSV, named after it with
				// "_cat.txt", e.g. moon_cat.txt.
				path = Path.Combine( path, Path.GetFileNameWithoutExtension( fileName ) + "_cat.txt" );
				using( StreamWriter sw = new StreamWriter( new FileStream( path, FileMode.OpenOrCreate, FileAccess.Write ) ) )
				{
					sw.Write( catList );
					sw.Flush();
				}	

				//Update index cat in feature data
				for( int i = 0; i < listFD.Count; ++i ) 
				{
					// The element is rewritten and stored back at the same position so the list
					// holds the remapped kind.
					var fd = listFD[ i ];
					var c = fd.kind;
					fd.kind = indexes[ c ];

					listFD[ i ] = fd;
				}

				//sort features
				listFD.Sort( new FeatureComparer() );

			}

			featureData = listFD.ToArray();
			categoryData = listCD.ToArray();
		}

		public static void LoadFeaturesBinary( string name, out FeatureData[] res )
		{
			// name is resolved inside the Atlas folder of streaming assets, so files produced by
			// the writers are found only when placed there.
			var resPath = Path.Combine( Path.Combine( Application.streamingAssetsPath, "Atlas" ), name );
			using( var ms = new MemoryStream( Utils.LoadBinaryFromStreamingAssets( resPath ) ) )
			{
				BinaryReader br = new BinaryReader( ms );
				var len = br.ReadInt32();
				res = new FeatureData[ len ];
				for( int i = 0; i != len; ++i ) 
				{
					res[ i ].Load( br );
				}
				br.Close();
			}

		}

		public static void LoadCategoriesBinary( string name, out Category[] res )
		{
			var resPath = Path.Combine( Path.Combine( Application.streamingAssetsPath, "Atlas" ), name );
			using( var ms = new MemoryStream( Utils.LoadBinaryFromStreamingAssets( resPath ) ) )
			{
				BinaryReader br = new BinaryReader( ms );
				var len = br.ReadInt32();
				res = new Category[ len ];
				for( int i = 0; i != len; ++i ) 
				{
					res[ i ].Load( br );
				}
				br.Close();
			}
		}

		public static void LoadDataBinary( string planetName, out FeatureData[] featureData, out Category[] categoryData )
		{
			LoadFeaturesBinary( planetName + "_features.bin", out featureData );
			LoadCategoriesBinary( planetName + "_categories.bin", out categoryData );
		}

		/// <summary>
		/// Records are written in array order, which the loader preserves; feature kinds index into
		/// the categories file written alongside.
		/// </summary>
		public static void WriteFeaturesBinary( string path, FeatureData[] features )
		{
			using( BinaryWriter bw = new BinaryWriter( new FileStream( path, FileMode.OpenOrCreate, FileAccess.Write ) ) )
			{
				bw.Write( features.Length );
				foreach( var f in features ) 
				{
					f.Save( bw );
				}
				bw.Flush();
				bw.Close();
			}
		}

		public static void WriteCategoriesBinary( string path, Category[] categories )
		{
			using( BinaryWriter bw = new BinaryWriter( new FileStream( path, FileMode.OpenOrCreate, FileAccess.Write ) ) )
			{
				bw.Write( categories.Length );
				foreach( var c in categories ) 
				{
					c.Save( bw );
				}
				bw.Flush();
				bw.Close();
			}


		}
	}
}
