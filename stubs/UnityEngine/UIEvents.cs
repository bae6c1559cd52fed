// Stand-in for Unity's engine: UnityEvent (UnityEngine.Events), the event system (UnityEngine.EventSystems:
// EventSystem.current, PointerEventData, handler interfaces) and the UnityEngine.SocialPlatforms namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners in the order added; Invoke calls a snapshot, so listeners may add or remove others.
	/// The host's listeners stand for the inspector's calls: Instantiate copies them, a method of an object
	/// inside the clone then calling the clone's (as Unity's persistent calls do).</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		private List<Delegate> listeners = new List<Delegate>();

		private List<Delegate> Listeners { get { return listeners ?? (listeners = new List<Delegate>()); } }

		protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }
		protected void Remove(Delegate d) { Listeners.Remove(d); }
		protected Delegate[] Snapshot() { return Listeners.ToArray(); }

		public void RemoveAllListeners() { Listeners.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	/// <summary>Base of the UI components: active means enabled and its GameObject active in the hierarchy.
	/// Adding one gives the GameObject a RectTransform, as UI objects have.</summary>
	public abstract partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }

		internal override void OnAdded()
		{
			base.OnAdded();
			if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
		}
	}

	public partial class BaseEventData
	{
		protected readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
	}

	public partial class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public InputButton button { get; set; }
	}

	/// <summary>The one event system; <see cref="current"/> makes one on a new GameObject when there is none.</summary>
	public partial class EventSystem : UIBehaviour
	{
		private static EventSystem s_Current;

		public static EventSystem current
		{
			get
			{
				if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
				return s_Current;
			}
			set { s_Current = value; }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	// The game imports this namespace without using a member of it.
	public enum TimeScope { Today = 0, Week = 1, AllTime = 2 }
}
