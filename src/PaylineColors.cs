/*
 * Holds payline color palettes for the inspector and exposes the most recently awakened instance
 * through the static field.
 */
using UnityEngine;

public class PaylineColors : MonoBehaviour
{
	private const float GOLDEN_RATIO = 0.618034f;

	public int _numColors = 30;

	public Color[] _colors;

	public Color[] _colors8;

	public bool _generateColors;

	public static PaylineColors instance;

	private void Awake()
	{
		instance = this;
	}
}
