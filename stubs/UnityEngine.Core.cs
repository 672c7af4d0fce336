// Stand-in for the engine's object model (UnityEngine): objects, components, transforms, Instantiate and the player
// loop that the host steps frame by frame. Nothing is drawn; it only runs the game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

	public class Object
	{
		internal bool destroyed;
		string objectName;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		/// <summary>
		/// Compares references only, so a destroyed object's Equals(null) is false here. Unity's
		/// Equals uses the same destroyed-is-null check as ==, so it would give true.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Returns the bare name, whereas Unity's ToString also appends the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Clone(original, position, rotation, parent); }

		public static void Destroy(Object obj) { if (obj != null) Engine.destroyQueue.Add(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject g = target as GameObject ?? ((Component)target).gameObject;
			g.transform.root.gameObject.keptAcrossScenes = true;
		}
		public static T FindObjectOfType<T>() where T : Object {
			foreach (GameObject g in Engine.objects)
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components)
						if (c is T t) return t;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, isAsset, keptAcrossScenes;
		public Transform transform { get; internal set; }
		public string tag = "Untagged";

		public GameObject(string name = "New Game Object", params Type[] componentTypes) : this(name, Engine.makingAssets) {
			foreach (Type t in componentTypes) AddComponent(t);
		}
		internal GameObject(string name, bool asset) {
			this.name = name;
			isAsset = asset;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			if (!asset) Engine.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Activation only runs pending Awake calls. The stub never sends OnEnable or OnDisable,
		/// here or when enabled changes, though Unity does.
		/// </summary>
		public void SetActive(bool value) {
			active = value;
			if (value) Engine.AwakeTree(this);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() {
			if (!activeInHierarchy) return default(T);
			T own = GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in transform.children) {
				T found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.GetComponent<T>() is T found && found != null) return found;
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (type == typeof(RectTransform) && !(transform is RectTransform)) {
				var rect = new RectTransform { gameObject = this };
				rect.TakeOver(transform);
				components[components.IndexOf(transform)] = rect;
				transform = rect;
				return rect;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			if (!isAsset && Engine.deferAwake == 0 && activeInHierarchy) Engine.Awake(component);
			return component;
		}

		public void SendMessage(string methodName, object value = null) {
			// A missing receiver goes unreported because every lookup is optional. Unity's default
			// RequireReceiver logs an error instead.
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour) Engine.Call(c, methodName, value, true);
		}

		/// <summary>
		/// Matches the whole name only, while Unity's Find also accepts a slash-separated hierarchy
		/// path.
		/// </summary>
		public static GameObject Find(string name) {
			return Engine.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
		}
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator routine;
		internal double resumeAt;
		internal int resumeFrame;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName, object value = null) {
			return Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, methodName, value), methodName);
		}
		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.methodName == methodName) c.done = true;
		}
		public void StopAllCoroutines() {
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true;
		}
		public void Invoke(string methodName, float time) { Engine.invokes.Add((this, methodName, Engine.time + time)); }
	}

	public class Transform : Component, IEnumerable
	{
		Vector3 localPos, scale = Vector3.one;
		Quaternion localRot = Quaternion.identity;
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		internal void TakeOver(Transform other) {
			localPos = other.localPos; localRot = other.localRot; scale = other.scale;
			children = other.children;
			foreach (Transform child in children) child.parentTransform = this;
			parentTransform = other.parentTransform;
			if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); } }
		public Vector3 right {
			get { return rotation * new Vector3(1, 0, 0); }
			// Sets only a rotation about z from value's x and y, dropping any z part. Unity
			// rotates right onto value in 3D.
			set { rotation = Quaternion.Euler(0, 0, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg); }
		}
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(v.x / s.x, v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public void Translate(Vector3 translation) { position += rotation * translation; }
		public void Rotate(Vector3 eulers) { localRot = localRot * Quaternion.Euler(eulers); }

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			Vector3 p = position; Quaternion r = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			// Keeps world position and rotation but not world scale, which Unity also preserves by
			// adjusting localScale.
			if (worldPositionStays) { position = p; rotation = r; }
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// Searches only direct children by exact name, whereas Unity's Transform.Find also follows
		/// a path such as "a/b".
		/// </summary>
		public Transform Find(string name) { return children.FirstOrDefault(c => c.name == name); }
		public Transform FindChild(string name) { return Find(name); }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	/// <summary>The player loop and object bookkeeping. The host calls Step once a frame and Reset between runs.</summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour target, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
		internal static int deferAwake, frame;
		internal static bool makingAssets;
		internal static double time;
		static Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>
		/// FixedUpdate and LateUpdate are never called, and physics runs once per frame with the
		/// frame's delta, unlike Unity's fixed-step loop.
		/// </summary>
		public static void Step(float deltaTime) {
			frame++;
			time += deltaTime;
			Time.deltaTime = deltaTime;
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start", null, true); }
			Physics2D.Simulate(deltaTime);
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update", null, true);
			foreach (var invoke in invokes.Where(i => i.at <= time + 1e-6).ToList()) {
				invokes.Remove(invoke);
				if (invoke.target != null) Call(invoke.target, invoke.method);
			}
			foreach (Coroutine c in coroutines.ToList()) {
				if (c.done || c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (c.resumeFrame <= frame && c.resumeAt <= time + 1e-6) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
			EndOfFrame();
		}

		internal static void EndOfFrame() {
			foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
			destroyQueue.Clear();
			SceneManagement.SceneManager.LoadPending();
		}

		/// <summary>Destroys every object, even those kept across scenes, as when the player quits.</summary>
		public static void Reset() {
			foreach (GameObject g in objects.ToList()) DestroyNow(g);
			objects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			Physics2D.pairs.Clear();
			Resources.cache.Clear();
			SceneManagement.SceneManager.Reset();
			time = 0; frame = 0;
		}

		internal static IEnumerable<MonoBehaviour> Behaviours() {
			return objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
		}

		/// <summary>
		/// No OnDestroy message is sent, though Unity sends one to destroyed behaviours.
		/// </summary>
		static void DestroyNow(Object o) {
			if (o is GameObject g) {
				foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
				if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
				foreach (Component c in g.components) c.destroyed = true;
				objects.Remove(g);
			} else if (o is Component c) {
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		internal static void Awake(Component c) {
			if (c is MonoBehaviour b && !b.awoken) { b.awoken = true; Call(b, "Awake", null, true); }
		}
		internal static void AwakeTree(GameObject g) {
			if (deferAwake > 0 || g.isAsset || !g.activeInHierarchy) return;
			foreach (Component c in g.components.ToList()) Awake(c);
			foreach (Transform child in g.transform.children.ToList()) AwakeTree(child.gameObject);
		}
		internal static void AwakeAll() {
			foreach (GameObject g in objects.ToList()) if (g.transform.parent == null) AwakeTree(g);
		}

		/// <summary>Calls a method by name with any visibility, as the engine's messages do; exceptions are logged.</summary>
		public static object Call(object target, string methodName, object value = null, bool optional = false) {
			MethodInfo[] methods = FindMethods(target.GetType(), methodName);
			MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == (value == null ? 0 : 1)) ?? methods.FirstOrDefault();
			if (method == null) {
				if (!optional) Debug.LogError("No method " + methodName + " on " + target.GetType().Name);
				return null;
			}
			try {
				return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo[] FindMethods(Type type, string name) {
			if (!methodCache.TryGetValue((type, name), out MethodInfo[] found)) {
				for (Type t = type; t != null && found == null; t = t.BaseType) {
					var declared = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
					if (declared.Length > 0) found = declared;
				}
				methodCache[(type, name)] = found = found ?? new MethodInfo[0];
			}
			return found;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			var c = new Coroutine { owner = owner, methodName = methodName, routine = routine };
			// A coroutine starts even on an inactive object, and Step ends it the next frame.
			// Unity refuses to start it there and logs an error.
			if (routine == null) { c.done = true; return c; }
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c) {
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { c.done = true; return; }
			// Any other yielded value, a Coroutine included, waits just one frame, whereas Unity
			// waits for a yielded Coroutine to finish.
			if (c.routine.Current is WaitForSeconds wait) c.resumeAt = time + wait.seconds;
			c.resumeFrame = frame + 1;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			deferAwake++;
			GameObject copy;
			try {
				copy = CloneTree(source, map);
				copy.name = source.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
				if (parent != null) copy.transform.SetParent(parent, false);
				if (position.HasValue) copy.transform.position = position.Value;
				if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			}
			finally { deferAwake--; }
			AwakeTree(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name, false) { tag = source.tag, active = source.active };
			map[source] = copy;
			if (source.transform is RectTransform) copy.AddComponent(typeof(RectTransform));
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
				if (!(c is Transform)) {
					var cloned = (Component)Activator.CreateInstance(c.GetType(), true);
					cloned.gameObject = copy;
					copy.components.Add(cloned);
					map[c] = cloned;
				}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		/// <summary>Copies what the engine would serialize: every field of engine types, public and [SerializeField]
		/// fields of the game's, re-pointing references inside the cloned hierarchy.</summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			if (from is RectTransform r) ((RectTransform)to).sizeDelta = r.sizeDelta;
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, Remap(f.GetValue(from), map));
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Engine).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.IsPublic || engineType || f.IsDefined(typeof(SerializeField))) yield return f;
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is Array array) {
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType) {
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			// Other objects, such as instances of plain serializable classes, end up shared by the
			// original and the clone, whereas Unity gives the clone its own copy.
			return value;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get { return (float)Engine.time; } }
	}
}
