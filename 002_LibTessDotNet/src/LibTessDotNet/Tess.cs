using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    /// <summary>
    /// Orientation a contour is forced to before tessellation. Original keeps it as given.
    /// </summary>
    public enum ContourOrientation
    {
        Original,
        Clockwise,
        CounterClockwise
    }

    /// <summary>
    /// Which regions are inside. Each contour is tessellated on its own here, so both rules fill
    /// the inside of every simple contour.
    /// </summary>
    public enum WindingRule
    {
        EvenOdd,
        NonZero
    }

    public enum ElementType
    {
        Polygons
    }

    public struct Vec3
    {
        public float X, Y, Z;

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// One input or output vertex.
    /// </summary>
    public struct ContourVertex
    {
        public Vec3 Position;
    }

    /// <summary>
    /// Triangulates simple contours by ear clipping. Each contour is cleaned of repeated and
    /// collinear points, projected on the plane its normal faces most, and cut into triangles,
    /// best-shaped ears first (a Dict ordered by shape serves as the queue). Output triangles wind
    /// the way the (forced) contour winds in that plane.
    /// </summary>
    public class Tess
    {
        // Relative tolerances: repeated points, and the sine under which a turn counts as straight.
        private const double DuplicateEps = 1e-7;
        private const double StraightSin = 1e-6;

        private class Vertex
        {
            internal int Index;
            internal double U, V;
            internal Vertex Prev, Next;
            internal bool Convex, Removed;
            internal double Badness;
            internal Dict<Vertex>.Node EarNode;
        }

        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();
        private readonly List<ContourOrientation> _orientations = new List<ContourOrientation>();

        private ContourVertex[] _vertices;
        private int[] _elements;
        private int _elementCount;

        public ContourVertex[] Vertices { get { return _vertices; } }
        public int[] Elements { get { return _elements; } }
        public int ElementCount { get { return _elementCount; } }

        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation = ContourOrientation.Original)
        {
            if (vertices == null)
                throw new ArgumentNullException("vertices");
            _contours.Add((ContourVertex[])vertices.Clone());
            _orientations.Add(forceOrientation);
        }

        /// <summary>
        /// Fills Vertices with the vertices the triangles use and Elements with polySize (3)
        /// indices per triangle. The contours added so far are consumed.
        /// </summary>
        public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons, int polySize = 3)
        {
            if (polySize != 3)
                throw new ArgumentOutOfRangeException("polySize", "Only triangles (polySize 3) are produced.");

            var all = new List<ContourVertex>();
            var triangles = new List<int>();
            int uAxis, vAxis;
            ChooseProjection(out uAxis, out vAxis);
            for (int c = 0; c < _contours.Count; c++)
            {
                TessellateContour(_contours[c], _orientations[c], all.Count, uAxis, vAxis, triangles);
                all.AddRange(_contours[c]);
            }
            _contours.Clear();
            _orientations.Clear();

            // Keeps only the vertices that triangles use, in input order.
            var remap = new int[all.Count];
            for (int i = 0; i < remap.Length; i++)
                remap[i] = -1;
            foreach (int i in triangles)
                remap[i] = 0;
            var used = new List<ContourVertex>();
            for (int i = 0; i < remap.Length; i++)
            {
                if (remap[i] == 0)
                {
                    remap[i] = used.Count;
                    used.Add(all[i]);
                }
            }
            _vertices = used.ToArray();
            _elements = new int[triangles.Count];
            for (int i = 0; i < _elements.Length; i++)
                _elements[i] = remap[triangles[i]];
            _elementCount = _elements.Length / 3;
        }

        private static double Coord(Vec3 p, int axis)
        {
            return axis == 0 ? p.X : axis == 1 ? p.Y : p.Z;
        }

        /// <summary>
        /// Newell's normal of all contours; the plane is the one its largest component faces,
        /// with right-handed axes (x,y), (y,z) or (z,x).
        /// </summary>
        private void ChooseProjection(out int uAxis, out int vAxis)
        {
            double nx = 0, ny = 0, nz = 0;
            foreach (var contour in _contours)
            {
                for (int i = 0; i < contour.Length; i++)
                {
                    Vec3 a = contour[i].Position, b = contour[(i + 1) % contour.Length].Position;
                    nx += ((double)a.Y - b.Y) * ((double)a.Z + b.Z);
                    ny += ((double)a.Z - b.Z) * ((double)a.X + b.X);
                    nz += ((double)a.X - b.X) * ((double)a.Y + b.Y);
                }
            }
            nx = Math.Abs(nx);
            ny = Math.Abs(ny);
            nz = Math.Abs(nz);
            if (nz >= nx && nz >= ny) { uAxis = 0; vAxis = 1; }
            else if (nx >= ny) { uAxis = 1; vAxis = 2; }
            else { uAxis = 2; vAxis = 0; }
        }

        private void TessellateContour(ContourVertex[] contour, ContourOrientation orientation, int offset, int uAxis, int vAxis, List<int> output)
        {
            if (contour.Length < 3)
                return;
            double minU = double.MaxValue, minV = double.MaxValue, maxU = double.MinValue, maxV = double.MinValue;
            foreach (var cv in contour)
            {
                double u = Coord(cv.Position, uAxis), v = Coord(cv.Position, vAxis);
                minU = Math.Min(minU, u); maxU = Math.Max(maxU, u);
                minV = Math.Min(minV, v); maxV = Math.Max(maxV, v);
            }
            double extent = Math.Max(maxU - minU, maxV - minV);
            if (!(extent > 0))
                return;
            double dupSq = extent * DuplicateEps * extent * DuplicateEps;

            // Ring without repeated consecutive points (the closing point included).
            var ring = new List<Vertex>();
            for (int i = 0; i < contour.Length; i++)
            {
                var v = new Vertex { Index = offset + i, U = Coord(contour[i].Position, uAxis) - minU, V = Coord(contour[i].Position, vAxis) - minV };
                if (ring.Count > 0 && DistSq(ring[ring.Count - 1], v) <= dupSq)
                    continue;
                ring.Add(v);
            }
            while (ring.Count > 1 && DistSq(ring[0], ring[ring.Count - 1]) <= dupSq)
                ring.RemoveAt(ring.Count - 1);
            if (ring.Count < 3)
                return;

            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex a = ring[i], b = ring[(i + 1) % ring.Count];
                area += a.U * b.V - b.U * a.V;
            }
            if (area == 0)
                return;
            bool ccw = area > 0;
            bool wantCcw = orientation == ContourOrientation.Original ? ccw : orientation == ContourOrientation.CounterClockwise;
            // Clipping always runs counter-clockwise; triangles are flipped back for a clockwise
            // contour.
            if (!ccw)
                ring.Reverse();
            for (int i = 0; i < ring.Count; i++)
            {
                ring[i].Next = ring[(i + 1) % ring.Count];
                ring[i].Prev = ring[(i + ring.Count - 1) % ring.Count];
            }
            Clip(ring, !wantCcw, output);
        }

        private static double DistSq(Vertex a, Vertex b)
        {
            double du = a.U - b.U, dv = a.V - b.V;
            return du * du + dv * dv;
        }

        private static double Cross(Vertex a, Vertex b, Vertex c)
        {
            return (b.U - a.U) * (c.V - b.V) - (b.V - a.V) * (c.U - b.U);
        }

        private static bool IsStraight(Vertex v)
        {
            double cross = Cross(v.Prev, v, v.Next);
            return cross * cross <= StraightSin * StraightSin * DistSq(v.Prev, v) * DistSq(v, v.Next);
        }

        private void Clip(List<Vertex> ring, bool flip, List<int> output)
        {
            int count = ring.Count;
            var ears = new Dict<Vertex>((a, b) => a.Badness <= b.Badness);
            var straight = new Stack<Vertex>();
            foreach (var v in ring)
                Classify(v, ears, straight);

            while (count > 3)
            {
                if (straight.Count > 0)
                {
                    // A straight or spike vertex adds no area: it is dropped without a triangle.
                    Vertex s = straight.Pop();
                    if (s.Removed || !IsStraight(s))
                        continue;
                    Unlink(s, ears);
                    count--;
                    Classify(s.Prev, ears, straight);
                    Classify(s.Next, ears, straight);
                    continue;
                }
                var node = ears.Min();
                Vertex ear = node.Key;
                if (ear == null)
                {
                    // No ear left (only with self-touching or crossing outlines): re-check all,
                    // then cut the best convex corner anyway so the loop ends.
                    foreach (var v in Alive(ring))
                        Classify(v, ears, straight);
                    if (straight.Count > 0 || ears.Min().Key != null)
                        continue;
                    ear = ForcedEar(ring);
                    if (ear == null)
                        break;
                }
                else
                {
                    ears.Remove(node);
                    ear.EarNode = null;
                    if (!ear.Convex || IsStraight(ear) || !IsEar(ear))
                    {
                        Classify(ear, ears, straight);
                        continue;
                    }
                }
                Emit(ear.Prev, ear, ear.Next, flip, output);
                Unlink(ear, ears);
                count--;
                Classify(ear.Prev, ears, straight);
                Classify(ear.Next, ears, straight);
            }
            if (count == 3)
            {
                Vertex a = null;
                foreach (var v in Alive(ring)) { a = v; break; }
                if (a != null && Cross(a.Prev, a, a.Next) > 0 && !IsStraight(a))
                    Emit(a.Prev, a, a.Next, flip, output);
            }
        }

        private static IEnumerable<Vertex> Alive(List<Vertex> ring)
        {
            foreach (var v in ring)
                if (!v.Removed)
                    yield return v;
        }

        private static void Emit(Vertex a, Vertex b, Vertex c, bool flip, List<int> output)
        {
            output.Add(a.Index);
            output.Add(flip ? c.Index : b.Index);
            output.Add(flip ? b.Index : c.Index);
        }

        private static void Unlink(Vertex v, Dict<Vertex> ears)
        {
            if (v.EarNode != null)
            {
                ears.Remove(v.EarNode);
                v.EarNode = null;
            }
            v.Removed = true;
            v.Prev.Next = v.Next;
            v.Next.Prev = v.Prev;
        }

        /// <summary>
        /// Updates a vertex's convexity, ear status and queue place after its neighbours changed.
        /// </summary>
        private void Classify(Vertex v, Dict<Vertex> ears, Stack<Vertex> straight)
        {
            if (v.EarNode != null)
            {
                ears.Remove(v.EarNode);
                v.EarNode = null;
            }
            if (IsStraight(v))
            {
                v.Convex = false;
                straight.Push(v);
                return;
            }
            v.Convex = Cross(v.Prev, v, v.Next) > 0;
            if (v.Convex && IsEar(v))
            {
                v.Badness = -Quality(v.Prev, v, v.Next);
                v.EarNode = ears.Insert(v);
            }
        }

        /// <summary>
        /// 1 for an equilateral triangle, towards 0 for slivers.
        /// </summary>
        private static double Quality(Vertex a, Vertex b, Vertex c)
        {
            double sum = DistSq(a, b) + DistSq(b, c) + DistSq(c, a);
            return sum > 0 ? 2 * Math.Sqrt(3) * Cross(a, b, c) / sum : 0;
        }

        /// <summary>
        /// True when no other vertex lies inside or on the triangle prev, v, next. Vertices at the
        /// same place as a corner of the triangle don't count.
        /// </summary>
        private static bool IsEar(Vertex v)
        {
            Vertex a = v.Prev, b = v, c = v.Next;
            double minU = Math.Min(a.U, Math.Min(b.U, c.U)), maxU = Math.Max(a.U, Math.Max(b.U, c.U));
            double minV = Math.Min(a.V, Math.Min(b.V, c.V)), maxV = Math.Max(a.V, Math.Max(b.V, c.V));
            for (Vertex p = c.Next; p != a; p = p.Next)
            {
                if (p.U < minU || p.U > maxU || p.V < minV || p.V > maxV)
                    continue;
                if (SamePlace(p, a) || SamePlace(p, b) || SamePlace(p, c))
                    continue;
                if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                    return false;
            }
            return true;
        }

        private static bool SamePlace(Vertex a, Vertex b)
        {
            return a.U == b.U && a.V == b.V;
        }

        private static Vertex ForcedEar(List<Vertex> ring)
        {
            Vertex best = null;
            double bestQuality = 0;
            foreach (var v in Alive(ring))
            {
                double q = Quality(v.Prev, v, v.Next);
                if (q > bestQuality)
                {
                    best = v;
                    bestQuality = q;
                }
            }
            return best;
        }
    }
}
