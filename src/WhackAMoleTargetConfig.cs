/*
 * Marks a target's resting pose and, through _endTransform, its shown pose. Editor gizmos draw
 * both as spheres sized by the x scale and join them with a line.
 */
using UnityEngine;

public class WhackAMoleTargetConfig : MonoBehaviour
{
	public Transform _endTransform;

	const float gizmoSize = 100.0f;

	void OnDrawGizmos ()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere (transform.position, transform.localScale.x * gizmoSize);
		
		Gizmos.color = Color.red;

		if (_endTransform != null)
		{
			Gizmos.DrawWireSphere (_endTransform.position, transform.localScale.x * gizmoSize);
			Gizmos.DrawLine (_endTransform.position, transform.position);
		}
	}
}
