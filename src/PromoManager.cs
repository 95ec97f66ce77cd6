/*
 * Plain data holders for promo state. PromoTimer keeps one promo's proxy guid, start times,
 * started flag and season data. UserPromo groups timers into inactive, active and viewed lists,
 * plus the promo to force-show.
 */
using HTTP;
using UnityEngine;
using CalroNo;
using System;
using System.Collections.Generic;

public class PromoTimer
{
    public string _promoProxyGuid;
    public long _startTime = -1;
    public long _inactiveStartTime = -1;
    public bool _started;
    public int _seasonCount = -1;
    public string _seasonName;

    public PromoTimer() { }
    public PromoTimer(string promoProxyGuid, bool started)
    {
        _promoProxyGuid = promoProxyGuid;
        _started = started;
    }
}

public class UserPromo
{
    public bool _modified;
    public List<PromoTimer> _inactivePromos = new List<PromoTimer>();
    public List<PromoTimer> _activePromos = new List<PromoTimer>();
    public List<PromoTimer> _viewedPromos = new List<PromoTimer>();
    public string _promoToForceShow = String.Empty;
}
