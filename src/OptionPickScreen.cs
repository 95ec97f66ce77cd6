using System;
using UnityEngine;

/// <summary>
/// A screen where the player picks one of its option buttons. Running from Show until a button is
/// tapped, which is reported through OnOptionSelect.
/// </summary>
public class OptionPickScreen : MonoBehaviour
{
	public event Action<OptionPickScreenButton> OnOptionSelect;

	public bool _isRunning { get; private set; }

	public void Show()
	{
		gameObject.SetActive(true);
		_isRunning = true;
		foreach (OptionPickScreenButton option in GetComponentsInChildren<OptionPickScreenButton>(true))
		{
			tk2dButton button = option.GetComponent<tk2dButton>();
			if (button != null)
			{
				OptionPickScreenButton picked = option;
				button.ButtonUpEvent += source => Pick(picked);
			}
		}
	}

	public void Hide()
	{
		_isRunning = false;
		gameObject.SetActive(false);
	}

	private void Pick(OptionPickScreenButton option)
	{
		if (!_isRunning)
		{
			return;
		}
		if (OnOptionSelect != null)
		{
			OnOptionSelect(option);
		}
		_isRunning = false;
	}
}
