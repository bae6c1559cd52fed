// Stand-in for Unity's engine: Animator without real animation. The scene builder gives it states (AddState:
// name, clip length, the method its animation event calls at the clip's end) and a defaultState. When the
// object becomes active the default state plays; each frame (Engine.FrameHooks) the state's time advances by
// Time.deltaTime * speed, and at the clip's end the event method is sent by name to every MonoBehaviour on
// the GameObject, as an AnimationEvent is; a state may instead switch its object off at its end, as a clip
// animating the object's active flag does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		private class State
		{
			public string name, eventMethod;
			public float length;
			public bool deactivates;
		}

		private static readonly HashSet<Animator> all = new HashSet<Animator>(ReferenceEqualityComparer.Instance);
		private static readonly Action tickAll = TickAll;

		private readonly Dictionary<string, State> states = new Dictionary<string, State>();
		[NonSerialized] private State current;
		[NonSerialized] private bool running, eventSent;
		[NonSerialized] private float m_StateTime;

		private string m_DefaultState;

		/// <summary>The state played when the object becomes active.</summary>
		public string defaultState { get { return m_DefaultState; } set { m_DefaultState = value; StartLate(); } }
		public float speed { get; set; } = 1f;
		/// <summary>The playing state's name (null before any) and its time in seconds.</summary>
		public string currentState { get { return current != null ? current.name : null; } }
		public float stateTime { get { return m_StateTime; } }
		/// <summary>Every state started, in order (the host's record of what would be seen).</summary>
		[NonSerialized] public readonly List<string> playedStates = new List<string>();

		public void AddState(string state, float length, string eventMethod, bool deactivatesAtEnd = false)
		{
			states[state] = new State { name = state, length = Math.Max(0f, length), eventMethod = eventMethod, deactivates = deactivatesAtEnd };
			StartLate();
		}

		/// <summary>An Animator set up after its object became active starts its default state now.</summary>
		private void StartLate()
		{
			if (running && current == null) { running = false; Activate(); }
		}

		/// <summary>Starts the state from its beginning, unless it is already the playing state and no time is
		/// given. Does nothing while the Animator is not active and enabled (as Unity).</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (!isActiveAndEnabled) return;
			running = true;
			State s;
			if (stateName == null || !states.TryGetValue(stateName, out s))
			{
				Debug.LogWarning("Animator.Play: no state named " + stateName + " on " + name);
				return;
			}
			if (s == current && float.IsNegativeInfinity(normalizedTime)) return;
			Begin(s, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * s.length);
		}

		private void Begin(State s, float time)
		{
			current = s;
			m_StateTime = time;
			eventSent = false;
			playedStates.Add(s.name);
		}

		internal override void OnActivated() { base.OnActivated(); running = false; Activate(); }

		internal override void OnDeactivated() { base.OnDeactivated(); running = false; }

		internal override void EnabledChanged()
		{
			base.EnabledChanged();
			running = false;
			Activate();
		}

		private void Activate()
		{
			if (running || !isActiveAndEnabled) return;
			running = true;
			current = null;
			State s;
			if (defaultState != null && states.TryGetValue(defaultState, out s)) Begin(s, 0f);
		}

		/// <summary>Advances the playing state by deltaTime * speed, sending its event when the clip ends.</summary>
		public void Update(float deltaTime)
		{
			if (current == null) return;
			m_StateTime += deltaTime * speed;
			if (eventSent || m_StateTime < current.length) return;
			eventSent = true;
			State ended = current;
			if (!string.IsNullOrEmpty(ended.eventMethod)) SendEvent(ended.eventMethod);
			if (ended.deactivates) gameObject.SetActive(false);
		}

		/// <summary>Calls the method by name (private, protected or hiding with `new`: the most-derived one) on every
		/// MonoBehaviour of this GameObject; an exception in it is logged.</summary>
		private void SendEvent(string method)
		{
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
				if (mb != null) Engine.Call(mb, method);
		}

		public Animator()
		{
			lock (all) all.Add(this);
			if (!Engine.FrameHooks.Contains(tickAll)) Engine.FrameHooks.Add(tickAll);
		}

		private static void TickAll()
		{
			Animator[] list;
			lock (all)
			{
				all.RemoveWhere(a => a == null);
				list = all.ToArray();
			}
			foreach (Animator a in list)
			{
				if (a == null) continue;
				if (!a.isActiveAndEnabled) { a.running = false; continue; }
				a.Activate();
				a.Update(Time.deltaTime);
			}
		}
	}
}
