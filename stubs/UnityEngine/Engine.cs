// The host's part of the Unity stand-in: the player loop that Unity runs (Awake, Start, Update, Invoke,
// coroutines, end-of-frame Destroy), Instantiate's copy, prefabs kept out of the scene, input set by the
// host and emptying the scene between two runs. Unity has no such class; the example and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal sealed class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float due;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static int frameCount;

		/// <summary>Runs one frame of the given seconds: Start, Update, due Invokes, coroutine steps, Destroys.</summary>
		public static void Frame(float seconds = 1f / 60f)
		{
			frameCount++;
			Time.Advance(seconds);
			Input.BeginFrame();
			var scripts = Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (var script in scripts)
			{
				if (!script.started && Runs(script))
				{
					script.started = true;
					Call(script, "Start");
				}
			}
			foreach (var script in scripts)
			{
				if (script.started && Runs(script)) Call(script, "Update");
			}
			foreach (var due in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
			{
				if (invokes.Remove(due) && !due.target.destroyed) Call(due.target, due.method);
			}
			foreach (var coroutine in coroutines.ToList())
			{
				if (coroutine.frame == frameCount) continue;
				var owner = coroutine.owner;
				if (owner.destroyed || !owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext())
					coroutines.Remove(coroutine);
			}
			foreach (var obj in destroyQueue.ToList()) DestroyNow(obj);
			destroyQueue.Clear();
			Input.EndFrame();
		}

		/// <summary>Empties the scene and resets time, input, the active scene and the social platform.</summary>
		public static void Reset()
		{
			foreach (var go in objects) go.destroyed = true;
			objects.Clear();
			invokes.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			Time.Reset();
			Input.Reset();
			SceneManagement.SceneManager.LoadScene(string.Empty);
			Application.quitRequested = false;
			Social.Active = null;
		}

		/// <summary>A GameObject kept out of the scene (not found, not updated) for Instantiate to copy.</summary>
		public static GameObject Prefab(string name)
		{
			return new GameObject(name) { prefab = true };
		}

		/// <summary>An axis value that holds until changed; CnControls reads it too.</summary>
		public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }

		/// <summary>A key that is down for the next frame.</summary>
		public static void Press(KeyCode key) { Input.pending.Add(key.ToString()); }

		/// <summary>A button that is down for the next frame.</summary>
		public static void PressButton(string button) { Input.pending.Add(button); }

		internal static IEnumerable<GameObject> Live()
		{
			return objects.ToList().Where(g => g.InScene && g.activeInHierarchy);
		}

		private static bool Runs(MonoBehaviour script)
		{
			return !script.destroyed && script.enabled && script.gameObject.InScene && script.gameObject.activeInHierarchy;
		}

		private static MethodInfo FindMethod(Type type, string name, int argumentCount)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == argumentCount) return m;
				}
			}
			return null;
		}

		internal static void Call(MonoBehaviour script, string name)
		{
			var method = FindMethod(script.GetType(), name, 0);
			if (method == null) return;
			try { method.Invoke(script, null); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		internal static void Awake(MonoBehaviour script)
		{
			if (script == null || script.awoken) return;
			script.awoken = true;
			Call(script, "Awake");
		}

		internal static void AwakeTree(GameObject go)
		{
			if (!go.InScene || !go.activeInHierarchy) return;
			foreach (var script in go.components.OfType<MonoBehaviour>().ToList()) Awake(script);
			foreach (var child in go.transform.children.ToList()) AwakeTree(child.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				go.transform.parent = null;
				foreach (var c in go.components) c.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component component)
			{
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		/// <summary>Instantiate: copies the object with its components and children into the scene, active, and awakes it.</summary>
		internal static Object Copy(Object original, Vector3? position, Transform parent)
		{
			var source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = Clone(source, map);
			foreach (var pair in map)
			{
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			}
			copy.active = true;
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			copy.transform.parent = parent;
			AwakeTree(copy);
			return map[original];
		}

		private static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
			copy.transform.position = source.transform.position;
			copy.transform.localScale = source.transform.localScale;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (var component in source.components.Where(c => !(c is Transform)))
			{
				var c = (Component)Activator.CreateInstance(component.GetType(), true);
				c.gameObject = copy;
				copy.components.Add(c);
				map[component] = c;
			}
			foreach (var child in source.transform.children)
			{
				Clone(child.gameObject, map).transform.parent = copy.transform;
			}
			return copy;
		}

		// A script keeps its public fields, an engine component all of its values, as Unity serializes them;
		// references into the copied hierarchy point at the copies.
		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			var engine = typeof(Object).Assembly;
			for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
			{
				if (type == typeof(MonoBehaviour)) continue;
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var ft = field.FieldType;
					bool plain = ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ft.IsArray;
					if (!plain || !(field.IsPublic || type.Assembly == engine)) continue;
					var value = field.GetValue(from);
					if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
					else if (value is Array array) value = array.Clone();
					field.SetValue(to, value);
				}
			}
		}
	}
}
