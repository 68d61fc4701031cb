/*
 * Presents a searchable atlas list for one planet. Prepare loads the provider's atlas for the
 * planet and clears both the list and the search text, and every edit of the search field passes
 * the text to the provider and rebuilds the list from the top. Awake finds the child controls by
 * path and subscribes to text changes, and OnDestroy removes that subscription. SetAtlasProvider
 * has to run before Prepare or any typing, since both use the provider without a check. Enabling
 * the view resets the list and shows the search field, and disabling hides it.
 */
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using Evrerel.SolarWalk;
using UnityEngine;

public class AtlasView : Control
{
    public delegate void OnAtlasItemSelectedDelegate(FeatureData item);

    AtlasList commonList;
    ClippingPanel listClippingPanel;
    Control editBar;
    EditText editText;

    public Evrerel.Sky.Atlas.AtlasProvider atlasProvider;
    public OnAtlasItemSelectedDelegate OnAtlasItemSelected;

    public AtlasView()
        : base()
    {
    }

    /// <summary>
    /// Hides the search field and shows it again at once, so the field ends up visible after
    /// passing through a hidden state.
    /// </summary>
    public void CloseKeyboard()
    {
        editText.SetVisibility(false);
        editText.SetVisibility(true);
    }

    public override void Awake()
    {
        commonList = transform.Find("CommonList").GetComponent<AtlasList>();
        commonList.SetActive(false);
        listClippingPanel = transform.Find("ListClippingPanel").GetComponent<ClippingPanel>();
        editBar = transform.Find("EditBar").GetComponent<Control>();
        editText = editBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
        editText.OnTextChanged += OnSearchTextChanged;

        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -10000f);
    }

    void OnDestroy()
    {
        editText.OnTextChanged -= OnSearchTextChanged;
    }

    public void SetAtlasProvider(AtlasProvider atlasProvider)
    {
        this.atlasProvider = atlasProvider;
    }

    public void Prepare(string planetTag, float planetRadius)
    {
        atlasProvider.LoadAtlasForPlanet(planetTag, planetRadius);
        commonList.ResetContent();
        editText.SetText(string.Empty);
        atlasProvider.UpdateSearchResults(string.Empty);
    }

    void ScrollToStart()
    {
        commonList.ScrollToItem( 0, 0, false );
    }

    public override void OnEnableImplEvrerel()
    {
        OnReset();
        ChangeState(true);
    }

    public override void OnDisableImplEvrerel()
    {
        ChangeState(false);
    }

    void OnReset()
    {
        ScrollToStart();
        commonList.SetActive(true);
        commonList.BorderMin.y = 0;
        commonList.ResetContent();
        listClippingPanel.BorderMin.y = 0;
    }

    void OnSearchTextChanged(EditText who, string text)
    {
        // Empty text takes the full reset path, which also scrolls to the start and reactivates
        // the list. Any other text only rebuilds the content and scrolls to item 0.
        if (text.Length == 0)
        {
            atlasProvider.UpdateSearchResults(text);
            OnReset();
            return;
        }
        atlasProvider.UpdateSearchResults(text);
        commonList.BorderMin.y = 0;
        commonList.ResetContent();
        commonList.ScrollToItem(0, 0, false);
        listClippingPanel.BorderMin.y = 0;
    }

    public void ChangeState(bool val)
    {
        editText.SetVisibility(val);
    }

    public bool IsProcessingAnimation
    {
        get { return false; }
    }
}
