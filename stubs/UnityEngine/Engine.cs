// Stand-in of the Unity 3 engine's player loop, for the host program: scenes, prefabs and resources it
// registers, message calls by name, coroutines, destroys, level loads, and one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngineInternal
{
	public static class Engine
	{
		static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static int building;
		public static int frameCount;
		public static bool quitRequested;
		public static TextWriter log = Console.Out;
		static List<KeyValuePair<string, GameObject[]>> sceneRoots = new List<KeyValuePair<string, GameObject[]>>();

		// the scenes that still have objects
		public static List<string> loadedScenes
		{
			get { return sceneRoots.FindAll(s => Array.Exists(s.Value, go => go)).ConvertAll(s => s.Key); }
		}

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }
		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

		// marks a built tree as an asset: out of the scene, never awoken, updated or found
		public static GameObject Prefab(GameObject go)
		{
			objects.Remove(go);
			go.isPrefab = true;
			foreach (Transform child in go.transform.children) Prefab(child.gameObject);
			return go;
		}

		// forgets every object, coroutine, scene and setting, for a new run in the same process
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);	// the old run's objects == null (singletons look again)
			objects.Clear(); coroutines.Clear(); destroys.Clear(); scenes.Clear(); loads.Clear();
			resources.Clear(); sceneRoots.Clear(); frameCount = 0; quitRequested = false;
			Time.Reset(); UnityEngine.Random.seed = 0; Input.acceleration = Input.mousePosition = Vector3.zero; Input.mouseButton = false;
			iPhoneSettings.internetReachability = iPhoneNetworkReachability.ReachableViaWiFiNetwork;
			PlayerPrefs.Open(null);
		}

		public static IEnumerable<GameObject> All() { return objects.ToArray(); }
		internal static IEnumerable<GameObject> Active()
		{
			foreach (GameObject go in objects.ToArray()) if (go.activeSelf && !go.destroyed) yield return go;
		}
		static IEnumerable<MonoBehaviour> Behaviours()
		{
			foreach (GameObject go in Active())
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.enabled && !mb.destroyed && go.activeSelf) yield return mb;
				}
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void AwakeObject(GameObject go)
		{
			if (building > 0 || go.isPrefab || go.destroyed || !go.activeSelf) return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.awoken) { mb.awoken = true; Call(mb, "Awake", null, false); }
			}
		}

		// finds a method by name on the type or its bases, private ones too, and calls it
		public static object Call(MonoBehaviour mb, string method, object arg, bool mustExist)
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ParameterInfo[] ps = m.GetParameters();
					if (m.Name != method || ps.Length > 1 || (ps.Length == 1 && arg == null)) continue;
					object[] args = ps.Length == 0 ? null : new object[] { arg is IConvertible ? Convert.ChangeType(arg, ps[0].ParameterType) : arg };
					try { return m.Invoke(mb, args); }
					catch (TargetInvocationException e) { Debug.Log(e.InnerException); return null; }
				}
			}
			if (mustExist) throw new MissingMethodException(mb.GetType().Name, method);
			return null;
		}

		public static void SendMessage(GameObject go, string message, object arg)
		{
			// When no component has the method, nothing is reported here, unlike Unity, whose
			// SendMessage by default logs an error for a message that has no receiver.
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !go.destroyed) Call((MonoBehaviour)c, message, arg, false);
		}

		public static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, message, arg, false);
		}

		// Instantiate: copies the tree; references inside the copied tree point at the copies
		internal static Object Copy(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null) return original.Clone();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(src, null, map);
			foreach (Object copy in map.Values) if (copy is Component) Remap(copy, map);
			if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation; }
			AwakeTree(root);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(true);
			go.name = src.name; go.tag = src.tag; go.layer = src.layer; go.activeSelf = src.activeSelf;
			map[src] = go;
			foreach (Component c in src.components)
			{
				Component copy = (Component)c.Clone();
				copy.OnCopied();
				MonoBehaviour mb = copy as MonoBehaviour;
				if (mb != null) mb.awoken = mb.started = false;
				go.Attach(copy);
				map[c] = copy;
			}
			go.transform = (Transform)map[src.transform];
			go.transform.SetParentLocal(parent);
			Register(go);
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		static void Remap(Object copy, Dictionary<Object, Object> map)
		{
			for (Type t = copy.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(copy);
					Object o = v as Object;
					Object mapped;
					if (o != null && map.TryGetValue(o, out mapped)) f.SetValue(copy, mapped);
					Array a = v as Array;
					if (a != null && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					{
						a = (Array)a.Clone();
						for (int i = 0; i < a.Length; i++)
						{
							o = a.GetValue(i) as Object;
							if (o != null && map.TryGetValue(o, out mapped)) a.SetValue(mapped, i);
						}
						f.SetValue(copy, a);
					}
				}
			}
		}

		static void AwakeTree(GameObject go)
		{
			AwakeObject(go);
			foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			// No OnDestroy message is sent to the behaviours of a destroyed object here, unlike
			// Unity, which calls OnDestroy on each of them.
			obj.destroyed = true;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component comp in go.components) comp.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else ((Component)obj).gameObject.components.Remove((Component)obj);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine co = new Coroutine { routine = routine, owner = owner, methodName = name };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in coroutines) if (co.owner == owner && (name == null || co.methodName == name)) co.done = true;
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitFor;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}

		static void Step(Coroutine co)
		{
			co.steppedFrame = frameCount;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e) { co.done = true; Debug.Log(e); return; }
			co.waitFor = co.routine.Current;
			WaitForSeconds wait = co.waitFor as WaitForSeconds;
			if (wait != null) co.resumeAt = Time.time + wait.seconds;
		}

		public static int webRequests;

		// one frame of the player loop
		public static void Frame()
		{
			// This loop sends only Start, Update and LateUpdate by name. Unlike Unity, it never
			// sends FixedUpdate, OnEnable or OnDisable.
			frameCount++;
			Time.Advance();
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.awoken && !mb.started) { mb.started = true; Call(mb, "Start", null, false); }
			foreach (MonoBehaviour mb in Behaviours()) if (mb.started) Call(mb, "Update", null, false);
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.owner.destroyed) co.done = true;
				// A coroutine whose object is inactive is only paused here and resumes when the
				// object is active again. Unity instead stops the coroutines of an object when
				// that object is deactivated.
				if (co.done || co.steppedFrame == frameCount || !co.owner.gameObject.activeSelf || !Ready(co)) continue;
				Step(co);
			}
			coroutines.RemoveAll(co => co.done);
			foreach (MonoBehaviour mb in Behaviours()) if (mb.started) Call(mb, "LateUpdate", null, false);
			Physics.Step();
			Renderer.UpdateVisibility();
			foreach (KeyValuePair<Object, float> d in destroys.ToArray())
				if (Time.time >= d.Value) { destroys.Remove(d); DestroyNow(d.Key); }
			List<KeyValuePair<string, bool>> pending = new List<KeyValuePair<string, bool>>(loads);
			loads.Clear();
			foreach (KeyValuePair<string, bool> load in pending) Build(load.Key, load.Value);
		}

		internal static void LoadLevel(string name, bool additive) { loads.Add(new KeyValuePair<string, bool>(name, additive)); }

		// builds a scene now (the host's first scene), else at the end of the frame
		public static void Build(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parent == null && !go.keep) DestroyNow(go);
			}
			int first = objects.Count;
			building++;
			try { scenes[name](); }
			finally { building--; }
			List<GameObject> built = objects.GetRange(first, objects.Count - first);
			sceneRoots.Add(new KeyValuePair<string, GameObject[]>(name, built.FindAll(go => go.transform.parent == null).ToArray()));
			foreach (GameObject go in built) AwakeObject(go);
		}
	}
}
