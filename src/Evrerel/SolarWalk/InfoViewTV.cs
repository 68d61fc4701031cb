/*
 * Shows info for the current object in a scrollable panel and splits each drag or slide between a
 * camera controller and an infographics list. Awake registers with the shared InfoProvider, which
 * hands back the callback used to switch info mode. WillOpen refreshes the provider data, picks
 * "MenuInterior" or "MenuFigures" and fills the list. DidClose clears the mode and unloads the
 * list. During a gesture, the first move that settles on an axis picks the target, horizontal for
 * the camera and vertical for the list, and that choice holds until OnEnd. D-pad up and down
 * scroll the list.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{

public class InfoViewTV: Panel {
	private InfoProvider infoProvider = InfoProvider.Instance;
	/// <summary>
	/// Filled by infoProvider.Init in Awake; WillOpen and DidClose call it, so Awake must have run
	/// before the panel opens.
	/// </summary>
	private InfoProvider.OnInfoItemOpenDelegate OnInfoItemOpen;

	public InfographicsTVList infographicsList;
	public CameraControl cameraControl;
	public InteriorView interiorView;

	public Control content;

	public InfoViewTV() {}

	public override bool IsScrollable() {
		return true;
	}

	public override void Awake() {
		base.Awake();
		infoProvider.Init(out OnInfoItemOpen);
		if (interiorView != null) {
			interiorView.SetProvider(infoProvider);
			// With an interior view, the list loads its images once the interior layers are built;
			// WillOpen loads them directly only when no interior is available.
			interiorView.InterfaceCreated += () => {
				infographicsList.LoadImages();
			};
		}

		// Replaces any serialized reference with the CameraControl found in the scene.
		cameraControl = FindObjectOfType<CameraControl>();
	}

	public override void WillOpen() {
		base.WillOpen();
		infoProvider.UpdateData(true);

		if (infoProvider.IsInteriorAvailable()) {
			OnInfoItemOpen("MenuInterior");
		} else {
			OnInfoItemOpen("MenuFigures");
		}

		infographicsList.UpdateTable(infoProvider.infographicsItemsInfo, infoProvider.Tag);
		// Jumps to the first item of section 0 without animation.
		infographicsList.ScrollToItem(0, 0, false);

		if (!infoProvider.IsInteriorAvailable() && infoProvider.HasImagesInInfographics) {
			infographicsList.LoadImages();
		}
	}

	public override void DidOpen() {
		base.DidOpen();
	}

	public override void DidClose() {
		// Passing null clears the info mode before the provider drops its object and the list
		// unloads its content.
		OnInfoItemOpen(null);
		infoProvider.RemoveInfoObject();
		infographicsList.UnloadContent();

		base.DidClose();
	}

	/// <summary>
	/// Gesture lock: null until the first move that survives the axis filter, then false for the
	/// camera or true for the list. OnBegin and OnEnd reset it.
	/// </summary>
	private bool? Move2List;

	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		// x projection length
		var xLen = Mathf.Abs(deltaPos.x);
		// y projection length
		var yLen = Mathf.Abs(deltaPos.y);

		// tag is yLen / xLen. Below 0.5 the move counts as horizontal, above 1 as vertical, and in
		// between it is dropped. Example: delta (10, 3) gives 0.3, so the camera gets (10, 0); (4,
		// 6) gives 1.5 and becomes vertical; (10, 7) gives 0.7 and is zeroed. When xLen is 0 the
		// delta passes through unchanged.
		var tag = 0f;
		if (xLen != 0) {
			tag = yLen / xLen;
			if (tag < 0.5) {
				deltaPos.y = 0;
			} else if (tag > 1) {
				deltaPos.x = 0;
			} else {
				deltaPos = Vector2.zero;
			}
		}

		if (deltaPos.x != 0) {
			if (Move2List == null) Move2List = false;
			// Once the gesture is locked to the list, horizontal moves are ignored until it ends.
			if (Move2List == false) cameraControl.OnMove(pos, deltaPos);
		} else if (deltaPos.y != 0) {
			if (Move2List == null) Move2List = true;
			if (Move2List == true) infographicsList.OnMove(pos, deltaPos);
		}
	}

	public override void OnMoveRight(Vector2 pos, Vector2 deltaPos) {
		cameraControl.OnMoveRight(pos,deltaPos);
	}

	/// <summary>
	/// Uses the same axis filter and the same Move2List lock as OnMove.
	/// </summary>
	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		// x projection length
		var xLen = Mathf.Abs(deltaPos.x);
		// y projection length
		var yLen = Mathf.Abs(deltaPos.y);

		var tag = 0f;
		if (xLen != 0) {
			tag = yLen / xLen;
			if (tag < 0.5) {
				deltaPos.y = 0;
			} else if (tag > 1) {
				deltaPos.x = 0;
			} else {
				deltaPos = Vector2.zero;
			}
		}

		if (deltaPos.x != 0) {
			if (Move2List == null) Move2List = false;
			if (Move2List == false) {
				NativeLog.Log("Slide camera, pos = " + pos + ", deltaPos = " + deltaPos + ", deltaTime = " + deltaTime);
				cameraControl.OnSlide(pos, deltaPos, deltaTime);
			}
		} else if (deltaPos.y != 0) {
			if (Move2List == null) Move2List = true;
			if (Move2List == true) {
				NativeLog.Log("Slide list, pos = " + pos + ", deltaPos = " + deltaPos + ", deltaTime = " + deltaTime);
				infographicsList.OnSlide(pos, deltaPos, deltaTime);
			}
		}
	}

	public override void OnBegin(Vector2 pos) {
		Move2List = null;
		cameraControl.OnBegin(pos);
		infographicsList.OnBegin(pos);
	}

	public override void OnEnd() {
		cameraControl.OnEnd();
		// Gives the list a final zero slide before ending, whichever target the gesture was locked
		// to.
		infographicsList.OnSlide(Vector2.zero, Vector2.zero, 0);
		infographicsList.OnEnd();

		Move2List = null;
	}

	public override PanelAnchorType PanelAnchorX {
		get { return PanelAnchorType.Custom; }
	}

	public override void UpdateAppearanceProgress(float animationState) {
		// At animationState 1 the offset is 0; at 0 it equals the full design width, so a width of
		// 400 gives -400.
		content.BorderMin.x = (animationState - 1) * content.DesignSize.x;
	}

	public void DPadPressed(HardwareInputManager.DPad direction) {
		if(direction == HardwareInputManager.DPad.Down){
			// Scrolls by InsetedSize, animated; Up uses the negated amount.
			infographicsList.ScrollBySpace(infographicsList.InsetedSize,true);
		}else if(direction == HardwareInputManager.DPad.Up){
			infographicsList.ScrollBySpace(-infographicsList.InsetedSize,true);
		}
	}
}

}
