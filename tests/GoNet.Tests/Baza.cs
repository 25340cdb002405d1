global using Xunit;
using System.Data;
using GoNetEksport;

namespace GoNet.Tests;

/// <summary>
/// The Firebird database that .ci/run creates from the schema (GONET_DB overrides its path); every
/// test adds its own rows.
/// </summary>
public static class Baza
{
    public static readonly string Sciezka = Environment.GetEnvironmentVariable("GONET_DB") ?? "/var/lib/firebird/3.0/data/gonet.fdb";

    private static IDbDataParameter[] Parametry(GoNetEksportDb db, (string, object)[] p) =>
        p.Select(x => db.P(x.Item1, x.Item2)).ToArray();

    public static GoNetEksportDb Polacz()
    {
        var db = new GoNetEksportDb { Name = Sciezka };
        Assert.True(db.Connect());
        return db;
    }

    /// <summary>Runs an INSERT ... RETURNING ID with the values bound as parameters.</summary>
    public static int Dodaj(this GoNetEksportDb db, string tabela, params (string, object)[] p)
    {
        db.ExecuteNonQuery($"INSERT INTO {tabela} ({string.Join(", ", p.Select(x => x.Item1))}) VALUES ({string.Join(", ", p.Select(x => "@" + x.Item1))}) RETURNING ID",
            out var output, [.. Parametry(db, p), db.PO("ID")]);
        return Convert.ToInt32(output["ID"]);
    }

    /// <summary>A new export configuration for the exporter, with its own folder for the stand-in.</summary>
    public static int Konfiguracja(this GoNetEksportDb db, int opcje, out string katalog)
    {
        katalog = Directory.CreateTempSubdirectory().FullName;
        int idkonfimport = db.Dodaj("KONFIMPORT", ("NAZWA", "import"));
        return db.Dodaj("EKSPKONF", ("NAZWA", "test"), ("IDSYSTEMOUT", 13), ("SCIEZKA", katalog), ("DODATKOWE", $"IDKONFIMPORT={idkonfimport}"), ("OPCJE", opcje));
    }

    /// <summary>Queues the records (table, id) as one export order.</summary>
    public static int Zlecenie(this GoNetEksportDb db, int idekspkonf, int ilosc, string dodatkowe, params (int, int)[] rekordy)
    {
        int id = db.Dodaj("EKSPHEAD", ("IDEKSPKONF", idekspkonf), ("IDOPERATORA", 7), ("ILOSC", ilosc), ("DODATKOWE", dodatkowe));
        foreach (var (tabela, rekord) in rekordy)
        {
            db.Dodaj("EKSPDETAIL", ("IDEKSPHEAD", id), ("IDTABELI", tabela), ("IDREKORDU", rekord));
        }
        return id;
    }

    public static int Eksportuj(int idekspkonf, params string[] przelaczniki)
    {
        return new Program().Run([$"-dbpath={Sciezka}", $"-ekspkonf.id={idekspkonf}", .. przelaczniki]);
    }

    public static T Wartosc<T>(this GoNetEksportDb db, string sql, params (string, object)[] p)
    {
        return db.GetScalar<T>(sql, default, Parametry(db, p));
    }

    public static DataTable Tabela(this GoNetEksportDb db, string sql, params (string, object)[] p)
    {
        db.GetDataTable(sql, out DataTable t, Parametry(db, p));
        return t;
    }
}
