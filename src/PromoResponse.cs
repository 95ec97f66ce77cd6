/// <summary>
/// A promo as the promo server describes it; handed to billing and recorded with spins that ran
/// under a bonus-experience promo.
/// </summary>
public class PromoResponse
{
}
