/*
 * A full-width tutorial panel for the TV build. Awake localizes the title and one remote label per
 * entry in remoteTexts, keyed by that label's parent name. Each time the panel opens, the play tab
 * reads "Play" the first time and "Resume" after that. SelectCurrent closes the panel and returns
 * the Sky state only when the selected tab is the play tab.
 */
using UnityEngine;
using Evrerel.Interface;
using Str = Localization;

namespace Evrerel.SolarWalk
{
	public class TutorialViewTV : Panel
	{
	    public SpriteText title;
	    public SpriteText playTitle;
	    public TabControl tabControl;
	    public SpriteText[] remoteTexts;

        private bool firstLaunch = true;

        public override void Awake()
        {
            base.Awake();

            title.Text = Str.Localize("Solar Walk 2");

            foreach (var remoteText in remoteTexts)
            {
                // The key is "remote" followed by the parent object's name, so renaming a parent
                // changes which string is looked up.
                remoteText.Text = Str.Localize("remote" + remoteText.parent.name);
            }
        }

        public void OnDPadPressed(HardwareInputManager.DPad direction)
	    {
	    }

	    public StateMachine.Panel SelectCurrent()
	    {
		    // The play tab is matched by the name of playTitle's parent, compared with the name
		    // TabControl reports as selected.
		    if (playTitle.parent.name == tabControl.Selected)
		    {
			    Close();
			    return StateMachine.Panel.Sky;
		    }
		    return StateMachine.Panel.Tutorial;
	    }

	    public override void WillOpen()
	    {
	        base.WillOpen();
	        // firstLaunch is cleared right after use, so only the first WillOpen after Awake shows
	        // "Play".
	        playTitle.Text = Str.Localize(firstLaunch ? "Play" : "Resume");
		    firstLaunch = false;
	    }

        public override PanelAnchorType PanelAnchorX
        {
            get
            {
                return PanelAnchorType.Full;
            }
        }

    }
}
