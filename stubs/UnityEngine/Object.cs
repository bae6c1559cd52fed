// Stand-in for Unity's engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject,
// their life cycle (Awake/OnEnable/Start/OnDisable/OnDestroy), Instantiate's deep clone and the serialization attributes.
#pragma warning disable SYSLIB0050 // [NonSerialized]/[Serializable] flags are read, as Unity's serializer does
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed partial class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public partial class Object
	{
		static int s_NextId;
		[NonSerialized] int m_InstanceID = Interlocked.Increment(ref s_NextId);
		[NonSerialized] internal bool m_Destroyed, m_DestroyQueued;
		[NonSerialized] string m_Name = "";

		public string name
		{
			get => this is Component c ? (c.m_GameObject != null ? c.m_GameObject.m_Name : "") : m_Name;
			set { if (this is Component c) { if (c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; } else m_Name = value ?? ""; }
		}
		public int GetInstanceID() => m_InstanceID;
		public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
		public override int GetHashCode() => m_InstanceID;

		static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		/// <summary>Copy of a non-scene object (material, mesh, ...); engine types override to copy their data.</summary>
		internal virtual Object CloneObject()
		{
			Object c = (Object)MemberwiseClone();
			c.m_InstanceID = Interlocked.Increment(ref s_NextId);
			c.m_Destroyed = c.m_DestroyQueued = false;
			return c;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Cloning.Instantiate(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloning.Instantiate(original, parent);

		/// <summary>Destroys the object at the end of the frame (or after t seconds).</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			if (t > 0f) Engine.s_DelayedDestroys.Add((obj, Time.timeAsDouble + t));
			else Engine.QueueDestroy(obj);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
		/// <summary>Components of the type on active objects (all objects with includeInactive), or the objects themselves for GameObject.</summary>
		public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
		{
			var r = new List<Object>();
			foreach (var g in Engine.s_GameObjects.ToArray())
			{
				if (g.m_Destroyed || !(includeInactive || g.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(g)) r.Add(g);
				foreach (var c in g.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) r.Add(c);
			}
			return r.ToArray();
		}
	}

	public sealed partial class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] int m_Layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			Engine.s_GameObjects.Add(this);
			if (withTransform) Attach(new Transform());
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is stored here, while Unity only accepts layers 0 to 31 and logs an error for
		/// anything else.
		/// </summary>
		public int layer { get => m_Layer; set => m_Layer = value; }
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && (m_Transform == null || m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

		/// <summary>Activates/deactivates; components get Awake/OnEnable or OnDisable when the hierarchy state changes.</summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (activeInHierarchy != was) Engine.HierarchyActiveChanged(this, !was);
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			if (c is Transform t)
			{
				if (m_Transform != null) { m_Components[m_Components.IndexOf(m_Transform)] = t; }
				else m_Components.Insert(0, t);
				m_Transform = t;
			}
			else m_Components.Add(c);
			if (c is MonoBehaviour mb) Engine.s_Behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: invalid component type " + type);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.ReplaceWith(new RectTransform());
				return m_Transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Cloning.FillDefaults(c, 0);
			Attach(c);
			c.OnAdded();
			if (activeInHierarchy && !c.m_Destroyed) c.OnActivated();
			return c;
		}

		public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
		/// <summary>First component of the type on this object or its ancestors (active ones unless includeInactive).</summary>
		public Component GetComponentInParent(Type type, bool includeInactive = false)
		{
			for (var t = m_Transform; t != null; t = t.m_Parent)
				if ((includeInactive || t.m_GameObject.activeInHierarchy) && t.m_GameObject.GetComponent(type) is Component c) return c;
			return null;
		}
		public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var g = new GameObject(type.ToString());
			g.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
			g.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultMaterial;
			g.AddComponent<MeshCollider>();
			return g;
		}
	}

	public partial class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();

		/// <summary>Right after AddComponent (not on clones).</summary>
		internal virtual void OnAdded() { }
		/// <summary>The owning object became active in the hierarchy (or the component was added to an active one).</summary>
		internal virtual void OnActivated() { }
		internal virtual void OnDeactivated() { }
		/// <summary>Final destruction: OnDestroy for scripts.</summary>
		internal virtual void OnDestroyed() { }
	}

	public partial class Behaviour : Component
	{
		[NonSerialized] internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; EnabledChanged(); }
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
		internal virtual void EnabledChanged() { }
	}

	public partial class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_EnabledCalled, m_Started;

		internal override void OnActivated()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				Engine.Call(this, "Awake");
				if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
			}
			if (m_Enabled) DoEnable();
		}
		internal override void OnDeactivated()
		{
			DoDisable();
			Engine.StopCoroutines(this, null);
		}
		internal override void EnabledChanged()
		{
			if (m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy) return;
			if (m_Enabled) DoEnable(); else DoDisable();
		}
		void DoEnable()
		{
			if (m_EnabledCalled) return;
			m_EnabledCalled = true;
			Engine.Call(this, "OnEnable");
			if (!m_Started) Engine.s_PendingStart.Add(this);
		}
		void DoDisable()
		{
			if (!m_EnabledCalled) return;
			m_EnabledCalled = false;
			Engine.Call(this, "OnDisable");
		}
		internal override void OnDestroyed()
		{
			DoDisable();
			Engine.StopCoroutines(this, null);
			Engine.s_Invokes.RemoveAll(i => i.owner == this);
			if (m_Awoken) Engine.Call(this, "OnDestroy");
		}

		/// <summary>Runs the routine now up to its first yield, then once per frame as its yields allow.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			// On an inactive object the coroutine method is not invoked here and the engine gets a
			// null routine with the method's name, while Unity logs that the coroutine couldn't be
			// started because the object is inactive.
			if (!m_GameObject.activeInHierarchy) return Engine.StartCoroutine(this, null, methodName);
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.m_Name == methodName);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_Routine == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, null);

		/// <summary>Calls the named method after time seconds (cancelled when this is destroyed).</summary>
		public void Invoke(string methodName, float time) => Engine.s_Invokes.Add(new Engine.InvokeEntry { owner = this, name = methodName, at = Time.timeAsDouble + Math.Max(0f, time) });
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloning.FillDefaults(so, 0);
			Engine.Call(so, "Awake");
			Engine.Call(so, "OnEnable");
			return so;
		}
	}

	/// <summary>Instantiate's deep copy, done the way Unity's serializer does it.</summary>
	static partial class Cloning
	{
		/// <summary>
		/// Nested copying and default filling stop at 7 levels here, while Unity's serializer goes
		/// to 10 levels and warns when that limit is exceeded.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static bool IsBookkeeping(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
			|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
		static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);

		/// <summary>Fields copied by Instantiate: for the game's types Unity's serialized fields (public or [SerializeField],
		/// of a serializable type) of the class and its bases; for the engine stand-ins' own types every field not [NonSerialized].</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out var r)) return r;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(object) && !IsBookkeeping(t); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
						if (IsEngine(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && Serializable(f.FieldType))) list.Add(f);
					}
				return s_Fields[type] = list.ToArray();
			}
		}

		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			if (t.IsArray || IsList(t))
			{
				var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && Serializable(e);
			}
			if (IsEngine(t)) return true;
			if ((t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) || t.IsGenericType) return false;
			return (t.Attributes & TypeAttributes.Serializable) != 0;
		}

		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		/// <summary>Unity never leaves a serialized string, array, List or [Serializable] class field null.</summary>
		internal static void FillDefaults(object o, int depth)
		{
			foreach (var f in Fields(o.GetType()))
			{
				if (IsEngine(f.DeclaringType)) continue;
				var t = f.FieldType;
				object v = f.GetValue(o);
				if (v != null)
				{
					if (!t.IsValueType && !t.IsArray && !IsList(t) && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !IsEngine(t) && depth < MaxDepth) FillDefaults(v, depth + 1);
					continue;
				}
				if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (IsList(t)) v = Activator.CreateInstance(t);
				else if (!typeof(Object).IsAssignableFrom(t) && !t.IsValueType && depth < MaxDepth) { v = New(t); FillDefaults(v, depth + 1); }
				if (v != null) f.SetValue(o, v);
			}
		}

		internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
			if (v is Delegate d) return RemapDelegate(d, map);
			var t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (depth > MaxDepth) return null;
			if (v is Array a)
			{
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (IsList(t) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				var r = Activator.CreateInstance(t);
				if (r is IList rl) foreach (var e in (IList)v) rl.Add(CopyValue(e, map, depth + 1));
				else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)r)[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
				return r;
			}
			if (IsEngine(t) || Serializable(t))
			{
				var r = New(t);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}

		static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
		{
			var parts = d.GetInvocationList();
			if (parts.Length > 1) return Delegate.Combine(parts.Select(p => RemapDelegate(p, map)).ToArray());
			if (d.Target is Object o && map.TryGetValue(o, out var nt)) return Delegate.CreateDelegate(d.GetType(), nt, d.Method);
			return d;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		internal static Object Instantiate(Object original, Transform parent)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
			if (srcGo == null)
			{
				// Objects not on a GameObject go through CloneObject, whose base version is a
				// member-wise copy. Reference fields, such as a ScriptableObject's lists,
				// therefore stay shared with the original, while Unity's Instantiate gives the
				// copy its own serialized data.
				var copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(srcGo, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map, 0);
			root.name = srcGo.name + "(Clone)";
			var st = srcGo.m_Transform;
			if (parent != null) root.m_Transform.SetParentRaw(parent, false);
			else
			{
				// Without a parent the clone takes the original's world position and rotation.
				root.m_Transform.SetLocalPosition(st.position);
				root.m_Transform.m_LocalRotation = st.rotation;
			}
			if (root.activeInHierarchy) Engine.HierarchyActiveChanged(root, true);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject s, Dictionary<object, object> map)
		{
			var d = new GameObject(s.name, false);
			map[s] = d;
			d.m_ActiveSelf = s.m_ActiveSelf;
			d.layer = s.layer;
			foreach (var c in s.m_Components)
			{
				if (c.m_Destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				d.Attach(n);
				map[c] = n;
			}
			var st = s.m_Transform;
			foreach (var ch in st.m_Children)
			{
				var cd = CloneTree(ch.m_GameObject, map);
				cd.m_Transform.SetParentRaw(d.m_Transform, false);
			}
			if (st is RectTransform) CopyFields(st, d.m_Transform, map, 0);
			d.m_Transform.m_LocalRotation = st.m_LocalRotation;
			d.m_Transform.m_LocalScale = st.m_LocalScale;
			d.m_Transform.m_LocalPosition = st.m_LocalPosition;
			return d;
		}
	}
}
