/*
 * Holds the promo ids for a request; the list is empty when created.
 */
using System.Collections.Generic;

public class PromoRequest
{
    public List<string> _promoIds = new List<string>();
}
