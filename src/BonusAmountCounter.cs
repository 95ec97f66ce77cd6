/*
 * Counts a TextMeshPro label up to a target after a delay, with thousands separators; a
 * non-positive target blanks the label instead.
 */
using UnityEngine;
using TMPro;

public class BonusAmountCounter : MonoBehaviour {

	bool _startCounting;
	float _maxAmt;
	float _currentAmt;
	float _delay;
	float _delayTimer;
	float _countTimer;
	float _finishCountTimer = 3;

	void Update () {
		if(_startCounting)
		{
			if(_delayTimer >= _delay)
			{
				if(_currentAmt < _maxAmt)
				{
					// Lerping from the current amount slows the count near the end; the factor
					// reaches 1 after three seconds, landing on the target.
					_currentAmt = Mathf.Lerp(_currentAmt, _maxAmt, _countTimer / _finishCountTimer);
					_countTimer += Time.deltaTime;

					if(_currentAmt >= _maxAmt)
					{
						_currentAmt = _maxAmt;
					}

					this.GetComponent<TextMeshProUGUI>().text = _currentAmt.ToString("N0");
				}
			}
			else
			{
				_delayTimer += Time.deltaTime;
			}
		}
	}

	public void StartCounting(float maxAmt, float delay)
	{
		if(maxAmt > 0)
		{
			_maxAmt = maxAmt;
			_delay = delay + 0.2f;
			_startCounting = true;
		}
		else
		{
			this.GetComponent<TextMeshProUGUI>().text = string.Empty;
		}
	}
}
