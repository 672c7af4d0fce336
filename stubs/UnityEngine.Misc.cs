// Stand-in for the rest of the engine's API (UnityEngine) that the game calls: logging, application and device facts,
// PlayerPrefs in a file, WWW over HttpClient, JsonUtility, touch input set by the host, the camera, and renderers,
// animators and audio that only hold their state (nothing is drawn and no sound is heard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static void OpenURL(string url) { Debug.Log("Opening URL: " + url); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName; } }
	}

	public static class PlayerPrefs
	{
		/// <summary>Where the preferences file lives; the host sets it.</summary>
		public static string path = "game.prefs";
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values {
			get {
				if (values == null)
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				return values;
			}
		}
		/// <summary>Forgets what was read, so the next access reads the file at path again.</summary>
		public static void Reload() { values = null; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void Save() { File.WriteAllText(path, JsonSerializer.Serialize(Values)); }
	}

	public static class JsonUtility
	{
		static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
	}

	/// <summary>The request runs to its end in the constructor, so a coroutine that yields it resumes next frame.</summary>
	public class WWW
	{
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		public string text { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			try {
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					foreach (var header in headers ?? new Dictionary<string, string>())
						if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				HttpResponseMessage response = client.Send(request);
				bytes = response.Content.ReadAsByteArrayAsync().Result;
				text = System.Text.Encoding.UTF8.GetString(bytes);
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e) {
				error = e.GetBaseException().Message;
				text = "";
				bytes = new byte[0];
			}
		}

		/// <summary>Reads the size from a PNG header; the pixels are not needed since nothing is drawn.</summary>
		public Texture2D texture {
			get {
				bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
				return png ? new Texture2D(ReadInt(16), ReadInt(20)) : new Texture2D(8, 8);
			}
		}
		int ReadInt(int at) { return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3]; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static Touch[] current = new Touch[0];
		public static Touch[] touches { get { return current.ToArray(); } }
		public static int touchCount { get { return current.Length; } }
		public static Touch GetTouch(int index) { return current[index]; }
		/// <summary>The host's fingers for the next frames.</summary>
		public static void SetTouches(params Touch[] fingers) { current = fingers; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public int pixelWidth = 1024, pixelHeight = 768;
		public static Camera main {
			get { GameObject g = GameObject.FindGameObjectWithTag("MainCamera"); return g == null ? null : g.GetComponent<Camera>(); }
		}
		float UnitsPerPixel { get { return 2f * orthographicSize / pixelHeight; } }
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			return new Vector3(transform.position.x + (p.x - pixelWidth / 2f) * UnitsPerPixel, transform.position.y + (p.y - pixelHeight / 2f) * UnitsPerPixel, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			return new Vector3((p.x - transform.position.x) / UnitsPerPixel + pixelWidth / 2f, (p.y - transform.position.y) / UnitsPerPixel + pixelHeight / 2f, p.z);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture.name }; }
	}

	public class Texture2D : Object
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; name = width + "x" + height; }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public class Animator : Behaviour
	{
		/// <summary>The last state played, in place of the animation.</summary>
		public string state { get; private set; }
		public void Play(string stateName) { state = stateName; }
	}

	public class Renderer : Behaviour
	{
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
	}

	public class TrailRenderer : Renderer { }
	public class MeshRenderer : Renderer { }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		/// <summary>The folder of prefab files, next to the build output.</summary>
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) {
			if (!cache.TryGetValue(path, out Object asset)) {
				string file = Path.Combine(root, path + ".json");
				cache[path] = asset = File.Exists(file) ? PrefabLoader.Load(File.ReadAllText(file), path) : null;
			}
			return asset;
		}
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}
}
