// Stand-in only, not a Unity API: the engine's frame loop and scene bookkeeping, which the player and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// The scene's objects (destroyed ones until the end of the frame), in creation order.
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		// Scripts that got Awake, in that order.
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		// One frame: Start for scripts not yet started, Update, coroutines waiting for the next frame, LateUpdate,
		// coroutines waiting for the end of the frame, then the objects destroyed during the frame go.
		public static void RunFrame()
		{
			Time.NextFrame();
			MonoBehaviour[] scripts = behaviours.ToArray();
			foreach (MonoBehaviour b in scripts)
				if (!b.started && IsRunning(b))
				{
					b.started = true;
					Send(b, "Start");
				}
			foreach (MonoBehaviour b in scripts)
				if (b.started && IsRunning(b))
					Send(b, "Update");
			StepCoroutines(false);
			foreach (MonoBehaviour b in scripts)
				if (b.started && IsRunning(b))
					Send(b, "LateUpdate");
			StepCoroutines(true);
			while (destroyQueue.Count > 0)
			{
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queued)
					DestroyNow(o);
			}
			behaviours.RemoveAll(b => b.destroyed);
			Objects.RemoveAll(go => go.destroyed);
			Input.EndFrame();
		}

		// Destroys every object and clears the engine's static state (time, input, screen, loaded assets, settings
		// read from the file), for tests.
		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray())
				if (go.transform.parent == null)
					DestroyNow(go);
			Objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			SystemInfo.unsupportedRenderTextureFormats.Clear();
		}

		static bool IsRunning(MonoBehaviour b)
		{
			return !b.destroyed && b.isEnabled && b.gameObject.activeInHierarchy;
		}

		// Sends a message to the script, if its class (or a base class) has a method of that name without
		// parameters, private or not. An exception is logged and the frame goes on, as in Unity.
		static void Send(MonoBehaviour b, string message)
		{
			Type type = b.GetType();
			MethodInfo method;
			if (!messages.TryGetValue((type, message), out method))
			{
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[(type, message)] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Brings the scripts of go and its children in line with whether they are active: Awake the first time,
		// then OnEnable or OnDisable when that changes.
		internal static void UpdateActivation(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour b)
					UpdateActivation(b);
			foreach (Transform child in go.transform.children.ToArray())
				UpdateActivation(child.gameObject);
		}

		internal static void UpdateActivation(MonoBehaviour b)
		{
			if (b.destroyed)
				return;
			if (!b.gameObject.activeInHierarchy)
				StopCoroutines(b);
			else if (!b.awoken)
			{
				b.awoken = true;
				behaviours.Add(b);
				Send(b, "Awake");
			}
			bool enable = IsRunning(b);
			if (enable != b.enableSent)
			{
				b.enableSent = enable;
				Send(b, enable ? "OnEnable" : "OnDisable");
			}
		}

		internal static void DestroyLater(Object o)
		{
			if (!destroyQueue.Contains(o))
				destroyQueue.Add(o);
		}

		// A game object goes with its children and components; scripts get OnDisable (if enabled) and OnDestroy
		// (if they got Awake).
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed || o is Transform)
				return;
			// Removed by reference: destroyed objects all equal null, so Equals cannot tell them apart.
			if (o is GameObject go)
			{
				Transform parent = go.transform.parent;
				DestroyHierarchy(go);
				parent?.children.RemoveAll(t => ReferenceEquals(t, go.transform));
			}
			else if (o is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
			}
			else
				o.destroyed = true;
		}

		static void DestroyHierarchy(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
				DestroyHierarchy(child.gameObject);
			foreach (Component c in go.components.ToArray())
				DestroyComponent(c);
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour b)
			{
				StopCoroutines(b);
				if (b.enableSent)
				{
					b.enableSent = false;
					Send(b, "OnDisable");
				}
				if (b.awoken)
					Send(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		// Runs the routine to its next yield. A yielded IEnumerator runs as a coroutine of its own that this one waits for.
		static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				co.done = true;
				coroutines.Remove(co);
				return;
			}
			object yielded = co.routine.Current;
			co.current = yielded is IEnumerator nested ? StartCoroutine(co.owner, nested) : yielded;
			co.yieldFrame = Time.frameCount;
		}

		// WaitForEndOfFrame resumes at the end of the frame; a Coroutine once it is done; anything else (null
		// included) in the next frame.
		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
					continue;
				bool ready;
				if (co.current is WaitForEndOfFrame)
					ready = endOfFrame;
				else if (co.current is Coroutine waited)
					ready = !endOfFrame && waited.done;
				else
					ready = !endOfFrame && Time.frameCount > co.yieldFrame;
				if (ready)
					Step(co);
			}
		}

		static void StopCoroutines(MonoBehaviour owner)
		{
			coroutines.RemoveAll(co => co.owner == owner && (co.done = true));
		}
	}
}
