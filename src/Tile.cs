/// <summary>
/// One lobby tile to lay out: the theme it opens, and whether it is the promo tile and whether it
/// is tall (a tall tile fills a whole column).
/// </summary>
public class Tile
{
    public bool locked;
    public string theme;
    public bool promo;
    public bool tall;

    public Tile(bool locked, string theme, bool promo, bool tall)
    {
        this.locked = locked;
        this.theme = theme;
        this.promo = promo;
        this.tall = tall;
    }
}
