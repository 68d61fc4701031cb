// Stand-in for the Unity engine's Gradient (with its key structs): colour and alpha keys blended linearly.
namespace UnityEngine
{
	public class Gradient
	{
		// The keys come from the serialized data (prefab); a new gradient is white, as in Unity.
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		/// <summary>
		/// This blends linearly between the keys on either side of time and holds the end keys
		/// beyond them. Unity's Gradient also has a fixed mode, which this stub has no setting for.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && colorKeys[i].time < time)
					i++;
				if (i == 0)
					c = colorKeys[0].color;
				else if (i == n)
					c = colorKeys[n - 1].color;
				else
				{
					GradientColorKey k0 = colorKeys[i - 1], k1 = colorKeys[i];
					float t = (time - k0.time) / (k1.time - k0.time);
					c = new Color(k0.color.r + (k1.color.r - k0.color.r) * t, k0.color.g + (k1.color.g - k0.color.g) * t, k0.color.b + (k1.color.b - k0.color.b) * t);
				}
			}
			c.a = 1f;
			n = alphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && alphaKeys[i].time < time)
					i++;
				if (i == 0)
					c.a = alphaKeys[0].alpha;
				else if (i == n)
					c.a = alphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey k0 = alphaKeys[i - 1], k1 = alphaKeys[i];
					c.a = k0.alpha + (k1.alpha - k0.alpha) * (time - k0.time) / (k1.time - k0.time);
				}
			}
			return c;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}
}
