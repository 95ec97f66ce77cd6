/*
 * Alternates a text box between two messages, each shown for its own duration, and sets the text
 * only when time crosses a boundary.
 */
using UnityEngine;

public class TextMessageRotator : MonoBehaviour {
  public string _message1;
  public float _message1Time = 3f;
  public string _message2;
  public float _message2Time = 3f;

  private float _currentTime;
  private TextBoxProxy _text;
  
  public void StartRotation(string m1, float t1, string m2, float t2) {
    _currentTime = 0f;
    _message1 = m1;
    _message1Time = t1;
    _message2 = m2;
    _message2Time = t2;
  }

	void Start () {
    _text = GetComponent<TextBoxProxy>();
  }
	
	void Update () {
    int before = TimeToMessage(_currentTime);
    _currentTime += Time.deltaTime;

    // Wraps to zero after both durations: with 3 and 3, a time of 6.01 resets to 0, which maps
    // back to the first message.
    if (_currentTime > _message1Time + _message2Time) {
      _currentTime = 0;
    }

    int after= TimeToMessage(_currentTime);

    if (before != after && _text != null) {
      _text.text = (after == 0 ? _message1 : _message2);
    }
	}

  private int TimeToMessage(float t) {
    if (t > 0 && t < _message1Time) { return 0; }
    if (t >= _message1Time && t < (_message1Time + _message2Time)) { return 1; }
    return 0;
  }
}
