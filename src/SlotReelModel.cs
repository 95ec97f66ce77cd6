 
/// <summary>
/// Holds one reel's size: its visible symbol count and a total that SlotMachineModel sets to the
/// visible count plus one extra symbol above and one below, so 4 visible gives NUM_MAX_SYMBOLS of
/// 6. The constructor reads the machine and its symbol collection manager from the brain, so the
/// brain's slot machine model must already be assigned.
/// </summary>
public class SlotReelModel {
    public const int NUM_MAX_SYMBOLS_VISIBLE = 4; // 3+1(top and bottom). Do not change, artist contents are based on this number!
    public const int EXTRA_SYMBOLS_TOP = 1;
    public const int EXTRA_SYMBOLS_BOT = 1;
    public const int NUM_MAX_SYMBOLS = NUM_MAX_SYMBOLS_VISIBLE + EXTRA_SYMBOLS_TOP + EXTRA_SYMBOLS_BOT;
    public enum ReelConfigId { Config3x5, Config4x5, Config23432, Config3x3 }
 
    public int _numSymbolsVisible;
    public int _numSymbols;
    public int _reelId;
    private int _symbolsToPass;
    public SlotReelDistance _view;
    public SlotMachineModel _machine;
    public SymbolCollectionManagerModel _symbolCollectionModel;
 
	public int _numSymbolsAboveMiddleSymbol = 2;
	public int _middleSymbol = 2;

	public SlotReelModel(int reelId, Brain brain) {
        _reelId = reelId;
        _machine = brain._slotMachineModel;
        _symbolCollectionModel = _machine._symbolCollectionManagerModel;
    }

    public int symbolsToPass {
        get { return _symbolsToPass; }
        set { _symbolsToPass = value; }
    }

}
