using UnityEngine;

/// <summary>
/// The cells of one payline result on the current reels: the result, and the world position of
/// each of its symbols (the path a payline particle follows).
/// </summary>
public class PaylineSymbolPositions
{
	public PaylineResult _paylineResult;
	public Vector3[] _positions;

	/// <summary>
	/// A plain line given by its row on each reel, from the first reel on.
	/// </summary>
	public PaylineSymbolPositions(int[] rows) : this(new PaylineResult { _match = PaylineResultMatchType.InARow, _count = rows.Length, _symbolPositions = rows })
	{
	}

	public PaylineSymbolPositions(PaylineResult result)
	{
		_paylineResult = result;
		int count = result._symbolPositions == null ? 0 : result._symbolPositions.Length;
		_positions = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			_positions[i] = GetSymbolForIdx(i)._t.position;
		}
	}

	/// <summary>
	/// The reel symbol of the result's i-th cell: reel _reelPositions[i] (or i on a plain line), row
	/// _symbolPositions[i]. Rows are 0-based on the board, the reel's view has one hidden row
	/// above, hence the + 1.
	/// </summary>
	public SlotReelSymbol GetSymbolForIdx(int i)
	{
		int reel = _paylineResult._reelPositions != null ? _paylineResult._reelPositions[i] : i;
		return SlotMachine.instance.GetSymbolForPosition(reel, _paylineResult._symbolPositions[i] + 1);
	}
}
