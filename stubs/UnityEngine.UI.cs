// Stand-in for the engine's UI, events and scene loading (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events,
// UnityEngine.SceneManagement): components that hold their state, a scroll rect that moves its content, and scenes
// that the host registers by name and build index.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		/// <summary>
		/// Only holds the column count and lays nothing out, unlike Unity's GridLayoutGroup, which
		/// arranges its children into a grid.
		/// </summary>
		public int constraintCount;
	}

	/// <summary>Vertical only: the content's local y runs from 0 (top, position 1) to its height less the view's
	/// (bottom, position 0); a velocity moves it and dies away.</summary>
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public bool vertical = true;
		public Vector2 velocity;

		float Range { get { return Math.Max(0f, content.sizeDelta.y - ((RectTransform)transform).sizeDelta.y); } }

		public float verticalNormalizedPosition {
			get { return Range <= 0 ? 1f : 1f - content.localPosition.y / Range; }
			set { if (!float.IsNaN(value)) content.localPosition = new Vector3(content.localPosition.x, (1f - value) * Range, 0); }
		}

		void Update() {
			if (!vertical || velocity.y == 0) return;
			// The content stops at either end of its range, unlike Unity's ScrollRect, whose
			// default elastic movement lets it overshoot and spring back.
			float y = Mathf.Clamp(content.localPosition.y + velocity.y * Time.deltaTime, 0, Range);
			content.localPosition = new Vector3(content.localPosition.x, y, 0);
			velocity *= Mathf.Pow(0.135f, Time.deltaTime);
			if (Math.Abs(velocity.y) < 1f) velocity = Vector2.zero;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public int pointerId;
		public Vector2 position;
	}

	/// <summary>
	/// Only three of the trigger types that Unity's EventTriggerType defines.
	/// </summary>
	public enum EventTriggerType { PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData data) {
			foreach (Entry entry in triggers.ToList()) if (entry.eventID == id) entry.callback.Invoke(data);
		}
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single here; Unity's LoadSceneMode also has Additive.
	/// </summary>
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public string name;
		public int buildIndex;
	}

	public static class SceneManager
	{
		static List<(string name, Action build)> scenes = new List<(string, Action)>();
		static Scene active = new Scene { buildIndex = -1 };
		static Scene? pending;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The host's scenes; the build index is the order they are registered in.</summary>
		public static void RegisterScene(string name, Action build) { scenes.RemoveAll(s => s.name == name); scenes.Add((name, build)); }
		public static Scene GetActiveScene() { return active; }
		public static void LoadScene(string sceneName) { LoadScene(scenes.FindIndex(s => s.name == sceneName)); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) {
			if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count) { Debug.LogError("No scene " + sceneBuildIndex); return; }
			pending = new Scene { name = scenes[sceneBuildIndex].name, buildIndex = sceneBuildIndex };
		}

		/// <summary>Run at the end of a frame: the old scene's objects go, the new ones are built, then woken.</summary>
		internal static void LoadPending() {
			if (pending == null) return;
			active = pending.Value;
			pending = null;
			foreach (GameObject g in Engine.objects.ToList())
				if (g.transform.parent == null && !g.keptAcrossScenes) Object.Destroy(g);
			Engine.EndOfFrame();
			Engine.deferAwake++;
			try { scenes[active.buildIndex].build(); }
			finally { Engine.deferAwake--; }
			Engine.AwakeAll();
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
		}

		internal static void Reset() { active = new Scene { buildIndex = -1 }; pending = null; }
	}
}
