/*
 * Routes string events from an animation event listener: the completion event name fires
 * OnComplete, and a "Destroy" event removes the object when destruction is enabled.
 */
using UnityEngine;

public class GenericAnimation : MonoBehaviour {
  public System.Action<string> OnComplete;
  public AnimationEventsListener _eventListener;
  public Animator _animator;
  public string _completedEventName = "Completed";
  public bool _destroyOnCompletion = true;

  /// <summary>
  /// Subscribes in Awake, so the listener must already be assigned by then.
  /// </summary>
  void Awake() {
    if (_eventListener != null) {
      _eventListener.OnEventReceived += HandleEvent;
    }
  }

  public void Stop() {
    if (_animator != null) {
      _animator.enabled = false;
    }
  }

  public void HandleEvent(string s) {
    if (s == _completedEventName) {
      if (OnComplete != null) OnComplete(s);
    }
    else if (s == "Destroy" && _destroyOnCompletion) {
      GameObject.Destroy(gameObject);
    }
  }
}
