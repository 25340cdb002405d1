using System.Linq;
using ZalleVia.Utils;

namespace ZalleVia.Entities
{
  /// <summary>
  /// Export configuration (EKSPKONF): the external system and its source version, the installation
  /// folder, the extra "KEY=value" settings (Dodatkowe) and the notification bits (Opcje).
  /// </summary>
  public class Ekspkonf : DbEntity {
    public int Id { get; set; }
    public string? Nazwa { get; set; }
    public int Idsystemout { get; set; }
    public int Wersjazrodla { get; set; }
    public string? Sciezka { get; set; }
    public string? Dodatkowe { get; set; }
    public int Opcje { get; set; }

    protected override string BaseSQL => "SELECT ID, NAZWA, IDSYSTEMOUT, WERSJAZRODLA, SCIEZKA, DODATKOWE, OPCJE FROM EKSPKONF";

    public void AktualizujDodatkowe(string? dodatkowe) {
      Dodatkowe = dodatkowe;
    }

    public string GetParam(string key, string def) {
      return StringList.ValueNL(Dodatkowe, key, def);
    }

    /// <summary>
    /// The value of the first of the keys that is set, or def when none is.
    /// </summary>
    public string GetParamAny(string def, params string[] keys) {
      return keys.Select(k => StringList.ValueNL(Dodatkowe, k, null!)).FirstOrDefault(v => v != null) ?? def;
    }
  }

  /// <summary>
  /// Import configuration (KONFIMPORT) that an export configuration names by its IDKONFIMPORT setting.
  /// </summary>
  public class Konfimport : DbEntity {
    public int Id { get; set; }
    public string? Nazwa { get; set; }

    protected override string BaseSQL => "SELECT ID, NAZWA FROM KONFIMPORT";
  }
}
