using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// Top bar
/// </summary>
public class TopBar : Control
{
	[SerializeField]
	private ScrollingText _title;

	[SerializeField]
	private SpriteText _previous;

	[SerializeField]
	private Button _backButton;

	[SerializeField]
	private CheckBox _infoButton;

	[SerializeField]
	private Button _saleButton;

	[SerializeField]
	private AnimatedCheckBox _orreryButton;

	[SerializeField]
	private Button _menuButton;

	[SerializeField]
	private Button _panoramaButton;

    [SerializeField]
    private Button _titleButton;

    private bool _isMenuOn = true;

    /// <summary>
    /// Top panel title
    /// </summary>
    public SpriteText Title
    {
        get { return _title; }
    }

    /// <summary>
    /// Top panel previous name
    /// </summary>
    public SpriteText Previous
    {
        get { return _previous; }
    }

    /// <summary>
    /// Top panel back button
    /// </summary>
    public Button BackButton
    {
        get { return _backButton; }
    }

    /// <summary>
    /// Top panel panorama button
    /// </summary>
    public Button PanoramaButton
    {
        get { return _panoramaButton; }
    }

    /// <summary>
    /// Top panel sale button
    /// </summary>
    public Button SaleButton
    {
        get { return _saleButton; }
    }

    /// <summary>
    /// Top panel info button
    /// </summary>
    public CheckBox InfoButton
    {
        get { return _infoButton; }
    }

    /// <summary>
    /// Top panel orrery button
    /// </summary>
    public AnimatedCheckBox OrreryButton
    {
        get { return _orreryButton; }
    }

    /// <summary>
    /// Top panel menu button
    /// </summary>
    public Button MenuButton
    {
        get { return _menuButton; }
    }

    /// <summary>
    /// Top panel title button
    /// </summary>
    public Button TitleButton
    {
        get { return _titleButton; }
    }

	public void UpdateColorTag(Button b, string newColorTag)
    {
        foreach (Transform child in b.transform)
        {
            Colored childcolor = child.GetComponent<Colored>();
            if (childcolor != null)
            {
                childcolor.colorTag = newColorTag;
                UIUtils.ColorizeRecursively(child, Styles.Instance.ColorByKey);
            }
        }
    }

    private void Update()
    {
        // The menu button is hidden through alpha rather than deactivated, so it keeps its slot at
        // the right edge.
        _menuButton.alpha = _isMenuOn ? 1 : 0;
        _menuButton.BorderMax.x = 8;

        // Buttons stand in 38-unit steps from the right. With the menu on, the orrery sits at 46
        // next to the menu at 8. With the menu off, every button moves one step right.
        _orreryButton.BorderMax.x = _isMenuOn ? 46 : 8;
        _infoButton.BorderMax.x = _isMenuOn ? 84 : 46;
        _panoramaButton.BorderMax.x = _isMenuOn ? 122 : 84;
        _saleButton.BorderMax.x = _isMenuOn ? 160 : 122;

        // The back button is its square icon plus the previous-screen label, capped at the label's
        // design width.
        BackButton.DesignSize.x = BackButton.DesignSize.y + Mathf.Min(Previous.RealTextWidth, Previous.DesignSize.x);

        if (PanoramaButton.isActiveAndEnabled)
        {
            // Both title borders get the same value, so the title stays centered while clearing
            // the widest thing on either side.
            Title.BorderMin.x = Title.BorderMax.x = Mathf.Max(BackButton.DesignSize.x, PanoramaButton.BorderMax.x + PanoramaButton.DesignSize.x);
        }
        else
        {
            // When the panorama button is not active, the info button is the leftmost right-side
            // button that the title must clear.
            Title.BorderMin.x = Title.BorderMax.x = Mathf.Max(BackButton.DesignSize.x, InfoButton.BorderMax.x + InfoButton.DesignSize.x);
        }

        TitleButton.DesignSize.x = Title.GetTextWidth(Title.Text);
    }

	/// <summary>
	/// Turn menu buttons
	/// </summary>
	/// <param name="turnOn">If set to <c>true</c> [turn on].</param>
	public void TurnMenu(bool turnOn)
	{
		// This only stores the flag; Update applies the new layout on the next frame.
		if (_menuButton == null || _isMenuOn == turnOn)
		{
			return;
		}
		_isMenuOn = turnOn;
	}
}
}
