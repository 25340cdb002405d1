/*
 * Exercises the query helpers of GoNetEksportDb on the shared Firebird database: row, set,
 * dictionary, object and scalar reads, output parameters, entity loading by depth, query schemas
 * and a failed connection. The tests share the "baza" xUnit collection, so they don't run in
 * parallel with the other database tests, and each one marks its rows with a random name or fresh
 * ids.
 */
using System.Data;
using ZalleVia.Entities;

namespace GoNet.Tests;

[Collection("baza")]
public class DbTests
{
    /// <summary>
    /// Filled by GetObject and GetObjectList, which match ID and KOD to Id and Kod; Brak has no
    /// column, so it keeps its initial value.
    /// </summary>
    public class Wiersz
    {
        public int Id { get; set; }
        public string Kod { get; set; }
        public string Brak { get; set; } = "bez zmian";
    }

    [Fact]
    public void ZapytaniaZwracajaWierszeZbioryISlowniki()
    {
        using var db = Baza.Polacz();
        string nazwa = "Db" + Guid.NewGuid().ToString("N")[..8];
        int a = db.Dodaj("KONTRAHENT", ("KOD", "A"), ("NAZWA", nazwa));
        int b = db.Dodaj("KONTRAHENT", ("KOD", "A"), ("NAZWA", nazwa));
        const string sql = "SELECT ID, KOD FROM KONTRAHENT WHERE NAZWA = @N ORDER BY ID";

        Assert.Equal(2, db.GetDataTable(sql, out DataTable t, db.P("N", nazwa)));
        Assert.Equal(b, t.Rows[1]["ID"]);
        // Both rows have KOD A, so the set holds one value and the call returns 1, its size, not
        // the two rows read.
        Assert.Equal(1, db.GetHashSet("SELECT KOD FROM KONTRAHENT WHERE NAZWA = @N", out HashSet<string> kody, db.P("N", nazwa)));
        Assert.Equal(["A"], kody);
        Assert.Equal(2, db.GetDictionary(sql, out Dictionary<int, string> slownik, db.P("N", nazwa)));
        Assert.Equal("A", slownik[a]);
        Assert.True(db.GetFirstRow(sql, out var wiersz, db.P("N", nazwa)));
        // The first row is read back with the key id although the column is ID.
        Assert.Equal(a, wiersz["id"]);
        Assert.True(db.GetObject(sql, out Wiersz obiekt, db.P("N", nazwa)));
        Assert.Equal((a, "A", "bez zmian"), (obiekt.Id, obiekt.Kod, obiekt.Brak));
        Assert.Equal(2, db.GetObjectList(sql, out List<Wiersz> lista, db.P("N", nazwa)));
        Assert.Equal([a, b], lista.Select(x => x.Id));
        Assert.Equal(2, db.GetScalar<int>("SELECT COUNT(*) FROM KONTRAHENT WHERE NAZWA = @N", 0, db.P("N", nazwa)));
        Assert.Equal(2, db.ExecuteNonQuery("UPDATE KONTRAHENT SET KOD = 'B' WHERE NAZWA = @N", db.P("N", nazwa)));
        // PO declares an output parameter, and the RETURNING value comes back in output under its
        // name.
        db.ExecuteNonQuery("UPDATE KONTRAHENT SET KOD = 'C' WHERE ID = @ID RETURNING KOD", out var output, db.P("ID", b), db.PO("KOD"));
        Assert.Equal("C", output["KOD"]);
    }

    [Fact]
    public void PustyWynikIZlaLiczbaKolumn()
    {
        using var db = Baza.Polacz();
        const string brak = "SELECT ID, KOD FROM KONTRAHENT WHERE ID < 0";

        // Empty results give 0, or false with a null row, or the scalar default. A query with the
        // wrong column count throws even when it returns no rows, as does a duplicate dictionary
        // key.
        Assert.Equal(0, db.GetHashSet("SELECT ID FROM KONTRAHENT WHERE ID < 0", out HashSet<int> zbior));
        Assert.Empty(zbior);
        Assert.False(db.GetFirstRow(brak, out var wiersz));
        Assert.Null(wiersz);
        Assert.False(db.GetObject(brak, out Wiersz obiekt));
        Assert.Equal(-1, db.GetScalar("SELECT ID FROM KONTRAHENT WHERE ID < 0", -1));
        Assert.ThrowsAny<Exception>(() => db.GetHashSet(brak, out HashSet<int> _));
        Assert.ThrowsAny<Exception>(() => db.GetDictionary("SELECT ID FROM KONTRAHENT", out Dictionary<int, int> _));
        Assert.ThrowsAny<Exception>(() => db.GetDictionary("SELECT 1, ID FROM KONTRAHENT UNION ALL SELECT 1, 2 FROM RDB$DATABASE", out Dictionary<int, int> _));
    }

    [Fact]
    public void EncjeWczytujaPowiazaniaDoZadanejGlebokosci()
    {
        using var db = Baza.Polacz();
        int k = db.Dodaj("KONTRAHENT", ("KOD", "E"), ("NAZWA", "Firma"));
        int t = db.Dodaj("TOWARY", ("KOD", "E"), ("NAZWA", "Towar"));
        int z = db.Dodaj("ZAMHEAD", ("NUMER", "E/1"), ("IDKONTRAHENTA", k));
        db.Dodaj("ZAMDETAIL", ("IDZAMHEAD", z), ("IDTOWARU", t), ("ILOSC", 2));
        db.Dodaj("ZAMDETAIL", ("IDZAMHEAD", z), ("IDTOWARU", t), ("ILOSC", 5));

        // Depth 0 fills only the row's columns, depth 1 adds the customer and the lines, and depth
        // 2 also adds each line's product; an unknown id gives null.
        var plytko = db.GetDbEntity<Zamhead>(z);
        Assert.Equal("E/1", plytko.Numer);
        Assert.Null(plytko.Kontrahent);
        var jedenPoziom = db.GetDbEntity<Zamhead>(z, 1);
        Assert.Equal("E", jedenPoziom.Kontrahent.Kod);
        Assert.Equal([2m, 5m], jedenPoziom.Pozycje.Select(p => p.Ilosc));
        Assert.Null(jedenPoziom.Pozycje[0].Towar);
        Assert.Equal("Towar", db.GetDbEntity<Zamhead>(z, 2).Pozycje[1].Towar.Nazwa);
        Assert.Equal(2, db.GetDbEntities<Zamdetail>(("IDZAMHEAD", z)).Length);
        Assert.Empty(db.GetDbEntities<Zamdetail>(("IDZAMHEAD", -1)));
        Assert.Null(db.GetDbEntity<Zamhead>(-1));
    }

    [Fact]
    public void SchematZapytaniaOpisujeKolumny()
    {
        using var db = Baza.Polacz();

        var kolumny = db.GetSQLSchema("SELECT ID, NAZWA, CENA FROM TOWARY");

        Assert.Equal(["ID", "NAZWA", "CENA"], kolumny.Select(c => c.ColumnName));
        Assert.Equal([typeof(int), typeof(string), typeof(decimal)], kolumny.Select(c => c.DataType));
        // Size is the declared size of NAZWA, and BaseTableName gives the source table.
        Assert.Equal(200, kolumny[1].ColumnSize);
        Assert.Equal("TOWARY", kolumny[2].BaseTableName);
    }

    [Fact]
    public void PolaczenieZNieistniejacaBazaZwracaFalse()
    {
        using var db = new GoNetEksport.GoNetEksportDb { Name = "/tmp/brak-" + Guid.NewGuid() + ".fdb" };

        // A missing database file makes Connect return false, and later queries throw.
        Assert.False(db.Connect());
        Assert.ThrowsAny<Exception>(() => db.GetScalar<int>("SELECT 1 FROM RDB$DATABASE"));
    }
}
