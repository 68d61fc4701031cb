/*
 * Draws a row of page dots centered on this control: one active dot marks curPage and pageCount -
 * 1 inactive dots fill the other positions. Setting pageCount destroys the inactive dots and
 * instantiates new ones from Resources prefabs, creating the active dot once when it is first
 * needed. OnLayout then places each dot along x, spaced by space times PixelScale. curPage only
 * stores its value, so a change shows up at the next layout.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

public class PageIndicator : Control
{
    private List<GameObject> hiddenPageIndicators;
    private GameObject visiblePageIndicator;

    public float space;

    private int m_pageCount;
    public int pageCount
    {
        get
        {
            return m_pageCount;
        }
        set
        {
            // Setting the same count returns early, so existing dots are not rebuilt.
            if (m_pageCount == value)
            {
                return;
            }

            m_pageCount = value;

            if (hiddenPageIndicators != null)
            {
                foreach (var pageIndicator in hiddenPageIndicators)
                {
                    DestroyImmediate(pageIndicator);
                }
            }

            hiddenPageIndicators = new List<GameObject>();

            // The active dot is created only once and is kept across later count changes; only the
            // inactive dots are rebuilt.
            if (m_pageCount > 0 && visiblePageIndicator == null)
            {
                visiblePageIndicator = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotActive")) as GameObject;
                visiblePageIndicator.transform.parent = this.transform;
            }

            if (m_pageCount > 1)
            {
                for (int i = 0; i < m_pageCount - 1; i++)
                {
                    GameObject pageIndicator = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotInactive")) as GameObject;
                    pageIndicator.transform.parent = this.transform;
                    hiddenPageIndicators.Add(pageIndicator);
                }
            }

            // Newly instantiated dots take the current style colors and font sizes.
            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }
    }


    private int m_curPage;
    public int curPage
    {
        get
        {
            return m_curPage;
        }
        set
        {
            m_curPage = value;
        }
    }

    /// <summary>
    /// Dot i sits at (i - (pageCount - 1) / 2) * space * PixelScale, so the row is centered on
    /// zero. Inactive dots are indexed by skipping the current page: below curPage dot i uses
    /// hiddenPageIndicators[i], above it uses [i - 1]. For 3 pages with curPage 1, page 0 gets
    /// inactive dot 0 at -space, the active dot sits at 0, and page 2 gets inactive dot 1 at
    /// +space.
    /// </summary>
    public override void OnLayout()
    {
        for (int i = 0; i < m_pageCount; i++)
        {
            if (i == m_curPage)
            {
                if (visiblePageIndicator != null)
                {
                    visiblePageIndicator.transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
                }
            }
            else if (i > m_curPage)
            {
                if (hiddenPageIndicators.Count > (i - 1))
                {
                    hiddenPageIndicators[i - 1].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
                }
            }
            else
            {
                if (hiddenPageIndicators.Count > i)
                {
                    hiddenPageIndicators[i].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0, 0);
                }
            }
        }
    }

}
