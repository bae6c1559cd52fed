using System.Collections.Generic;
using System.Linq;
using LibTessDotNet;
using UnityEngine;

public static class Triangulator
{
	/// <summary>
	/// Fills the mesh with triangles covering one closed contour. Output vertices are flattened to
	/// z = 0.
	/// </summary>
	public static void TriangulateAndSetToMesh(IEnumerable<Vector3> contour, Mesh mesh)
	{
		Tess tess = new Tess();
		tess.AddContour(contour.Select((Vector3 a) => new ContourVertex
		{
			Position = new Vec3
			{
				X = a.x,
				Y = a.y,
				Z = a.z
			}
		}).ToArray(), ContourOrientation.CounterClockwise);
		// With polygon size 3, Elements holds three vertex indices per triangle, the layout
		// mesh.triangles expects.
		tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3);
		// Cleared first, so triangles left from a larger earlier content never index past the new
		// vertices.
		mesh.Clear();
		mesh.vertices = tess.Vertices.Select((ContourVertex a) => new Vector3(a.Position.X, a.Position.Y, 0f)).ToArray();
		mesh.triangles = tess.Elements;
	}
}
