/*
 * Draws labelled callouts for the layers of a body's interior cut. A Layer is built for each
 * interior object when the body switches to its "Interior" surface while the provider is in
 * "MenuInterior" mode. Leaving that mode or any info-mode change destroys them. Each LateUpdate
 * stacks the labels, projects each layer's local points to screen space and draws a line from each
 * label's button to the layer. All layers fade together, and they show only when the viewer is
 * close to the first layer's point direction, the body's PixelSize is below the camera's pixel
 * width and height, and every outer layer's outline is hit by its label ray.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{

public class InteriorView : Control
{
	/// <summary>
	/// One interior layer: a marker sprite, a line and a clickable label. points are in the
	/// interior surface's local space.
	/// </summary>
	private class Layer
	{
		/// <summary>
		/// The label goes under safeZoneControl when it is set, otherwise under the view. The
		/// visibility target starts at 0, and UpdateVisibility applies the current alpha to all
		/// three parts.
		/// </summary>
		public Layer(InteriorView ownerView, string name, Vector3[] points)
		{
			this.points = points;

			sprite = (Instantiate(Resources.Load("Prefabs/InteriorSprite")) as GameObject).GetComponent<Sprite>();
			sprite.transform.parent = ownerView.transform;
			UIUtils.ColorizeRecursively(sprite.transform, Styles.Instance.ColorByKey);

			line = (Instantiate(Resources.Load("Prefabs/InteriorLine")) as GameObject).GetComponent<InteriorLine>();
			line.transform.parent = ownerView.transform;

			text = (Instantiate(Resources.Load("Prefabs/InteriorText")) as GameObject).GetComponent<SpriteText>();
			button = text.GetComponentInChildren<Button>();
			// OwnerButtonClick is read only here, so a handler assigned later is not attached to
			// layers that already exist.
			if (ownerView.OwnerButtonClick != null) {
				button.OnButtonClick += (Button obj) => {
					ownerView.OwnerButtonClick("MenuInterior");
				};
			}
			text.characterSizeTag = "objectPlanetTextSize";
			UIUtils.ChangeStyleRecursively(text.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			text.Text = name;
			text.alpha = 1f;
			text.transform.parent = (ownerView.safeZoneControl ?? ownerView).transform;
			textWidth = text.GetTextWidth(name);

			// Keeps the line color in step with the style mode; the direct call sets the first
			// color.
			Styles.Instance.OnModeChanged += ModeChanged;
			ModeChanged();

			visibilityAnimation.target = 0;
			UpdateVisibility();
		}

		private void ModeChanged() {
			if (line != null) {
				line.meshRenderer.material.color = Styles.Instance.ColorByKey("objectInteriorLine");
			}
		}

		public void Destroy() {
			GameObject.Destroy(sprite.gameObject);
			GameObject.Destroy(line.gameObject);
			GameObject.Destroy(text.gameObject);
		}

		private AnimatedFloat visibilityAnimation = new AnimatedFloat();

		public void SetVisibility(bool show) {
			float visibilityTarget = show ? 1 : 0;
			// Returns early when already heading to this target, so calling it every frame does
			// not restart the 0.3 s fade.
			if (visibilityAnimation.target == visibilityTarget) return;
			visibilityAnimation.StartAnimation(visibilityTarget, visibilityAnimation.Current, Curve.NonLinear, 0.3f);
		}

		public void UpdateVisibility()
		{		
			float alpha = visibilityAnimation.Update(Time.deltaTime);
			sprite.alpha = alpha;
			// Only alpha is replaced; the RGB that ModeChanged set is kept.
			Color color = text.color;
			color.a = alpha;
			text.color = color;
			color = line.meshRenderer.material.color;
			color.a = alpha;
			line.meshRenderer.material.color = color;
		}

		public Vector3[] points;
		public Vector2 point;
		public Sprite sprite;
		public InteriorLine line;
		public SpriteText text;
		public Button button;
		public float textWidth;

		/// <summary>
		/// Used for layer 0, whose single point is the marker position. Equal and opposite borders,
		/// in PixelScale units, place the sprite at point relative to its parent's center.
		/// </summary>
		public void UpdateCenterPoint(InteriorSurface o, Vector3 dir, Vector3 B) {
			point = o.LocalPointToScreenCentered(points[0]);
			sprite.BorderMin = point / sprite.PixelScale;
			sprite.BorderMax = -point / sprite.PixelScale;
			sprite.Layout(sprite.parent);

			line.DrawLine(sprite.transform.position, B);
		}

		/// <summary>
		/// Projects the outline as a polyline and intersects each segment with B–B1 using
		/// Mathfx.LineIntersection, keeping the hit nearest B. Returns whether any segment hit;
		/// with no hit, point keeps its previous value.
		/// </summary>
		public bool UpdatePoint(InteriorSurface o, Vector3 dir, Vector2 B, Vector2 B1)
		{
			float distance = float.MaxValue;
			bool intersect = false;
			for (int i = 1; i < points.Length; i++) {
				Vector2 A = o.LocalPointToScreenCentered(points[i - 1]);
				Vector2 A1 = o.LocalPointToScreenCentered(points[i]);

				Vector2 p = Vector2.zero;
				if (!Mathfx.LineIntersection(A, A1, B, B1, ref p)) {
					continue;
				}
				intersect = true;

				var d = (p - B).magnitude;
				if (d < distance) {
					distance = d;
					point = p;
				}
			}

			sprite.BorderMin = point / sprite.PixelScale;
			sprite.BorderMax = -point / sprite.PixelScale;
			sprite.Layout(sprite.parent);

			line.DrawLine(sprite.transform.position, B);

			return intersect;
		}
	}

	public Control safeZoneControl;
	private List<Layer> layers = new List<Layer>();
	public System.Action<string> OwnerButtonClick;
	private InfoProvider infoProvider;

	private InteriorSurface interiorSurface;

	/// <summary>
	/// Builds 2 * count + 1 points on a sphere of radius r. The first arc turns Up by 0 to 180
	/// degrees about an axis rotated by +angle and ends at -Up. The second arc returns from 180 to
	/// 0 degrees about the axis rotated by -angle and ends back at Up. With count 20 the step is 9
	/// degrees, giving 41 points.
	/// </summary>
	Vector3[] GeneratePoints(float r, float angle, int count)
	{
		Vector3 Up = new Vector3(0, r, 0);
		Vector3 Right = Quaternion.AngleAxis(angle, Up) * new Vector3(-r, 0, 0);

		List<Vector3> surfacePoints = new List<Vector3>();

		for (int i = 0; i <= count; i++) {
			surfacePoints.Add(Quaternion.AngleAxis((180.0f / count) * i, Right) * Up);
		}

		Right = Quaternion.AngleAxis(-angle, Up) * new Vector3(-r, 0, 0);

		for (int i = 1; i <= count; i++) {
			surfacePoints.Add(Quaternion.AngleAxis(180.0f - (180.0f / count) * i, Right) * Up);
		}

		return surfacePoints.ToArray();
	}

	private void DestroyInterface()
	{
		// Clearing the surface first makes LateUpdate return before it touches the layer list.
		interiorSurface = null;
		foreach (var i in layers) {
			i.Destroy();
		}
		layers.Clear();
	}
		
	private void CreateInterface()
	{
		var interiors = ObjectsDB.GetInteriorObjectsBySolarObject(interiorSurface.solarObject);
		int k = 0;
		maxTextWidth = 0f;
		foreach (InteriorObject i in interiors) {
			// For example, a body named A with layer 2 gives "interior_A_02", and layer 12 gives
			// "interior_A_012".
			var key = string.Format("interior_{0}_0{1}", interiorSurface.solarObject.name, i.layer);
			// The "info" lookup result is passed through Localize a second time.
			var localizedText = Localization.Localize(Localization.Localize(key, "info"));
			Layer layer;
			// The first interior object gets one point at z = -radius, which is drawn as a marker;
			// later objects get 41-point outlines.
			if (k == 0) {
				layer = new Layer(this, localizedText,new Vector3[] { new Vector3(0, 0, -i.radius) });
			} else {
				layer = new Layer(this, localizedText,GeneratePoints(i.radius, i.angle, 20));
			}
			if (maxTextWidth < layer.textWidth) {
				maxTextWidth = layer.textWidth;
			}
			layers.Add(layer);
			++k;
		}
	}

	public void SetProvider(InfoProvider provider) {
		infoProvider = provider;

		// Outside "MenuInterior", any surface change tears the layers down. Otherwise only a
		// change to an existing "Interior" surface rebuilds them.
		BaseBody.OnSurfaceChanged += (BaseBody body, string arg2) => {
			if (infoProvider.InfoMode != "MenuInterior") {
				DestroyInterface();
				return;
			}
			if (arg2 != "Interior") {
				return;
			}
			if (!body.HasSurface("Interior")) {
				return;
			}
			interiorSurface = body.GetSurface("Interior") as InteriorSurface;
			if (interiorSurface) {
				CreateInterface();
			}
			// Fires even when the surface is not an InteriorSurface and no layers were built.
			if (InterfaceCreated != null) {
				InterfaceCreated();
			}
		};
		InfoProvider.OnInfoModeChanged += (string name, IInfoObject info) => {
			DestroyInterface();
		};
	}

	float maxTextWidth = 0f;

	public event Action InterfaceCreated;

	void LateUpdate()
	{
		if (interiorSurface == null) return;
		Vector3 dir = (Vector3)(SkyCoreBase.Viewer.Position - (Vector3D)interiorSurface.transform.position).normalized;

		if (layers == null || layers.Count == 0) return;
			
		// Caps label width at a third of the screen in design units; for example, 1920 px at pixel
		// scale 2 gives 320.
		float textWidthConstraint = Screen.width / (3 * Utils.PixelScale(1));
		float textWidth = Mathf.Min(textWidthConstraint, maxTextWidth);

		layers[0].text.DesignSize.x = textWidth;
		layers[0].text.Layout(layers[0].text.parent);

		// B is the left edge of label 0's button.
		var B = layers[0].button.position;
		B.x -= layers[0].button.Size.x / 2f;
		layers[0].UpdateCenterPoint(interiorSurface, dir, B);
		// D points from B to layer 0's marker, scaled by 100. Each outer label casts B to B + D,
		// so all label rays run parallel.
		var D = (layers[0].point - (Vector2)B) * 100;

		var o = interiorSurface.InverseTransformPoint((Vector3)SkyCoreBase.Viewer.Position);
		var A = (Vector3D)layers[0].points[0];
		var o1 = o;
		var A1 = A; 
		// o1 and A1 are the viewer and point projected onto the xz-plane; o2 and A2 are projected
		// onto the yz-plane.
		o1.y = 0; A1.y = 0;
		var o2 = o;
		var A2 = A; 
		o2.x = 0; A2.x = 0;
		// angle between the viewer and point directions in the top cross-section
		var alpha1 = Vector3D.Angle(o1, A1);
		// angle between the viewer and point directions in the X cross-section
		var alpha2 = Vector3D.Angle(o2, A2);

		var pixelSizeY = interiorSurface.baseBody.bodyObject.PixelSize / SkyCore.skyViewer.cameraManager.MainCamera.pixelHeight;
		var pixelSizeX = interiorSurface.baseBody.bodyObject.PixelSize / SkyCore.skyViewer.cameraManager.MainCamera.pixelWidth;
		var showAll = alpha2 < 0.8 && alpha1 < 0.8 && pixelSizeY < 1 && pixelSizeX < 1;

		for (int i = 1; i < layers.Count; i++) {
			layers[i].text.DesignSize.x = textWidth;
			// Each label's BorderMin.y is 20 more than the previous label's, which stacks the
			// labels in order.
			layers[i].text.BorderMin.y = layers[i-1].text.BorderMin.y + 20;
			layers[i].text.Layout(layers[i].text.parent);
			B = layers[i].button.position;
			B.x -= layers[i].button.Size.x / 2f;
			var B1 = (Vector3)(B + D);
			// With &=, one outer layer whose ray misses its outline hides every layer.
			showAll &= layers[i].UpdatePoint(interiorSurface, dir, B, B1);
		}

		foreach(var i in layers) {
			i.SetVisibility(showAll);
			i.UpdateVisibility();
		}
	}
}

}
