/*
 * Holds the ball and target prefabs that WhackAMoleGame reads after instantiating it.
 */
using UnityEngine;


public class WhackAMoleSetup : MonoBehaviour
{
	public GameObject _ballPrefab;
	
	public GameObject _targetPrefab;	
}
