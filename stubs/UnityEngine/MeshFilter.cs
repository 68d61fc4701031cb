// Stand-in for the Unity engine's MeshFilter: holds the mesh of its object; 'mesh' gives a per-filter copy as in Unity.
using System;

namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh _sharedMesh;
		// Not copied by Instantiate: a copy's first 'mesh' makes its own mesh.
		[NonSerialized] bool ownMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set
			{
				_sharedMesh = value;
				ownMesh = false;
			}
		}

		// The mesh of this filter only: a new one when none is set, a copy of a shared one the first time.
		public Mesh mesh
		{
			get
			{
				if (_sharedMesh == null)
				{
					_sharedMesh = new Mesh();
					ownMesh = true;
				}
				else if (!ownMesh)
				{
					Mesh copy = _sharedMesh.Copy();
					copy.name = _sharedMesh.name + " Instance";
					_sharedMesh = copy;
					ownMesh = true;
				}
				return _sharedMesh;
			}
			set
			{
				_sharedMesh = value;
				ownMesh = true;
			}
		}
	}
}
