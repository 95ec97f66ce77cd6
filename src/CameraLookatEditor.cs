/*
 * Keeps this object's transform aimed at a target, in edit mode as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraLookatEditor : MonoBehaviour 
{
	
	public Transform _camera;
	public Transform _objectToLookAt;
	
	void OnEnable()
	{
		_camera = this.gameObject.transform;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(_objectToLookAt != null)
		{
			_camera.LookAt(_objectToLookAt);
			// Yaw is forced to zero after LookAt, so only the tilt toward the target is kept.
			_camera.rotation = Quaternion.Euler(_camera.localEulerAngles.x,0f,_camera.localEulerAngles.z);
		}
	}
}
