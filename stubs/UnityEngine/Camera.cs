// Stand-in for Unity's engine: Camera (orthographic projection between world, viewport and screen points;
// rendering itself is not done).
using System;

namespace UnityEngine
{
	public sealed partial class Camera : Behaviour
	{
		bool m_Orthographic;
		float m_OrthographicSize = 5f, m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f, m_Aspect = -1f;
		int m_CullingMask = -1;
		RenderTexture m_TargetTexture;
		[NonSerialized] int m_RenderCount;

		/// <summary>The first enabled camera on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (var g in Engine.s_GameObjects)
				{
					if (g.m_Destroyed || !g.activeInHierarchy) continue;
					foreach (var c in g.m_Components)
						if (c is Camera cam && cam.m_Enabled && !cam.m_Destroyed) return cam;
				}
				return null;
			}
		}

		public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
		/// <summary>Half the view height in world units (orthographic).</summary>
		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
		public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
		public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
		public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
		public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
		/// <summary>Width / height, from the pixel size unless set.</summary>
		public float aspect { get => m_Aspect > 0 ? m_Aspect : (float)pixelWidth / Math.Max(1, pixelHeight); set => m_Aspect = value; }
		public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
		public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

		/// <summary>Half extents of the view, the same at any distance along the view direction.</summary>
		Vector2 HalfExtents()
		{
			float h = m_OrthographicSize;
			return new Vector2(h * aspect, h);
		}

		/// <summary>Viewport (0..1, 0..1, distance along the view) to world.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Transform t = transform;
			Quaternion r = t.rotation;
			Vector2 he = HalfExtents();
			return t.position + r * new Vector3((v.x - 0.5f) * 2f * he.x, (v.y - 0.5f) * 2f * he.y, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Transform t = transform;
			Vector3 l = Quaternion.Inverse(t.rotation) * (p - t.position);
			Vector2 he = HalfExtents();
			return new Vector3(l.x / (2f * he.x) + 0.5f, l.y / (2f * he.y) + 0.5f, l.z);
		}
		Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
		Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

		/// <summary>Ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, m_NearClipPlane));
			return new Ray(origin, transform.forward);
		}

		/// <summary>Takes the other camera's settings, its transform's position and rotation, and its layer.</summary>
		public void CopyFrom(Camera other)
		{
			m_Orthographic = other.m_Orthographic; m_OrthographicSize = other.m_OrthographicSize;
			m_NearClipPlane = other.m_NearClipPlane; m_FarClipPlane = other.m_FarClipPlane; m_Aspect = other.m_Aspect;
			m_CullingMask = other.m_CullingMask;
			m_TargetTexture = other.m_TargetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		/// <summary>Renders the camera once (a stand-in: nothing is drawn, the call is counted).</summary>
		public void Render() => m_RenderCount++;
	}
}
