// Stand-in for Unity's engine: asset types (TextAsset, Font, AudioClip, AudioSource without a device),
// Resources.Load from <AppContext.BaseDirectory>/Resources, and PlayerPrefs persisted in a JSON file
// under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? string.Empty); }

		internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

		public byte[] bytes { get { return (byte[])data.Clone(); } }

		/// <summary>The bytes as UTF-8 text (a byte-order mark is dropped).</summary>
		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
	}

	public partial class Font : Object { }

	public partial class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		/// <summary>Seconds; 0 when unknown (a compressed file loaded by name only).</summary>
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		/// <summary>Reads the length from a WAV file's header; other formats keep only the name.</summary>
		internal static AudioClip FromFile(string file)
		{
			var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file) };
			// Unity decodes every supported audio format, so samples, frequency and length are
			// known for any clip. This stub reads them only from a WAV header, and any other file
			// keeps 0 for all three.
			if (!file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) return clip;
			try
			{
				byte[] b = File.ReadAllBytes(file);
				int blockAlign = 0;
				for (int pos = 12; pos + 8 <= b.Length;)
				{
					string id = Encoding.ASCII.GetString(b, pos, 4);
					int size = BitConverter.ToInt32(b, pos + 4);
					if (id == "fmt ")
					{
						clip.frequency = BitConverter.ToInt32(b, pos + 12);
						blockAlign = BitConverter.ToInt16(b, pos + 20);
					}
					else if (id == "data" && blockAlign > 0)
					{
						clip.samples = Math.Min(size, b.Length - pos - 8) / blockAlign;
					}
					pos += 8 + size + (size & 1);
				}
			}
			catch (Exception) { }
			return clip;
		}
	}

	/// <summary>One sound that would have been heard: there is no audio device, so playing only records.</summary>
	public class AudioPlayRecord
	{
		public AudioSource source;
		public string clip;
		public float volume;
		public bool mute, loop, oneShot;
		/// <summary>Game time (Time.time) at which the sound starts.</summary>
		public float startTime;

		public override string ToString()
		{
			return (oneShot ? "PlayOneShot " : "Play ") + clip + " vol=" + volume.ToString(CultureInfo.InvariantCulture)
				+ (mute ? " muted" : "") + (loop ? " loop" : "") + " at " + startTime.ToString(CultureInfo.InvariantCulture);
		}
	}

	public partial class AudioSource : Behaviour
	{
		/// <summary>Every sound started by any source since the last Engine.Reset, in order.</summary>
		public static readonly List<AudioPlayRecord> Played = new List<AudioPlayRecord>();

		static AudioSource() { Engine.ResetHooks.Add(() => Played.Clear()); }

		private float m_Volume = 1f;
		private bool playing;
		private float startTime;

		public AudioClip clip { get; set; }
		public float volume { get { return m_Volume; } set { m_Volume = Math.Clamp(value, 0f, 1f); } }
		public bool loop { get; set; }
		public bool mute { get; set; }

		/// <summary>True from Play until Stop or the clip's end (a clip of unknown length plays until stopped).</summary>
		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				if (loop || clip.length <= 0f) return true;
				return Time.time < startTime + clip.length;
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			if (clip == null) return;
			playing = true;
			startTime = Time.time + Math.Max(0f, delay);
			Record(clip, volume, false);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip == null) return;
			Record(clip, volume * volumeScale, true);
		}

		public void Stop() { playing = false; }

		/// <summary>A deactivated source stops, as Unity's does.</summary>
		internal override void OnDeactivated() { base.OnDeactivated(); playing = false; }

		private void Record(AudioClip c, float vol, bool oneShot)
		{
			Played.Add(new AudioPlayRecord
			{
				source = this, clip = c.name, volume = vol, mute = mute, loop = loop && !oneShot,
				oneShot = oneShot, startTime = oneShot ? Time.time : startTime
			});
		}
	}

	public static partial class Resources
	{
		private static readonly string[] ImageExts = { ".png", ".jpg", ".jpeg" };
		private static readonly string[] TextExts = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
		private static readonly string[] AudioExts = { ".wav", ".ogg", ".mp3" };
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>The Resources folder beside the program.</summary>
		public static string RootPath { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>The asset at the path (no extension, '/' separated) of the wanted type; null when missing.</summary>
		private static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string basePath = Path.Combine(RootPath, path.Replace('\\', '/').TrimStart('/'));
			// Unity loads assets built from Resources folders and returns a sprite only for a
			// texture imported as one. This stub reads the file from disk and turns any image into
			// a sprite covering the whole image, with a centred pivot and 100 pixels per unit.
			if (type == typeof(Sprite)) return LoadFile(Find(basePath, ImageExts), "sprite");
			if (type.IsAssignableFrom(typeof(Texture2D)))
			{
				Object tex = LoadFile(Find(basePath, ImageExts), "texture");
				if (tex != null || type != typeof(Object)) return tex;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				Object text = LoadFile(Find(basePath, TextExts), "text");
				if (text != null || type != typeof(Object)) return text;
			}
			if (type.IsAssignableFrom(typeof(AudioClip))) return LoadFile(Find(basePath, AudioExts), "audio");
			return null;
		}

		private static string Find(string basePath, string[] exts)
		{
			foreach (string ext in exts)
				if (File.Exists(basePath + ext)) return basePath + ext;
			return null;
		}

		private static Object LoadFile(string file, string kind)
		{
			if (file == null) return null;
			lock (cache)
			{
				Object found;
				if (cache.TryGetValue(kind + "|" + file, out found) && found != null) return found;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset = null;
			switch (kind)
			{
				case "texture":
					var tex = new Texture2D(2, 2);
					if (tex.LoadImage(File.ReadAllBytes(file))) { tex.name = name; asset = tex; }
					break;
				case "sprite":
					var t = LoadFile(file, "texture") as Texture2D;
					if (t != null)
					{
						Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
						s.name = name;
						asset = s;
					}
					break;
				case "text":
					asset = new TextAsset(File.ReadAllBytes(file)) { name = name };
					break;
				case "audio":
					asset = AudioClip.FromFile(file);
					break;
			}
			if (asset != null) lock (cache) cache[kind + "|" + file] = asset;
			return asset;
		}
	}

	/// <summary>Key/value store kept in PlayerPrefs.json under Application.persistentDataPath; every change is
	/// written at once. The file is read lazily and re-read when the persistent data path changes.</summary>
	public static partial class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";
		private static readonly object gate = new object();
		private static Dictionary<string, object> values;
		private static string loadedDir;

		/// <summary>Forgets the values in memory; the next access reads the file again.</summary>
		public static void Reload() { lock (gate) values = null; }

		private static Dictionary<string, object> Values
		{
			get
			{
				string dir = Application.persistentDataPath;
				if (values != null && dir == loadedDir) return values;
				values = new Dictionary<string, object>();
				loadedDir = dir;
				string file = Path.Combine(dir, FileName);
				if (!File.Exists(file)) return values;
				try
				{
					var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
					foreach (var pair in stored ?? new Dictionary<string, string[]>())
					{
						if (pair.Value == null || pair.Value.Length != 2) continue;
						string v = pair.Value[1];
						if (pair.Value[0] == "int") values[pair.Key] = int.Parse(v, CultureInfo.InvariantCulture);
						else if (pair.Value[0] == "float") values[pair.Key] = float.Parse(v, CultureInfo.InvariantCulture);
						else values[pair.Key] = v;
					}
				}
				catch (Exception e) { Debug.LogError("PlayerPrefs: cannot read " + file + ": " + e.Message); }
				return values;
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				var stored = new Dictionary<string, string[]>();
				foreach (var pair in Values)
				{
					string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
					stored[pair.Key] = new[] { type, Convert.ToString(pair.Value, CultureInfo.InvariantCulture) };
				}
				Directory.CreateDirectory(loadedDir);
				string file = Path.Combine(loadedDir, FileName);
				File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(stored));
				File.Move(file + ".tmp", file, true);
			}
		}

		private static void Set(string key, object value)
		{
			// Unity keeps PlayerPrefs changes in memory until PlayerPrefs.Save or the application
			// quits. This stub rewrites the file on every Set, and on every DeleteKey that removes
			// a key and every DeleteAll.
			lock (gate) { Values[key] = value; Save(); }
		}

		private static T Get<T>(string key, T defaultValue)
		{
			lock (gate)
			{
				object v;
				return key != null && Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
			}
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static bool HasKey(string key) { lock (gate) return key != null && Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			lock (gate) { if (key != null && Values.Remove(key)) Save(); }
		}

		public static void DeleteAll()
		{
			lock (gate) { Values.Clear(); Save(); }
		}
	}
}
