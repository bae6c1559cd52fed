// Stand-in for Unity's engine: Mesh, MeshFilter, Renderer/MeshRenderer, Material, Shader, colliders with ray casts
// (MeshCollider triangles, SphereCollider), Physics.Raycast, LayerMask and primitives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only Quad exists in this stub, while Unity's enum also has Sphere, Capsule, Cylinder, Cube
	/// and Plane before Quad.
	/// </summary>
	public enum PrimitiveType { Quad = 5 }

	public sealed partial class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		// Arrays are copied in and out, as Unity does.
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		/// <summary>Index triples; setting them checks the indices and recalculates the bounds.</summary>
		public int[] triangles
		{
			get => (int[])m_Triangles.Clone();
			set
			{
				value = value ?? new int[0];
				if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= m_Vertices.Length))
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices or the count is not a multiple of 3.");
					return;
				}
				m_Triangles = (int[])value.Clone();
				RecalculateBounds();
			}
		}
		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
		internal Vector3[] RawVertices => m_Vertices;
		internal int[] RawTriangles => m_Triangles;

		public void Clear() { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Triangles = new int[0]; m_Bounds = default(Bounds); }
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (var v in m_Vertices) b.Encapsulate(v);
			m_Bounds = b;
		}
		/// <summary>Per-vertex normals: the normalized sum of the adjacent triangles' (area-weighted) normals.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		internal override Object CloneObject()
		{
			var m = (Mesh)base.CloneObject();
			m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone(); m.m_UV = (Vector2[])m_UV.Clone(); m.m_Triangles = (int[])m_Triangles.Clone();
			return m;
		}

		/// <summary>Unit quad in the XY plane facing -z (towards a default camera).</summary>
		internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
		{
			var m = new Mesh { name = type.ToString() };
			m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
			m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			m.normals = Enumerable.Repeat(Vector3.back, 4).ToArray();
			m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
			return m;
		}
	}

	public sealed partial class MeshFilter : Component
	{
		Mesh m_Mesh;
		[NonSerialized] bool m_Owned;
		public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }
		/// <summary>This filter's own mesh: the shared one is copied on first access (a new one is made when none).</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
				else if (!m_Owned) { var n = (Mesh)m_Mesh.CloneObject(); n.name = m_Mesh.name + " Instance"; m_Mesh = n; m_Owned = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; m_Owned = true; }
		}
	}

	public partial class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		[NonSerialized] bool m_Owned;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public Material sharedMaterial { get => m_Material; set { m_Material = value; m_Owned = false; } }
		/// <summary>This renderer's own material: the shared one is copied on first access.</summary>
		public Material material
		{
			get
			{
				if (m_Material != null && !m_Owned) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; m_Owned = true; }
				return m_Material;
			}
			set { m_Material = value; m_Owned = true; }
		}
		/// <summary>World-space box around the mesh.</summary>
		public Bounds bounds
		{
			get
			{
				var mesh = GetComponent<MeshFilter>()?.sharedMesh;
				return mesh == null ? new Bounds(transform.position, Vector3.zero) : mesh.bounds.Transformed(transform.localToWorldMatrix);
			}
		}
	}

	public sealed partial class MeshRenderer : Renderer { }

	public sealed partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		Shader() { }
		/// <summary>The shader of that name (one instance per name).</summary>
		public static Shader Find(string name)
		{
			lock (s_Shaders)
			{
				// Any name gets a shader here, created on its first request, while Unity's
				// Shader.Find returns null for a name it cannot find.
				if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public partial class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		static Material s_Default;
		internal static Material DefaultMaterial => s_Default ?? (s_Default = new Material(Shader.Find("Standard")) { name = "Default-Material" });

		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			name = source.name;
		}
		internal override Object CloneObject() => new Material(this);

		public Shader shader { get => m_Shader; set => m_Shader = value; }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) => m_Colors[name] = value;
		/// <summary>An unset tint (_Color, _TintColor) is white, as the shaders' defaults; anything else unset is clear.</summary>
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : name == "_Color" || name == "_TintColor" ? Color.white : Color.clear;
		public void SetTexture(string name, Texture value) => m_Textures[name] = value;
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
	}

	public partial class Collider : Component
	{
		bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>World-space box around the collider.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		/// <summary>Nearest hit along the ray within maxDistance (world space), ignoring enabled/active state.</summary>
		internal virtual bool Intersect(Ray ray, float maxDistance, out float distance) { distance = 0; return false; }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!m_Enabled || !m_GameObject.activeInHierarchy || !Intersect(ray, maxDistance, out float d)) return false;
			// This stub fills only collider, distance and point, while Unity's hit also reports
			// the surface normal.
			hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d) };
			return true;
		}
	}

	public sealed partial class MeshCollider : Collider
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
		internal override void OnAdded() { if (m_Mesh == null) m_Mesh = GetComponent<MeshFilter>()?.sharedMesh; }
		public override Bounds bounds => m_Mesh == null ? base.bounds : m_Mesh.bounds.Transformed(transform.localToWorldMatrix);

		/// <summary>Tests every triangle of the mesh, moved to world space, from both sides.</summary>
		internal override bool Intersect(Ray ray, float maxDistance, out float distance)
		{
			distance = float.PositiveInfinity;
			if (m_Mesh == null) return false;
			Matrix4x4 m = transform.localToWorldMatrix;
			var v = m_Mesh.RawVertices.Select(m.MultiplyPoint3x4).ToArray();
			var tri = m_Mesh.RawTriangles;
			// Triangles hit from behind count here too, while Unity by default
			// (Physics.queriesHitBackfaces off) does not hit the back faces of a mesh collider.
			for (int i = 0; i + 2 < tri.Length; i += 3)
				if (RayTriangle(ray, v[tri[i]], v[tri[i + 1]], v[tri[i + 2]], out float t) && t < distance) distance = t;
			return !float.IsPositiveInfinity(distance) && distance <= maxDistance;
		}

		static bool RayTriangle(Ray r, Vector3 a, Vector3 b, Vector3 c, out float t)
		{
			t = 0;
			Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(r.direction, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-12f) return false;
			float inv = 1f / det;
			Vector3 s = r.origin - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float w = Vector3.Dot(r.direction, q) * inv;
			if (w < 0f || u + w > 1f) return false;
			t = Vector3.Dot(e2, q) * inv;
			return t >= 0f;
		}
	}

	public sealed partial class SphereCollider : Collider
	{
		Vector3 m_Center;
		float m_Radius = 0.5f;
		public Vector3 center { get => m_Center; set => m_Center = value; }
		public float radius { get => m_Radius; set => m_Radius = value; }
		/// <summary>Added to an object with a mesh, the sphere wraps the mesh's bounds.</summary>
		internal override void OnAdded()
		{
			var mesh = GetComponent<MeshFilter>()?.sharedMesh;
			if (mesh != null) { m_Center = mesh.bounds.center; Vector3 e = mesh.bounds.extents; m_Radius = Math.Max(e.x, Math.Max(e.y, e.z)); }
		}
		Vector3 WorldCenter => transform.TransformPoint(m_Center);
		float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
		public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

		internal override bool Intersect(Ray ray, float maxDistance, out float distance)
		{
			Vector3 oc = ray.origin - WorldCenter;
			float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
			distance = 0;
			if (disc < 0) return false;
			float sq = (float)Math.Sqrt(disc), t = -b - sq;
			if (t < 0) t = -b + sq;
			// A ray whose origin lies inside the sphere (c not above zero) hits here at distance
			// 0, while Unity's raycasts do not detect a collider that contains the ray's origin.
			distance = Math.Max(0f, c <= 0 ? 0f : t);
			return t >= 0 && distance <= maxDistance;
		}
	}

	public partial struct LayerMask
	{
		/// <summary>
		/// Only these built-in names resolve in this stub, while Unity also resolves layer names
		/// added in the project's settings.
		/// </summary>
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		/// <summary>Layer index of the built-in layer names; -1 for unknown names.</summary>
		public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>Nearest enabled collider on an active object in the layer mask hit by the ray.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (var g in Engine.s_GameObjects.ToArray())
			{
				if (g.m_Destroyed || (layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy) continue;
				foreach (var c in g.m_Components)
					if (c is Collider col && !col.m_Destroyed && col.Raycast(ray, out var h, maxDistance) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			}
			return any;
		}
	}
}
