/*
 * Builds label meshes for map features. BuildPlainTextMesh lays out one quad per character in a
 * flat mesh centred on the origin, and MakeSphericalMesh or MakeCylindricalMesh then bends those
 * vertices onto a sphere or a cylinder. MakeMesh chains the flat build with the spherical bend for
 * one FeatureData. All text methods reconfigure one static GUIStyle before using it.
 * UpdateTextMeshUV relies on the four-vertices-per-character order the flat builder produces.
 */
using UnityEngine;

namespace Evrerel.Sky.Atlas
{
	public class POIMeshBuilder
	{
		private POIMeshBuilder() { }

		static POIMeshBuilder instance;
		/// <summary>
		/// Created on the first read of Instance and reused afterwards.
		/// </summary>
		public static POIMeshBuilder Instance
		{
			get
			{
				if( instance == null )
				{
					instance = new POIMeshBuilder();
				}
				return instance;
			}
		}

		public Mesh MakeMesh( FeatureData data, Font font, int fontSize )
		{
			Mesh mesh;
			mesh = BuildPlainTextMesh( data.name, font, fontSize );
			MakeSphericalMesh( data, ref mesh );
			return mesh;
		}

		/// <summary>
		/// Maps the flat mesh's bounding box onto a latitude/longitude patch centred on the feature
		/// and places it on a sphere of radius just above one.
		/// </summary>
		public void MakeSphericalMesh( FeatureData data, ref Mesh textMesh )
		{
			float angleLon = data.lon;
			float angleLat = data.lat;
			float shiftRadius = 1.02f;
			float mSize = data.drawSize;

			// Larger labels sit farther out: drawSize 0.1 gives radius 1.016.
			shiftRadius = 1.015f + mSize * 0.01f;

			// A null mesh is only logged; the bounds reads below still need a mesh.
			if( textMesh == null )
			{
				Debug.Log( "MESH IS NULL (" + data.name + ")" );
			}

			float angX = angleLon * Mathf.Deg2Rad;
			float angY = angleLat * Mathf.Deg2Rad;
			mSize /= 2.0f;
			// The longitude span is divided by cos(latitude) so a label keeps its ground width
			// away from the equator, and the 0.001 floor keeps the divisor nonzero at the poles.
			// Example: drawSize 0.1 at latitude 60° gives mSize 0.05, cosLat 0.5 and a half-span
			// of 0.05 rad.
			float cosLat = Mathf.Max( Mathf.Abs( Mathf.Cos( angY ) ), 0.001f );
			float diffAngleLon = mSize / ( 2.0f * cosLat ); 

			float scaleX = 1.0f;
			// When the full longitude span would exceed π, it is clamped to π and the latitude
			// span shrinks by the same factor, keeping the label's proportions.
			if( 2.0f * diffAngleLon > Mathf.PI )
			{
				scaleX = 2.0f * diffAngleLon / Mathf.PI;
				diffAngleLon = Mathf.PI/2.0f;
			}

			float lonStart = angX - diffAngleLon;
			float lonEnd = angX + diffAngleLon;

			// The latitude half-span follows the text's height-to-width ratio. At the equator the
			// longitude half-span is also mSize/2, so there the label keeps its flat aspect.
			float diffAngleLat = ( mSize / 2.0f ) * textMesh.bounds.extents.y / textMesh.bounds.extents.x;
			diffAngleLat /= scaleX;

			float latStart = angY - diffAngleLat;
			float latEnd = angY + diffAngleLat;

			float xMin = textMesh.bounds.center.x - textMesh.bounds.extents.x;
			float xMax = textMesh.bounds.center.x + textMesh.bounds.extents.x;
			float yMin = textMesh.bounds.center.y - textMesh.bounds.extents.y;
			float yMax = textMesh.bounds.center.y + textMesh.bounds.extents.y;

			Vector3[] vertexes = textMesh.vertices;

			for( int i = 0; i < vertexes.Length; ++i )
			{
				// Normalises each vertex to 0..1 across the bounds, then interpolates longitude
				// and latitude between the patch edges.
				float x = ( vertexes[ i ].x - xMin ) / ( xMax - xMin );
				float y = ( vertexes[ i ].y - yMin ) / ( yMax - yMin );

				float ox = lonStart + x * ( lonEnd - lonStart );
				float oy = latStart + y * ( latEnd - latStart );

                float cosOY = Mathf.Cos( oy );

				// Point on the unit sphere with y up: latitude 0 and longitude 0 give (1, 0, 0).
				vertexes[ i ] = new Vector3( cosOY * Mathf.Cos( ox ), Mathf.Sin( oy ), cosOY * Mathf.Sin( ox ) );
				vertexes[ i ] *= shiftRadius;  // fix z-fight issue with billboards
			}

			textMesh.vertices = vertexes;
			textMesh.RecalculateNormals();
			textMesh.RecalculateBounds();
		}

		/// <summary>
		/// Wraps text around the x axis: a vertex's height above the bounds centre becomes arc
		/// length on a circle of the given radius, starting at angleDeg, and x is kept. A vertex at
		/// centre height with angleDeg 0 lands at (x, 0, -radius). The mesh changes only when the
		/// array is assigned after the loop, so every vertex uses the original bounds centre.
		/// </summary>
		public void MakeCylindricalMesh( float angleDeg, float radius, ref Mesh textMesh )
		{
			Vector3[] vertexes = textMesh.vertices;
			for( int i = 0; i < vertexes.Length; ++i )
			{
				var a = angleDeg * Mathf.PI / 180.0f + ( vertexes[ i ].y - textMesh.bounds.center.y ) / radius;
				var s = Mathf.Sin( a );
				var c = Mathf.Cos( a );
				vertexes[ i ] = new Vector3( vertexes[ i ].x, s * radius, -c * radius );
			}
			textMesh.vertices = vertexes;
			textMesh.RecalculateNormals();
			textMesh.RecalculateBounds();
		}

		public void RequestCharacters( string text, Font font, int fontSize )
		{
			font.RequestCharactersInTexture( text, fontSize );
		}

		/// <summary>
		/// Rewrites only the UVs of a mesh built by BuildPlainTextMesh for the same text, so it
		/// needs at least four UVs per character; characters the font cannot supply keep their old
		/// UVs.
		/// </summary>
		public void UpdateTextMeshUV( ref Mesh mesh, string text, Font font, int fontSize )
		{
			if( textGUIStyle == null )
			{
				textGUIStyle = new GUIStyle();
			}
			textGUIStyle.alignment = TextAnchor.MiddleCenter;
			textGUIStyle.clipping = TextClipping.Overflow;
			textGUIStyle.fixedHeight = 0;
			textGUIStyle.fixedWidth = 0;
			textGUIStyle.font = font;
			textGUIStyle.fontSize = fontSize;
			textGUIStyle.fontStyle = FontStyle.Normal;
			textGUIStyle.richText = false;
			textGUIStyle.stretchHeight = false;
			textGUIStyle.stretchWidth = false;
			textGUIStyle.wordWrap = false;

			var count = text.Length;

			font.RequestCharactersInTexture( text, textGUIStyle.fontSize );

			var uvs = mesh.uv;
			{	
				CharacterInfo charInfo;
				for( int i = 0; i < count; ++i )
				{
					bool isFind = textGUIStyle.font.GetCharacterInfo( text[ i ], out charInfo, fontSize );
					if (isFind)  
					{
						uvs[ i * 4 ] = charInfo.uvTopLeft;
						uvs[ i * 4 + 1 ] = charInfo.uvBottomLeft;
						uvs[ i * 4 + 2 ] = charInfo.uvTopRight;
						uvs[ i * 4 + 3 ] = charInfo.uvBottomRight;
					}
				}

			}

			mesh.uv = uvs;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
		}

		private static GUIStyle textGUIStyle;
		private static GUIContent myContent = new GUIContent();
		/// <summary>
		/// Lays out text with the GUI text engine so character positions match GUI rendering, then
		/// emits four vertices, four UVs and six indices per character.
		/// </summary>
		public Mesh BuildPlainTextMesh( string text, Font font, int fontSize )
		{
			Mesh mesh = new Mesh();
			if( textGUIStyle == null )
			{
				textGUIStyle = new GUIStyle();
			}
			textGUIStyle.alignment = TextAnchor.MiddleCenter;
			textGUIStyle.clipping = TextClipping.Overflow;
			textGUIStyle.fixedHeight = 0;
			textGUIStyle.fixedWidth = 0;
			textGUIStyle.font = font;
			textGUIStyle.fontSize = fontSize;
			textGUIStyle.fontStyle = FontStyle.Normal;
			textGUIStyle.richText = false;
			textGUIStyle.stretchHeight = false;
			textGUIStyle.stretchWidth = false;
			textGUIStyle.wordWrap = false;

			font.RequestCharactersInTexture( text, textGUIStyle.fontSize );

			myContent.text = text;
			Vector2 size = textGUIStyle.CalcSize( myContent );
			// Height is recomputed for the measured width, and r is the layout box the cursor
			// positions are taken from.
			size.y = textGUIStyle.CalcHeight( myContent, size.x );

			var r = Rect.MinMaxRect( 0, 0, size.x, size.y );

			var count = text.Length;

			Vector3[] vertices = new Vector3[ count * 4];

			int[] triangles = new int[ count * 6 ];

			Vector2[] uvs = new Vector2[ count * 4 ];

			{	
				Vector2 kPos;
				CharacterInfo charInfo;

				for( int i = 0; i < text.Length; ++i )
				{
					// Cursor position of character i inside r, in GUI coordinates where y grows
					// downward.
					kPos = textGUIStyle.GetCursorPixelPosition( r, myContent, i );

					bool isFind = textGUIStyle.font.GetCharacterInfo( text[ i ], out charInfo, textGUIStyle.fontSize );
					// A character the font cannot supply keeps zeroed vertices, UVs and indices,
					// which collapses its quad.
					if (isFind)  
					{
						// Subtracting half the text size centres the label on the origin, and the
						// GUI y is negated. Width comes from the glyph's minX..maxX and height is
						// negative, so y is the glyph top and y + height is its bottom.
						var alignedSpace = new Rect( kPos.x - size.x / 2.0f + (float)charInfo.minX, 
							-kPos.y + (float)charInfo.maxY + size.y / 2.0f, 
							(float)( charInfo.maxX - charInfo.minX ), 
							(float)( -charInfo.maxY + charInfo.minY ) );

						// Vertex order is top-left, bottom-left, top-right, bottom-right, matching
						// the UV corners assigned below.
						vertices[ i * 4 ] = new Vector3( alignedSpace.x, alignedSpace.y );
						vertices[ i * 4 + 1 ] = new Vector3( alignedSpace.x, alignedSpace.y + alignedSpace.height );
						vertices[ i * 4 + 2 ] = new Vector3( alignedSpace.x + alignedSpace.width, alignedSpace.y );
						vertices[ i * 4 + 3 ] = new Vector3( alignedSpace.x + alignedSpace.width, alignedSpace.y + alignedSpace.height );
						uvs[ i * 4 ] = charInfo.uvTopLeft;
						uvs[ i * 4 + 1 ] = charInfo.uvBottomLeft;
						uvs[ i * 4 + 2 ] = charInfo.uvTopRight;
						uvs[ i * 4 + 3 ] = charInfo.uvBottomRight;
						// Two triangles per quad, (0,3,1) and (0,2,3), counted from the
						// character's first vertex.
						triangles[ 6 * i ] = 4 * i;
						triangles[ 6 * i + 1 ] = 4 * i + 3;
						triangles[ 6 * i + 2 ] = 4 * i + 1;
						triangles[ 6 * i + 3 ] = 4 * i;
						triangles[ 6 * i + 4 ] = 4 * i + 2;
						triangles[ 6 * i + 5 ] = 4 * i + 3;
					}
				}
			}			

			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			return mesh;
		}
	}
}
