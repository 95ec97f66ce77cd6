/// <summary>
/// One win found by the spin resolver. _payOut is in multiples of the total bet (SlotMachineModel
/// adds _payOut * bet); _symbolPositions are rows and _reelPositions reels (on an in-a-row result
/// one reel per payline cell, reel j for cell j, unless its caller sets its own, as the ways count
/// does). Public fields, so the result can be serialized.
/// </summary>
public class PaylineResult
{
	public PaylineResultMatchType _match;
	public int _count;
	public SymbolValue _symbol;
	public float _payOut;
	public int _paylineId = -1;
	public int[] _symbolPositions;
	public int[] _reelPositions;
	public bool _showPayline;
	public int _wildsCount;
	public int _wildsMultiplier = 1;

	private float _betDivisor = 1f;

	/// <summary>
	/// No match (None): the resolvers return this when a line pays nothing.
	/// </summary>
	public PaylineResult()
	{
	}

	/// <summary>
	/// An in-a-row result is valued from the payout table: the left-detected entry of the symbol
	/// (or of the group when isGroup), the value for count matches, times the number of ways
	/// (minLines, 1 on paylines), normalized to the total bet. One that pays nothing becomes no
	/// match. Scatter results pay 0 here (they give features; HandleScatter sets its own payout).
	/// startIndex is where the run starts on the line; maxLines the ways made by wilds alone.
	/// </summary>
	public PaylineResult(SlotMachineModel model, PaylineResultMatchType match, int count, bool isGroup, SymbolValue symbol, string groupName, int startIndex, int minLines, int maxLines)
	{
		_match = match;
		_count = count;
		_symbol = symbol;
		_betDivisor = GetBetDivisor(model);

		if (match != PaylineResultMatchType.InARow)
		{
			return;
		}
		_reelPositions = new int[model._numReels];
		for (int i = 0; i < _reelPositions.Length; i++)
		{
			_reelPositions[i] = i;
		}
		PayoutTable table = model._spinResolver._payoutTable;
		PayoutTable.Entry entry = isGroup ? table.GetPayoutForGroup(groupName) : table.GetPayoutWithDetectionMode(symbol, PayoutTable.DetectionMode.OnLeft);
		float pay = 0f;
		if (entry != null && count >= 1 && count <= entry._payouts.Length)
		{
			pay = entry._payouts[count - 1];
		}
		_payOut = NormalizePayout(pay * minLines);
		if (_payOut <= 0f)
		{
			_match = PaylineResultMatchType.None;
		}
	}

	/// <summary>
	/// Turns a payout table value (per line, or per way for the base bet) into a multiple of the
	/// total bet: divided by the number of paylines, or by the ways base bet (30 for 3 rows, 40
	/// for Config4x5, as the paytable tells the player).
	/// </summary>
	public float NormalizePayout(float payout)
	{
		return payout / _betDivisor;
	}

	private static float GetBetDivisor(SlotMachineModel model)
	{
		if (model._themeConfig != null && model._themeConfig._use1024Paylines)
		{
			return model._reelConfigId == SlotReelModel.ReelConfigId.Config4x5 ? 40f : 30f;
		}
		float lines = model._spinResolver._numPayLines;
		return lines > 0f ? lines : 1f;
	}
}
