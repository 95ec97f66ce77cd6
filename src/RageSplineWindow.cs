/*
 * Builds a rounded-rectangle outline on the RageSpline attached to the same object, and also runs
 * in the editor. GenerateWindow clears the points, adds one corner point per quadrant, each
 * centred on the origin with tangents of length _cornerRadius and outline width _edgeWidth, then
 * rebuilds the mesh.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RageSplineWindow : MonoBehaviour
{
	public IRageSpline _rs;
	public float _width = 200f;
	public float _height = 200f;
	public float _cornerRadius = 5f;
	public float _edgeWidth = 10f;
	private float _lastWidth;
	private float _lastHeight;
	private float _lastCornerRadius;
	private float _lastEdgeWidth;

	private void Awake()
	{
		this._rs = base.GetComponent<RageSpline>();
	}

	private void GenerateWindow()
	{
		this._rs.ClearPoints();
		// With the default 200 × 200 size, the corners sit at (±100, ±100). This first point is
		// the top-left corner at (-100, 100).
		this._rs.AddPoint(0, new Vector3(-this._width / 2f, this._height / 2f, 0f), new Vector3(this._cornerRadius, this._cornerRadius, 0f), new Vector3(-this._cornerRadius, -this._cornerRadius, 0f), this._edgeWidth, false);
		this._rs.AddPoint(0, new Vector3(this._width / 2f, this._height / 2f, 0f), new Vector3(this._cornerRadius, -this._cornerRadius, 0f), new Vector3(-this._cornerRadius, this._cornerRadius, 0f), this._edgeWidth, false);
		this._rs.AddPoint(0, new Vector3(this._width / 2f, -this._height / 2f, 0f), new Vector3(-this._cornerRadius, -this._cornerRadius, 0f), new Vector3(this._cornerRadius, this._cornerRadius, 0f), this._edgeWidth, false);
		this._rs.AddPoint(0, new Vector3(-this._width / 2f, -this._height / 2f, 0f), new Vector3(-this._cornerRadius, this._cornerRadius, 0f), new Vector3(this._cornerRadius, -this._cornerRadius, 0f), this._edgeWidth, false);
		this._rs.RefreshMesh();
		// DontSave keeps the generated mesh from being saved with the scene.
		this._rs.SetMeshHideFlags(HideFlags.DontSave);
	}
}
