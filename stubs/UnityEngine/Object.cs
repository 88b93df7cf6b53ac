// Stand-in of the Unity 3 engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform), written from the game's calls; the engine's loop is UnityEngineInternal.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngineInternal;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed;
		public virtual string name { get { return _name; } set { _name = value; } }

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }
		internal Object Clone() { Object c = (Object)MemberwiseClone(); c.destroyed = false; return c; }

		public static Object Instantiate(Object original) { return Engine.Copy(original, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Copy(original, position, rotation); }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.ScheduleDestroy(obj, t); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keep = true;
		}
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.Active())
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true, isPrefab, keep;
		public string tag = "Untagged";
		public int layer;
		public Transform transform;

		internal GameObject(bool bare) { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Engine.Register(this);
		}

		internal void Attach(Component c) { c.go = this; components.Add(c); }

		public bool active
		{
			get { return activeSelf; }
			set { activeSelf = value; if (value) Engine.AwakeObject(this); }
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			Attach(c);
			Engine.AwakeObject(this);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

		/// <summary>
		/// Inactive children and their components are collected here too, unlike Unity, where this
		/// call leaves out inactive objects by default.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}
		void Collect<T>(List<T> found) where T : class
		{
			foreach (Component c in components) if (c is T) found.Add(c as T);
			foreach (Transform child in transform.children) child.gameObject.Collect(found);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public static GameObject FindWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Engine.Active()) if (go.tag == tag) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.Active()) if (go.tag == tag) found.Add(go);
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public AudioSource audio { get { return go.audio; } }
		public Animation animation { get { return go.animation; } }
		public Camera camera { get { return go.camera; } }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return go.GetComponentsInChildren<T>(); }
		// lets a copied component drop state it must not share with its original
		internal virtual void OnCopied() { }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal string methodName;
		internal object waitFor;
		internal float resumeAt;
		internal int steppedFrame = -1;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, methodName, value, true), methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
	}

	public enum Space { World, Self }

	public sealed class Transform : Component, IEnumerable
	{
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		Transform _parent;
		internal List<Transform> children = new List<Transform>();

		internal override void OnCopied() { children = new List<Transform>(); _parent = null; }

		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 pos = position; Quaternion rot = rotation;
				if ((object)_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (value != null) value.children.Add(this);
				position = pos; rotation = rot;
			}
		}
		internal void SetParentLocal(Transform p) { _parent = p; if (p != null) p.children.Add(this); }

		public Vector3 position
		{
			get { return (object)_parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
			set { localPosition = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
		}
		public Quaternion rotation
		{
			get { return (object)_parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : rotation * translation;
		}
		public void Rotate(Vector3 eulerAngles, Space relativeTo) { Apply(Quaternion.Euler(eulerAngles), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { Apply(Quaternion.AngleAxis(angle, axis), relativeTo); }
		void Apply(Quaternion q, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void LookAt(Transform target)
		{
			Vector3 dir = target.position - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir);
		}
		/// <summary>
		/// No scale is applied here or in InverseTransformPoint, unlike Unity, whose versions also
		/// apply the transform's scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * p; }
		public Vector3 InverseTransformPoint(Vector3 p) { return Quaternion.Inverse(rotation) * (p - position); }
	}
}
