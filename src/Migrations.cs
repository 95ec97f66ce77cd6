/*
 * Upgrades older PersistedData in place: numeric unlocked-machine entries become legacy theme
 * names, and a set last-day-played date moves back one day.
 */
using UnityEngine;
using com.MitaNex.LunaNova.Json;
using System.Collections.Generic;

public static class Migrations 
{
	public static void UpdateLastPlayedAndUnlockedThemes(PersistedData data)
    {
        var mUnlockedThemes = new HashSet<string>();
        foreach (var theme in data.unlockedMachines)
        {
            int mIntegerValue = -1;
            // Only integers 0 to 11 survive, because the set is replaced: "3" becomes the name of
            // legacy value 3, and "x" is dropped.
            if (int.TryParse(theme, out mIntegerValue) && mIntegerValue >= 0 && mIntegerValue < 12)
            {
                var mStringValue = ((SlotMachineThemeTypeLegacy)mIntegerValue).ToString();
                mUnlockedThemes.Add(mStringValue);
            }
        }
        data.unlockedMachines = mUnlockedThemes; 
    }

    public static void UpdateLastDayPlayed(PersistedData data)
    {
        if (HelperMethods.IsSet(data.lastDayPlayed))
        {
            data.lastDayPlayed = data.lastDayPlayed.AddDays(-1);
        }
    }
}
