using System;
using System.Collections.Generic;
using FC;
 
public class PayoutTable {
    public enum DetectionMode { OnLeft = 0, OnAny }
    /// <summary>
    /// The thing a payout entry matches: either one symbol or a named symbol group, chosen by
    /// _type.
    /// </summary>
    public class Source {
        public enum Type { SymbolValue, SymbolsGroup };
        public Type _type;
        public SymbolValue _symbol;
        public string _groupName;
        public Source(SymbolValue sv) {
            _symbol = sv;
            _type = Type.SymbolValue;
        }
        public Source(string gr) {
            _groupName = gr;
            _type = Type.SymbolsGroup;
        }
    }
    public class Entry {
        public Source _source;
        /// <summary>
        /// This holds a payout value for each match length.
        /// </summary>
        public float[] _payouts;
        public DetectionMode _detectionMode = DetectionMode.OnLeft;
    }
    public List<Entry> _payOuts = new List<Entry>();

    /// <summary>
    /// Returns the payout which matches the specified symbol value
    /// </summary>
    /// <param name="sv">
    /// A <see cref="SymbolValue"/>
    /// </param>
    /// <returns>
    /// A <see cref="PayoutTable.Entry"/>
    /// </returns>
    public Entry GetPayout(SymbolValue sv) {
        // Returns the first symbol entry for sv whatever its detection mode, or null. Group
        // entries are never returned.
        return _payOuts.Find((a) => {
            return a._source._type == Source.Type.SymbolValue && a._source._symbol == sv;
        });
    }
    /// <summary>
	/// Returns the payout which matches the specified symbol value and detection mode
    /// </summary>
    /// <param name="sv">
    /// A <see cref="SymbolValue"/>
    /// </param>
	/// <param name="mode">
	/// A <see cref="DetectionMode"/>
	/// </param>
    /// <returns>
    /// A <see cref="PayoutTable.Entry"/>
    /// </returns>
	public Entry GetPayoutWithDetectionMode(SymbolValue sv, DetectionMode mode) {
		// Like GetPayout, but the detection mode must also match. Returns null when no entry
		// matches.
		return _payOuts.Find((a) => {
			return a._source._type == Source.Type.SymbolValue && a._source._symbol == sv && a._detectionMode == mode;
		});
	}
 
    /// <summary>
    /// Checks if the payout table contains a specific symbol value
    /// </summary>
    /// <param name="sv">
    /// A <see cref="SymbolValue"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
    public bool ContainsPayout(SymbolValue sv) {
        return GetPayout(sv) != null;
    }

    /// <summary>
    /// Returns the payout which matches the specified group name
    /// </summary>
    /// <param name="groupName">
    /// A <see cref="System.String"/>
    /// </param>
    /// <returns>
    /// A <see cref="PayoutTable.Entry"/>
    /// </returns>
    public Entry GetPayoutForGroup(string groupName) {
        return _payOuts.Find((a) => {
            return a._source._type == Source.Type.SymbolsGroup && a._source._groupName == groupName;
        });
    }

    /// <summary>
    /// Checks if the payout table contains a specific group
    /// </summary>
    /// <param name="groupName">
    /// A <see cref="System.String"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
    public bool ContainsPayoutForGroup(string groupName) {
        return GetPayoutForGroup(groupName) != null;
    }
}
