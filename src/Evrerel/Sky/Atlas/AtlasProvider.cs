/*
 * Feeds the atlas list from a provider that Instance creates lazily and then shares.
 * LoadAtlasForPlanet replaces the current PlanetAtlas unless the tag is unchanged.
 * UpdateSearchResults rebuilds the result list and sets SearchMode. The section, item and feature
 * getters then read either that list or the atlas's categories, depending on SearchMode. Items and
 * features are linked through featureIndex, a position in the atlas's feature data.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Sky.Atlas
{
	/// <summary>
	/// The atlas of the body shown in the info panel, as the atlas list shows it: a section per
	/// category with its features; while searching, one section with the categories whose names
	/// hold the search text (as groups, standing for their first feature) and then such features.
	/// </summary>
	public class AtlasProvider
	{
		public class AtlasSection
		{
			public string Title;
		}

		public class AtlasItem
		{
			public string Title;
			public bool IsGroup;
			public int featureIndex;
		}

		static AtlasProvider instance;

		public static AtlasProvider Instance
		{
			get
			{
				if( instance == null )
					instance = new AtlasProvider();
				return instance;
			}
		}

		public string planetName { get; private set; }
		public PlanetAtlas CurrentAtlas { get; private set; }
		public bool SearchMode { get; private set; }

		readonly List<AtlasItem> searchResults = new List<AtlasItem>();

		public void LoadAtlasForPlanet( string planetTag, float planetRadius )
		{
			// Asking again for the loaded tag keeps the current atlas and search state, and a
			// different planetRadius is then ignored.
			if( planetTag == planetName )
				return;
			planetName = planetTag;
			CurrentAtlas = new PlanetAtlas();
			CurrentAtlas.LoadAtlas( planetTag, planetRadius );
		}

		public void UpdateSearchResults( string text )
		{
			// An empty text leaves search mode with no results.
			SearchMode = text.Length > 0;
			searchResults.Clear();
			if( !SearchMode )
				return;
			for( int i = 0; i < CurrentAtlas.CategoriesCount; i++ )
			{
				var category = CurrentAtlas.GetCategoryByIndex( i );
				// Categories without features are left out because a group item stands for its
				// first feature index.
				if( Holds( category.name, text ) && category.fdIndexes.Count > 0 )
					searchResults.Add( new AtlasItem { Title = category.name, IsGroup = true, featureIndex = category.fdIndexes[ 0 ] } );
			}
			for( int i = 0; i < CurrentAtlas.FeatureDataCount; i++ )
			{
				var name = CurrentAtlas.GetFeatureDataByIndex( i ).name;
				if( Holds( name, text ) )
					searchResults.Add( new AtlasItem { Title = name, featureIndex = i } );
			}
		}

		static bool Holds( string name, string text )
		{
			// Ordinal, case-insensitive substring test; for example, "cra" matches "Crater".
			return name.IndexOf( text, StringComparison.OrdinalIgnoreCase ) >= 0;
		}

		public int GetSectionsCount()
		{
			// Search results always form a single section, so the search branches below ignore
			// section.
			return SearchMode ? 1 : CurrentAtlas.CategoriesCount;
		}

		public int GetItemsCount( int section )
		{
			return SearchMode ? searchResults.Count : CurrentAtlas.GetItemsCountInCategory( section );
		}

		public AtlasSection GetAtlasSection( int section )
		{
			return new AtlasSection { Title = SearchMode ? string.Empty : CurrentAtlas.GetCategoryByIndex( section ).name };
		}

		public AtlasItem GetAtlasItem( int section, int index )
		{
			if( SearchMode )
				return searchResults[ index ];
			// Outside search, index is a position within the category and is mapped here to the
			// atlas-wide feature index.
			int featureIndex = CurrentAtlas.GetItemIndexByIndexInCategory( index, section );
			return new AtlasItem { Title = CurrentAtlas.GetFeatureDataByIndex( featureIndex ).name, featureIndex = featureIndex };
		}

		public FeatureData GetFeatureData( int section, int index )
		{
			return CurrentAtlas.GetFeatureDataByIndex( GetAtlasItem( section, index ).featureIndex );
		}
	}
}
