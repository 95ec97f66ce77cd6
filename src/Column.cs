using System.Collections.Generic;

/// <summary>
/// One lobby column to lay out: its tiles top to bottom (one or two).
/// </summary>
public class Column
{
    public List<Tile> _tiles = new List<Tile>();

    public Column(Tile top, Tile bottom)
    {
        if (top != null)
            _tiles.Add(top);
        if (bottom != null)
            _tiles.Add(bottom);
    }
}
