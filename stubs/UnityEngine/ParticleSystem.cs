// Stand-in for the Unity engine's ParticleSystem: keeps its main-module settings; emits and draws nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		float _startSize = 1f;
		float _startSpeed = 5f;

		// Like Unity's, the module is a view onto its system: settings made through a copy reach the system.
		public MainModule main { get { return new MainModule(this); } }

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public float startSize
			{
				get { return system._startSize; }
				set { system._startSize = value; }
			}

			public float startSpeed
			{
				get { return system._startSpeed; }
				set { system._startSpeed = value; }
			}
		}
	}
}
