using UnityEngine;

/// <summary>
/// One pooled coin, star or tournament symbol that the spew manager flies from a start point to a
/// balance: _topT is moved along the path and _middleT is turned to face the target.
/// </summary>
public class TreasureCoin : MonoBehaviour
{
	public enum Type
	{
		Coin,
		Star,
		Tournament
	}

	public Transform _topT;
	public Transform _middleT;
	/// <summary>
	/// A coin flying inside the jackpot effect is drawn this much larger.
	/// </summary>
	public float _jackpotScale = 1.5f;

	public void StartMoving(bool inJackpot)
	{
		_topT.localScale = inJackpot ? Vector3.one * _jackpotScale : Vector3.one;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
