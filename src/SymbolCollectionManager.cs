using UnityEngine;

/// <summary>
/// The slot machine's symbol collection component: holds the star (xp) symbol set up in the
/// scene and the SymbolCollectionManagerModel, which it creates on first use (SlotMachine.Awake
/// reaches for it while building its model) and starts with the component.
/// </summary>
public class SymbolCollectionManager : MonoBehaviour
{
	public Symbol _starSymbol;

	private SymbolCollectionManagerModel __model;

	public SymbolCollectionManagerModel _model
	{
		get
		{
			if (__model == null)
			{
				__model = new SymbolCollectionManagerModel(this, Brain.instance, SlotMachine.instance);
			}
			return __model;
		}
	}

	private void Start()
	{
		_model.Start();
	}
}
