/*
 * Reads, writes and deletes registry values named by paths of the form HIVE\subkey, where the hive
 * may be a short or long name. Values travel as strings. Fits checks that a string suits the named
 * type, Write converts it to the matching registry kind, and Matches reads the stored value back
 * as text and compares it by type. The markers <delete> and <deletevalue> stand for an absent key
 * or an absent value. The calls that touch the registry catch exceptions and report false instead.
 */
using Microsoft.Win32;

namespace Bloatynosy;

/// <summary>
/// The only place that touches the registry.
/// </summary>
static class RegistryService
{
    public static bool DeletesKey(string value) => value.Equals("<delete>", StringComparison.OrdinalIgnoreCase);

    public static bool Deletes(string value) => DeletesKey(value) || value.Equals("<deletevalue>", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True if the string can be stored as the value type it names.
    /// </summary>
    public static bool Fits(string value, string type)
    {
        // DWORD takes decimal or 0x hex up to 4294967295, so "0x1FFFFFFFF" fails. QWORD takes any
        // unsigned 64-bit number. BINARY needs a non-empty, even count of hex digits after
        // separators are removed. Unknown types fail, so Write refuses them.
        return type.ToUpperInvariant() switch
        {
            "DWORD" => Number(value, out var number) && number <= uint.MaxValue,
            "QWORD" => Number(value, out _),
            "BINARY" => Hex(value),
            "STRING" or "EXPANDSTRING" => true,
            _ => false
        };
    }

    /// <summary>
    /// Both delete markers hold when the value is absent.
    /// </summary>
    public static bool Matches(string? current, string expected, string type)
    {
        // <delete> holds when the value is not there at all.
        if (Deletes(expected))
            return current is null;

        return current is not null && Same(current, expected, type);
    }

    public static bool Matches(Entry entry, string expected)
    {
        try
        {
            (var hive, var subKey) = Split(entry.Path);

            // A path with no backslash or an unknown hive cannot match.
            if (hive is null || subKey.Length == 0)
            {
                return false;
            }

            // Opened read-only. A missing key yields null, which then reads as a missing value.
            using var key = hive.OpenSubKey(subKey);

            // The key has to be gone, not merely empty.
            if (DeletesKey(expected))
                return key is null;

            // DoNotExpandEnvironmentNames keeps %NAME% text as stored, so expandable strings are
            // compared in their written form.
            var current = Text(key?.GetValue(Name(entry.ValueName), null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            return Matches(current, expected, entry.ValueType);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// DWORD and QWORD values come back signed, so they are cast to unsigned: a stored -1 reads as
    /// "4294967295". Bytes {0x01, 0xAB} read as "01AB".
    /// </summary>
    static string? Text(object? value) => value switch
    {
        null => null,
        int i => ((uint)i).ToString(System.Globalization.CultureInfo.InvariantCulture),
        long l => ((ulong)l).ToString(System.Globalization.CultureInfo.InvariantCulture),
        byte[] bytes => BitConverter.ToString(bytes).Replace("-", ""),
        _ => value.ToString()
    };

    /// <summary>
    /// Writes with the value type the tweak names for it. Passing the string straight
    /// through would store every value as text.
    /// </summary>
    public static bool Write(Entry entry, string value)
    {
        // Checked before any key is opened or created, so a badly shaped value creates nothing.
        if (!Fits(value, entry.ValueType))
            return false;

        try
        {
            (var hive, var subKey) = Split(entry.Path);

            if (hive is null || subKey.Length == 0)
            {
                return false;
            }

            // CreateSubKey creates any missing keys along the path.
            using var key = hive.CreateSubKey(subKey, writable: true);

            if (key is null)
            {
                return false;
            }

            var name = Name(entry.ValueName);

            switch (entry.ValueType.ToUpperInvariant())
            {
                case "DWORD":
                    if (!Number(value, out var dword))
                        return false;
                    // The number passed Fits, so it fits in 32 bits; 4294967295 goes in as -1,
                    // which is the same 32 bits.
                    key.SetValue(name, unchecked((int)(uint)dword), RegistryValueKind.DWord);
                    break;
                case "QWORD":
                    if (!Number(value, out var qword))
                        return false;
                    key.SetValue(name, unchecked((long)qword), RegistryValueKind.QWord);
                    break;
                case "EXPANDSTRING":
                    key.SetValue(name, value, RegistryValueKind.ExpandString);
                    break;
                case "BINARY":
                    // Bytes accepts the comma- or space-separated form, so "01,ab" stores {0x01,
                    // 0xAB}.
                    key.SetValue(name, Bytes(value), RegistryValueKind.Binary);
                    break;
                // Covers STRING; Fits has already refused every other unknown type.
                default:
                    key.SetValue(name, value, RegistryValueKind.String);
                    break;
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Succeeds when the key is absent, since the value is then already gone.</summary>
    public static bool DeleteValue(Entry entry)
    {
        try
        {
            (var hive, var subKey) = Split(entry.Path);

            if (hive is null || subKey.Length == 0)
            {
                return false;
            }

            using var key = hive.OpenSubKey(subKey, writable: true);
            // A missing key leaves key null and a missing value is not an error, so both still
            // return true.
            key?.DeleteValue(Name(entry.ValueName), throwOnMissingValue: false);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Removes the key and everything under it.
    /// </summary>
    public static bool DeleteKey(Entry entry)
    {
        try
        {
            (var hive, var subKey) = Split(entry.Path);

            if (hive is null || subKey.Length == 0)
            {
                return false;
            }

            // Removes the key with all its subkeys, and a missing key is not an error.
            hive.DeleteSubKeyTree(subKey, throwOnMissingSubKey: false);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool Exists(string path)
    {
        try
        {
            (var hive, var subKey) = Split(path);
            // An unknown hive gives a null root and therefore false.
            using var key = hive?.OpenSubKey(subKey);
            return key is not null;
        }
        catch
        {
            return false;
        }
    }

    static (RegistryKey? Hive, string SubKey) Split(string path)
    {
        var slash = path.IndexOf('\\');
        // A path with no backslash or a leading backslash gives no hive. "HKLM\Software\X" splits
        // into LocalMachine and "Software\X".
        return slash <= 0 ? (null, "") : (Root(path[..slash]), path[(slash + 1)..]);
    }

    static RegistryKey? Root(string hive) => hive.ToUpperInvariant() switch
    {
        "HKCU" or "HKEY_CURRENT_USER" => Registry.CurrentUser,
        "HKLM" or "HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
        "HKCR" or "HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
        "HKU" or "HKEY_USERS" => Registry.Users,
        "HKCC" or "HKEY_CURRENT_CONFIG" => Registry.CurrentConfig,
        _ => null
    };

    /// <summary>
    /// "(Default)" maps to the empty name, which addresses the key's unnamed value.
    /// </summary>
    static string Name(string valueName) => valueName == "(Default)" ? "" : valueName;

    /// <summary>
    /// Equal as numbers, not as strings, because 16 and 0x10 are the same thing.
    /// </summary>
    static bool Same(string current, string expected, string type)
    {
        // Numbers are compared only when both sides parse, so "16" equals "0x10". Otherwise the
        // code falls through to the trimmed text comparison.
        if ((type.Equals("DWORD", StringComparison.OrdinalIgnoreCase) || type.Equals("QWORD", StringComparison.OrdinalIgnoreCase))
            && Number(current, out var a) && Number(expected, out var b))
        {
            return a == b;
        }

        // The bytes are what is stored. The comma format is only how they are written down.
        if (type.Equals("BINARY", StringComparison.OrdinalIgnoreCase))
        {
            // "01,AB" and "01ab" compare equal.
            return string.Equals(Pairs(current), Pairs(expected), StringComparison.OrdinalIgnoreCase);
        }

        return string.Equals(current.Trim(), expected.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    static bool Number(string value, out ulong number)
    {
        // A "0x" prefix switches to hex parsing; anything below zero fails, since the target is
        // unsigned.
        value = value.Trim();

        return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? ulong.TryParse(value[2..], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out number)
            : ulong.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number);
    }

    static bool Hex(string value)
    {
        var hex = Pairs(value);
        // An odd digit count fails, so Bytes always receives whole pairs.
        return hex.Length > 0 && hex.Length % 2 == 0 && hex.All(Uri.IsHexDigit);
    }

    static byte[] Bytes(string value)
    {
        var hex = Pairs(value);
        var bytes = new byte[hex.Length / 2];

        // Relies on Hex having passed; each pair of digits becomes one byte in order.
        for (var i = 0; i < bytes.Length; i++)
            bytes[i] = byte.Parse(hex.AsSpan(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

        return bytes;
    }

    /// <summary>
    /// Drops spaces, commas and dashes, the separators used when bytes are written down.
    /// </summary>
    static string Pairs(string value) => value.Replace(" ", "").Replace(",", "").Replace("-", "");
}
