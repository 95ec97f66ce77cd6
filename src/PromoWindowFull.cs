/// <summary>
/// Declares no members of its own beyond what FullScreenWindow provides.
/// </summary>
public class PromoWindowFull : FullScreenWindow {

}
