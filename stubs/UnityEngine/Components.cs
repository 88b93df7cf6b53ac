// Stand-in of Unity 3's built-in components that the game uses: plain box physics (colliders,
// rigidbodies, raycasts, trigger and collision messages), a pinhole camera, renderers with visibility
// messages, and blank placeholder art, sound and animation whose state the host can read.
using System;
using System.Collections.Generic;
using UnityEngineInternal;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return WorldBox(transform, center, size); } }

		// the box turned by the transform's rotation, as an axis-aligned box
		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Quaternion r = t.rotation;
			Vector3 e = size / 2f, x = r * new Vector3(e.x, 0, 0), y = r * new Vector3(0, e.y, 0), z = r * new Vector3(0, 0, e.z);
			Vector3 ext = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}
	}

	public enum ForceMode { VelocityChange }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool freezeRotation;
		internal bool sleeping;
		internal Vector3 lastPosition;
		internal bool placed;
		internal override void OnCopied() { placed = false; }
		public void AddForce(Vector3 force, ForceMode mode) { velocity += force; }
		public void Sleep() { sleeping = true; }
		public void WakeUp() { sleeping = false; }
	}

	public class Collision
	{
		public Collider collider;
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Vector2 textureCoord;
	}

	public static class LayerMask
	{
		static Dictionary<string, int> layers = new Dictionary<string, int>();
		public static int NameToLayer(string name)
		{
			int layer;
			// Any name not seen before gets the next number from 8 up, unlike Unity, which returns
			// -1 for a layer name that is not defined.
			if (!layers.TryGetValue(name, out layer)) layers[name] = layer = 8 + layers.Count;
			return layer;
		}
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static List<Collider> Colliders()
		{
			List<Collider> all = new List<Collider>();
			foreach (GameObject go in Engine.Active())
				foreach (Component c in go.components) if (c is Collider) all.Add((Collider)c);
			return all;
		}

		static Rigidbody BodyOf(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parent) if (t.gameObject.rigidbody) return t.gameObject.rigidbody;
			return null;
		}

		// the boxes' insides meet: touching faces do not count
		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;
		}

		internal static void Step()
		{
			List<Collider> all = Colliders();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach (Collider own in all)
			{
				Rigidbody body = own.gameObject.rigidbody;
				if (!body || own.isTrigger) continue;
				Transform t = body.transform;
				if (!body.placed) { body.lastPosition = t.position; body.placed = true; }
				if (!body.sleeping) t.position += body.velocity * Time.deltaTime;
				foreach (Collider other in all)
				{
					Rigidbody otherBody = BodyOf(other);
					if (otherBody == body || own.destroyed || !own.gameObject.activeSelf || !Overlap(own.bounds, other.bounds)) continue;
					if (!other.isTrigger && !otherBody)
					{
						Vector3 moved = t.position;
						t.position = body.lastPosition;
						if (Overlap(own.bounds, other.bounds)) t.position = moved;
						continue;
					}
					now.Add((own, other));
					if (touching.Contains((own, other))) continue;
					if (other.isTrigger) Engine.SendMessage(own.gameObject, "OnTriggerEnter", other);
					else Engine.SendMessage(own.gameObject, "OnCollisionEnter", new Collision { collider = other });
				}
				body.lastPosition = t.position;
			}
			touching = now;
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit { distance = distance };
			bool found = false;
			foreach (Collider c in Colliders())
			{
				float d;
				Bounds b = c.bounds;
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !b.IntersectRay(ray, out d)) continue;
				d = Mathf.Max(d, 0f);
				if (d > hit.distance) continue;
				Vector3 p = ray.GetPoint(d);
				hit = new RaycastHit { point = p, distance = d, collider = c,
					textureCoord = new Vector2((p.x - b.min.x) / Mathf.Max(b.size.x, 1e-6f), (p.z - b.min.z) / Mathf.Max(b.size.z, 1e-6f)) };
				found = true;
			}
			return found;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, farClipPlane = 1000f, orthographicSize = 100f;
		public bool orthographic;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.Active())
					if (go.tag == "MainCamera" && go.camera && go.camera.enabled) return go.camera;
				return null;
			}
		}

		// pixels per unit at depth 1 (perspective) or per world unit (orthographic)
		float Scale { get { return Screen.height / 2f / (orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f)); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float k = orthographic ? Scale : Scale / (Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z);
			return new Vector3(Screen.width / 2f + l.x * k, Screen.height / 2f + l.y * k, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			float k = orthographic ? Scale : Scale / s.z;
			return transform.TransformPoint(new Vector3((s.x - Screen.width / 2f) / k, (s.y - Screen.height / 2f) / k, s.z));
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0f)), transform.forward);
			return new Ray(transform.position, transform.rotation * new Vector3((s.x - Screen.width / 2f) / Scale, (s.y - Screen.height / 2f) / Scale, 1f));
		}
	}

	public class Light : Behaviour { }
	public class GUIText : Behaviour { }
	public class TextMesh : Component { public string text = ""; }
	public class MeshFilter : Component { }

	public class Texture : Object
	{
		public int width = 1, height = 1;
	}

	// a blank (white) texture; SetPixel draws into it, as a scene's speed map
	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height)
		{
			this.width = width; this.height = height;
			pixels = new Color[width * height];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
		}
		int Index(int x, int y) { return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1); }
		public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = color; }
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		bool visible;
		public bool isVisible { get { return visible; } }
		/// <summary>
		/// A fixed unit cube at the object's position, unlike Unity, which uses the mesh's bounds.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }

		internal override void OnCopied() { visible = false; material = (Material)material.Clone(); }

		// on the main camera's screen, sent as OnBecameVisible / OnBecameInvisible on change
		internal static void UpdateVisibility()
		{
			Camera cam = Camera.main;
			foreach (GameObject go in Engine.Active())
			{
				Renderer r = go.renderer;
				if (!r) continue;
				Vector3 s = cam ? cam.WorldToScreenPoint(go.transform.position) : Vector3.zero;
				// Visible only when the object's position is on the main camera's screen, unlike
				// Unity, which tests the bounds against every camera.
				bool now = cam && r.enabled && s.z > 0f && s.x >= 0f && s.x <= Screen.width && s.y >= 0f && s.y <= Screen.height;
				if (now == r.visible) continue;
				r.visible = now;
				Engine.SendMessage(go, now ? "OnBecameVisible" : "OnBecameInvisible", null);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip, lastOneShot;
		public bool isPlaying;
		/// <summary>
		/// No sound plays, and isPlaying never turns false on its own, unlike Unity, where it does
		/// so when a clip that does not loop ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
	}

	// a clip named by the indexer is a blank placeholder state
	public class AnimationState
	{
		public string name;
		public float speed = 1f, length;
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string playing;
		internal override void OnCopied() { states = new Dictionary<string, AnimationState>(); }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				// An unknown name gets a new blank state, unlike Unity, which returns null for a
				// clip the component does not have.
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}
		public bool Play() { return Play(playing ?? ""); }
		public bool Play(string name) { playing = name; return true; }
		public void Stop() { playing = null; }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		/// <summary>
		/// Plays only when nothing is playing and otherwise drops the name, unlike Unity, which
		/// queues it after the current clip.
		/// </summary>
		public void PlayQueued(string name) { if (playing == null) Play(name); }
	}
}
