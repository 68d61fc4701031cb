/*
 * Holds one planet's features and categories from the binary atlas files and answers lookups by
 * index, by category and by name. LoadAtlas has to run first. It fills each category's fdIndexes
 * with the positions of its features and derives every feature's drawSize from its real size.
 */
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky.Atlas
{
	public class PlanetAtlas
	{
		FeatureData[] _data;
		Category[] _catData;

		public PlanetAtlas()
		{
		}

		public int CategoriesCount 
		{
			get { return _catData.Length; }
		}

		public int FeatureDataCount
		{
			get { return _data.Length; }
		}

		public int GetItemsCountInCategory(int index)
		{
			return _catData[index].fdIndexes.Count;
		}

		public FeatureData GetFeatureDataByIndex( int index )
		{
			return _data[ index ];
		}

		public FeatureData GetFeatureDataByIndexInCategory( int index, int catIndex )
		{
			return GetFeatureDataByIndex( _catData[ catIndex ].fdIndexes[ index ] );
		}

		public int GetItemIndexByIndexInCategory(int index, int catIndex)
		{
			return _catData[catIndex].fdIndexes[index];
		}

		public Category GetCategoryByIndex( int index )
		{
			return _catData[ index ];
		}

		/// <summary>
		/// The first match wins; a default FeatureData comes back when no name matches.
		/// </summary>
		public FeatureData GetFeatureDataByName( string name )
		{
			for(int i = 0; i != _data.Length; ++i )
				if( _data[ i ].name == name )
			{
				return _data[ i ];
			}

			return new FeatureData();
		}

		/// <summary>
		/// Each feature's kind indexes _catData, so kinds have to lie within the category count.
		/// planetRadius is multiplied by 6371 to give the kilometre value UpdateLabelSize expects,
		/// and only FileLoadException is caught and logged.
		/// </summary>
		public void LoadAtlas( string planetName, float planetRadius )
		{
			try
			{
				LocationConverter.LoadDataBinary(planetName, out _data, out _catData);
				for( int i = 0; i < _data.Length; ++i )
					_catData[_data[i].kind].fdIndexes.Add(i);
				UpdateLabelSize(planetRadius * 6371.0);
			}
			catch(FileLoadException e) 
			{ 
				Debug.Log( "ERROR: LoadAtlas FileNotLoaded with exception" + e);
			}
		}

		/// <summary>
		/// drawSize is real size over planet radius with a floor of 0.005: a 100 km feature on a
		/// 6371 km planet gives about 0.0157.
		/// </summary>
		public void UpdateLabelSize( double planetRadiusKM ) // planetRadiusKM in km
		{            
			for( int i = 0; i < _data.Length; ++i )
			{
				_data[ i ].drawSize = Mathf.Max(0.005f, (float)(_data[ i ].realSize / planetRadiusKM));
			}
		}

		public void GetLocationCoordinates(string place, out Vector3 locationCoordinates)
		{
			locationCoordinates = Vector3.zero;
			// Stays zero when no data is loaded or no name matches.
			for (int i = 0; _data != null && i != _data.Length; ++i )
				if( _data[ i ].name == place )
			{
				locationCoordinates = _data[i].loc;
				return;
			}
		}
	}
}
