/*
 * Base for bottom-bar parts: caches RelativePosition, SizedObject, transform and game object, and
 * runs in edit mode too; ForceInit re-caches them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LobbyBottomBarComponent : MonoBehaviour {

	[HideInInspector]
	public RelativePosition _rp;
	[HideInInspector]
	public SizedObject _so;
	[HideInInspector]
	public Transform _t;
	[HideInInspector]
	public GameObject _go;

	protected virtual void Awake() {
		ForceInit();
	}

	public virtual void ForceInit() {
		_rp = GetComponent<RelativePosition>();
		_so = GetComponent<SizedObject>();
		_t = transform;
		_go = gameObject;
	}

}
