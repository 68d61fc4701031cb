/*
 * Holds the mission list and fills it through Prepare, which sorts missions by localized name
 * before rebuilding. Enabling the view scrolls the list to the start, activates it and zeroes its
 * offsets. MissionList reads row color tags from this view and skips clicks while
 * IsProcessingAnimation is true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

public class MissionView : Control {
	private readonly AnimatedFloat shiftAnimation = new AnimatedFloat();
	[SerializeField]
	private MissionList missionList;
	private ClippingPanel listClippingPanel;
	public OnMissionItemSelectedDelegate OnMissionItemSelected;

	public MissionView() { }

	public override void Awake() {
		Debug.LogError("MissionView awake");

		// Needs a child named "CommonList" that has a MissionList.
		missionList = transform.Find("CommonList").GetComponent<MissionList>();
		missionList.SetActive(false);
		listClippingPanel = missionList.clippingPanel;
	}

	private void OnDestroy() {
	}

	public void Prepare(List<MissionData> missionTags) {
		missionList.missionItems = missionTags;
		// Sorts the caller's list in place, because missionItems refers to the same object.
		missionList.missionItems.Sort(
			(x, y) => Localization.Localize("name_" + x.Tag, "name").CompareTo(Localization.Localize("name_" + y.Tag, "name"))
		);
		missionList.ResetContent();
	}

	public SearchColorTags ColorTags {
		get {
			// Dark text tags are used only when a premium check is set and returns false; without
			// a check, the normal tags are used.
			return Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled() ?
				new SearchColorTags("cellDarkTextColor", "cellDarkBottomTextColor", null) :
				new SearchColorTags("cellTextColor", "cellBottomTextColor", null);
		}
	}

	private void ScrollToStart() {
		missionList.ScrollToItem(0, 0, false);
	}

	public override void OnEnableImplEvrerel() {
		OnReset();
		ChangeState(true);
	}

	public override void OnDisableImplEvrerel() {
		ChangeState(false);
	}

	private void OnReset() {
		ScrollToStart();
		missionList.SetActive(true);
		missionList.BorderMin.y = 0;
		missionList.ResetContent();
		listClippingPanel.BorderMin.y = 0;
	}

	public void ChangeState(bool val) {
	}

	public delegate void OnMissionItemSelectedDelegate(MissionData item);

	public bool IsProcessingAnimation {
		get { return shiftAnimation.Processing; }
	}
}
