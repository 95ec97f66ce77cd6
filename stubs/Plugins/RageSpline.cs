// Stand-in for the RageSpline vector-shape plug-in (RageSpline, IRageSpline), headless: the spline
// keeps its control points and its fill and outline settings; no mesh is built.
using System.Collections.Generic;
using UnityEngine;

public interface IRageSpline
{
	void ClearPoints();
	void AddPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width, bool natural);
	Vector3 GetPosition(int index);
	void SetPoint(int index, Vector3 position);
	void RefreshMesh();
	void RefreshMesh(bool refreshFillTriangulation, bool refreshEdgeTriangulation, bool refreshPhysics);
	void SetMeshHideFlags(HideFlags flags);
}

public class RageSpline : MonoBehaviour, IRageSpline
{
	public enum Fill { None, Solid }
	public enum Outline { None, Free }
	public enum OutlineGradient { None, Default }

	private class Point
	{
		public Vector3 position, inCtrl, outCtrl;
		public float width;
		public bool natural;
	}

	// A new spline holds two starting points: RagesplineWaves appends after them and then removes them.
	private readonly List<Point> _points = new List<Point> { new Point { width = 1f }, new Point { width = 1f } };
	private HideFlags _meshHideFlags;

	public bool optimize;
	public Fill fill = Fill.Solid;
	public Outline outline = Outline.Free;
	public OutlineGradient outlineGradient = OutlineGradient.None;
	public float OutlineWidth = 1f;
	public Color fillColor1 = Color.white;
	public Color fillColor2 = Color.white;
	public Color outlineColor1 = Color.black;
	public Color outlineColor2 = Color.black;

	public void SetFillColor1(Color color)
	{
		fillColor1 = color;
	}

	public void ClearPoints()
	{
		_points.Clear();
	}

	/// <summary>Inserts a point at index; positions and handles are local.</summary>
	public void AddPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width, bool natural)
	{
		_points.Insert(index, new Point { position = position, inCtrl = inCtrl, outCtrl = outCtrl, width = width, natural = natural });
	}

	public void RemovePoint(int index)
	{
		_points.RemoveAt(index);
	}

	public Vector3 GetPosition(int index)
	{
		return _points[index].position;
	}

	public void SetPoint(int index, Vector3 position)
	{
		_points[index].position = position;
	}

	/// <summary>Rebuilds the mesh from the points; there is no mesh here.</summary>
	public void RefreshMesh()
	{
	}

	public void RefreshMesh(bool refreshFillTriangulation, bool refreshEdgeTriangulation, bool refreshPhysics)
	{
	}

	public void SetMeshHideFlags(HideFlags flags)
	{
		_meshHideFlags = flags;
	}
}
