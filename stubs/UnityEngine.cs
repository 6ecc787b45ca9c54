// Stand-in for the Unity engine, which can't be had here: only what the scripts in src/ and the
// example host call, with a plain physics step and no rendering. The game only ever uses the
// identity rotation and a 0° turn, so there is no rotation maths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {

		public string name;

		/// <summary>
		/// Copies a GameObject with its children and components, placed at position, awake and active.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject copy = ((GameObject)original).Copy(original.name + "(Clone)");
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			foreach (GameObject part in copy.Tree())
				part.SendMessage("Awake");
			copy.SetActive(true);
			return copy;
		}

		/// <summary>
		/// Disables a GameObject with its children, sends them OnDestroy, and takes them out of play.
		/// </summary>
		public static void Destroy(Object obj) {
			foreach (GameObject gameObject in ((GameObject)obj).Tree()) {
				if (gameObject.activeInHierarchy)
					gameObject.SendMessage("OnDisable");
				gameObject.SendMessage("OnDestroy");
				GameObject.all.Remove(gameObject);
			}
		}

		/// <summary>
		/// The active objects of type T, and the components of type T on active objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
		}
	}

	public class GameObject : Object {

		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();

		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Sends OnEnable or OnDisable to the objects, children included, whose activity changes.
		/// </summary>
		public void SetActive(bool value) {
			List<GameObject> wasActive = Tree().Where(g => g.activeInHierarchy).ToList();
			activeSelf = value;
			foreach (GameObject gameObject in Tree())
				if (gameObject.activeInHierarchy != wasActive.Contains(gameObject))
					gameObject.SendMessage(value ? "OnEnable" : "OnDisable");
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

		/// <summary>
		/// The components of this object and its children, on active objects only, as in Unity.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : Component {
			return Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}

		public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }

		/// <summary>
		/// Calls the method, private ones too, on each component that has it.
		/// </summary>
		public void SendMessage(string methodName) {
			foreach (Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null)
					method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}

		internal List<GameObject> Tree() {
			List<GameObject> tree = new List<GameObject> { this };
			foreach (Transform child in transform)
				tree.AddRange(child.gameObject.Tree());
			return tree;
		}

		internal GameObject Copy(string copyName) {
			GameObject copy = new GameObject(copyName) { tag = tag, activeSelf = activeSelf };
			copy.components = components.Select(c => c.Copy(copy)).ToList();
			copy.transform = (Transform)copy.components[0];
			return copy;
		}
	}

	public class Component : Object {

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		/// <summary>
		/// A copy of the component's fields, owned by another object.
		/// </summary>
		internal virtual Component Copy(GameObject owner) {
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class MonoBehaviour : Component { }

	/// <summary>
	/// Position and place in the hierarchy; enumerating it gives its children, as in Unity.
	/// </summary>
	public class Transform : Component, IEnumerable {

		private List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 position;
		public Quaternion rotation;

		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform = value;
				value.children.Add(this);
			}
		}

		public Vector3 TransformDirection(Vector3 direction) { return direction; }

		public void Rotate(Vector3 axis, float angle, Space relativeTo) { }

		public IEnumerator GetEnumerator() { return children.GetEnumerator(); }

		internal override Component Copy(GameObject owner) {
			Transform copy = (Transform)base.Copy(owner);
			copy.children = new List<Transform>();
			copy.parentTransform = null;
			foreach (Transform child in children)
				child.gameObject.Copy(child.gameObject.name).transform.parent = copy;
			return copy;
		}
	}

	public class Rigidbody : Component {

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public RigidbodyConstraints constraints;
		public bool isKinematic;
		public bool useGravity = true;

		/// <summary>
		/// Acceleration adds force × Time.deltaTime to the velocity, Impulse the force itself (mass 1).
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode) {
			velocity = velocity + (mode == ForceMode.Impulse ? force : force * Time.deltaTime);
		}
	}

	public struct RaycastHit {
		public Transform transform;
	}

	public static class Physics {

		/// <summary>
		/// Finds the nearest active body, a sphere of radius 0.5 around its position, that the segment
		/// meets; one that the origin lies in does not count.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
				Vector3 toBody = body.transform.position - origin;
				float along = Vector3.Dot(toBody, direction) / Vector3.Distance(Vector3.zero, direction);
				float squared = Vector3.Dot(toBody, toBody);
				// NaN, which compares false, where the line passes the sphere by.
				float enter = along - (float)System.Math.Sqrt(0.25f - (squared - along * along));
				if (squared > 0.25f && along > 0 && enter <= maxDistance) {
					maxDistance = enter;
					hitInfo.transform = body.transform;
				}
			}
			return hitInfo.transform != null;
		}

		/// <summary>
		/// Moves each active, non-kinematic body by its velocity over the step; gravity pulls those
		/// that use it.
		/// </summary>
		public static void Simulate(float step) {
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
				if (body.isKinematic)
					continue;
				if (body.useGravity)
					body.velocity = body.velocity + new Vector3(0, -9.81f, 0) * step;
				body.transform.position = body.transform.position + body.velocity * step;
			}
		}
	}

	public class Renderer : Component {

		private Material ownMaterial;

		/// <summary>
		/// The renderer's own material, made on first use.
		/// </summary>
		public Material material {
			get { return ownMaterial ?? (ownMaterial = new Material()); }
		}

		internal override Component Copy(GameObject owner) {
			Renderer copy = (Renderer)base.Copy(owner);
			copy.ownMaterial = new Material { mainTexture = material.mainTexture };
			return copy;
		}
	}

	public class Material {
		public Texture mainTexture;
	}

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Animator : Component {

		private Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public void SetBool(string name, bool value) { bools[name] = value; }

		public bool GetBool(string name) { return bools.GetValueOrDefault(name); }

		internal override Component Copy(GameObject owner) {
			Animator copy = (Animator)base.Copy(owner);
			copy.bools = new Dictionary<string, bool>(bools);
			return copy;
		}
	}

	public class AudioSource : Component {

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}

	public struct Vector3 {

		public static readonly Vector3 zero = new Vector3(0, 0, 0);
		public static readonly Vector3 up = new Vector3(0, 1, 0);
		public static readonly Vector3 forward = new Vector3(0, 0, 1);

		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static float Distance(Vector3 a, Vector3 b) { return (float)System.Math.Sqrt(Dot(a - b, a - b)); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Quaternion {
		public static readonly Quaternion identity = new Quaternion();
	}

	public enum ForceMode { Impulse = 1, Acceleration = 5 }

	public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

	public enum Space { World = 0, Self = 1 }

	public enum RuntimePlatform { WindowsPlayer, IPhonePlayer, Android }

	public static class Time {

		/// <summary>
		/// The fixed step, in seconds.
		/// </summary>
		public static readonly float deltaTime = 0.02f;
	}

	public static class Mathf {

		public static float Lerp(float a, float b, float t) { return a + (b - a) * System.Math.Clamp(t, 0f, 1f); }
	}

	public static class Random {

		private static readonly System.Random source = new System.Random();

		/// <summary>
		/// A whole number from min up to, but not including, max.
		/// </summary>
		public static int Range(int min, int max) { return source.Next(min, max); }
	}

	public static class Application {

		/// <summary>
		/// Set by the host; the desktop player unless it says otherwise.
		/// </summary>
		public static RuntimePlatform platform;
		public static string loadedLevelName;

		/// <summary>
		/// Records the request; the host loads the level.
		/// </summary>
		public static void LoadLevel(string name) { loadedLevelName = name; }
	}
}
