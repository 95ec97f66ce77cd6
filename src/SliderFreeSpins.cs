using UnityEngine;

/// <summary>
/// The slider telling about free spins; the slot machine and UI hide it when free spins or the
/// machine end.
/// </summary>
public class SliderFreeSpins : MonoBehaviour
{
	public static SliderFreeSpins instance;

	public GameObject _go;

	private void Awake()
	{
		instance = this;
		_go = gameObject;
	}

	public void Hide()
	{
		_go.SetActive(false);
	}
}
