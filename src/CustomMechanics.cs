/*
 * Base for model-side mechanics. Init(Brain) stores the brain before calling the overridable Init,
 * and _model reads through that brain, so _model is usable only after Init(Brain) has run.
 */
using JsonFx.Json;

[JsonSerializationMode(JsonSerializationModes.Manual)]
public class CustomMechanics : FCMonoBehaviour {

    [JsonSerialize]
    public int executionOrder = 0;

    protected Brain _brain { get; private set; }
    protected SlotMachineModel _model {
        get {
            return _brain._slotMachineModel;
        }
    }

    public void Init(Brain brain) {
        _brain = brain;
        Init();
    }

    protected virtual void Init() {
    }

    public virtual void LateInit() {
    }

    public virtual void Unload() {
    }
}
