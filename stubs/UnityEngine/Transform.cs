// Stand-in for the Unity engine's Transform: an object's place in the hierarchy and its local/world position, rotation and scale, computed for real.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		Vector3 scl = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition { get { return pos; } set { pos = value; } }
		public Quaternion localRotation { get { return rot; } set { rot = value; } }
		public Vector3 localScale { get { return scl; } set { scl = value; } }

		public Vector3 localEulerAngles
		{
			set { rot = Quaternion.Euler(value.x, value.y, value.z); }
		}

		// Setting the parent keeps the world position, rotation and scale, as in Unity.
		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTransform)
				return;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				scl = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
			}
			EngineLoop.UpdateActivation(gameObject);
		}

		public Vector3 position
		{
			get { return parentTransform == null ? pos : parentTransform.TransformPoint(pos); }
			set { pos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? rot : parentTransform.rotation * rot; }
			set { rot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		// Product of the local scales up the hierarchy (like Unity, it ignores the skew of rotated parents).
		public Vector3 lossyScale
		{
			get { return parentTransform == null ? scl : Multiply(parentTransform.lossyScale, scl); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = pos + rot * Multiply(scl, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			return Divide(Quaternion.Inverse(rot) * (p - pos), scl);
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public void LookAt(Vector3 worldPosition)
		{
			rotation = Quaternion.LookRotation(worldPosition - position);
		}

		// Columns: the world images of the local axes and of the origin.
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Vector3 o = TransformPoint(Vector3.zero);
				Vector3 x = TransformPoint(Vector3.right) - o, y = TransformPoint(Vector3.up) - o, z = TransformPoint(Vector3.forward) - o;
				Matrix4x4 m = Matrix4x4.identity;
				m[0, 0] = x.x; m[1, 0] = x.y; m[2, 0] = x.z;
				m[0, 1] = y.x; m[1, 1] = y.y; m[2, 1] = y.z;
				m[0, 2] = z.x; m[1, 2] = z.y; m[2, 2] = z.z;
				m[0, 3] = o.x; m[1, 3] = o.y; m[2, 3] = o.z;
				return m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		// The descendant at that path of child names ("A/B"), inactive ones included.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.gameObject.name == part)
					{
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		// The children at the start of the loop; changes made inside it do not disturb it.
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		static Vector3 Multiply(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
	}
}
