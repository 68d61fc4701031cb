// Stand-in for the Unity engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		// Enabling or disabling a script sends it OnEnable or OnDisable when its object is active.
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (this is MonoBehaviour behaviour)
					EngineLoop.UpdateActivation(behaviour);
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
	}
}
