/*
 * Draws and animates a horizontal bar mesh whose length follows a value between a minimum and a
 * maximum. SetupRenderer builds a tiled center mesh on this object and child cap objects: a right
 * cap, plus a left cap when _leftIsRounded. Each renderer gets its own material copy. CreateMesh
 * then fills the cap geometry and UpdateUv fills its UVs. SetCurrentValue maps a value to a target
 * scale measured in sprite widths, and Update moves the scale toward it each frame, rebuilding the
 * center and moving the right cap and bar end to its tip. Update does nothing until CreateMesh has
 * set _setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AnimatedProgressBar : MonoBehaviour
{
	#region FIELDS
	/// <summary>
	/// Raised on every SetCurrentValue call, and by Update when the scale settles below _maxScale;
	/// subscribers go through AddOnMovingCallbacks and RemoveOnMovingCallbacks.
	/// </summary>
	private event Action _onStartMoving;
	private event Action _onStopMoving;

	public bool _leftIsRounded;

	public MeshFilter _meshFilter;
	public MeshRenderer _meshRenderer;
	public Mesh _mesh;

	public Transform _t;
	public GameObject _go;

	public float _spriteWidth = 28f;
	public float _spriteHeight = 14f;

	private float _barScaleSpeed;
	public float _barScaleTimeTuningValue = 0.25f;

	public tk2dSlicedSprite _bg;
	public float _bgMaxScale = 436f;
	public float _bgMinScale = 20f;
	public float _bgScaleDifference;

	public bool _setup;
	public float _maxScale;
	public float _minScale;
	private float _scaleDifference;
	public double _maxValue;
	public double _minValue;
	private double _valueDifference;

	public double _currentValue;
	public float _targetScale;
	public float _currentScale;

	/// <summary>
	/// Animated scale that may go below zero; _currentScale is this value floored at zero and
	/// drives the geometry, while the negative part shrinks the caps.
	/// </summary>
	public float _currentScaleSmallerThanZero;

	public bool _wasSmall;

	public bool _shouldUpdate;
	public bool _immediately;

	public Transform _barEndT;

	public Mesh _leftMesh;
	public Mesh _rightMesh;

	public Transform _leftT;
	public Transform _rightT;
	private Vector3 _sidesScale = new Vector3(0.2f, 1f, 1f);

	public Material _rightMat;
	public Material _defaultMat;
	/// <summary>
	/// Material copies for the center (0), right cap (1) and rounded left cap (2); Start sizes the
	/// array before SetupRenderer fills it.
	/// </summary>
	public Material[] _materials;
	
	public int _numRoundedCornerSections;
	public float _cornerRadius;

	public Transform _rightSideFXPrefab;

	private Transform _rightSideFX;

	/// <summary>
	/// Holds at most one pending callback; a second AddOnTransformCreateCallback call before setup
	/// replaces the first.
	/// </summary>
	private Action<Transform> _onTransformCreateCallback;
	#endregion

	public void AddOnMovingCallbacks(Action startCb, Action stopCb)
	{
		_onStartMoving += startCb;
		_onStopMoving += stopCb;
	}

	public void RemoveOnMovingCallbacks(Action startCb, Action stopCb)
	{
		_onStartMoving -= startCb;
		_onStopMoving -= stopCb;
	}

	public void SetMaxAndMinValues(double minValue, double maxValue)
	{
		_maxValue = maxValue;
		_minValue = minValue;

		_valueDifference = maxValue - minValue;

		_scaleDifference = _maxScale - _minScale;
		_bgScaleDifference = _bgMaxScale - _bgMinScale;

		SetCurrentValue(minValue);
	}

	public void SetCurrentValue(double currentValue, bool immediately = false)
	{
		// Only the upper end is clamped, so a value above _maxValue animates to _maxScale.
		_currentValue = Math.Min(currentValue, _maxValue);

		// Linear map onto the scale range: min 0, max 100, _minScale 1, _maxScale 10 and value 50
		// give 0.5 * 9 + 1 = 5.5.
		_targetScale = (float)((_currentValue - _minValue) / _valueDifference) * _scaleDifference + _minScale;

		// Distance over duration: going from 0 to 5.5 with tuning value 0.25 gives 22 units per
		// second, so every move takes about a quarter second whatever its length.
		_barScaleSpeed = Mathf.Abs((_targetScale - _currentScale) / _barScaleTimeTuningValue);
		_shouldUpdate = true;

		_immediately = immediately;

		if(_onStartMoving != null)
		{
			_onStartMoving();

		}

		if (_immediately)
		{
			_currentScaleSmallerThanZero = _targetScale;
		}
	}

	private void Update()
	{
		if (_shouldUpdate && _setup)
		{
			if (_immediately)
			{
				_currentScaleSmallerThanZero = _targetScale;
			}
			else
			{
				// MoveTowards never overshoots, so the value lands exactly on _targetScale and the
				// equality test below can end the animation.
				_currentScaleSmallerThanZero = Mathf.MoveTowards(_currentScaleSmallerThanZero, _targetScale, _barScaleSpeed * Time.deltaTime);
			}
			
			if (_currentScaleSmallerThanZero >= 0f)
			{
				_currentScale = _currentScaleSmallerThanZero;
			}
			else
			{
				_currentScale = 0f;
			}

			CreateCenterMesh();

			// Shifts the right cap texture by the fractional part of the scale (2.3 gives 0.3),
			// the same fraction where the last center tile's UVs stop.
			_rightMat.mainTextureOffset = new Vector2(_currentScale - Mathf.Floor(_currentScale), 1f);

			if (_currentScaleSmallerThanZero < 0f)
			{
				_wasSmall = true;

				// How far below zero the value has gone, as a fraction of _minScale; Vector3.Lerp
				// clamps its factor to 0..1.
				float scale = _currentScaleSmallerThanZero / _minScale;

				_rightT.localPosition = Vector3.zero;
				_barEndT.localPosition = _rightT.localPosition;

				// First stage: the right cap narrows from rest width to zero, across the whole
				// fraction for a square left end, or across its first half (factor doubled) for a
				// rounded one.
				if (!_leftIsRounded || scale <= 0.5f)
				{
					_rightT.localScale = Vector3.Lerp(_sidesScale, new Vector3(0f, 1f, 1f), scale * (_leftIsRounded ? 2f : 1f));

					_rightMat.mainTextureScale = new Vector2(_rightT.localScale.x, 1f);

					if (_leftIsRounded)
					{
						_leftT.localScale = new Vector3(1f, 1f, 1f);
						_leftT.localPosition = Vector3.zero;
					}
				}
				else
				{
					// Second stage for a rounded left end: remap 0.5..1 onto 0..1, hide the right
					// cap, and shrink the left cap while shifting it up and left by fractions of
					// _cornerRadius.
					scale = (scale - 0.5f) * 2f;

					_rightT.localScale = Vector3.zero;
					_rightMat.mainTextureScale = new Vector2(1f, 1f);

					if (_leftIsRounded)
					{
						_leftT.localScale = Vector3.Lerp(new Vector3(1f, 1f, 1f), new Vector3(0f, 0.5f, 1f), scale);
						_leftT.localPosition = Vector3.Lerp(new Vector3(0f, 0f, 0f), new Vector3(-_cornerRadius * 0.75f, _cornerRadius * 0.5f, 0f), scale);
					}
				}
			}
			else
			{
				//we have popped out of a small state
				if (_wasSmall)
				{
					_wasSmall = false;

					if(_leftIsRounded)
					{
						_leftT.localScale = _sidesScale;
						_leftT.localPosition = Vector3.zero;

						_rightT.localScale = _leftT.localScale;
					}
					else
					{
						_rightT.localScale = _sidesScale;
					}

					_rightMat.mainTextureScale = new Vector2(1f, 1f);
				}

				// Puts the right cap at the end of the center strip: scale 2.3 with width 28 gives
				// x = 64.4.
				_rightT.localPosition = new Vector3(_currentScale * _spriteWidth, 0f, 0f);
				_barEndT.localPosition = _rightT.localPosition;
			}

			// Stops updating once the target is reached; the stop callback is skipped when the bar
			// is at or beyond _maxScale.
			if(_currentScaleSmallerThanZero == _targetScale)
			{
				_shouldUpdate = false;

				if (_onStopMoving != null && _currentScale < _maxScale)
				{
					_onStopMoving(); 
				}
			}
		}
	}

	void Start ()
	{
		if(_leftIsRounded)
		{
			_materials = new Material[3];
		}
		else
		{
			_materials = new Material[2];
		}

		if(!_setup)
		{
			SetupRenderer();
		}

		CreateCenterMesh();
	}

	/// <summary>
	/// Runs once; _setup, set inside CreateMesh, makes later calls return at once. Caps and bar end
	/// already referenced by the fields are destroyed first so a rebuild leaves no duplicates. Each
	/// cap material copies the center copy, so offset and scale changes on one leave the others
	/// alone.
	/// </summary>
	public void SetupRenderer()
	{
		if (_setup)
		{
			return;
		}

		_t = transform;
		_go = gameObject;

		if (_leftT)
		{
			DestroyImmediate(_leftT.gameObject);
		}

		if (_rightT)
		{
			DestroyImmediate(_rightT.gameObject);
		}

		if (_barEndT)
		{
			DestroyImmediate(_barEndT.gameObject);
		}

		GameObject go = new GameObject("bar end");
		_barEndT = go.transform;
		_barEndT.parent = _t;
		_barEndT.localScale = new Vector3(1f, 1f, 1f);
		_barEndT.localPosition = Vector3.zero;

		_defaultMat = new Material(_meshRenderer.sharedMaterial);

		if (_defaultMat.mainTexture != null)
		{
			_defaultMat.mainTexture.wrapMode = TextureWrapMode.Repeat;
		}

		_defaultMat.hideFlags = HideFlags.DontSave;
		_defaultMat.mainTextureScale = new Vector2(1f,1f);

		if(_leftIsRounded)
		{
			_leftT = (go = MakeCorner("left", new Material(_defaultMat))).transform;
			go.layer = Layers.uiLayer;

			_leftMesh = go.GetComponent<MeshFilter>().sharedMesh;
			_leftT.localScale = _sidesScale;

			if (go.GetComponent<Renderer>().sharedMaterial.mainTexture != null)
			{
				go.GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
			}
			_materials[2] = go.GetComponent<Renderer>().sharedMaterial;
		}

		_rightT = (go = MakeCorner("right", new Material(_defaultMat))).transform;
		go.layer = Layers.uiLayer;

		_rightMesh = go.GetComponent<MeshFilter>().sharedMesh;
		_rightT.localScale = _sidesScale;

		_rightMat = go.GetComponent<Renderer>().sharedMaterial;

		if (_rightMat.mainTexture != null)
		{
			_rightMat.mainTexture.wrapMode = TextureWrapMode.Repeat;
		}
		_materials[1] = go.GetComponent<Renderer>().sharedMaterial;

		_mesh = new Mesh();
		_mesh.name = "animated progres bar mesh";
		_mesh.hideFlags = HideFlags.DontSave;

		_meshFilter = GetComponent<MeshFilter>();
		_meshFilter.sharedMesh = _mesh;
		_meshRenderer = GetComponent<MeshRenderer>();
		_meshRenderer.sharedMaterial = _defaultMat;

		_materials[0] = _meshRenderer.sharedMaterial;

		// Hands a callback stored before setup the new bar end transform, then drops it so it runs
		// once.
		if(_onTransformCreateCallback != null)
		{
			_onTransformCreateCallback(_barEndT);
			_onTransformCreateCallback = null;
		}

		// CreateMesh must precede UpdateUv, because Unity rejects a UV array whose length differs
		// from the mesh's vertex count.
		CreateMesh();
		UpdateUv();
		InitShader();

		StartCoroutine(InitFX());
	}

	/// <summary>
	/// With the right cap already built, the callback gets it at once; otherwise SetupRenderer
	/// later calls it with the bar end transform.
	/// </summary>
	public void AddOnTransformCreateCallback(Action<Transform> cb)
	{
		if(_rightT != null)
		{
			cb(_rightT);
			return;
		}

		_onTransformCreateCallback = cb;
	}

	private GameObject MakeCorner(string side, Material mat)
	{
		mat.hideFlags = HideFlags.DontSave;
		GameObject corner = new GameObject(side + " side");
		MeshFilter mf = corner.AddComponent<MeshFilter>();
		MeshRenderer tmp_renderer = corner.AddComponent<MeshRenderer>();
		tmp_renderer.sharedMaterial = mat;
		mf.mesh = new Mesh();
		mf.mesh.name = "animated progress bar mesh corner";
		mf.mesh.hideFlags = HideFlags.DontSave;
		corner.transform.parent = _t;
		corner.transform.localPosition = Vector3.zero;
		corner.transform.localScale = new Vector3(1f,1f,1f);

		return corner;
	}

	/// <summary>
	/// Writes cap UVs in the vertex order CreateMesh uses: axis (0, 0.5), top (0, 1), then one
	/// point per section along a half circle running clockwise from top to bottom. Horizontal
	/// values are scaled by _cornerRadius / _spriteWidth. With height 14, width 28 and two
	/// sections, the arc points are (0.25, 0.5) and (0, 0).
	/// </summary>
	private void UpdateUv()
	{
		int count = -1;
		Vector2[] similesUv = new Vector2[2 + _numRoundedCornerSections];
		float hSize = _cornerRadius/_spriteWidth;
		
		//square part
		similesUv[++count] = new Vector3(0, 0.5f, 0);
		similesUv[++count] = new Vector3(0.0f, 1.0f, 0);
		
		//circle part
		
		float initOffset = Mathf.PI/2;
		float angularAdv = Mathf.PI/-_numRoundedCornerSections;
		for(int i = 0; i < _numRoundedCornerSections; i++)
		{
			float h = Mathf.Cos(initOffset + angularAdv * (i + 1)) * hSize;
			float v = Mathf.Sin(initOffset + angularAdv * (i + 1));
			
			//remap from [-1,1] to [0,1]
			v = (v + 1)/2;
			
			similesUv[++count] = new Vector3(h, v, 0);
		}

		_rightMesh.uv = similesUv;

		if(_leftIsRounded)
		{
			for(int i = 0; i < similesUv.Length; i++)
			{
				// Negates u for the left cap, whose vertices CreateMesh mirrors the same way.
				similesUv[i] = new Vector2( -similesUv[i].x, similesUv[i].y);
			}
			_leftMesh.uv = similesUv;
		}
	}

	private void InitShader()
	{
	}

	/// <summary>
	/// After three seconds, spawns the optional right-side effect once at the right cap, parents it
	/// there so it follows the bar end, and plays its first child particle system if there is one.
	/// </summary>
	private IEnumerator InitFX()
	{
		yield return new WaitForSeconds(3f);

		if(_rightSideFXPrefab != null && _rightSideFX == null)
		{
			_rightSideFX = Instantiate(_rightSideFXPrefab, _rightT.position, Quaternion.identity) as Transform;
			_rightSideFX.parent = _rightT;
			_rightSideFX.localScale = Vector3.one;

			ParticleSystem ps = _rightSideFX.GetComponentInChildren<ParticleSystem>();

			if(ps != null)
			{
				ps.Play();
			}
		}
	}

	/// <summary>
	/// Rebuilds the center as a strip of quads, one per started sprite width. A scale of 2.3 gives
	/// quads 28, 28 and 8.4 wide, and the last quad's UVs stop at u = 0.3 so its texture is cut,
	/// not squeezed. A scale of exactly 2 gives two full quads; zero leaves the mesh empty.
	/// </summary>
	public void CreateCenterMesh()
	{
		int sprites = Mathf.CeilToInt(_currentScale);

		float finalScale = _currentScale - (sprites - 1);

		Vector3[] vertices = new Vector3[4 * sprites];

		var position = 0f;

		for (int i = 0; i < sprites; i++)
		{
			float width = _spriteWidth;

			if (i == sprites - 1)
			{
				width *= finalScale;
			}

			vertices[i * 4] = new Vector3(position, 0f, 0f);
			vertices[i * 4 + 1] = new Vector3(position + width, 0f, 0f);

			vertices[i * 4 + 2] = new Vector3(position, _spriteHeight, 0f);
			vertices[i * 4 + 3] = new Vector3(position + width, _spriteHeight, 0f);

			position += width;
		}

		int[] triangles = new int[6 * sprites];

		for (int i = 0; i < sprites; i++)
		{
			triangles[i * 6 + 0] = i * 4 + 0;
			triangles[i * 6 + 1] = i * 4 + 3;
			triangles[i * 6 + 2] = i * 4 + 1;

			triangles[i * 6 + 3] = i * 4 + 2;
			triangles[i * 6 + 4] = i * 4 + 3;
			triangles[i * 6 + 5] = i * 4 + 0;
		}

		Vector2[] uvs = new Vector2[sprites * 4];

		for (int i = 0; i < sprites; i++)
		{
			if (i == sprites - 1)
			{
				uvs[i * 4] = new Vector2(0f, 0f);
				uvs[i * 4 + 1] = new Vector2(finalScale, 0f);
				uvs[i * 4 + 2] = new Vector2(0f, 1f);
				uvs[i * 4 + 3] = new Vector2(finalScale, 1f);
			}
			else
			{
				uvs[i * 4] = new Vector2(0f, 0f);
				uvs[i * 4 + 1] = new Vector2(1f, 0f);
				uvs[i * 4 + 2] = new Vector2(0f, 1f);
				uvs[i * 4 + 3] = new Vector2(1f, 1f);
			}
		}

		// Clearing first keeps a shorter vertex array from being checked against the previous
		// triangles.
		_mesh.Clear();
		_mesh.vertices = vertices;
		_mesh.triangles = triangles;
		_mesh.uv = uvs;
	}

	/// <summary>
	/// Sets _setup, which lets Update run, draws the center, and builds each cap as a triangle fan.
	/// The fan is centered on an axis at half height on the bar's left edge. Vertex 0 is the axis,
	/// vertex 1 the top, then one vertex per section on a half circle of radius half the height.
	/// The right cap bulges toward +x and the left cap mirrors it. Both share one triangle list
	/// joining each new arc point, the axis and the previous point.
	/// </summary>
	public void CreateMesh()
	{
		_setup = true;

		CreateCenterMesh();
		_cornerRadius = _spriteHeight/2;
		
		//creating the meshes
		int verticesInRounding = 2 + _numRoundedCornerSections;
		Vector3[] leftVertices = null;

		if(_leftIsRounded)
		{
			leftVertices = new Vector3[verticesInRounding];
		}

		Vector3[] rightVertices = new Vector3[verticesInRounding];
		
		//Define triangles between the verticies
		int[] sidesTriangles = new int[_numRoundedCornerSections * 6];
	
		//the axis
		int verticeIndex = -1;
		int triangleIndex = -1;

		if(_leftIsRounded)
		{
			leftVertices[++verticeIndex] = new Vector3(0, _spriteHeight/2, 0);
			rightVertices[verticeIndex] = leftVertices[verticeIndex];
		}
		else
		{
			rightVertices[++verticeIndex] = new Vector3(0, _spriteHeight/2, 0);
		}

		int zeroVetice = verticeIndex;

		Vector3 axisPos = rightVertices[verticeIndex];

		if(_leftIsRounded)
		{
			leftVertices[++verticeIndex] = new Vector3(0, _spriteHeight, 0);
			rightVertices[verticeIndex] = leftVertices[verticeIndex];
		}
		else
		{
			rightVertices[++verticeIndex] = new Vector3(0, _spriteHeight, 0);
		}

		int highestVeticeIndex = verticeIndex;
		int prevVerticeIndex = highestVeticeIndex;

		//circle part
		float initOffset = Mathf.PI/2;
		float angularAdv = Mathf.PI/-_numRoundedCornerSections;
		for(int i = 0; i < _numRoundedCornerSections; i++)
		{
			float x = Mathf.Cos(initOffset + angularAdv * (i + 1)) * _cornerRadius;
			float y = Mathf.Sin(initOffset + angularAdv * (i + 1)) * _cornerRadius;

			if(_leftIsRounded)
			{
				leftVertices[++verticeIndex] = new Vector3(-x, y, 0) + axisPos;
				rightVertices[verticeIndex] = new Vector3(x, y, 0) + axisPos;
			}
			else
			{
				rightVertices[++verticeIndex] = new Vector3(x, y, 0) + axisPos;
			}

			//triangle from point vertice, zero vertice, previous vertice
			sidesTriangles[++triangleIndex] = verticeIndex;
			sidesTriangles[++triangleIndex] = zeroVetice;
			sidesTriangles[++triangleIndex] = prevVerticeIndex;

			prevVerticeIndex = verticeIndex;
		}

		if(_leftIsRounded)
		{
			_leftMesh.vertices = leftVertices;
			_leftMesh.triangles = sidesTriangles;
		}

		_rightMesh.vertices = rightVertices;
		_rightMesh.triangles = sidesTriangles;
	}

	private void OnDestroy()
	{
		if(_materials != null)
		{
			for (int i = 0; i < _materials.Length; ++i)
			{
				if(_materials[i] != null)
				{
					Destroy(_materials[i]);
					_materials[i] = null;
				}
			}

			_materials = null;
		}

		if (_defaultMat != null)
		{
			Destroy(_defaultMat);
			_defaultMat = null;
		}

		if (_mesh != null)
		{
			Destroy(_mesh);
			_mesh = null;
		}

		if (_leftMesh != null)
		{
			Destroy(_leftMesh);
			_leftMesh = null;
		}

		if (_rightMesh != null)
		{
			Destroy(_rightMesh);
			_rightMesh = null;
		}
	}

	/// <summary>
	/// Pushes t into the _CurrentTime shader property of every bar material; _materials must
	/// already be filled.
	/// </summary>
	public void SetBarAnimation(float t)
	{
		for (int i = 0; i < _materials.Length; i++)
		{
			_materials[i].SetFloat("_CurrentTime", t);
		}
	}
}
