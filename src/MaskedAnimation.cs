/*
 * Applies one mask id to every listed mask, given directly or looked up for a reel; with no mask
 * array nothing happens.
 */
using UnityEngine;

public class MaskedAnimation : MonoBehaviour {
  public FCSymbolMask[] _masks;

  public void SetMaskIdToReel(int _reelId) {    
    int maskId = FCSymbolMask.GetMaskIdForReel(_reelId);
    SetMaskId(maskId);
  }

  public void SetMaskId(int uniqueMaskId) {

    if (_masks == null) {
      return;
    }

    foreach(FCSymbolMask mask in _masks) {
      mask.SetUniqueId(uniqueMaskId);
    }
  }
}
