/*
 * Spawns each configured prefab when this object wakes and parents it under this object or the
 * slot machine's reels holder. Each instance is placed at its parent's local origin. All spawned
 * instances are destroyed when this object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomObjects : MonoBehaviour {

    public enum TargetParent {
        Default = 0,
        ReelsHolder = 1
    }

    [System.Serializable]
    public class ObjectEntry {
        public Transform prefab;
        public TargetParent parent;
    }

    public ObjectEntry[] _objects;

    private SlotMachine _slotMachine;
    private List<Transform> _instances = new List<Transform>();

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        foreach(ObjectEntry e in _objects) {
            // Entries without a prefab are skipped.
            if(e.prefab != null) {
                Transform newInstance = Instantiate(e.prefab);
                Transform parentTransform = null;
                // A parent value outside the two cases leaves parentTransform null, so the
                // instance stays at the scene root.
                switch(e.parent) {
                    case TargetParent.Default:
                        parentTransform = transform;
                        break;
                    case TargetParent.ReelsHolder:
                        parentTransform = _slotMachine._reelsHolder;
                        break;
                }
                // The position is reset after parenting so the instance sits exactly on its new
                // parent.
                newInstance.parent = parentTransform;
                newInstance.localPosition = Vector3.zero;
                _instances.Add(newInstance);
            }
        }
    }

    private void OnDestroy() {
        foreach(Transform obj in _instances) {
            // The check skips instances that were already destroyed some other way, for example
            // along with their parent.
            if(obj != null) {
                Destroy(obj.gameObject);
            }
        }
        _instances.Clear();
    }
}
