/*
 * A scrolling list of calendar events built on ListControl. The base asks for item counts, row
 * heights and row views, and this class answers with fixed-height rows filled in through the
 * formatter. Row views are recycled: views the base would drop are queued, and CreateItem reuses
 * them before making new prefab instances. Setting Events or a different Formatter rebuilds the
 * content and scrolls back to the top. Taps are raised as ItemClicked with the row index, and the
 * bottom inset follows the safe zone on each orientation change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
    public class CalendarEventList : ListControl
    {
        protected const int ITEM_HEIGHT = 48;

        [SerializeField]
        private GameObject _itemPrefab;
        private IList<CalendarEvent> _events;
        private ICalendarFormatter _formatter;

        /// <summary>
        /// Views handed back through WillItemDestroy wait here until CreateItem reuses them;
        /// OnDestroy destroys any still queued.
        /// </summary>
        private Queue<CalendarEventItemView> _itemCache = new Queue<CalendarEventItemView>();

        public CalendarEventList()
        {
        }

        public virtual IList<CalendarEvent> Events
        {
            get { return _events; }
            set
            {
                _events = value;
                ResetContent();
                ScrollToPos(0, false, false);
            }
        }
        public ICalendarFormatter Formatter
        {
            get { return _formatter; }
            set
            {
                // Assigning the instance already held is ignored, so it causes no rebuild or
                // scroll reset.
                if (object.ReferenceEquals(_formatter, value))
                    return;
                _formatter = value;
                ResetContent();
                ScrollToPos(0, false, false);
            }
        }

        public bool AreIconsHidden
        {
            get;
            set;
        }

        public override void Awake()
        {
            Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;
            // Called once here so maxInset is set before the first layout, not only after a
            // rotation.
            OrientationChanged();
        }

        protected void OnDestroy()
        {
            foreach(var ctrl in _itemCache)
            {
                Destroy(ctrl.gameObject);
            }
            _itemCache.Clear();

            // Unsubscribes only while the orientation singleton still has an instance.
            if(Singleton<Orientation>.HasInstance)
            {
                Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        public override int ItemCount(int section)
        {
            return _events != null ? _events.Count : 0;
        }

        public override float GetItemSpace(int section, int index)
        {
            return ITEM_HEIGHT;
        }

        public override Control CreateItem(int section, int index)
        {
            CalendarEventItemView itemView = null;
            if(_itemCache.Count > 0)
            {
                itemView = _itemCache.Dequeue();
            }
            else
            {
                itemView = Instantiate(_itemPrefab).GetComponent<CalendarEventItemView>();
            }            

            itemView.IconHidden = AreIconsHidden;
            // With a null list or an index past the end, the view's text, icon and gray state are
            // left as they were, which on a reused view means its previous row's values.
            var evnt = (_events != null && index < _events.Count) ? _events[index] : null;
            if(evnt != null)
            {
                // Formatter is dereferenced for each non-null event, so it must be set whenever
                // events are shown.
                itemView.Text = Formatter.FormatName(evnt);
                itemView.Comment = Formatter.FormatDate(evnt);
                itemView.SetIcon(Formatter.GetIcon(evnt, PixelScale));
                itemView.IsGrayedOut = Formatter.IsGrayedOut(evnt);       
            }

            // The delegate captures this row's index; assigning it replaces the handler a recycled
            // view held for its earlier row.
            itemView.OnButtonClick = delegate(Button b) { OnItemClicked(index); };

            UIUtils.ChangeStyleRecursively(itemView.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            return itemView;
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            // Returning false keeps the view alive for the queue; other control types return true
            // and the base handles them as usual.
            if(ctrl is CalendarEventItemView)
            {
                _itemCache.Enqueue(ctrl as CalendarEventItemView);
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
            // The click sound plays only when a handler is subscribed.
            if (ItemClicked != null)
            {
                Audio.PlayClick();
                ItemClicked(this, new CalendarListItemClickedEventArgs(index));
            }
        }

        public event EventHandler<CalendarListItemClickedEventArgs> ItemInfoClicked;
        protected void OnItemInfoClicked(int index)
        {
            if (ItemInfoClicked != null)
            {
                Audio.PlayClick();
                ItemInfoClicked(this, new CalendarListItemClickedEventArgs(index));
            }
        }

        private void OrientationChanged()
        {
            // The safe-zone inset is divided by PixelScale, so 68 at a scale of 2 gives a maxInset
            // of 34.
            maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
        }
    }
}
