// Stand-in of Unity 3's runtime services that the game calls: Time, Screen, Input, Application,
// PlayerPrefs, Resources, Debug, WWW and the iPhone settings; the host reads and sets their plain state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngineInternal;

namespace UnityEngine
{
	public static class Time
	{
		public const float frameTime = 1f / 30f;
		public static float time, deltaTime, timeScale = 1f, fixedDeltaTime = 0.02f;
		/// <summary>
		/// Each frame advances time by exactly one thirtieth of a second times timeScale, unlike
		/// Unity, which measures the real time between frames.
		/// </summary>
		internal static void Advance() { deltaTime = frameTime * timeScale; time += deltaTime; }
		internal static void Reset() { time = deltaTime = 0f; timeScale = 1f; fixedDeltaTime = 0.02f; }
	}

	public static class Screen
	{
		public static int width = 480, height = 320;
	}

	public static class Input
	{
		public static Vector3 acceleration, mousePosition;
		public static bool mouseButton, multiTouchEnabled = true;
		/// <summary>
		/// Only button 0 can ever read as pressed in this stub. Every other button index gives
		/// false.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseButton; }
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string dataPath = AppContext.BaseDirectory;
		public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }
		public static void LoadLevelAdditive(string name) { Engine.LoadLevel(name, true); }
		public static void Quit() { Engine.quitRequested = true; }
		// the browser stand-in: prints the address
		public static void OpenURL(string url) { Engine.log.WriteLine("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.log.WriteLine(message); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs = new Dictionary<string, string>();
		static string file;

		// the host names the file that keeps the prefs between runs (null: memory only)
		public static void Open(string path)
		{
			file = path;
			prefs = path != null && File.Exists(path)
				? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
				: new Dictionary<string, string>();
		}
		static void Save() { if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(prefs)); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			string v;
			return prefs.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetString(string key, string value) { prefs[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return int.TryParse(GetString(key, null), out v) ? v : defaultValue;
		}
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void DeleteKey(string key) { prefs.Remove(key); Save(); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AsyncOperation : YieldInstruction { }

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		// a prefab or asset the host registered under the path, else a text file under Resources/
		public static Object Load(string path, Type type)
		{
			Object asset;
			if (Engine.resources.TryGetValue(path, out asset)) return type.IsInstanceOfType(asset) ? asset : null;
			if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (string ext in new[] { ".xml", ".txt" })
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + ext);
				if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}
		/// <summary>
		/// Nothing is unloaded here, unlike Unity, which frees assets that are no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }
	public static class QualitySettings { public static QualityLevel currentLevel = QualityLevel.Good; }
	public static class RenderSettings { public static Color ambientLight; }

	public enum iPhoneNetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork }
	public static class iPhoneSettings
	{
		public static bool screenCanDarken = true;
		public static iPhoneNetworkReachability internetReachability = iPhoneNetworkReachability.ReachableViaWiFiNetwork;
	}
	public static class iPhoneKeyboard
	{
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
	}

	// an HTTP GET that runs while frames go on, through the standard http_proxy setting
	public class WWW : IDisposable
	{
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string _text = "", _error;

		public WWW(string url)
		{
			Interlocked.Increment(ref Engine.webRequests);
			Task.Run(() => Get(url));
		}

		async Task Get(string url)
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			HttpClientHandler handler = new HttpClientHandler { UseProxy = proxy != null, Proxy = proxy != null ? new WebProxy(proxy) : null };
			try
			{
				using (HttpClient client = new HttpClient(handler))
				{
					HttpResponseMessage response = await client.GetAsync(url, cancel.Token);
					_text = await response.Content.ReadAsStringAsync(cancel.Token);
					if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) { _error = e.Message; }
			finally { done = true; Interlocked.Decrement(ref Engine.webRequests); }
		}

		public bool isDone { get { return done; } }
		public string text { get { return done ? _text : ""; } }
		public string error { get { return done ? _error : null; } }
		public void Dispose() { cancel.Cancel(); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
