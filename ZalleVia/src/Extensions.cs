using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace ZalleVia
{
  /// <summary>
  /// Conversions between provider values and .NET types, and small text helpers used across the programs.
  /// </summary>
  public static class Extensions {

    /// <summary>
    /// Converts a provider value to the given type: DBNull and null give the type's default (null for
    /// reference and nullable types), and other values go through Convert, so a BIGINT count reads
    /// into an int property and a SMALLINT flag into a bool.
    /// </summary>
    public static object? ConvertTo(object? value, Type type) {
      var target = Nullable.GetUnderlyingType(type);
      if (value is null || value is DBNull) {
        return target is null && type.IsValueType ? Activator.CreateInstance(type) : null;
      }
      target ??= type;
      if (target.IsInstanceOfType(value)) {
        return value;
      }
      if (target.IsEnum) {
        return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
      }
      return Convert.ChangeType(value, target);
    }

    public static T? As<T>(this object? value) {
      return (T?)ConvertTo(value, typeof(T));
    }

    public static T? Get<T>(this DbDataReader reader, int i) {
      return (T?)ConvertTo(reader.GetValue(i), typeof(T));
    }

    public static object? Get(this DbDataReader reader, int i, Type type) {
      return ConvertTo(reader.GetValue(i), type);
    }

    public static T? Get<T>(this DataRow row, string column) {
      return (T?)ConvertTo(row[column], typeof(T));
    }

    public static object? Get(this DataRow row, string column, Type type) {
      return ConvertTo(row[column], type);
    }

    /// <summary>
    /// Finds a result column by name, ignoring case, and gives its ordinal, or -1 when there is none.
    /// </summary>
    public static bool HasColumn(this DbDataReader reader, string name, out int ordinal) {
      for (ordinal = 0; ordinal < reader.FieldCount; ordinal++) {
        if (reader.GetName(ordinal).Equals(name, StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
      }
      ordinal = -1;
      return false;
    }

    /// <summary>
    /// Lists the parameters as "NAME=value" for the log.
    /// </summary>
    public static string Dump(this IDbDataParameter[] p) {
      return string.Join(", ", p.Select(x => $"{x.ParameterName}={(x.Value is null || x.Value is DBNull ? "NULL" : x.Value)}"));
    }

    public static int ToIntDef(this string? s, int def) {
      return int.TryParse(s, out int result) ? result : def;
    }

    /// <summary>
    /// True when the given bit (0 is the lowest) of the value is set.
    /// </summary>
    public static bool GetBit(this int value, int bit) {
      return (value & (1 << bit)) != 0;
    }

    /// <summary>
    /// The number with the Polish form of the noun: 1 pozycja, 2-4 pozycje (and 22-24, 32-34, ...),
    /// every other number pozycji.
    /// </summary>
    public static string Odmien(int n, string jeden, string kilka, string wiele) {
      int m = Math.Abs(n);
      string forma = m == 1 ? jeden : (m % 10 >= 2 && m % 10 <= 4 && (m % 100 < 12 || m % 100 > 14)) ? kilka : wiele;
      return $"{n} {forma}";
    }
  }
}
