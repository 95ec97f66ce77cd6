/*
 * Declares an empty model class whose constructor sets no state.
 */
using System.Xml.Serialization;
using FeatherSdk;

public class BonusGameModel
{
	public BonusGameModel ()
	{
	}
}
