/*
 * Runs the exporter program end to end and checks its exit code, the statuses left in EKSPHEAD and
 * EKSPDETAIL, the IMPEKSP links, the files kept in the configuration's folder and the messages
 * sent to operator 7. Each test makes a fresh configuration with its own temporary folder and runs
 * the program for that id. Message checks compare counts before and after, since other tests add
 * messages too.
 */
using System.Data;

namespace GoNet.Tests;

[Collection("baza")]
public class EksportTests
{
    private static int Status(GoNetEksport.GoNetEksportDb db, string tabela, int id) =>
        db.Wartosc<int>($"SELECT STATUS FROM {tabela} WHERE ID = @ID", ("ID", id));

    private static IEnumerable<int> StatusyPozycji(GoNetEksport.GoNetEksportDb db, int ideksphead) =>
        db.Tabela("SELECT STATUS FROM EKSPDETAIL WHERE IDEKSPHEAD = @H ORDER BY ID", ("H", ideksphead)).Rows.Cast<DataRow>().Select(r => (int)r[0]);

    /// <summary>
    /// Operator 7 is the IDOPERATORA that Baza.Zlecenie puts on every order.
    /// </summary>
    private static int Wiadomosci(GoNetEksport.GoNetEksportDb db, string temat) =>
        db.Wartosc<int>("SELECT COUNT(*) FROM WIADOMOSCHEAD WHERE IDODBIORCY = 7 AND TEMAT LIKE @T", ("T", "%" + temat + "%"));

    [Fact]
    public void EksportZleceniaPrzekazujeRekordyIZapisujePowiazania()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(0, out string katalog);
        int k = db.Dodaj("KONTRAHENT", ("KOD", "K" + konf), ("NAZWA", "Firma"));
        int t = db.Dodaj("TOWARY", ("KOD", "T" + konf), ("NAZWA", "Śruba"));
        int z = db.Dodaj("ZAMHEAD", ("NUMER", "ZO/" + konf), ("IDKONTRAHENTA", k));
        db.Dodaj("ZAMDETAIL", ("IDZAMHEAD", z), ("IDTOWARU", t), ("ILOSC", 3));
        int f = db.Dodaj("FAKHEAD", ("NUMER", "FV/" + konf), ("IDKONTRAHENTA", k));
        // The items pair table ids 25, 42, 52 and 4 with the customer, product, order and invoice
        // rows, and ILOSC matches the four items.
        int h = db.Zlecenie(konf, 4, null, (25, k), (42, t), (52, z), (4, f));

        Assert.Equal(0, Baza.Eksportuj(konf));

        Assert.Equal(2, Status(db, "EKSPHEAD", h));
        Assert.Equal(new[] { 2, 2, 2, 2 }, StatusyPozycji(db, h));
        // ZS/1 is the first code numbered in the fresh folder. Three records get IMPEKSP links for
        // system 13, and the invoice is checked by its one file under faktury.
        Assert.Equal("ZS/1", db.Wartosc<string>("SELECT NUMEREXX FROM ZAMHEAD WHERE ID = @ID", ("ID", z)));
        Assert.Equal(3, db.Wartosc<int>("SELECT COUNT(*) FROM IMPEKSP WHERE IDSYSTEMOUT = 13 AND ((IDTABELI = 25 AND IDREKORDU = @K) OR (IDTABELI = 42 AND IDREKORDU = @T) OR (IDTABELI = 52 AND IDREKORDU = @Z))", ("K", k), ("T", t), ("Z", z)));
        Assert.Single(Directory.GetFiles(Path.Combine(katalog, "faktury")));
        Assert.Equal(0, db.IloscZlecen(konf));
    }

    [Fact]
    public void ZlecenieNiezgodneIPrzeterminowaneSaPomijane()
    {
        using var db = Baza.Polacz();
        // One order has ILOSC 2 with one item and the other a WAZNYDO of yesterday. Neither is
        // exported: they get statuses 4 and 6, the run returns 1 and two messages are added.
        int konf = db.Konfiguracja(2, out _);
        int k = db.Dodaj("KONTRAHENT", ("KOD", "N" + konf), ("NAZWA", "Firma"));
        int niezgodne = db.Zlecenie(konf, 2, null, (25, k));
        int przeterminowane = db.Dodaj("EKSPHEAD", ("IDEKSPKONF", konf), ("IDOPERATORA", 7), ("ILOSC", 1), ("WAZNYDO", DateTime.Now.AddDays(-1)));
        db.Dodaj("EKSPDETAIL", ("IDEKSPHEAD", przeterminowane), ("IDTABELI", 25), ("IDREKORDU", k));
        int przed = Wiadomosci(db, "eksport pominięty") + Wiadomosci(db, "eksport anulowany");

        Assert.Equal(1, Baza.Eksportuj(konf));

        Assert.Equal(4, Status(db, "EKSPHEAD", niezgodne));
        Assert.Equal(6, Status(db, "EKSPHEAD", przeterminowane));
        Assert.Equal(przed + 2, Wiadomosci(db, "eksport pominięty") + Wiadomosci(db, "eksport anulowany"));
    }

    [Fact]
    public void RegulyPozycjiUstawiajaStatusyIPowiadamiajaAutora()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(1, out _);
        // Each item hits one rule: a USUNIETY customer, an order whose line is put on another
        // order, an order with STATUS 2, one with STAN 1, a product already linked to system 13,
        // and a locked product.
        int usuniety = db.Dodaj("KONTRAHENT", ("KOD", "U" + konf), ("NAZWA", "Firma"), ("USUNIETY", 1));
        int bezPozycji = db.Dodaj("ZAMHEAD", ("NUMER", "P/" + konf));
        int anulowane = db.Dodaj("ZAMHEAD", ("NUMER", "A/" + konf), ("STATUS", 2));
        int wStanie = db.Dodaj("ZAMHEAD", ("NUMER", "S/" + konf), ("STAN", 1));
        int powiazany = db.Dodaj("TOWARY", ("KOD", "W" + konf), ("NAZWA", "Towar"));
        db.DodajPowiazanieIMPEKSP(null, 42, powiazany, 13, "5", "T/5", 0, 0);
        int zablokowany = db.Dodaj("TOWARY", ("KOD", "B" + konf), ("NAZWA", "Towar"));
        Assert.True(db.ZalozBlokade(42, zablokowany, 3, out _, out int blokada));
        foreach (int z in new[] { bezPozycji, anulowane, wStanie })
        {
            db.Dodaj("ZAMDETAIL", ("IDZAMHEAD", z == bezPozycji ? anulowane : z));
        }
        int h = db.Zlecenie(konf, 6, null, (25, usuniety), (52, bezPozycji), (52, anulowane), (52, wStanie), (42, powiazany), (42, zablokowany));
        int przed = Wiadomosci(db, "eksport zawiera błędy");

        Assert.Equal(1, Baza.Eksportuj(konf));
        // The lock stays held while the program runs and is released only after it returns.
        db.UsunBlokade(blokada);

        // Item statuses follow the queued order. With these failures the order gets status 4 and
        // operator 7 gets one new message.
        Assert.Equal(new[] { 8, 5, 5, 5, 3, 6 }, StatusyPozycji(db, h));
        Assert.Equal(4, Status(db, "EKSPHEAD", h));
        Assert.Equal(przed + 1, Wiadomosci(db, "eksport zawiera błędy"));
    }

    [Fact]
    public void UstawieniaZleceniaDotyczaTylkoTegoZlecenia()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(2, out _);
        int k = db.Dodaj("KONTRAHENT", ("KOD", "S" + konf), ("NAZWA", "Firma"));
        int t = db.Dodaj("TOWARY", ("KOD", "S" + konf), ("NAZWA", "Towar"));
        int[] zamowienia = new int[2];
        int[] zlecenia = new int[2];
        for (int i = 0; i < 2; i++)
        {
            zamowienia[i] = db.Dodaj("ZAMHEAD", ("NUMER", $"S/{konf}/{i}"), ("IDKONTRAHENTA", k), ("STAN", 1));
            db.Dodaj("ZAMDETAIL", ("IDZAMHEAD", zamowienia[i]), ("IDTOWARU", t));
            // Only the first order carries ZAMHEAD_IGNORUJ_STAN_GONET=1, so only it ends at status
            // 2. The second, also with STAN 1, gets 3 and exit code 3, which shows the setting
            // doesn't carry over.
            zlecenia[i] = db.Zlecenie(konf, 1, i == 0 ? "ZAMHEAD_IGNORUJ_STAN_GONET=1" : null, (52, zamowienia[i]));
        }

        int przed = Wiadomosci(db, "eksport zawiera ostrzeżenia");

        Assert.Equal(3, Baza.Eksportuj(konf));

        Assert.Equal(2, Status(db, "EKSPHEAD", zlecenia[0]));
        Assert.Equal(3, Status(db, "EKSPHEAD", zlecenia[1]));
        Assert.Equal(przed + 1, Wiadomosci(db, "eksport zawiera ostrzeżenia"));
    }

    [Fact]
    public void UstawieniaZeZnakiemRownosciSaScalaneWCalosci()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(0, out _);
        // FILTR=A=B on the configuration and WARUNEK=C=D on the order both read back with all text
        // after the first '=', through the merged Ekspkonf parameters.
        db.ExecuteNonQuery("UPDATE EKSPKONF SET DODATKOWE = DODATKOWE || @D WHERE ID = @ID", db.P("D", "\nFILTR=A=B"), db.P("ID", konf));
        db.Zlecenie(konf, 1, "WARUNEK=C=D", (25, db.Dodaj("KONTRAHENT", ("KOD", "R" + konf), ("NAZWA", "Firma"))));
        var program = new GoNetEksport.Program();

        Assert.Equal(0, program.Run([$"-dbpath={Baza.Sciezka}", $"-ekspkonf.id={konf}"]));
        Assert.Equal("A=B", program.Ekspkonf.GetParam("FILTR", ""));
        Assert.Equal("C=D", program.Ekspkonf.GetParam("WARUNEK", ""));
    }

    [Fact]
    public void ZablokowanyRekordKonczySieOstrzezeniem()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(0, out _);
        int t = db.Dodaj("TOWARY", ("KOD", "L" + konf), ("NAZWA", "Towar"));
        Assert.True(db.ZalozBlokade(42, t, 3, out _, out int blokada));
        int h = db.Zlecenie(konf, 1, null, (42, t));

        // A locked product alone gives item status 6, order status 3 and exit code 3.
        Assert.Equal(3, Baza.Eksportuj(konf));
        db.UsunBlokade(blokada);

        Assert.Equal(new[] { 6 }, StatusyPozycji(db, h));
        Assert.Equal(3, Status(db, "EKSPHEAD", h));
    }

    [Fact]
    public void PustaKolejkaKonczyPraceAleTrybTestowyIdzieDalej()
    {
        using var db = Baza.Polacz();
        int konf = db.Konfiguracja(0, out string katalog);
        Directory.CreateDirectory(Path.Combine(katalog, "kontrahenci"));
        // Console output is captured to read the log. An empty queue stops after the Brak zleceń
        // do eksportu line, and only -test goes on to list the folder, with kontrahenci at 0. The
        // finally block restores the writer for later tests.
        var wyjscie = new StringWriter();
        var konsola = Console.Out;
        Console.SetOut(wyjscie);
        try
        {
            Assert.Equal(0, Baza.Eksportuj(konf));
            Assert.Contains("Brak zleceń do eksportu", wyjscie.ToString());
            Assert.DoesNotContain("kontrahenci: 0", wyjscie.ToString());
            Assert.Equal(0, Baza.Eksportuj(konf, "-test"));
            Assert.Contains("kontrahenci: 0", wyjscie.ToString());
        }
        finally
        {
            Console.SetOut(konsola);
        }
    }

    [Fact]
    public void KonfiguracjaJestSprawdzana()
    {
        using var db = Baza.Polacz();
        // Each case breaks one part of a fresh configuration: another IDSYSTEMOUT, a missing
        // folder, no IDKONFIMPORT, or an IDKONFIMPORT with no row. The run returns 1 and the order
        // stays at status 0.
        foreach (var (kolumna, wartosc) in new (string, object)[] { ("IDSYSTEMOUT", 12), ("SCIEZKA", "/tmp/brak-" + Guid.NewGuid()), ("DODATKOWE", "INNE=1"), ("DODATKOWE", "IDKONFIMPORT=999999") })
        {
            int zla = db.Konfiguracja(0, out _);
            db.ExecuteNonQuery($"UPDATE EKSPKONF SET {kolumna} = @W WHERE ID = @ID", db.P("W", wartosc), db.P("ID", zla));
            int h = db.Zlecenie(zla, 1, null, (25, db.Dodaj("KONTRAHENT", ("KOD", "C" + zla), ("NAZWA", "Firma"))));

            Assert.Equal(1, Baza.Eksportuj(zla));
            Assert.Equal(0, Status(db, "EKSPHEAD", h));
        }
    }

    [Fact]
    public void ParametryWywolaniaSaSprawdzane()
    {
        // Without -ekspkonf.id, or with an unknown id, the run returns 1; -? returns 2.
        Assert.Equal(1, new GoNetEksport.Program().Run([$"-dbpath={Baza.Sciezka}"]));
        Assert.Equal(1, Baza.Eksportuj(999999));
        Assert.Equal(2, new GoNetEksport.Program().Run(["-?"]));
    }
}
