using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// Draws the selected star in place of its point in the star field (which is cut out while it
	/// is selected), with the time since the selection for the shader's highlight.
	/// </summary>
	public class StarSelectedGameObject : MonoBehaviour
	{
		public Star CurrentStar { get; set; }

		public float selectionTime { get; set; }

		protected virtual Vector3 GetStarPositionForMesh(Star currentStar)
		{
			return (Vector3)currentStar.position;
		}

		protected virtual void Update()
		{
			if (CurrentStar == null)
				return;

			transform.localPosition = GetStarPositionForMesh(CurrentStar);

			Renderer starRenderer = GetComponent<Renderer>();
			if (starRenderer != null)
			{
				starRenderer.material.SetColor("_Color", CurrentStar.color);
				starRenderer.material.SetFloat("_Size", CurrentStar.MagnitudeIndex / 4f);
				starRenderer.material.SetFloat("_SelectionTime", Time.realtimeSinceStartup - selectionTime);
			}
		}
	}
}
