/*
 * A two-level picker: a horizontal dock of sections and a vertical dock listing the items of one
 * section. The host fills in the count, factory and notification delegates before calling Init.
 * Init wires those delegates into both docks and opens the vertical dock for the shown section.
 * Switching section fades the vertical dock out, clears it when the fade ends, then swaps the
 * section and fades it back in. OnLayout ties each dock's sizes and light to the other's.
 */
using System;
using Evrerel.Interface;
using Evrerel.MathLib;

public class SelectionControl : Control
{
    public Func<int> SectionCount;
    public Func<int, DockItem> CreateSection;
    public Func<int, int> ItemCount;
    public Func<int, int, DockItem> CreateItem;
    public Action<int, int> SelectionWillChange;
    public Action<int> VerticalWillOpen;
    public Action<int> VerticalDidClose;

    public Dock horizontal;
    public Dock vertical;
    /// <summary>
    /// Section whose items the vertical dock shows. It changes only after the close animation ends,
    /// so until then vertical.CreateItem still builds items of the old section.
    /// </summary>
    int shownIndex;
    public bool destroyItems = true;

    AnimatedFloat appearanceAnimation = new AnimatedFloat();

    public void Init()
    {
        horizontal.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MIN_SIDE };
        vertical.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
        vertical.xItemAnchor = anchor.CENTER;
        horizontal.itemCount = SectionCount();
        horizontal.CreateItem = i => CreateSection(i);
        vertical.itemCount = 0;
        vertical.CreateItem = i => CreateItem(shownIndex, i);
        // Selections in the horizontal dock are reported with item -1.
        if (SelectionWillChange != null)
        {
            horizontal.SelectionWillChange = (i) =>
            {
                SelectionWillChange(i, -1);
            };
            vertical.SelectionWillChange = (i) =>
            {
                SelectionWillChange(shownIndex, i);
            };
        }

        // Pushes the vertical dock's z past the deepest point the enlarged horizontal items reach.
        // Horizontal z 0, increase 0.5 and itemSize 100 give 150, so a vertical dock at 120 moves
        // to 150.
        var finalHorizDist = horizontal.transform.localPosition.z + (horizontal.increase + 1f) * horizontal.itemSize;
        if (finalHorizDist > vertical.transform.localPosition.z)
        {
            vertical.transform.localPosition = new UnityEngine.Vector3(vertical.transform.localPosition.x, vertical.transform.localPosition.y, finalHorizDist);
        }
        OpenVertical();
    }

    public override void OnLayout()
    {
        // Each dock's size depends on the other: horizontal growth follows the vertical dock, and
        // the vertical inset follows the shown section's enlarged size.
        horizontal.increase = vertical.Increase(-1);
        vertical.minInset = horizontal.Increase(shownIndex) * horizontal.itemSize;

        // A ratio of 1 gives maxLight 1; a ratio of 0 makes maxLight equal minLight.
        float vertHorizKoef = (horizontal.increase - 1f) / (vertical.increase - 1f);
        horizontal.maxLight = 1f + (horizontal.minLight - 1.0f) * (1f - vertHorizKoef);
        Control selctedHorizItem = horizontal.GetItem(shownIndex);
        if (selctedHorizItem != null)
        {
            // Centres the vertical dock on the shown section's item.
            vertical.BorderMin.x = selctedHorizItem.BorderMin.x + (selctedHorizItem.DesignSize.x - vertical.DesignSize.x) / 2f;
        }
    }

    private void Update()
    {
        if (appearanceAnimation.Processing)
        {
            // The step is capped at 0.1 s so a long frame cannot skip most of the fade.
            vertical.appearance = appearanceAnimation.Update(Math.Min(UnityEngine.Time.deltaTime, 0.1f));
        }
    }

    public void SetSelection(int section, int item)
    {
        // Only the section is clamped; the item index passes to ScrollToIndex unchanged.
        section = UnityEngine.Mathf.Clamp(section, 0, horizontal.itemCount - 1);

        if (shownIndex != section)
        {
            horizontal.ScrollToIndex(section);
            // The order is: close notice for the old section, section swap, reopen, open notice,
            // then scrolling to the item. Each notice is skipped while the vertical dock has no
            // items.
            CloseVertical(() =>
            {
                if (VerticalDidClose != null && vertical.itemCount != 0)
                {
                    VerticalDidClose(shownIndex);
                }
                shownIndex = section;
                OpenVertical();
                if (VerticalWillOpen != null && vertical.itemCount != 0)
                {
                    VerticalWillOpen(shownIndex);
                }
                vertical.ScrollToIndex(item);
            });
        }
        else
        {
            vertical.ScrollToIndex(item);
        }
    }

    public void OpenVertical()
    {
        // Fades from the current appearance to 1 over 0.3 s. Clearing OnFinish stops a close that
        // was still fading from clearing the items afterwards.
        vertical.itemCount = ItemCount(shownIndex);
        appearanceAnimation.StopAnimation();
        appearanceAnimation.StartAnimation(1, vertical.appearance, Curve.Linear, 0.3f);
        appearanceAnimation.OnFinish = null;
    }

    public void CloseVertical(Action onClosed = null)
    {
        // Deselects the vertical item, then fades to 0 over 0.2 s; items are cleared and onClosed
        // runs only when the fade ends.
        vertical.ScrollToIndex(-1);
        appearanceAnimation.StopAnimation();
        appearanceAnimation.StartAnimation(0, vertical.appearance, Curve.Linear, 0.2f);
        appearanceAnimation.OnFinish = () =>
        {
            vertical.ClearItems(destroyItems);
            if (onClosed != null)
            {
                onClosed();
            }
        };
    }

    public bool VerticalIsOpened()
    {
        // Reads the animation target, so this is already true while the opening fade runs.
        return appearanceAnimation.target == 1;
    }

    public void OnDPadPressed(HardwareInputManager.DPad dpad)
    {
        // Left and Right step the section and reset the item to -1; Down and Up step the item; any
        // other pad value reapplies the current selection.
        int sec = horizontal.SelectedIndex;
        int item = vertical.SelectedIndex;
        if (dpad == HardwareInputManager.DPad.Left)
        {
            sec--;
            item = -1;
        }
        else if (dpad == HardwareInputManager.DPad.Right)
        {
            sec++;
            item = -1;
        }
        else if (dpad == HardwareInputManager.DPad.Down)
        {
            item--;
        }
        else if (dpad == HardwareInputManager.DPad.Up)
        {
            item++;
        }
        SetSelection(sec, item);
    }
}
