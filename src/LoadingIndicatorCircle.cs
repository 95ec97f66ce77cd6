/*
 * Loading spinner. Awake clones _numTicks tick prefabs evenly around a circle of _radius. Each
 * frame, Update advances a shared phase and colors every tick by its offset position on
 * _animCurve, blending _color1 toward _color2.
 */
using UnityEngine;

public class LoadingIndicatorCircle : MonoBehaviour {
	public GameObject _tickPrefab;
	public RageSpline[] _ticks;
	public int _numTicks;
	public float _radius;
	public Color _color1, _color2;
	public float _speed;
	public AnimationCurve _animCurve;
	float _animPos = 0;
	
	void Awake ()
	{
		_ticks = new RageSpline[_numTicks];
		
		// For example, 12 ticks are 30 degrees apart.
		float angle = 360f / _numTicks;
		for (int i = 0; i < _numTicks; i++)
		{
			GameObject go = (GameObject) GameObject.Instantiate(_tickPrefab);
			RageSpline tick = go.GetComponentInChildren<RageSpline>();
			_ticks[i] = tick;
			_ticks[i].SetFillColor1(_color1);
			HelperMethods.ChangeLayer(go.gameObject, gameObject.layer, false);
			
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.Euler(0, 0, angle*i);
			// Translating in local space after the rotation pushes each tick outward along its own
			// angle.
			go.transform.Translate(_radius, 0, 0, Space.Self);
		}
	}
	
	void Update ()
	{
		_animPos += Time.deltaTime * _speed;
		
		var step = 1f/_numTicks;
		
		for (var i = 0; i < _numTicks; i++)
		{
			// Each tick samples the curve 1/_numTicks further along, so the color pattern moves
			// around the circle.
			_ticks[i].SetFillColor1(Color.Lerp(_color1, _color2, _animCurve.Evaluate(_animPos + step * i)));
			_ticks[i].RefreshMesh(false, false, false);
			_ticks[i].SetMeshHideFlags(HideFlags.DontSave);
		}
	}
}
