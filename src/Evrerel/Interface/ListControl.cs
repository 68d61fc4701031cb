/*
 * Keeps a lazily measured table of entries (section headers and items, each with an offset and a
 * length along Dimension) built from the subclass overrides. It creates only the entries that
 * overlap the scrolled view through CreateItem or CreateHeader, stores them in a dictionary keyed
 * by section and index, and removes the rest. OnMove and OnSlide move the scroll and record a
 * velocity; OnEnd turns that velocity into a scrollTarget, and Update eases toward it each frame.
 * The entry table is cached, so a subclass whose counts or spaces change must call
 * SimpleResetContent or ResetContent before the new layout shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A scrolling list along Dimension. Subclasses tell the sections, item counts and spaces; the
    /// list creates only the items (and section headers) that are in view, removes the others
    /// through WillItemDestroy, and scrolls by drags with a fling on release. Lengths are design
    /// units; the scroll position is 0 when the first item sits minInset from the start.
    /// </summary>
    public class ListControl : Control
    {
        public enum Dimensions
        {
            Horizontal = 0,
            Vertical = 1
        }

        /// <summary>
        /// Per-second rate of the easing in Update, and the divisor that turns a release velocity
        /// into a fling distance: 500 units per second stops 50 units further on.
        /// </summary>
        const float SettleRate = 10;

        /// <summary>
        /// Index into size: 0 for x, 1 for y.
        /// </summary>
        public int Dimension = (int)Dimensions.Vertical;
        /// <summary>
        /// When it has a layer name, each newly created item is moved onto that layer.
        /// </summary>
        public ClippingPanel clippingPanel;
        /// <summary>
        /// Empty space before the first entry and after the last; both count in the content length.
        /// </summary>
        public float minInset;
        public float maxInset;
        // Releases snap to the start of an item.
        public bool discreteMagnet;

        /// <summary>
        /// Offset is measured from the content start, so it already includes minInset.
        /// </summary>
        struct Entry
        {
            public int section;
            // -1 for the section header.
            public int index;
            public float offset;
            public float space;
        }

        /// <summary>
        /// Null means not measured; the Entries getter rebuilds it on next use.
        /// </summary>
        List<Entry> entries;
        /// <summary>
        /// Unity's overloaded null check also treats a destroyed control stored here as null.
        /// </summary>
        readonly Dictionary<long, Control> shown = new Dictionary<long, Control>();
        /// <summary>
        /// May leave 0 to MaxScroll during a drag; Update pulls it back once the drag ends.
        /// </summary>
        float scroll;
        float velocity;
        /// <summary>
        /// Null unless an animated scroll or a release is settling.
        /// </summary>
        float? scrollTarget;
        /// <summary>
        /// Set by OnMove, cleared by OnEnd; while set, OnLayout and Update do not clamp the scroll.
        /// </summary>
        bool dragging;

        public ListControl()
        {
            MouseControl = true;
        }

        public virtual int SectionCount()
        {
            return 1;
        }

        public virtual int ItemCount(int section)
        {
            return 0;
        }

        public virtual float GetItemSpace(int section, int index)
        {
            return 0;
        }

        public virtual Control CreateItem(int section, int index)
        {
            return null;
        }

        /// <summary>
        /// Called for an item leaving the view; true destroys it, false only deactivates it.
        /// </summary>
        public virtual bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return true;
        }

        public virtual Control CreateHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// A space of 0 adds no header entry, so CreateHeader is never called for that section.
        /// </summary>
        public virtual float GetHeaderSpace(int section)
        {
            return 0;
        }

        public virtual void OnItemClick(int section, int index)
        {
        }

        public float scrollPosition
        {
            get { return scroll; }
        }

        float ViewLength
        {
            get { return size[Dimension]; }
        }

        float ContentLength
        {
            get
            {
                List<Entry> all = Entries;
                // Insets of 10 and 20 with three items of 50 give 10 + 150 + 20 = 180; with a view
                // of 100 the MaxScroll is 80.
                return all.Count == 0 ? minInset + maxInset : all[all.Count - 1].offset + all[all.Count - 1].space + maxInset;
            }
        }

        float MaxScroll
        {
            get { return Mathf.Max(0, ContentLength - ViewLength); }
        }

        public bool CanScrollContent
        {
            get { return MaxScroll > 0; }
        }

        /// <summary>
        /// The view length left between the insets.
        /// </summary>
        public float InsetedSize
        {
            // Negative when the insets together are longer than the view.
            get { return ViewLength - minInset - maxInset; }
        }

        List<Entry> Entries
        {
            get
            {
                if (entries == null)
                {
                    entries = new List<Entry>();
                    float offset = minInset;
                    int sections = SectionCount();
                    for (int s = 0; s < sections; s++)
                    {
                        float headerSpace = GetHeaderSpace(s);
                        // Headers exist only for a positive space, so entries hold no zero-length
                        // header.
                        if (headerSpace > 0)
                        {
                            entries.Add(new Entry { section = s, index = -1, offset = offset, space = headerSpace });
                            offset += headerSpace;
                        }
                        int count = ItemCount(s);
                        for (int i = 0; i < count; i++)
                        {
                            float space = GetItemSpace(s, i);
                            entries.Add(new Entry { section = s, index = i, offset = offset, space = space });
                            offset += space;
                        }
                    }
                }
                return entries;
            }
        }

        /// <summary>
        /// Scroll positions at which each item starts.
        /// </summary>
        public List<float> listOffsets()
        {
            List<float> result = new List<float>();
            foreach (Entry e in Entries)
            {
                if (e.index >= 0)
                {
                    // The scroll that puts the item minInset from the start, capped so that items
                    // near the end give reachable positions; several last items can share
                    // MaxScroll.
                    result.Add(Mathf.Min(e.offset - minInset, MaxScroll));
                }
            }
            return result;
        }

        static long Key(int section, int index)
        {
            // Section goes in the high 32 bits and the index as unsigned in the low 32, so a
            // header's -1 sets all low bits and casting back through uint recovers -1.
            return ((long)section << 32) | (uint)index;
        }

        public Control GetItem(int section, int index)
        {
            Control item;
            // Only items currently shown are found; an item out of view gives null.
            return shown.TryGetValue(Key(section, index), out item) ? item : null;
        }

        /// <summary>
        /// The first item in view, or int.MaxValue when none is.
        /// </summary>
        public int? FirstVisibleItem
        {
            get
            {
                // Returns the index within its section; the getter always returns a value, never
                // null.
                foreach (Entry e in Entries)
                {
                    if (e.index >= 0 && IsVisible(e))
                    {
                        return e.index;
                    }
                }
                return int.MaxValue;
            }
        }

        bool IsVisible(Entry e)
        {
            // With scroll 40 and a view of 100, an entry at 130 of length 20 overlaps and one at
            // 140 does not; touching edges do not count.
            return e.offset + e.space > scroll && e.offset < scroll + ViewLength;
        }

        /// <summary>
        /// Removes every item, measures the content again and stops any scrolling.
        /// </summary>
        public void ResetContent()
        {
            velocity = 0;
            scrollTarget = null;
            SimpleResetContent();
            // Clamped after measuring again, since the content may have shrunk below the old
            // scroll.
            scroll = Mathf.Clamp(scroll, 0, MaxScroll);
            UpdateItems();
        }

        /// <summary>
        /// Removes every item, measures the content again and creates the items in view.
        /// </summary>
        public void SimpleResetContent()
        {
            // Iterates a copy because Remove deletes from shown.
            foreach (KeyValuePair<long, Control> pair in new List<KeyValuePair<long, Control>>(shown))
            {
                Remove(pair.Key, pair.Value);
            }
            // Forces Entries to be measured again before UpdateItems reads it.
            entries = null;
            UpdateItems();
        }

        public void ScrollToItem(int section, int index, bool animated = false)
        {
            foreach (Entry e in Entries)
            {
                if (e.section == section && e.index == index)
                {
                    ScrollToPos(e.offset - minInset, animated);
                    return;
                }
            }
        }

        /// <summary>
        /// Scrolls to pos (clamped to the content), snapped to an item start when discrete.
        /// </summary>
        public void ScrollToPos(float pos, bool animated = false, bool discrete = false)
        {
            velocity = 0;
            // Snap measures distances from the unclamped pos but only returns reachable positions.
            float target = discrete ? Snap(pos) : Mathf.Clamp(pos, 0, MaxScroll);
            if (animated)
            {
                scrollTarget = target;
            }
            else
            {
                scrollTarget = null;
                scroll = target;
                UpdateItems();
            }
        }

        public void ScrollBySpace(float space, bool animated)
        {
            // Adds to a pending target when one exists, so repeated calls during an animation
            // accumulate.
            ScrollToPos((scrollTarget ?? scroll) + space, animated);
        }

        float Snap(float pos)
        {
            float best = Mathf.Clamp(pos, 0, MaxScroll);
            float bestDistance = float.MaxValue;
            foreach (float offset in listOffsets())
            {
                // Strict comparison keeps the earlier item on a tie; with no items the clamped pos
                // stays.
                if (Mathf.Abs(offset - pos) < bestDistance)
                {
                    bestDistance = Mathf.Abs(offset - pos);
                    best = offset;
                }
            }
            return best;
        }

        /// <summary>
        /// Where a release comes to rest: the fling's stopping point, kept in the content and
        /// snapped to an item start when discrete.
        /// </summary>
        protected virtual float TargetPos(bool discrete)
        {
            // At release scroll 200 and velocity -300, the stop is 170 before clamping or
            // snapping.
            float stop = scroll + velocity / SettleRate;
            return discrete ? Snap(stop) : Mathf.Clamp(stop, 0, MaxScroll);
        }

        public override void OnLayout()
        {
            // Clamping is skipped while dragging or settling so overscroll and easing are not cut
            // short.
            if (!dragging && scrollTarget == null)
            {
                scroll = Mathf.Clamp(scroll, 0, MaxScroll);
            }
            UpdateItems();
        }

        /// <summary>
        /// Creates the items that came into view, removes those that left it and places the rest.
        /// </summary>
        void UpdateItems()
        {
            HashSet<long> visible = new HashSet<long>();
            foreach (Entry e in Entries)
            {
                // Entries measured before the content changed may name items it no longer has.
                if (!IsVisible(e) || e.index >= ItemCount(e.section))
                {
                    continue;
                }
                long key = Key(e.section, e.index);
                visible.Add(key);
                Control item;
                if (!shown.TryGetValue(key, out item) || item == null)
                {
                    item = e.index < 0 ? CreateHeader(e.section) : CreateItem(e.section, e.index);
                    if (item == null)
                    {
                        shown.Remove(key);
                        continue;
                    }
                    shown[key] = item;
                    if (item.transform.parent != transform)
                    {
                        item.transform.parent = transform;
                    }
                    if (clippingPanel != null && !string.IsNullOrEmpty(clippingPanel.layerName))
                    {
                        Utils.SetLayerRecursively(item.gameObject, LayerMask.NameToLayer(clippingPanel.layerName));
                    }
                    // A control handed back by CreateItem may be inactive, as Remove leaves kept
                    // items.
                    item.gameObject.SetActive(true);
                }
                // Every visible entry is placed again on each update, so scrolling moves existing
                // items.
                Place(item, e);
            }
            foreach (KeyValuePair<long, Control> pair in new List<KeyValuePair<long, Control>>(shown))
            {
                if (!visible.Contains(pair.Key))
                {
                    Remove(pair.Key, pair.Value);
                }
            }
        }

        void Place(Control item, Entry e)
        {
            // Gives items without two anchors a default before one axis is overwritten.
            if (item.Anchor == null || item.Anchor.Length < 2)
            {
                item.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
            }
            if (Dimension == (int)Dimensions.Vertical)
            {
                // Vertical items hang from the top: offset 130 at scroll 40 sits 90 units below
                // it.
                item.Anchor[1] = anchor.MAX_SIDE;
                item.BorderMax.y = e.offset - scroll;
                item.DesignSize.y = e.space;
            }
            else
            {
                // Horizontal items are placed from the left edge the same way.
                item.Anchor[0] = anchor.MIN_SIDE;
                item.BorderMin.x = e.offset - scroll;
                item.DesignSize.x = e.space;
            }
        }

        void Remove(long key, Control item)
        {
            shown.Remove(key);
            if (item == null)
            {
                return;
            }
            int section = (int)(key >> 32);
            int index = (int)(uint)key;
            // Headers are always destroyed; WillItemDestroy is asked only about items.
            if (index >= 0 ? WillItemDestroy(item, section, index) : true)
            {
                // Deactivated first because Unity's Destroy takes effect only at the end of the
                // frame.
                item.gameObject.SetActive(false);
                Destroy(item.gameObject);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        public virtual void Update()
        {
            float target;
            if (scrollTarget.HasValue)
            {
                target = scrollTarget.Value;
            }
            else if (!dragging && (scroll < 0 || scroll > MaxScroll))
            {
                target = Mathf.Clamp(scroll, 0, MaxScroll);
            }
            else
            {
                return;
            }
            // Eases toward the target and lands on it once less than half a pixel away.
            scroll += (target - scroll) * (1 - Mathf.Exp(-SettleRate * Time.deltaTime));
            // PixelScale turns the remaining design-unit distance into pixels for the stop test.
            if (Mathf.Abs(target - scroll) * PixelScale < 0.5f)
            {
                scroll = target;
                scrollTarget = null;
            }
            UpdateItems();
        }

        public override bool IsScrollable()
        {
            return true;
        }

        float ScrollDelta(Vector2 deltaPos)
        {
            // A leftward drag (negative x) raises a horizontal scroll; vertical uses y as given.
            float delta = (Dimension == (int)Dimensions.Vertical ? deltaPos.y : -deltaPos.x) / PixelScale;
            // Past either end the content follows the finger at half speed.
            if (scroll < 0 || scroll > MaxScroll)
            {
                delta *= 0.5f;
            }
            return delta;
        }

        public override void OnBegin(Vector2 pos)
        {
            scrollTarget = null;
            velocity = 0;
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            dragging = true;
            scrollTarget = null;
            velocity = 0;
            scroll += ScrollDelta(deltaPos);
            UpdateItems();
        }

        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            float delta = ScrollDelta(deltaPos);
            scroll += delta;
            // Design units per second; a zero deltaTime leaves no velocity.
            velocity = deltaTime > 0 ? delta / deltaTime : 0;
            UpdateItems();
        }

        public override void OnEnd()
        {
            dragging = false;
            // Uses the velocity from the last OnSlide, then clears it so Update only eases to the
            // target.
            scrollTarget = TargetPos(discreteMagnet);
            velocity = 0;
        }

        public override void OnClick(Vector2 pos)
        {
            foreach (KeyValuePair<long, Control> pair in shown)
            {
                // Headers decode to -1 and are skipped, so OnItemClick only receives item indexes.
                int index = (int)(uint)pair.Key;
                if (index >= 0 && pair.Value != null && pair.Value.HitTest(pos))
                {
                    OnItemClick((int)(pair.Key >> 32), index);
                    return;
                }
            }
        }
    }
}
