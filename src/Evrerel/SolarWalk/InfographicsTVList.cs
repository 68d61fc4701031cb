/*
 * Builds and fills the TV-style infographic table. UpdateTable instantiates one inactive row per
 * item, SetContent writes texts once, and GetImagesAsync fetches textures for image rows. _rows
 * and _itemsInfo stay index-aligned, so row i always shows item i.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.SolarWalk;

namespace Evrerel.SolarWalk
{
	public class InfographicsTVList : InfographicsList
	{
		private readonly Dictionary<InfographicsItemType, string> _typeToPrefabName = new Dictionary<InfographicsItemType, string>()
		{
			{ InfographicsItemType.Text, "Prefabs/Interface/Info/Infographics/InfographicsTVTextRow" },
			{ InfographicsItemType.Image, "Prefabs/Interface/Info/Infographics/InfographicsSingleImageRow" }
		};
		
		
		
		
		/// <summary>
		/// New rows are built first and only then are the old ones destroyed and replaced;
		/// resetting _IsContentSet makes the next SetContent fill the new rows.
		/// </summary>
		public override void UpdateTable(IList<InfographicsItemInfo> itemsInfo, string objectName)
		{
			_itemsInfo = itemsInfo;
			_objectName = objectName;
			needsReload = true;
			
			var rows = new List<InfographicsRow>();
			for (int i = 0; i < _itemsInfo.Count; i++)
			{
				var itemInfo = _itemsInfo[i];
				var prefabName = _typeToPrefabName[itemInfo.Type];
				var prefab = (GameObject)(Resources.Load(prefabName));
				InfographicsRow instance = GameObject.Instantiate(prefab).GetComponent<InfographicsRow>();
				UIUtils.ChangeStyleRecursively(instance.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				instance.gameObject.transform.parent = this.transform;
				instance.SetActive(false);
				rows.Add(instance);
			}
			
			
			
			// hide separators when iamge is going after text, both on left and on right columns
			for (int i = 0; i < rows.Count - 1; i++)
			{
				if (rows[i] is InfographicsTextRow)
					(rows[i] as InfographicsTextRow).IsSeparatorVisible = !(rows[i + 1] is InfographicsImageRow);
			}
			
			
			
			DestroyRows();
			_rows = rows.ToArray();
			_IsContentSet = false;
		}
		


		
		protected override void SetContent()
		{
			if (_IsContentSet)
				return;
			_IsContentSet = true;

			// The loop counters i and j advance together, relying on UpdateTable having created
			// exactly one row per item.
			for (int i = 0, j = 0; i < _rows.Length; i++, j++)
			{
				var row = _rows[i];
				var itemInfo = _itemsInfo[j];
				
				if (itemInfo.Type == InfographicsItemType.Text)
				{
					var textRow = row as InfographicsTextRow;
					InfographicsRow.SetKeyAndValue(textRow.Key, textRow.Value, itemInfo);
				}
				else if (itemInfo.Type == InfographicsItemType.Image)
				{
					var imageRow = row as InfographicsImageRow;
					InfographicsRow.SetKeyAndValue(imageRow.LeftKey, imageRow.LeftValue, itemInfo);
				}
			}
		}
		
		
		public void LoadImages()
		{
			GetImagesAsync();
		}
		
		protected override void GetImagesAsync()
		{
			// The captured name lets the callback discard results that arrive after the table
			// switched to another object or lost its rows.
			var objName = _objectName; // save the current object name
			InfographicsProvider.GetImagesAsync(_objectName,
				_itemsInfo.Where(x => x.Type == InfographicsItemType.Image).Select(x => x.Name),
				PixelScale,
				(texMap) =>
				{
					if (objName != _objectName || _rows == null) // ignore the result when object has been changed
						return;

					// A null result becomes an empty map, so every image row shows its error
					// state.
					if (texMap == null)
						texMap = new Dictionary<string, Texture2D>();
					
					for (int i = 0, j = 0; i < _rows.Length; i++, j++)
					{
						var row = _rows[i];
						var itemInfo = _itemsInfo[j];
						
						if (itemInfo.Type == InfographicsItemType.Image)
						{
							Texture2D leftTexture = null;
							texMap.TryGetValue(itemInfo.Name, out leftTexture);
							var imageRow = row as InfographicsImageRow;
							// Layout and sprite assignment are queued through Dispatcher, while
							// the content or error visibility switches immediately.
							if (leftTexture != null)
								Dispatcher.Add(() => { imageRow.Layout(imageRow.parent); });
							if (leftTexture != null)
							{
								imageRow.SetLeftContentVisible();
								Dispatcher.Add(() => { InfographicsImageRow.SetSpriteImage(imageRow.LeftImage, leftTexture); });
							}
							else
							{
								imageRow.SetLeftErrorVisible();
							}
						
						}
					}
				});
		}

	}
}
