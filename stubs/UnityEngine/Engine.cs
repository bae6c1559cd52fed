// Stand-in for Unity's engine: the player loop and its host API (Engine), the single-thread task scheduler and
// synchronization context, coroutines and yield instructions, Time, Application, Debug, Screen, Input, KeyCode, GUI.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>Anything yielded from a coroutine that has this waits until keepWaiting is false (WWW, custom waits).</summary>
	public interface IEngineWait { bool keepWaiting { get; } }

	public partial class YieldInstruction { }
	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
	public abstract partial class CustomYieldInstruction : IEnumerator, IEngineWait
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal bool m_Done;
		internal object m_Wait;
		internal double m_ResumeAt;
		internal int m_Frame;
	}

	/// <summary>The player loop and the host's handle on it.</summary>
	public static partial class Engine
	{
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		internal static readonly List<Object> s_DestroyQueue = new List<Object>();
		internal static readonly List<(Object obj, double at)> s_DelayedDestroys = new List<(Object, double)>();
		internal sealed class InvokeEntry { public MonoBehaviour owner; public string name; public double at; }

		/// <summary>Run once per frame after Update (other stand-ins advance here: WWW, Animator, ...).</summary>
		internal static readonly List<Action> FrameHooks = new List<Action>();
		/// <summary>Run by Reset so other stand-ins can drop their state.</summary>
		internal static readonly List<Action> ResetHooks = new List<Action>();
		/// <summary>Every LogError/LogException message since the last Reset.</summary>
		public static readonly List<string> ErrorLog = new List<string>();

		#region Host API
		static string s_DataPath;
		/// <summary>Application.persistentDataPath: GAME_DATA_PATH or &lt;cwd&gt;/gamedata unless set here.</summary>
		public static string PersistentDataPath
		{
			get
			{
				string p = s_DataPath ?? Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
				Directory.CreateDirectory(p);
				return p;
			}
			set => s_DataPath = value;
		}

		/// <summary>Destroys every object (OnDisable/OnDestroy run), clears coroutines, invokes, queued work and input; time back to 0.</summary>
		public static void Reset()
		{
			RunOnLoop(() =>
			{
				foreach (var g in s_GameObjects.ToArray())
					if (!g.m_Destroyed && g.m_Transform != null && g.m_Transform.m_Parent == null) DestroyNow(g);
				foreach (var g in s_GameObjects.ToArray()) DestroyNow(g);
				foreach (var h in ResetHooks.ToArray()) Guard(h);
			});
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
			s_DestroyQueue.Clear(); s_DelayedDestroys.Clear();
			while (s_Queue.TryDequeue(out _)) { }
			Time.Reset();
			Input.Reset();
			lock (ErrorLog) ErrorLog.Clear();
		}

		/// <summary>Runs one frame: Start, mouse messages, Update, frame hooks, coroutines, Invokes, queued task
		/// continuations, OnGUI, then the destroys. Time advances by dt (simulated).</summary>
		public static void Step(float dt = 1f / 60f) => RunOnLoop(() => Frame(dt));

		public static void RunFor(float seconds, float dt = 1f / 60f)
		{
			double end = Time.timeAsDouble + seconds - 1e-6;
			while (Time.timeAsDouble < end) Step(dt);
		}

		/// <summary>Steps frames (sleeping ~1 ms each, for IO) until cond holds; false after maxRealSeconds of wall time.</summary>
		public static bool RunUntil(Func<bool> cond, float maxRealSeconds = 10f)
		{
			var sw = Stopwatch.StartNew();
			while (!cond())
			{
				if (sw.Elapsed.TotalSeconds > maxRealSeconds) return false;
				Step();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Runs host code (e.g. scene building) inside the loop's context, so tasks it starts continue on the loop.</summary>
		public static void Run(Action action) => RunOnLoop(action);

		public static void MouseMove(Vector3 screenPos) { lock (Input.s_Events) { if (Input.s_Events.Count == 0) Input.s_MousePos = screenPos; else Input.s_Events.Enqueue((0, screenPos)); } }
		public static void MouseDown(Vector3 screenPos) { lock (Input.s_Events) Input.s_Events.Enqueue((1, screenPos)); }
		public static void MouseUp() { lock (Input.s_Events) Input.s_Events.Enqueue((2, Input.s_Events.Count > 0 ? Input.s_Events.Last().pos : Input.s_MousePos)); }
		public static void SetScreenSize(int width, int height) { Screen.s_Width = width; Screen.s_Height = height; }
		#endregion

		#region Loop thread: scheduler and synchronization context
		internal static readonly ConcurrentQueue<object> s_Queue = new ConcurrentQueue<object>();
		static Thread s_LoopThread;
		static readonly LoopScheduler s_Scheduler = new LoopScheduler();
		static readonly LoopContext s_Context = new LoopContext();

		sealed class LoopScheduler : TaskScheduler
		{
			protected override void QueueTask(Task task) => s_Queue.Enqueue(task);
			protected override bool TryExecuteTaskInline(Task task, bool prev) => Thread.CurrentThread == s_LoopThread && TryExecuteTask(task);
			protected override IEnumerable<Task> GetScheduledTasks() => s_Queue.OfType<Task>().ToArray();
			internal void Run(Task t) => TryExecuteTask(t);
			public override int MaximumConcurrencyLevel => 1;
		}
		sealed class LoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => s_Queue.Enqueue((Action)(() => d(state)));
			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == s_LoopThread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					Post(_ => { try { d(state); } finally { done.Set(); } }, null);
					done.Wait();
				}
			}
			public override SynchronizationContext CreateCopy() => this;
		}

		static void RunOnLoop(Action body)
		{
			var prev = SynchronizationContext.Current;
			s_LoopThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(s_Context);
			try
			{
				var task = new Task(body);
				task.RunSynchronously(s_Scheduler);
				if (task.IsFaulted) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
			}
			finally { SynchronizationContext.SetSynchronizationContext(prev); }
		}

		static void Frame(float dt)
		{
			int queued = s_Queue.Count;
			Time.Advance(dt);
			Input.BeginFrame();
			RunStarts();
			Input.SendMouseMessages();
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.m_EnabledCalled && !mb.m_Destroyed) CallIfPresent(mb, "Update");
			foreach (var h in FrameHooks.ToArray()) Guard(h);
			RunCoroutines();
			RunInvokes();
			for (int i = 0; i < queued && s_Queue.TryDequeue(out var work); i++)
			{
				if (work is Task t) s_Scheduler.Run(t);
				else Guard((Action)work);
			}
			GUI.s_Labels.Clear();
			// Unity calls OnGUI several times per frame, once for each GUI event such as layout
			// and repaint. This stub calls it once per frame, after clearing the labels of the
			// previous one.
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.m_EnabledCalled && !mb.m_Destroyed) CallIfPresent(mb, "OnGUI");
			foreach (var d in s_DelayedDestroys.ToArray())
				if (Time.timeAsDouble >= d.at) { s_DelayedDestroys.Remove(d); QueueDestroy(d.obj); }
			while (s_DestroyQueue.Count > 0)
			{
				var batch = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
		}

		static void RunStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				var batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (var mb in batch)
				{
					if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledCalled) continue;
					mb.m_Started = true;
					if (Call(mb, "Start", Array.Empty<object>(), out _) is IEnumerator e) mb.StartCoroutine(e);
				}
			}
		}

		static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
		#endregion

		#region Messages
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The method a message of that name reaches: declared on the most-derived class first (private and
		/// `new` ones included), taking argc parameters or none.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue((type, name, argc), out var m)) return m;
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				{
					MethodInfo none = null;
					foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (c.Name != name || c.IsGenericMethodDefinition) continue;
						int n = c.GetParameters().Length;
						if (n == argc) { m = c; break; }
						if (n == 0) none = c;
					}
					m = m ?? none;
				}
				return s_Methods[(type, name, argc)] = m;
			}
		}

		/// <summary>Sends a message; exceptions are logged as Unity does. Returns the method's result.</summary>
		internal static object Call(Object target, string name, object[] args, out bool found)
		{
			var m = FindMethod(target.GetType(), name, args.Length);
			found = m != null;
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}
		internal static void Call(Object target, string name) => Call(target, name, Array.Empty<object>(), out _);
		static void CallIfPresent(Object target, string name) => Call(target, name, Array.Empty<object>(), out _);

		/// <summary>Sends a message to every script on active objects (engine-wide callbacks such as the network's).</summary>
		internal static void SendMessageToAll(string name, params object[] args)
		{
			foreach (var mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Call(mb, name, args ?? Array.Empty<object>(), out _);
		}
		#endregion

		#region Life cycle
		/// <summary>g's activeInHierarchy just became `active`: tell its components and its active children.</summary>
		internal static void HierarchyActiveChanged(GameObject g, bool active)
		{
			foreach (var c in g.m_Components.ToArray())
			{
				if (g.m_Destroyed || g.activeInHierarchy != active) return;
				if (c.m_Destroyed) continue;
				if (active) c.OnActivated(); else c.OnDeactivated();
			}
			foreach (var ch in g.m_Transform.m_Children.ToArray())
				if (ch.m_GameObject.m_ActiveSelf && g.activeInHierarchy == active) HierarchyActiveChanged(ch.m_GameObject, active);
		}

		internal static void QueueDestroy(Object o)
		{
			if (o.m_DestroyQueued || o.m_Destroyed) return;
			o.m_DestroyQueued = true;
			s_DestroyQueue.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) { g.m_ActiveSelf = false; HierarchyActiveChanged(g, false); }
				foreach (var ch in g.m_Transform.m_Children.ToArray()) DestroyNow(ch.m_GameObject);
				foreach (var c in g.m_Components.ToArray()) Finish(c);
				g.m_Transform.m_Parent?.m_Children.Remove(g.m_Transform);
				g.m_Destroyed = true;
				s_GameObjects.Remove(g);
			}
			else if (o is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				Finish(c);
				c.m_GameObject?.m_Components.Remove(c);
			}
			else o.m_Destroyed = true;
		}

		static void Finish(Component c)
		{
			if (c.m_Destroyed) return;
			c.OnDestroyed();
			c.m_Destroyed = true;
			if (c is MonoBehaviour mb) s_Behaviours.Remove(mb);
		}
		#endregion

		#region Coroutines and invokes
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			if (routine == null) return null;
			var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		/// <summary>Stops owner's coroutines matching which (all when null).</summary>
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in s_Coroutines) if (c.m_Owner == (object)owner && (which == null || which(c))) c.m_Done = true;
		}

		static void Advance(Coroutine co)
		{
			try
			{
				if (!co.m_Routine.MoveNext()) { co.m_Done = true; return; }
			}
			catch (Exception e) { co.m_Done = true; Debug.LogException(e); return; }
			if (co.m_Done) return;
			object cur = co.m_Routine.Current;
			co.m_Frame = Time.frameCount;
			if (cur is WaitForSeconds w) co.m_ResumeAt = Time.timeAsDouble + w.m_Seconds;
			else if (cur is IEnumerator e && !(cur is IEngineWait)) cur = StartCoroutine(co.m_Owner, e, null);
			co.m_Wait = cur;
		}

		static bool Ready(Coroutine co)
		{
			if (co.m_Frame >= Time.frameCount) return false;
			switch (co.m_Wait)
			{
				case WaitForSeconds _: return Time.timeAsDouble >= co.m_ResumeAt;
				case Coroutine c: return c.m_Done;
				case IEngineWait w:
					try { return !w.keepWaiting; }
					catch (Exception e) { Debug.LogException(e); return true; }
				// Unity resumes a coroutine that yielded WaitForFixedUpdate once the next
				// FixedUpdate has run. This stub has no fixed step, so that instruction, like any
				// other unrecognised value, resumes on the next frame.
				default: return true;
			}
		}

		static void RunCoroutines()
		{
			foreach (var co in s_Coroutines.ToArray())
				if (!co.m_Done && Ready(co)) Advance(co);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		static void RunInvokes()
		{
			foreach (var i in s_Invokes.ToArray())
			{
				if (Time.timeAsDouble < i.at || !s_Invokes.Remove(i) || i.owner.m_Destroyed) continue;
				Call(i.owner, i.name, Array.Empty<object>(), out bool found);
				if (!found) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}
		#endregion
	}

	public static partial class Time
	{
		static double s_Time;
		public static float deltaTime { get; private set; }
		public static float time => (float)s_Time;
		public static double timeAsDouble => s_Time;
		/// <summary>Simulated: advances with the frames, like time.</summary>
		public static float realtimeSinceStartup => (float)s_Time;
		public static int frameCount { get; private set; }
		internal static void Advance(float dt) { deltaTime = dt; s_Time += dt; frameCount++; }
		internal static void Reset() { s_Time = 0; deltaTime = 0; frameCount = 0; }
	}

	public static partial class Application
	{
		public static string persistentDataPath => Engine.PersistentDataPath;
		/// <summary>URLs opened so far (there is no browser: the call logs).</summary>
		public static readonly List<string> openedURLs = new List<string>();
		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
	}

	public static partial class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
		public static void LogError(object message)
		{
			lock (Engine.ErrorLog) Engine.ErrorLog.Add(Convert.ToString(message));
			Console.WriteLine("[Error] " + message);
		}
		public static void LogException(Exception exception)
		{
			lock (Engine.ErrorLog) Engine.ErrorLog.Add(exception.ToString());
			Console.WriteLine("[Exception] " + exception);
		}
	}

	public static partial class Screen
	{
		internal static int s_Width, s_Height;
		static void Load()
		{
			if (s_Width > 0) return;
			// Unity reports the real window or display size. This stub reads GAME_SCREEN_SIZE as
			// WIDTHxHEIGHT and falls back to 1280x720 when it is unset, malformed or not positive.
			var parts = (Environment.GetEnvironmentVariable("GAME_SCREEN_SIZE") ?? "1280x720").ToLowerInvariant().Split('x');
			if (parts.Length != 2 || !int.TryParse(parts[0], out s_Width) || !int.TryParse(parts[1], out s_Height) || s_Width <= 0 || s_Height <= 0)
			{ s_Width = 1280; s_Height = 720; }
		}
		public static int width { get { Load(); return s_Width; } }
		public static int height { get { Load(); return s_Height; } }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	}

	public static partial class Input
	{
		internal static readonly Queue<(int kind, Vector3 pos)> s_Events = new Queue<(int, Vector3)>();
		internal static readonly List<KeyCode> s_Keys = new List<KeyCode>();
		internal static Vector3 s_MousePos;
		static bool s_Held;
		static int s_DownFrame = -1, s_UpFrame = -1;
		static GameObject s_MouseTarget;
		static readonly Dictionary<KeyCode, int> s_KeyDownFrame = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition => s_MousePos;
		/// <summary>
		/// In Unity, GetKeyUp is true in the frame the key is released. Here BeginFrame stamps a
		/// key the host queued in s_Keys with the frame that takes it, so GetKeyUp is true only in
		/// the frame after: a key taken in frame 5 reads true in frame 6.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) => s_KeyDownFrame.TryGetValue(key, out int f) && f + 1 == Time.frameCount;

		internal static void Reset()
		{
			lock (s_Events) { s_Events.Clear(); s_Keys.Clear(); }
			s_Held = false; s_DownFrame = s_UpFrame = -1; s_MouseTarget = null; s_KeyDownFrame.Clear();
		}

		/// <summary>Takes the host's queued input: at most one press, release or (while held) move per frame.</summary>
		internal static void BeginFrame()
		{
			lock (s_Events)
			{
				foreach (var k in s_Keys) s_KeyDownFrame[k] = Time.frameCount;
				s_Keys.Clear();
				while (s_Events.Count > 0)
				{
					var (kind, pos) = s_Events.Dequeue();
					s_MousePos = pos;
					if (kind == 0 && s_Held) break;
					if (kind == 1 && !s_Held) { s_Held = true; s_DownFrame = Time.frameCount; break; }
					if (kind == 2 && s_Held) { s_Held = false; s_UpFrame = Time.frameCount; break; }
				}
			}
		}

		/// <summary>OnMouseDown to the object under the mouse (ray from the main camera), OnMouseDrag while held, OnMouseUp on release.</summary>
		internal static void SendMouseMessages()
		{
			// Unity also sends OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseUpAsButton. This
			// stub sends only OnMouseDown, OnMouseDrag and OnMouseUp, and only to the object the
			// ray hit when the button went down.
			if (s_DownFrame == Time.frameCount)
			{
				s_MouseTarget = null;
				var cam = Camera.main;
				if (cam != null && Physics.Raycast(cam.ScreenPointToRay(s_MousePos), out var hit, cam.farClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers))
					s_MouseTarget = hit.collider.gameObject;
				Send("OnMouseDown");
			}
			else if (s_UpFrame == Time.frameCount) { Send("OnMouseUp"); s_MouseTarget = null; }
			else if (s_Held) Send("OnMouseDrag");
		}
		static void Send(string message)
		{
			var g = s_MouseTarget;
			if (g == null || !g.activeInHierarchy) return;
			foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
				if (!mb.m_Destroyed) Engine.Call(mb, message);
		}
	}

	/// <summary>Immediate-mode GUI: nothing is drawn; labels of the current frame are kept.</summary>
	public static partial class GUI
	{
		internal static readonly List<(Rect rect, string text)> s_Labels = new List<(Rect, string)>();
		/// <summary>The labels drawn by the last frame's OnGUI (the host's record of what would be seen).</summary>
		public static IReadOnlyList<(Rect rect, string text)> drawnLabels => s_Labels;
		public static int depth { get; set; }
		public static void Label(Rect position, string text) => s_Labels.Add((position, text));
	}
}
