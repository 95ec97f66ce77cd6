using UnityEngine;

public class test_frenzy_bar : MonoBehaviour 
{
	public FrenzyBar _frenzyBar;

	float _percent = 0;

	void Update () 
	{
		if (Input.GetKeyDown("i"))
		{
			_percent = 0f;
			_frenzyBar.AnimateToPercent(_percent);
		}
		
		if (Input.GetKeyDown("o"))
		{
			// Repeated presses can push the value past 1; AnimateToPercent clamps it.
			_percent += 0.1f;
			_frenzyBar.AnimateToPercent(_percent);
		}
		
		if (Input.GetKeyDown("p"))
		{
			_frenzyBar.ResetAnimation();
			_percent = 1f;
			_frenzyBar.AnimateToPercent(_percent);
		}
		
		if (Input.GetKeyDown("u"))
		{
			_frenzyBar.AnimateToCenter();
		}
	}
}
