// Stand-in for Unity's engine: Transform (hierarchy and local/world position, rotation, scale through TRS matrices)
// and RectTransform (anchors, pivot, sizeDelta, anchoredPosition, rect, offsets).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component, IEnumerable<Transform>
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
		internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;

		public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(GetLocalPosition(), m_LocalRotation, m_LocalScale);
				return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => m_Parent == null ? GetLocalPosition() : m_Parent.localToWorldMatrix.MultiplyPoint3x4(GetLocalPosition());
			set => SetLocalPosition(m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value));
		}
		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = (m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value).normalized;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		/// <summary>World scale, ignoring the skew that rotated, non-uniformly scaled parents cause.</summary>
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

		#region Hierarchy
		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		/// <summary>The children (a snapshot, so the loop may reparent them).</summary>
		public IEnumerator<Transform> GetEnumerator() => ((IEnumerable<Transform>)m_Children.ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == (object)p) return true; return false; }

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform can't be parented to itself or its child."); return; }
			bool was = m_GameObject.activeInHierarchy;
			SetParentRaw(p, worldPositionStays);
			if (m_GameObject.activeInHierarchy != was) Engine.HierarchyActiveChanged(m_GameObject, !was);
		}

		internal void SetParentRaw(Transform p, bool worldPositionStays)
		{
			if (p == (object)m_Parent) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (!worldPositionStays) return;
			if (p == null) { SetLocalPosition(pos); m_LocalRotation = rot; m_LocalScale = scale; return; }
			SetLocalPosition(p.InverseTransformPoint(pos));
			m_LocalRotation = (Quaternion.Inverse(p.rotation) * rot).normalized;
			Vector3 ps = p.lossyScale;
			m_LocalScale = new Vector3(ps.x != 0 ? scale.x / ps.x : scale.x, ps.y != 0 ? scale.y / ps.y : scale.y, ps.z != 0 ? scale.z / ps.z : scale.z);
		}

		/// <summary>Puts r in this transform's place (same parent, children, local values): AddComponent&lt;RectTransform&gt;.</summary>
		internal void ReplaceWith(Transform r)
		{
			Vector3 lp = GetLocalPosition();
			r.m_LocalRotation = m_LocalRotation;
			r.m_LocalScale = m_LocalScale;
			r.m_Parent = m_Parent;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = r;
			foreach (var c in m_Children) { c.m_Parent = r; r.m_Children.Add(c); }
			m_Children.Clear();
			m_GameObject.Attach(r);
			r.SetLocalPosition(lp);
			m_Destroyed = true;
		}
		#endregion
	}

	public sealed partial class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f), m_AnchoredPosition;

		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		/// <summary>Pivot position relative to the anchor reference point.</summary>
		public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

		Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
		/// <summary>Point in the parent's rect that anchoredPosition is measured from (anchors blended by the pivot).</summary>
		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
					pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			}
		}
		internal override Vector3 GetLocalPosition() { Vector2 r = AnchorReference; return new Vector3(m_AnchoredPosition.x + r.x, m_AnchoredPosition.y + r.y, m_LocalPosition.z); }
		internal override void SetLocalPosition(Vector3 v) { Vector2 r = AnchorReference; m_AnchoredPosition = new Vector2(v.x - r.x, v.y - r.y); m_LocalPosition = new Vector3(0, 0, v.z); }

		/// <summary>Own rectangle in local space: the anchors' span of the parent plus sizeDelta, placed by the pivot.</summary>
		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}
		/// <summary>Lower-left corner relative to the lower-left anchor.</summary>
		public Vector2 offsetMin
		{
			get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
			set { Vector2 d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); }
		}
		/// <summary>Upper-right corner relative to the upper-right anchor.</summary>
		public Vector2 offsetMax
		{
			get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set { Vector2 d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); }
		}
	}
}
