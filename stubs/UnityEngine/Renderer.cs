// Stand-in for the Unity engine's Renderer: keeps its materials and enabled flag; 'material' gives a per-renderer copy as in Unity; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		// The materials this renderer made (or was given through 'material'), which it does not copy again.
		readonly List<Material> ownMaterials = new List<Material>();

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0)
					_materials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = (Material[])value.Clone(); }
		}

		// The first material, copied for this renderer the first time it is asked for.
		public Material material
		{
			get { return _materials.Length > 0 ? OwnMaterial(0) : null; }
			set
			{
				sharedMaterial = value;
				if (value != null && !ownMaterials.Contains(value))
					ownMaterials.Add(value);
			}
		}

		// All materials, each copied for this renderer the first time it is asked for.
		public Material[] materials
		{
			get
			{
				var result = new Material[_materials.Length];
				for (int i = 0; i < result.Length; i++)
					result[i] = OwnMaterial(i);
				return result;
			}
		}

		Material OwnMaterial(int index)
		{
			Material m = _materials[index];
			if (m != null && !ownMaterials.Contains(m))
			{
				m = new Material(m);
				m.name = _materials[index].name + " (Instance)";
				_materials[index] = m;
				ownMaterials.Add(m);
			}
			return m;
		}
	}
}
