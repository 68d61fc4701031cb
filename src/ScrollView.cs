/*
 * A scroll list with exactly one item, a blank Control created on first request. The length of
 * that item along the scroll axis is ContentSize, which callers set. Size and Displacement report
 * the viewport extent and the item's offset along the current Dimension, and ItemLayer reports the
 * item's layer. All three return 0 until the item exists.
 */
using UnityEngine;
using Evrerel.Interface;

public class ScrollView : ListControl
{
    private float _contentSize = 0f;
    protected Control theOnlyItem;

    public ScrollView()
    {
    }

    public float ContentSize
    {
        get { return _contentSize; }
        set { _contentSize = value; }
    }

    public float Size
    {
        get {
            if (null == theOnlyItem)
                return 0;

            if (Dimension == (int)Dimensions.Vertical)
                return size.y;

            if (Dimension == (int)Dimensions.Horizontal)
                return size.x;

            return 0;
        }
    }

    /// <summary>
    /// For vertical scrolling this is the item's BorderMax.y, and for horizontal scrolling its
    /// BorderMin.x. Any other Dimension value yields 0.
    /// </summary>
    public float Displacement
    {
        get
        {
            if (null == theOnlyItem)
                return 0;

            if (Dimension == (int)Dimensions.Vertical)
                return theOnlyItem.BorderMax.y;

            if (Dimension == (int)Dimensions.Horizontal)
                return theOnlyItem.BorderMin.x;

            return 0;
        }
    }

    public int ItemLayer
    {
        get {
            if (null == theOnlyItem)
            {
                return 0;
            }
            else
            {
                return theOnlyItem.gameObject.layer;
            }
        }
    }

    public override bool WillItemDestroy(Control ctrl, int section, int index)
    {
        // Always false. The single item is kept and returned again by CreateItem.
        return false;
    }

    public override int ItemCount(int section)
    {
        return 1;
    }

    public override float GetItemSpace(int section, int index)
    {
        return this.ContentSize;
    }

    public override Control CreateItem(int section, int index)
    {
        // The item is created once and parented under this view. Later calls return the same
        // Control for any section or index.
        if(null == theOnlyItem)
        {
            GameObject go = new GameObject();
            theOnlyItem = go.AddComponent<Control>();
            go.name = "Item " + section + " " + index;
            go.transform.parent = transform;
        }

        return theOnlyItem;
    }
}
