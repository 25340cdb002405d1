using System;

namespace ZalleVia.Entities
{
  /// <summary>
  /// An export order (EKSPHEAD) still waiting for export (status 0): Eksphead_cnt is the row count
  /// the order was queued with, Ekspdetail_cnt the rows still to export, and Wazny is 0 once the
  /// order's validity date has passed.
  /// </summary>
  public class Eksphead : DbEntity {
    public int Id { get; set; }
    public int Idekspkonf { get; set; }
    public DateTime Data { get; set; }
    public int Idoperatora { get; set; }
    public string? Operator { get; set; }
    public int Eksphead_cnt { get; set; }
    public int Ekspdetail_cnt { get; set; }
    public int Wazny { get; set; }
    public string? Eksphead_dodatkowe { get; set; }

    protected override string BaseSQL =>
      "SELECT H.ID, H.IDEKSPKONF, H.DATA, H.IDOPERATORA, O.NAZWA AS OPERATOR, H.ILOSC AS EKSPHEAD_CNT, " +
      "(SELECT COUNT(*) FROM EKSPDETAIL D WHERE D.IDEKSPHEAD = H.ID AND D.STATUS = 0) AS EKSPDETAIL_CNT, " +
      "CASE WHEN H.WAZNYDO IS NULL OR H.WAZNYDO >= CURRENT_TIMESTAMP THEN 1 ELSE 0 END AS WAZNY, " +
      "H.DODATKOWE AS EKSPHEAD_DODATKOWE " +
      "FROM EKSPHEAD H LEFT JOIN OPERATOR O ON O.ID = H.IDOPERATORA WHERE H.STATUS = 0";
  }

  /// <summary>
  /// A row of an export order still to export, with the Rekord_* facts of the record it points at
  /// (table 25 KONTRAHENT, 42 TOWARY, 52 ZAMHEAD, 4 FAKHEAD) and its IMPEKSP link to the external
  /// system and source version given as IDSYSTEMOUT and WERSJAZRODLA.
  /// </summary>
  public class Ekspdetail : DbEntity {
    public int Id { get; set; }
    public int Ideksphead { get; set; }
    public int Idtabeli { get; set; }
    public int Idrekordu { get; set; }
    public int Eksphead_idoperatora { get; set; }
    public string? Rekord_kod { get; set; }
    public int Rekord_usuniety { get; set; }
    public int Rekord_iloscpozycji2 { get; set; }
    public int Rekord_status { get; set; }
    public int Rekord_stan { get; set; }
    public string? Rekord_exxid { get; set; }
    public string? Rekord_exxkod { get; set; }
    public int Rekord_blokada { get; set; }
    public int Rekord_impeksp { get; set; }

    protected override string BaseSQL =>
      "SELECT D.ID, D.IDEKSPHEAD, D.IDTABELI, D.IDREKORDU, H.IDOPERATORA AS EKSPHEAD_IDOPERATORA, " +
      "COALESCE(K.KOD, T.KOD, Z.NUMER, F.NUMER) AS REKORD_KOD, " +
      "COALESCE(K.USUNIETY, T.USUNIETY, Z.USUNIETY, F.USUNIETY, 0) AS REKORD_USUNIETY, " +
      "CASE D.IDTABELI WHEN 52 THEN (SELECT COUNT(*) FROM ZAMDETAIL ZD WHERE ZD.IDZAMHEAD = Z.ID) ELSE 1 END AS REKORD_ILOSCPOZYCJI2, " +
      "COALESCE(Z.STATUS, 0) AS REKORD_STATUS, COALESCE(Z.STAN, 0) AS REKORD_STAN, " +
      "I.EXXID AS REKORD_EXXID, I.EXXKOD AS REKORD_EXXKOD, " +
      "CASE WHEN D.IDTABELI IN (25, 42, 52) THEN 1 ELSE 0 END AS REKORD_BLOKADA, " +
      "CASE WHEN D.IDTABELI IN (25, 42, 52) THEN 1 ELSE 0 END AS REKORD_IMPEKSP " +
      "FROM EKSPDETAIL D JOIN EKSPHEAD H ON H.ID = D.IDEKSPHEAD " +
      "LEFT JOIN KONTRAHENT K ON D.IDTABELI = 25 AND K.ID = D.IDREKORDU " +
      "LEFT JOIN TOWARY T ON D.IDTABELI = 42 AND T.ID = D.IDREKORDU " +
      "LEFT JOIN ZAMHEAD Z ON D.IDTABELI = 52 AND Z.ID = D.IDREKORDU " +
      "LEFT JOIN FAKHEAD F ON D.IDTABELI = 4 AND F.ID = D.IDREKORDU " +
      "LEFT JOIN IMPEKSP I ON I.IDTABELI = D.IDTABELI AND I.IDREKORDU = D.IDREKORDU " +
      "AND I.IDSYSTEMOUT = @IDSYSTEMOUT AND I.WERSJAZRODLA = @WERSJAZRODLA " +
      "WHERE D.STATUS = 0";

    /// <summary>
    /// IDSYSTEMOUT and WERSJAZRODLA choose the IMPEKSP link inside the SELECT; the other tuples filter it.
    /// </summary>
    public override string SelectSQL(params (string, object?)[] p) {
      return base.SelectSQL(Array.FindAll(p, x => x.Item1 != "IDSYSTEMOUT" && x.Item1 != "WERSJAZRODLA"));
    }
  }
}
