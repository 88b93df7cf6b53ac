// The host's part of the engine: starts the first scene, runs frames, takes one command a line
// (press, pick, type, tilt, tap, drag, wait, pause, network, quit) and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngineInternal;

public static class Host
{
	public static bool realTime;	// pace frames at 30 per second of real time

	/// <summary>
	/// Resets the engine, opens the prefs file and registers every scene builder before building
	/// the first scene, then runs one frame so that Screen() right after Start shows it.
	/// </summary>
	public static void Start(string prefsFile, string firstScene)
	{
		Engine.Reset();
		PlayerPrefs.Open(prefsFile);
		Scenes.Register();
		Engine.Build(firstScene, false);
		Engine.Frame();
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count && !Engine.quitRequested; i++)
		{
			Engine.Frame();
			// Sleeps for one frame's length of real time: with a frame time of 1/30 s, (int)(1/30
			// * 1000) gives 33 ms.
			if (realTime || Engine.webRequests > 0) Thread.Sleep((int)(Time.frameTime * 1000));
		}
	}

	/// <summary>
	/// Converts seconds into whole frames: 2 s at a frame time of 1/30 s gives 60 frames, and
	/// anything under half a frame gives none.
	/// </summary>
	public static void Wait(float seconds) { Frames(Mathf.RoundToInt(seconds / Time.frameTime)); }

	/// <summary>
	/// Walks from the object up through its parents; any inactive object or hidden panel on the way
	/// hides it, so a button under a hidden panel counts as not shown.
	/// </summary>
	static bool Shown(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIPanelBase panel = t.GetComponent<UIPanelBase>();
			if (!t.gameObject.active || (panel != null && !panel.shown)) return false;
		}
		return true;
	}

	static IEnumerable<T> Visible<T>() where T : Component
	{
		foreach (GameObject go in Engine.All())
		{
			T c = go.GetComponent<T>();
			if (c != null && Shown(go)) yield return c;
		}
	}

	static void Pointer(float x, float y, bool down)
	{
		Input.mousePosition = new Vector3(x, y, 0);
		Input.mouseButton = down;
		Engine.Frame();
	}

	// runs one command line; false once the game is to end
	public static bool Run(string line)
	{
		// Words are split on single spaces, and rest is everything after the first word; n holds
		// each word as a number, or 0 where the word is not one, so the arguments start at n[1].
		string[] a = line.Trim().Split(' ');
		string rest = line.Trim().Length > a[0].Length ? line.Trim().Substring(a[0].Length + 1) : "";
		float[] n = Array.ConvertAll(a, s => { float f; return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f; });
		switch (a[0])
		{
			case "press":
				foreach (UIButton b in Visible<UIButton>())
					if (b.methodToInvoke == rest && !b.hideAtStart) { b.Click(); break; }
				break;
			case "pick":
				// Picks item n[1] of the first shown list that is long enough: "pick 2" needs a
				// list of at least 3 items.
				foreach (UIScrollList list in Visible<UIScrollList>())
					if (list.Count > n[1]) { ((UIListItem)list.GetItem((int)n[1])).Click(); break; }
				break;
			case "type":
				foreach (UITextField field in Visible<UITextField>()) { field.Text = rest; break; }
				break;
			case "tilt": Input.acceleration = new Vector3(n[1], n[2], 0); break;
			case "tap": Pointer(n[1], n[2], true); Pointer(n[1], n[2], false); break;
			case "drag":
				// Runs eleven held frames, each a tenth of the way further, so "drag 0 0 100 0"
				// holds at x 0, 10, ..., 100 and then releases at the end point.
				for (int i = 0; i <= 10; i++) Pointer(n[1] + (n[3] - n[1]) * i / 10f, n[2] + (n[4] - n[2]) * i / 10f, true);
				Pointer(n[3], n[4], false);
				break;
			case "wait": Wait(n[1]); break;
			case "pause": Engine.Broadcast("OnApplicationPause", true); break;
			case "network": iPhoneSettings.internetReachability = rest == "off" ? iPhoneNetworkReachability.NotReachable : iPhoneNetworkReachability.ReachableViaWiFiNetwork; break;
			case "quit": Engine.Broadcast("OnApplicationQuit", null); return false;
		}
		// press, pick, type, tilt, pause and network change state without running a frame, and
		// unknown words do nothing; the result only reports whether the game has asked to quit.
		return !Engine.quitRequested;
	}

	public static string Screen()
	{
		StringBuilder s = new StringBuilder("scenes: " + string.Join(", ", Engine.loadedScenes) + "\n");
		PersistentDataHandler flame = UnityEngine.Object.FindObjectOfType(typeof(PersistentDataHandler)) as PersistentDataHandler;
		if (flame != null) s.Append("music: " + (flame.musicTrack != null ? flame.musicTrack.name : "-") + (flame.audio.isPlaying ? " playing" : " stopped") + "\n");
		foreach (GameObject go in Engine.All())
		{
			if (!Shown(go)) continue;
			SpriteText text = go.GetComponent<SpriteText>();
			UITextField field = go.GetComponent<UITextField>();
			UIListItem item = go.GetComponent<UIListItem>();
			UIStateToggleBtn toggle = go.GetComponent<UIStateToggleBtn>();
			UIButton button = go.GetComponent<UIButton>();
			PenguHandler pengu = go.GetComponent<PenguHandler>();
			if (text != null && !text.hideAtStart && text.Text != "") s.Append("text: " + text.Text.Replace("\n", " | ") + "\n");
			if (field != null) s.Append("field: " + field.Text + "\n");
			// A list item is also a UIButton, so the else keeps it from being printed a second
			// time as a button; a toggle button adds its state in brackets.
			if (item != null) s.Append("item " + item.Index + ": " + item.Text + (item.controlIsEnabled ? "" : " (disabled)") + "\n");
			else if (button != null && !button.hideAtStart) s.Append("button: " + button.methodToInvoke + (toggle != null ? " [" + toggle.StateNum + "]" : "") + (button.controlIsEnabled ? "" : " (disabled)") + "\n");
			if (pengu != null && Camera.main != null)
			{
				// The penguin's place in main-camera screen pixels, rounded.
				Vector3 p = Camera.main.WorldToScreenPoint(pengu.transform.position);
				s.Append("penguin: " + pengu.state + " at " + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y) + "\n");
			}
		}
		return s.ToString();
	}
}
