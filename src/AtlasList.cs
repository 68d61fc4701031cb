/*
 * Fills a ListControl with atlas sections and entries from the AtlasProvider of the AtlasView on
 * the parent object, building localized section headers and entry rows from prefabs. Rows passed
 * to WillItemDestroy are kept in itemCache, up to five, and CreateItem reuses them before it
 * instantiates a new prefab. Clicking a row sends the provider's feature data to the view's
 * OnAtlasItemSelected callback, unless the view is animating. The bottom inset is set from the
 * safe zone in Awake and again on each orientation change.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky.Atlas;

public class AtlasList : ListControl
{
	/// <summary>
	/// Assigned in Awake from the parent object. The atlasProvider property dereferences it, so it
	/// cannot be used before Awake has run.
	/// </summary>
	private AtlasView atlasView;
	/// <summary>
	/// Pool of row objects kept instead of destroyed. WillItemDestroy fills it up to five, and
	/// CreateItem takes rows from the front.
	/// </summary>
	private List<GameObject> itemCache = new List<GameObject>();
	public AtlasProvider atlasProvider
	{
		get
		{
			return atlasView.atlasProvider;
		}
	}

	public override void Awake()
	{
		base.Awake();

		atlasView = transform.parent.gameObject.GetComponent<AtlasView>();
		// Removed again in OnDestroy, so a destroyed list stops receiving orientation events.
		Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;

		// Sets maxInset right away, before any orientation event arrives.
		OrientationChanged();
	}

	void OnDestroy() 
	{
		// HasInstance is checked so that teardown does not reach Instance when no orientation
		// singleton exists.
		if (Singleton<Orientation>.HasInstance)
		{
			Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
		}
	}

	public override int SectionCount()
	{
		// A missing provider gives a list with no sections.
		if (atlasProvider == null)
		{
			return 0;
		}
		return atlasProvider.GetSectionsCount();
	}
	public override int ItemCount(int section)
	{
		return atlasProvider.GetItemsCount(section);
	}
	
	/// <summary>
	/// Keeps the row and returns false while fewer than five are pooled. For example, with five
	/// rows already cached, a sixth call returns true and the row is not added.
	/// </summary>
	public override bool WillItemDestroy(Control ctrl, int section, int index)
	{
		var items = itemCache;
		if (items.Count < 5)
		{
			items.Add(ctrl.gameObject);
			return false;
		}
		return true;
	}
	
	public override Control CreateHeader(int section)
	{
		var path = "Prefabs/Interface/HeaderWithComment";

		var go = Object.Instantiate(Resources.Load(path)) as GameObject;
		var text = go.transform.Find("Text").gameObject.GetComponent<SpriteText>();
		var headerText = atlasProvider.GetAtlasSection(section).Title;
		
		var listItem = go.GetComponent<ListItem>();
		// The key is built from the planet name and the section title with its spaces removed. For
		// example, title "Major Craters" on Mars gives "Atlas_Mars_MajorCraters_exp" for the
		// comment and the same key without "_exp" for the title.
		listItem.Comment = Localization.Localize("Atlas_" + atlasProvider.planetName + "_" + headerText.Replace(" ", string.Empty) + "_exp", "info");
		
		headerText = Localization.Localize("Atlas_" + atlasProvider.planetName + "_" + headerText.Replace(" ", string.Empty), "info");
		text.Text = headerText;
		
		go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, transform.position.z-2);
		
		UIUtils.ColorizeRecursively(go.transform, Styles.Instance.ColorByKey);
		return go.GetComponent<Control>();
	}

	public override float GetHeaderSpace(int section)
	{
		// Headers take no vertical space in search mode and 56 otherwise.
		return atlasProvider.SearchMode ? 0 : 56;
	}
	
	public override Control CreateItem(int section, int index)
	{
		var atlasItem = atlasProvider.GetAtlasItem(section, index);
		var itemText = atlasItem.Title;
		
		GameObject go;
		ListItem listItem;
		var items = itemCache;
		
		// A pooled row keeps the ListItemDetails it was built with, so the setup in the else
		// branch is skipped for it.
		if (items.Count > 0)
		{
			go = items[0];
			items.RemoveAt(0);
			listItem = go.GetComponent<ListItem>();
		}
		else
		{
			var path = "Prefabs/Interface/ListItem";
			go = Object.Instantiate(Resources.Load(path)) as GameObject;
			go.transform.position = transform.position;
			listItem = go.GetComponent<ListItem>();
			
			var detailPath = "Prefabs/Interface/ListItemDetails";
			var listItemDetails = (Object.Instantiate(Resources.Load(detailPath)) as GameObject).GetComponent<ListItemDetails>();
			
			// Only freshly created rows get a details part, anchored to the far side and centered,
			// with local z set to 0 below.
			listItemDetails.Anchor = new anchor[] {anchor.MAX_SIDE, anchor.CENTER};
			listItem.Right = listItemDetails;
			
			var pos = listItemDetails.transform.localPosition;
			pos.z = 0;
			listItemDetails.transform.localPosition = pos;
		}
		
		
		// The details type is set again on every call, because a pooled row may still carry the
		// type of the item it showed before.
		if (listItem.Right != null)
		{
			var itemDetails = listItem.Right.GetComponent<ListItemDetails>();
			if (itemDetails != null)
			{
				var type = atlasItem.IsGroup
					? ListItemDetails.ItemDetailsType.Group
						: ListItemDetails.ItemDetailsType.Details;
				itemDetails.CurrentType = type;
				listItem.UpdateBorders();
				// Handlers are assigned with =, not +=, so a reused row calls back only with its
				// current section and index.
				itemDetails.OnDetailClick = (who) =>{ OnItemDetailButtonClick(section,index); };
			}
		}
		
		go.GetComponent<Button>().OnButtonClick = (_) =>{ OnItemClick(section,index); };
		listItem.Text = itemText;
		
		UIUtils.ColorizeRecursively(go.transform, Styles.Instance.ColorByKey);
		return go.GetComponent<Control>();
	}
	
	public override float GetItemSpace(int section, int index)
	{
		return 56;
	}

	public override void OnItemClick(int section, int index)
	{
		if (atlasView.IsProcessingAnimation)
		{
			return;
		}
		atlasView.CloseKeyboard();
		if(atlasView.OnAtlasItemSelected != null)
			atlasView.OnAtlasItemSelected(atlasProvider.GetFeatureData(section, index));
	}

	public void OnItemDetailButtonClick(int section, int index)
	{
	}

	void OrientationChanged()
	{
		// Converts the bottom safe-zone inset to interface units. For example, an inset of 68 with
		// PixelScale 2 gives a maxInset of 34.
		maxInset = Evrerel.SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
	}
}
