using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Wild multipliers: on a spin it applies to, one multiplier is drawn (with the secure random
/// generator, as it changes the payout) from the option set named by the caller's key, and every
/// in-a-row win that uses a wild is multiplied by it. The keys are the free spin counts that name
/// FreeSpinsWithMultipliers' options (25 spins: x2 x3 x5 ... 10 spins: x10 x15 x30); a theme can
/// set its own options.
/// </summary>
public class WildsMultiplier : CustomMechanics
{
	[Serializable]
	public class Option
	{
		public int _key;
		public int[] _multipliers;
	}

	/// <summary>
	/// A wild on the board of the last spin and the multiplier it gave.
	/// </summary>
	public class Wild
	{
		public int _reel;
		public int _row;
		public int _multiplier;
	}

	[JsonSerialize]
	public Option[] _options =
	{
		new Option { _key = 25, _multipliers = new[] { 2, 3, 5 } },
		new Option { _key = 20, _multipliers = new[] { 3, 5, 8 } },
		new Option { _key = 15, _multipliers = new[] { 5, 8, 10 } },
		new Option { _key = 13, _multipliers = new[] { 8, 10, 15 } },
		new Option { _key = 10, _multipliers = new[] { 10, 15, 30 } }
	};

	public bool _triggered { get; private set; }
	public List<Wild> _wilds = new List<Wild>();

	protected override void Init()
	{
		_model.OnSpinReels += OnSpinReels;
	}

	public override void Unload()
	{
		_model.OnSpinReels -= OnSpinReels;
	}

	private void OnSpinReels()
	{
		_triggered = false;
		_wilds.Clear();
	}

	public void ApplyMultiplier(List<PaylineResult> results, int key)
	{
		Option option = Array.Find(_options, o => o._key == key);
		if (option == null || option._multipliers == null || option._multipliers.Length == 0)
		{
			return;
		}
		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
		int multiplier = 0;
		foreach (PaylineResult result in results)
		{
			if (result._match != PaylineResultMatchType.InARow || result._symbolPositions == null)
			{
				continue;
			}
			bool usesWild = false;
			// the win is the cells on its first _count reels (a payline's run, or a ways run)
			for (int i = 0; i < result._symbolPositions.Length; i++)
			{
				int reel = result._reelPositions[i];
				int row = result._symbolPositions[i];
				if (reel >= result._count || board[reel, row]._symbolValue != SymbolValue.Hi_Wild)
				{
					continue;
				}
				usesWild = true;
				if (multiplier == 0)
				{
					multiplier = option._multipliers[_brain._secureRnd.Range(0, option._multipliers.Length)];
				}
				if (!_wilds.Exists(w => w._reel == reel && w._row == row))
				{
					_wilds.Add(new Wild { _reel = reel, _row = row, _multiplier = multiplier });
				}
			}
			if (usesWild)
			{
				result._wildsMultiplier = multiplier;
				result._payOut *= multiplier;
				_triggered = true;
			}
		}
	}
}
