/*
 * A string-to-string dictionary with typed reads of bool, int and enum values, plus generic Add
 * and Set that store value.ToString(). Get methods throw on a missing key or bad text. TryGet
 * methods return false and leave a default. GetOrDefault methods fall back to the given value when
 * TryGet fails.
 */
using System;
using System.Collections.Generic;

public class GenericKeyValueCollection : Dictionary<string, string> {
    public bool GetBool(string key) {
        // Throws KeyNotFoundException for a missing key and FormatException for text other than
        // true or false.
        return bool.Parse(this[key]);
    }

    public bool GetBoolOrDefault(string key, bool defaultValue) {
        // The starting value of tmp is overwritten by the out parameter, so the explicit fallback
        // return is what supplies the default.
        var tmp = defaultValue;
        if (TryGetBool(key, out tmp)) return tmp;
        return defaultValue;
    }
    
    public bool TryGetBool(string key, out bool value) {
        value = false;
        string tmp;
        if (!TryGetValue(key, out tmp)) return false;
        return bool.TryParse(tmp, out value);
    }

    public int GetInt(string key) {
        // int.Parse also throws OverflowException for numbers outside the int range.
        return int.Parse(this[key]);
    }
    
    public int GetIntOrDefault(string key, int defaultValue) {
        var tmp = defaultValue;
        if (TryGetInt(key, out tmp)) return tmp;
        return defaultValue;
    }
    
    public bool TryGetInt(string key, out int value) {
        value = 0;
        string tmp;
        if (!TryGetValue(key, out tmp)) return false;
        return int.TryParse(tmp, out value);
    }

    public TEnum GetEnum<TEnum>(string key) where TEnum : struct, IConvertible {
        Type enumType = typeof (TEnum);
        if (!enumType.IsEnum) {
            throw new ArgumentException("TEnum must be an enumerated type");
        }

        // Enum.Parse accepts names or numeric text. Numeric text parses even when no member has
        // that value, for example "7" for an enum whose largest member is 2.
        return (TEnum) Enum.Parse(enumType, this[key]);
    }
    
    public TEnum GetEnumOrDefault<TEnum>(string key, TEnum defaultValue) where TEnum : struct, IConvertible {
        var tmp = defaultValue;
        if (TryGetEnum(key, out tmp)) return tmp;
        return defaultValue;
    }
    
    /// <summary>
    /// Unlike GetEnum, a non-enum type argument gives false instead of an exception.
    /// </summary>
    public bool TryGetEnum<TEnum>(string key, out TEnum value) where TEnum : struct, IConvertible {

        value = default(TEnum);
        Type enumType = typeof (TEnum);
        
        if (!enumType.IsEnum) {
            return false;
        }

        string tmp;
        if (!TryGetValue(key, out tmp)) return false;
        try {
            value = (TEnum) Enum.Parse(enumType, tmp);
        } catch (ArgumentException) {
            return false;
        } catch (OverflowException) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// base.Add throws on a duplicate key, while Set overwrites. A null reference value throws on
    /// ToString in both.
    /// </summary>
    public void Add<TValue>(string key, TValue value) {
        base.Add(key, value.ToString());
    }

    public void Set<TValue>(string key, TValue value) {
        this[key] = value.ToString();
    }
}
