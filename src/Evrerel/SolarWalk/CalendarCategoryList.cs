/*
 * Shows a scrolling list of calendar categories, one fixed-height row per entry, with each row's
 * text and icon supplied by a formatter. The base list control asks this class for the row count,
 * row heights and rows. A row of this view type that the control would destroy is queued instead,
 * and CreateItem hands queued rows back out, rebinding their click handlers. Assigning a different
 * category list or formatter rebuilds the content and scrolls to the top. Clicks on a row or its
 * detail button raise events carrying the row index, and orientation changes update the bottom
 * inset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
    public class CalendarCategoryList : ListControl
    {
        private const int ITEM_HEIGHT = 48;

        [SerializeField]
        private GameObject _itemPrefab;

        public CalendarCategoryList()
        {
        }

        private IList<CalendarCategory> _categories;

        public IList<CalendarCategory> Categories
        {
            get { return _categories; }
            set
            {
                // A rebuild happens only when a different reference is assigned, so changing the
                // same list in place does not refresh the rows.
                if (_categories == value)
                    return;
                _categories = value;

                ResetContent();
                ScrollToPos(0f, false, false);
            }
        }

        private ICalendarFormatter _formatter;

        public ICalendarFormatter Formatter
        {
            get { return _formatter; }
            set
            {
                if (_formatter == value)
                    return;
                _formatter = value;

                ResetContent();
                ScrollToPos(0f, false, false);
            }
        }

        void Start()
        {
            Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;
            // Called once here so the inset is set before any orientation change arrives.
            OrientationChanged();
        }

        void OnDestroy()
        {
            foreach (CalendarCategoryItemView item in this._itemCache)
            {
                item.OnButtonClick = null;
                item.DetailButton.OnButtonClick = null;
                GameObject.Destroy(item.gameObject);
            }
            this._itemCache.Clear();

            // Checked so the handler is removed only when an Orientation instance exists.
            if (Singleton<Orientation>.HasInstance)
            {
                Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        public override int ItemCount(int section)
        {
            // A null category list gives an empty list.
            return _categories != null ? _categories.Count : 0;
        }

        public override float GetItemSpace(int section, int index)
        {
            // Every row is 48 units tall, whatever its section or index.
            return ITEM_HEIGHT;
        }

        private Queue<CalendarCategoryItemView> _itemCache = new Queue<CalendarCategoryItemView>();

        public override Control CreateItem(int section, int index)
        {
            CalendarCategoryItemView item = null;
            if (_itemCache.Count > 0)
            {
                item = _itemCache.Dequeue();
            }
            else
            {
                item = GameObject.Instantiate(_itemPrefab).GetComponent<CalendarCategoryItemView>();
            }

            // With a null list or an index past the end, category stays null and a reused row
            // keeps its previous text and icon.
            CalendarCategory category = (_categories != null && index < _categories.Count) ? _categories[index] : null;

            if (category != null)
            {
                // Formatter must be set whenever there are categories to show, because it is used
                // here without a null check.
                item.Text = this.Formatter.FormatName(category);
                item.SetIcon(this.Formatter.GetIcon(category, PixelScale));
            }

            UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            // Assigning replaces any handler from the row's earlier use, and the delegate captures
            // this call's index, so a recycled row reports its new position.
            item.OnButtonClick = delegate(Evrerel.Interface.Button b) { OnItemClicked(index); };
            item.DetailButton.OnButtonClick = delegate(Evrerel.Interface.Button b) { OnItemDetailClicked(index); };

            return item;
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            if (ctrl is CalendarCategoryItemView)
            {
                // Returning false leaves the row alive in the queue for CreateItem to reuse.
                _itemCache.Enqueue(ctrl as CalendarCategoryItemView);
                return false;
            }
            return true;
        }

        public override void OnItemClick(int section, int index)
        {
            base.OnItemClick(section, index);
            OnItemClicked(index);
        }

        public event EventHandler<CalendarListItemClickedEventArgs> ItemClicked;

        protected void OnItemClicked(int index)
        {
            // With no subscriber, nothing happens and no click sound plays.
            if (ItemClicked != null)
            {
                Audio.PlayClick();
                ItemClicked(this, new CalendarListItemClickedEventArgs(index));
            }
        }

        public event EventHandler<CalendarListItemClickedEventArgs> ItemDetailClicked;

        protected void OnItemDetailClicked(int index)
        {
            if (ItemDetailClicked != null)
            {
                Audio.PlayClick();
                ItemDetailClicked(this, new CalendarListItemClickedEventArgs(index));
            }
        }

        void OrientationChanged()
        {
            // The bottom safe-zone inset is divided by PixelScale, so 68 pixels at a scale of 2
            // gives an inset of 34.
            maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
        }
    }
}
