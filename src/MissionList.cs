/*
 * Lists missions from missionItems as one section, building rows from ListItem prefabs that are
 * either reused or newly instantiated. Rows the list would destroy are kept, up to five, for
 * CreateItem to reuse. CreateItem fills each row's name, mission-type comment, icon and color tags
 * from the owning MissionView. Row clicks go to MissionView.OnMissionItemSelected unless the
 * view's animation is running. The list rebuilds when the subscription changes and recomputes its
 * bottom inset when the orientation changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;
using Sprite = Evrerel.Interface.Sprite;

public class MissionList : ListControl
{
	/// <summary>
	/// Rows kept for reuse; WillItemDestroy stores at most 5.
	/// </summary>
	private List<GameObject> itemCache = new List<GameObject>();
	public int tabIndex;
	[SerializeField]
	private MissionView missionView;
	public List<MissionData> missionItems;

	public override void Awake() {
		base.Awake();

		// The MissionView on the parent object replaces any serialized reference.
		missionView = transform.parent.gameObject.GetComponent<MissionView>();

		StoreManager.Instance.OnSubscriptionChanged += ResetContent;
		Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;
		// Called once so maxInset is set before the first orientation event.
		OrientationChanged();
	}

	private void OnDestroy() {
		StoreManager.Instance.OnSubscriptionChanged -= ResetContent;
		// The Orientation handler is removed only when that singleton still has an instance.
		if (Singleton<Orientation>.HasInstance)
			Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
	}

	/// <summary>
	/// A null missionItems gives 0 sections and 0 items, so no rows are built.
	/// </summary>
	public override int SectionCount() {
		if (missionItems == null) {
			return 0;
		}
		return 1;
	}
	public override int ItemCount(int section) {
		if (missionItems == null) {
			return 0;
		}
		return missionItems.Count;
	}
	public override bool WillItemDestroy(Control ctrl, int section, int index) {
		// Returning false keeps the row. With 0 to 4 rows cached, the row is added; once 5 are
		// cached, true is returned and the row is destroyed.
		if (itemCache.Count < 5) {
			itemCache.Add(ctrl.gameObject);
			return false;
		}
		return true;
	}

	public override Control CreateItem(int section, int index) {
		string name = Localization.Localize("name_" + missionItems[index].Tag, "name");
		string comment = Localization.Localize("MISSION_TYPE_TAG_VALUE_" + missionItems[index].Tag, "info");

		string itemPath = "Prefabs/Interface/ListItem";
		ListItem item1;
		GameObject gameObj1;
		// Cached rows already have their details control, so only new rows get a ListItemDetails.
		if (itemCache.Count > 0) {
			gameObj1 = itemCache[0];
			itemCache.RemoveAt(0);
			item1 = gameObj1.GetComponent<ListItem>();
		}
		else {
			gameObj1 = Instantiate(Resources.Load(itemPath)) as GameObject;
			gameObj1.transform.position = transform.position;
			item1 = gameObj1.GetComponent<ListItem>();

			string subPath = "Prefabs/Interface/ListItemDetails";
			var item2 = (Instantiate(Resources.Load(subPath)) as GameObject).GetComponent<ListItemDetails>();
			item2.Anchor = new Control.anchor[] {
				Control.anchor.MAX_SIDE,
				Control.anchor.CENTER
			};
			item1.Right = item2;

			var positionTool = item2.transform.localPosition;
			positionTool.z = 0;
			item2.transform.localPosition = positionTool;
		}

		// Picks "@2x" textures when the pixel scale is 2 or more.
		var postfix = Utils.PixelScale(1) >= 2.0f ? "@2x" : string.Empty;

		var missionTexture = Resources.Load("Textures/Interface/Search/" + missionItems[index].Icon + postfix) as Texture;

		var missionSprite = item1.Left as Sprite;
		if (item1.Left != null) {
			// With no texture, the old left control is destroyed and Left is set to null. If a
			// texture exists but Left's type is not exactly Sprite, Left is destroyed and a new
			// icon is made below. An existing plain Sprite is reused.
			if (missionTexture == null || item1.Left.GetType() != typeof(Sprite)) {
				item1.Left.transform.parent = null;
				Destroy(item1.Left.gameObject);
				missionSprite = null;
				if (missionTexture == null) {
					item1.Left = missionSprite;
				}
			}
		}

		if (missionTexture != null) {
			if (missionSprite == null) {
				string spritePath = "Prefabs/Interface/Search/Icon";
				var spriteObject = Instantiate(Resources.Load<GameObject>(spritePath));
				// The prefab's Sprite may sit on the root object or on a child.
				missionSprite = spriteObject.GetComponent<Sprite>() ?? spriteObject.GetComponentInChildren<Sprite>();
				item1.Left = spriteObject.GetComponent<Control>();
			}
 
			if (missionSprite != null) {
				missionSprite.SetTexture(missionTexture);
			}
		}

		if (item1.Left != null) {
			var tmp = item1.Left.transform.localPosition;
			tmp.z = 0;
			item1.Left.transform.localPosition = tmp;
		}


		if (item1.Right != null) {
			var itemDetails = item1.Right.GetComponent<ListItemDetails>();
			if (itemDetails != null) {
				var item2type = ListItemDetails.ItemDetailsType.None;
				itemDetails.CurrentType = item2type;
				item1.UpdateBorders();
				// Assigning with = replaces the handler of a reused row, so clicks report this
				// row's section and index.
				itemDetails.OnDetailClick = (Button who) => {
					OnItemDetailButtonClick(section, index);
				};
			}
		}

		gameObj1.GetComponent<Button>().OnButtonClick = delegate {
			OnItemClick(section, index);
		};

		item1.Text = name;
		item1.Comment = comment;

		var t = missionView.ColorTags;
		// A null tag keeps the row's existing tag. ColorTags always passes null for the icon, so
		// icons keep their own tag.
		item1.TextColorTag = t.TitleColorTag ?? item1.TextColorTag;
		item1.CommentColorTag = t.CommentColorTag ?? item1.CommentColorTag;
		var s = item1.Left as Sprite;
		if (s != null) {
			s.colorTag = t.IconColorTag ?? s.colorTag;
		}

		UIUtils.ChangeStyleRecursively(gameObj1.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

		return gameObj1.GetComponent<Control>();
	}

	/// <summary>
	/// Each row is 48 units high.
	/// </summary>
	public override float GetItemSpace(int section, int index) {
		return 48;
	}

	public override void OnItemClick(int section, int index) {
		Debug.Log("On item click " + section + " " + index + ", animation = " + missionView.IsProcessingAnimation);

		if (missionView.IsProcessingAnimation) {
			return;
		}

		// Only index is used, since the list has one section.
		if (missionView.OnMissionItemSelected != null)
			missionView.OnMissionItemSelected(missionItems[index]);
	}

	public void OnItemDetailButtonClick( int section, int index )
	{
	}

	public override void OnEnableImplEvrerel() {
		clippingPanel.SetActive(true);
		base.OnEnableImplEvrerel();
	}

	public override void OnDisableImplEvrerel() {
		clippingPanel.SetActive(false);
		base.OnDisableImplEvrerel();
	}

	private void OrientationChanged() {
		// For example, a 68 px bottom safe-zone inset at PixelScale 2 gives a maxInset of 34.
		maxInset = Evrerel.SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
	}
}
