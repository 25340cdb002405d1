namespace ZalleVia.Utils
{
  public static class String {
  }

  /// <summary>
  /// Text helpers for "KEY=value" line lists, such as the extra settings of an export configuration.
  /// </summary>
  public static class StringList {
    /// <summary>
    /// Returns the value of the first "key=value" line of a newline-separated list whose key equals
    /// the given one, ignoring case, or def when no line has that key.
    /// </summary>
    public static string ValueNL(string? text, string key, string def) {
      foreach (var line in (text ?? "").Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)) {
        int i = line.IndexOf('=');
        if (i > 0 && line[..i].Trim().Equals(key, System.StringComparison.OrdinalIgnoreCase)) {
          return line[(i + 1)..];
        }
      }
      return def;
    }
  }
}
