namespace ZalleVia.Interfaces
{
  /// <summary>
  /// Log sink shared by the library and the programs; the levels follow Consts.LogLevel.
  /// </summary>
  public interface ILogger {
    void Debug(string message);
    void Info(string message);
    void Warning(string message);
    void Error(string message);
  }
}
