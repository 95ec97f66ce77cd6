using System;

/// <summary>
/// A theme's remapping of a forced win: when _fromWin is asked for, _toWin is forced instead
/// (None: nothing is forced).
/// </summary>
[Serializable]
public class ForcedWinOverride
{
	public ForcedWinType _fromWin;
	public ForcedWinType _toWin;
}
