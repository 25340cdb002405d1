/*
 * Maps the exported tables to entities whose related records are tied by DynamicParam: the owner's
 * property value becomes the named query parameter of the related entity. One Zamhead thus carries
 * its contractor and lines, and each line carries its good.
 */
using System;
using ZalleVia.DB;

namespace ZalleVia.Entities
{
  /// <summary>
  /// The records an export hands to the external system: contractors, goods, orders with their
  /// lines, and invoices.
  /// </summary>
  public class Kontrahent : DbEntity {
    public int Id { get; set; }
    public string? Kod { get; set; }
    public string? Nazwa { get; set; }
    public string? Nip { get; set; }

    protected override string BaseSQL => "SELECT ID, KOD, NAZWA, NIP FROM KONTRAHENT";
  }

  public class Towar : DbEntity {
    public int Id { get; set; }
    public string? Kod { get; set; }
    public string? Nazwa { get; set; }
    public string? Jm { get; set; }
    public decimal Cena { get; set; }

    protected override string BaseSQL => "SELECT ID, KOD, NAZWA, JM, CENA FROM TOWARY";
  }

  public class Zamhead : DbEntity {
    public int Id { get; set; }
    public string? Numer { get; set; }
    public DateTime Data { get; set; }
    public int Idkontrahenta { get; set; }
    public string? Uwagi { get; set; }

    /// <summary>
    /// The contractor is the KONTRAHENT row whose ID equals Idkontrahenta.
    /// </summary>
    [DynamicParam("ID", nameof(Idkontrahenta))]
    public Kontrahent? Kontrahent { get; set; }

    /// <summary>
    /// Lines are ZAMDETAIL rows whose IDZAMHEAD equals this order's Id, in ID order from SelectSQL.
    /// </summary>
    [DynamicParam("IDZAMHEAD", nameof(Id))]
    public Zamdetail[]? Pozycje { get; set; }

    protected override string BaseSQL => "SELECT ID, NUMER, DATA, IDKONTRAHENTA, UWAGI FROM ZAMHEAD";
  }

  public class Zamdetail : DbEntity {
    public int Id { get; set; }
    public int Idzamhead { get; set; }
    public int Idtowaru { get; set; }
    public decimal Ilosc { get; set; }
    public decimal Cena { get; set; }

    /// <summary>
    /// Each line's good is the TOWARY row whose ID is Idtowaru.
    /// </summary>
    [DynamicParam("ID", nameof(Idtowaru))]
    public Towar? Towar { get; set; }

    protected override string BaseSQL => "SELECT ID, IDZAMHEAD, IDTOWARU, ILOSC, CENA FROM ZAMDETAIL";
  }

  public class Fakhead : DbEntity {
    public int Id { get; set; }
    public string? Numer { get; set; }
    public DateTime Data { get; set; }
    public int Idkontrahenta { get; set; }
    public decimal Wartosc { get; set; }

    /// <summary>
    /// Invoices resolve their contractor the same way as orders, from Idkontrahenta.
    /// </summary>
    [DynamicParam("ID", nameof(Idkontrahenta))]
    public Kontrahent? Kontrahent { get; set; }

    protected override string BaseSQL => "SELECT ID, NUMER, DATA, IDKONTRAHENTA, WARTOSC FROM FAKHEAD";
  }
}
