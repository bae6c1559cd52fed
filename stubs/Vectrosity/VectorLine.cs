// Stand-in for the Vectrosity line library: the VectorLine members the game calls, with real
// spline, length and strip-mesh maths. Widths are in the line's local units, not screen pixels.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous
	}

	public enum Joins
	{
		Fill
	}

	/// <summary>
	/// A polyline in its object's local space. Draw3D turns it into a flat strip mesh on
	/// vectorObject (MeshFilter + MeshRenderer).
	/// </summary>
	public class VectorLine
	{
		public string name;
		public List<Vector3> points3;
		public Material material;
		public float lineWidth;
		public Joins joins;

		GameObject _vectorObject;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points3 = new List<Vector3>(points ?? new Vector3[0]);
			this.material = material;
			lineWidth = width;
			this.joins = joins;
			CreateObject();
		}

		public VectorLine(Vector3[] points) : this("Line", points, null, 1f, LineType.Continuous, Joins.Fill)
		{
		}

		/// <summary>
		/// The object holding the line's mesh; made again if it was destroyed.
		/// </summary>
		public GameObject vectorObject
		{
			get
			{
				if (_vectorObject == null)
					CreateObject();
				return _vectorObject;
			}
		}

		void CreateObject()
		{
			_vectorObject = new GameObject(name);
			_vectorObject.AddComponent<MeshFilter>();
			MeshRenderer renderer = _vectorObject.AddComponent<MeshRenderer>();
			if (material != null)
				renderer.sharedMaterial = material;
		}

		/// <summary>
		/// Sets the point count, keeping the first points and adding zero points at the end.
		/// </summary>
		public void Resize(int newCount)
		{
			if (newCount < 0)
				throw new ArgumentOutOfRangeException("newCount");
			if (newCount < points3.Count)
				points3.RemoveRange(newCount, points3.Count - newCount);
			while (points3.Count < newCount)
				points3.Add(Vector3.zero);
		}

		public void Resize(Vector3[] newPoints)
		{
			points3 = new List<Vector3>(newPoints);
		}

		/// <summary>
		/// Writes segments + 1 points of a centripetal Catmull-Rom curve through splinePoints,
		/// the samples spread evenly over the curve's pieces. The line grows if it is too short.
		/// </summary>
		public void MakeSpline(Vector3[] splinePoints, int segments)
		{
			MakeCurve(splinePoints, segments, (p, i, u) =>
			{
				Vector3 p0 = i > 0 ? p[i - 1] : 2 * p[0] - p[1];
				Vector3 p3 = i + 2 < p.Length ? p[i + 2] : 2 * p[i + 1] - p[i];
				return CatmullRom(p0, p[i], p[i + 1], p3, u);
			});
		}

		/// <summary>
		/// Like MakeSpline, but piece i is a cubic Bezier from point i to point i + 1 whose handles
		/// start at the chord's thirds (a straight edge) and are moved by deviation[i].d_out and
		/// deviation[i + 1].d_in. A point's d_in and d_out are opposite, so edges running on
		/// through it join without a kink. (Handles at the points themselves plus the offsets would leave every
		/// edge perpendicular to its chord at the corners, and crossing edges would tangle the
		/// tiles at a quarter of the inner corners.)
		/// </summary>
		public void MakeSpline(Vector3[] splinePoints, int segments, GridPointDeviationConcrete[] deviation)
		{
			MakeCurve(splinePoints, segments, (p, i, u) =>
			{
				Vector3 third = (p[i + 1] - p[i]) / 3f;
				Vector3 h0 = p[i] + third + Offset(deviation, i, true);
				Vector3 h1 = p[i + 1] - third + Offset(deviation, i + 1, false);
				float v = 1f - u;
				// Written as offsets from the start so a straight edge keeps its exact x (or y): the game reads
				// the knob's side from the sign of that tiny difference.
				return p[i] + 3f * v * v * u * (h0 - p[i]) + 3f * v * u * u * (h1 - p[i]) + u * u * u * (p[i + 1] - p[i]);
			});
		}

		static Vector3 Offset(GridPointDeviationConcrete[] deviation, int i, bool outgoing)
		{
			if (deviation == null || i >= deviation.Length || deviation[i] == null)
				return Vector3.zero;
			return outgoing ? deviation[i].d_out : deviation[i].d_in;
		}

		void MakeCurve(Vector3[] p, int segments, Func<Vector3[], int, float, Vector3> piece)
		{
			if (p == null || p.Length < 2)
				throw new ArgumentException("A spline needs at least two points.");
			if (segments < 1)
				throw new ArgumentOutOfRangeException("segments");
			if (points3.Count < segments + 1)
				Resize(segments + 1);
			int pieces = p.Length - 1;
			for (int k = 0; k <= segments; k++)
			{
				float f = (float)k * pieces / segments;
				int i = Math.Min((int)f, pieces - 1);
				points3[k] = piece(p, i, k == segments ? 1f : f - i);
			}
		}

		/// <summary>
		/// Barry-Goldman form with knots spaced by the square root of the point distances, so the
		/// curve makes no cusps or loops inside a piece.
		/// </summary>
		static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
		{
			float d1 = Knot(p0, p1), d2 = Knot(p1, p2), d3 = Knot(p2, p3);
			if (Vector3.Distance(p1, p2) < 1e-6f)
				return Vector3.LerpUnclamped(p1, p2, u);
			float t0 = 0f, t1 = d1, t2 = t1 + d2, t3 = t2 + d3;
			float t = t1 + u * d2;
			Vector3 a1 = Mix(p0, p1, t0, t1, t);
			Vector3 a2 = Mix(p1, p2, t1, t2, t);
			Vector3 a3 = Mix(p2, p3, t2, t3, t);
			Vector3 b1 = Mix(a1, a2, t0, t2, t);
			Vector3 b2 = Mix(a2, a3, t1, t3, t);
			return Mix(b1, b2, t1, t2, t);
		}

		static float Knot(Vector3 a, Vector3 b)
		{
			return Math.Max((float)Math.Sqrt(Vector3.Distance(a, b)), 1e-4f);
		}

		static Vector3 Mix(Vector3 a, Vector3 b, float ta, float tb, float t)
		{
			return (tb - t) / (tb - ta) * a + (t - ta) / (tb - ta) * b;
		}

		/// <summary>
		/// The point at fraction t (0..1) of the line's length.
		/// </summary>
		public Vector3 GetPoint3D01(float t)
		{
			int index;
			return GetPoint3D01(t, out index);
		}

		/// <summary>
		/// The point at fraction t (0..1) of the line's length; index is the segment it lies on
		/// (the segment from points3[index] to points3[index + 1]).
		/// </summary>
		public Vector3 GetPoint3D01(float t, out int index)
		{
			index = 0;
			int count = points3.Count;
			if (count == 0)
				return Vector3.zero;
			if (count == 1)
				return points3[0];
			double total = 0;
			for (int i = 0; i + 1 < count; i++)
				total += Vector3.Distance(points3[i], points3[i + 1]);
			double target = Math.Min(Math.Max(t, 0f), 1f) * total;
			double walked = 0;
			for (int i = 0; i + 1 < count; i++)
			{
				double length = Vector3.Distance(points3[i], points3[i + 1]);
				if (walked + length >= target || i + 2 == count)
				{
					index = i;
					float f = length > 0 ? (float)Math.Min(Math.Max((target - walked) / length, 0), 1) : 0f;
					return Vector3.LerpUnclamped(points3[i], points3[i + 1], f);
				}
				walked += length;
			}
			return points3[count - 1];
		}

		/// <summary>
		/// A copy of the line's points, last to first when reversed.
		/// </summary>
		public List<Vector3> GetVertices(bool reversed)
		{
			List<Vector3> vertices = new List<Vector3>(points3);
			if (reversed)
				vertices.Reverse();
			return vertices;
		}

		/// <summary>
		/// Rebuilds vectorObject's mesh: a strip lineWidth wide in the XY plane along the points,
		/// its sides meeting at mitred corners (Joins.Fill).
		/// </summary>
		public void Draw3D()
		{
			int count = points3.Count;
			Vector3[] vertices = new Vector3[count * 2];
			Vector2[] uvs = new Vector2[count * 2];
			int[] triangles = new int[Math.Max(count - 1, 0) * 6];
			float half = lineWidth / 2f;
			for (int i = 0; i < count; i++)
			{
				Vector2 before = i > 0 ? Direction(points3[i - 1], points3[i]) : Vector2.zero;
				Vector2 after = i + 1 < count ? Direction(points3[i], points3[i + 1]) : Vector2.zero;
				Vector2 dir = (before + after).normalized;
				if (dir == Vector2.zero)
					dir = after != Vector2.zero ? after : before;
				Vector2 side = new Vector2(-dir.y, dir.x);
				float scale = half;
				// A mitre keeps the strip lineWidth wide on both segments, capped for sharp turns.
				if (before != Vector2.zero && after != Vector2.zero)
					scale = half / Math.Max(Vector2.Dot(side, new Vector2(-after.y, after.x)), 0.25f);
				Vector3 offset = (Vector3)(side * scale);
				vertices[i * 2] = points3[i] + offset;
				vertices[i * 2 + 1] = points3[i] - offset;
				float along = count > 1 ? (float)i / (count - 1) : 0f;
				uvs[i * 2] = new Vector2(along, 1f);
				uvs[i * 2 + 1] = new Vector2(along, 0f);
				if (i + 1 < count)
				{
					int t = i * 6, v = i * 2;
					triangles[t] = v;
					triangles[t + 1] = v + 2;
					triangles[t + 2] = v + 1;
					triangles[t + 3] = v + 1;
					triangles[t + 4] = v + 2;
					triangles[t + 5] = v + 3;
				}
			}
			MeshFilter filter = vectorObject.GetComponent<MeshFilter>();
			if (filter == null)
				filter = vectorObject.AddComponent<MeshFilter>();
			Mesh mesh = new Mesh();
			mesh.name = name;
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			filter.mesh = mesh;
		}

		static Vector2 Direction(Vector3 from, Vector3 to)
		{
			return new Vector2(to.x - from.x, to.y - from.y).normalized;
		}
	}
}
