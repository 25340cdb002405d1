/*
 * Exports contractors, goods, orders and invoices through a PlikFKConnector built on
 * Ekspkonf.Sciezka. Each record type supplies three steps: a check, an existence lookup by its
 * code or number, and an add. The generic Eksportuj runs these steps in that order and turns the
 * outcome into a row status with info text. Orders also make sure their contractor and goods exist
 * externally, recording each such link in the impeksp dictionary the caller passes in.
 */
using System.Collections.Generic;
using System.Linq;
using ZalleVia;
using ZalleVia.Entities;

namespace GoNetEksport
{
    /// <summary>
    /// The exporter started from the command line: it reads each queued record through DB, checks it
    /// and hands it to the external bookkeeping system behind PlikFKConnector.
    /// </summary>
    public class Program : GoNetEksportApp
    {
        public static int Main(string[] args)
        {
            return new Program().Run(args);
        }

        public override string SystemOut => "SIMPLE";
        public override int IdSystemOut => Consts.FieldValues.TYPPROGRAMU.SIMPLE;

        /// <summary>
        /// Views FK as a PlikFKConnector; every Istnieje and Dodaj call below goes through it.
        /// </summary>
        private PlikFKConnector Plik => (PlikFKConnector)FK;

        protected override FKConnector OnGetFKConnector()
        {
            // Without a path no connector can be built, so the error is logged and null is
            // returned instead of throwing.
            if (string.IsNullOrWhiteSpace(Ekspkonf.Sciezka))
            {
                L.Error(Consts.ExportCodes.LOG_NIE_PODANO_SCIEZKI);
                return null;
            }
            return new PlikFKConnector(Ekspkonf.Sciezka, L);
        }

        public override void OnLogEkspkonf()
        {
            L.Info($"System zewnętrzny: {SystemOut}, katalog: {Ekspkonf.Sciezka}");
            L.Debug("Ustawienia dodatkowe: " + Ekspkonf.Dodatkowe);
        }

        private delegate bool Sprawdz<T>(T r, out string err);
        private delegate bool Istnieje<T>(T r, out int id, out string kod);
        private delegate int Dodaj<T>(T r, out string kod);

        /// <summary>
        /// 3 when the record is missing or fails its check, 10 when the external system already has
        /// it, else 2 after adding it, with its external id and code.
        /// </summary>
        private int Eksportuj<T>(T r, string kod, Sprawdz<T> sprawdz, Istnieje<T> istnieje, Dodaj<T> dodaj,
            out string info, out int exxid, out string exxkod) where T : DbEntity
        {
            // These defaults stay for the error cases, so a missing or invalid record reports
            // exxid -1 and an empty exxkod.
            exxid = -1;
            exxkod = "";
            // kod comes from the caller and is used only in messages, since a null record has no
            // code of its own.
            if (r == null)
            {
                info = $"nie znaleziono rekordu '{kod}'";
                return Consts.ExportCodes.EKSPDETAIL_STATUS_BLAD;
            }
            if (!sprawdz(r, out info))
            {
                return Consts.ExportCodes.EKSPDETAIL_STATUS_BLAD;
            }
            // An existing record is never added: a good with Kod "A1" already stored externally as
            // "T/5" returns status 10, with exxid and exxkod from the lookup.
            if (istnieje(r, out exxid, out exxkod))
            {
                info = $"rekord '{kod}' już istnieje w systemie {SystemOut} ({exxkod})";
                return Consts.ExportCodes.EKSPDETAIL_STATUS_ANULOWANO_JUZ_ISTNIEJE;
            }
            exxid = dodaj(r, out exxkod);
            info = $"'{kod}' => {exxkod}";
            return Consts.ExportCodes.EKSPDETAIL_STATUS_WYEKSPORTOWANO;
        }

        public override bool SprawdzKontrahenta(Kontrahent k, out string err)
        {
            // The code is checked before the name, so a contractor missing both reports only the
            // missing code, naming it by its local id.
            err = string.IsNullOrWhiteSpace(k.Kod) ? $"kontrahent gonet://25/{k.Id} nie ma kodu"
                : string.IsNullOrWhiteSpace(k.Nazwa) ? $"kontrahent '{k.Kod}' nie ma nazwy" : "";
            return err == "";
        }

        public override bool IstniejeKontrahent(Kontrahent k, out int id, out string kod)
        {
            return Plik.Istnieje("kontrahenci", k.Kod, out id, out kod);
        }

        private int DodajKontrahenta(Kontrahent k, out string kod)
        {
            return Plik.Dodaj("kontrahenci", "K", k.Kod, k, out kod);
        }

        public override int EksportujKontrahenta(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp)
        {
            return Eksportuj(DB.GetDbEntity<Kontrahent>(id), kod, SprawdzKontrahenta, IstniejeKontrahent, DodajKontrahenta, out ekspdetailstatusinfo, out exxid, out exxkod);
        }

        public override bool SprawdzTowar(Towar t, out string err)
        {
            // Same rule as for contractors: a missing code is reported first, then a missing name.
            err = string.IsNullOrWhiteSpace(t.Kod) ? $"towar gonet://42/{t.Id} nie ma kodu"
                : string.IsNullOrWhiteSpace(t.Nazwa) ? $"towar '{t.Kod}' nie ma nazwy" : "";
            return err == "";
        }

        public override bool IstniejeTowar(Towar t, out int id, out string kod)
        {
            return Plik.Istnieje("towary", t.Kod, out id, out kod);
        }

        private int DodajTowar(Towar t, out string kod)
        {
            return Plik.Dodaj("towary", "T", t.Kod, t, out kod);
        }

        public override int EksportujTowar(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp)
        {
            return Eksportuj(DB.GetDbEntity<Towar>(id), kod, SprawdzTowar, IstniejeTowar, DodajTowar, out ekspdetailstatusinfo, out exxid, out exxkod);
        }

        /// <summary>
        /// An order needs a number, a valid contractor and at least one line, each with a valid good.
        /// </summary>
        public override bool SprawdzZamowienie(Zamhead z, out string err)
        {
            // err is overwritten by each check below; the first non-empty value stops the checks
            // and is what the caller sees.
            err = "";
            if (string.IsNullOrWhiteSpace(z.Numer))
            {
                err = $"zamówienie gonet://52/{z.Id} nie ma numeru";
            }
            else if (z.Kontrahent == null)
            {
                err = $"zamówienie '{z.Numer}' nie ma kontrahenta";
            }
            else if (SprawdzKontrahenta(z.Kontrahent, out err))
            {
                // A null Pozycje is walked as empty. The loop breaks at the first line that has no
                // good or an invalid good, keeping that line's message.
                foreach (Zamdetail p in z.Pozycje ?? [])
                {
                    if (p.Towar == null)
                    {
                        err = $"pozycja zamówienia '{z.Numer}' nie ma towaru";
                    }
                    else
                    {
                        SprawdzTowar(p.Towar, out err);
                    }
                    if (err != "")
                    {
                        break;
                    }
                }
            }
            return err == "";
        }

        public override bool IstniejeZamowienie(Zamhead z, out int id, out string kod)
        {
            return Plik.Istnieje("zamowienia", z.Numer, out id, out kod);
        }

        /// <summary>
        /// The external code of a related record, added to the external system first when it is
        /// missing there; the link goes into impeksp either way.
        /// </summary>
        private string Powiaz<T>(T r, int tabela, int idrekordu, Istnieje<T> istnieje, Dodaj<T> dodaj, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp)
        {
            // Looked up before adding, so an already exported contractor or good is reused rather
            // than added again.
            if (!istnieje(r, out int id, out string kod))
            {
                id = dodaj(r, out kod);
            }
            // Keyed by local table and record: (Consts.Tables.KONTRAHENT, 17) maps to that
            // contractor's external id and code. A good used on two lines writes the same key
            // again.
            impeksp[(tabela, idrekordu)] = (id, kod);
            return kod;
        }

        public override int EksportujZamowienie(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp)
        {
            // The related records are linked only inside the add step, so nothing is added
            // externally for an order that fails its check or already exists. The payload carries
            // the external codes of the contractor and goods, not their local ids.
            return Eksportuj(DB.GetDbEntity<Zamhead>(id, 2), kod, SprawdzZamowienie, IstniejeZamowienie,
                (Zamhead z, out string zkod) => Plik.Dodaj("zamowienia", "ZS", z.Numer, new
                {
                    z.Numer,
                    z.Data,
                    z.Uwagi,
                    Kontrahent = Powiaz(z.Kontrahent, Consts.Tables.KONTRAHENT, z.Idkontrahenta, IstniejeKontrahent, DodajKontrahenta, impeksp),
                    Pozycje = z.Pozycje.Select(p => new
                    {
                        Towar = Powiaz(p.Towar, Consts.Tables.TOWARY, p.Idtowaru, IstniejeTowar, DodajTowar, impeksp),
                        p.Ilosc,
                        p.Cena,
                    }).ToArray(),
                }, out zkod),
                out ekspdetailstatusinfo, out exxid, out exxkod);
        }

        public override bool SprawdzFakture(Fakhead f, out string err)
        {
            err = string.IsNullOrWhiteSpace(f.Numer) ? $"faktura gonet://4/{f.Id} nie ma numeru"
                : f.Kontrahent == null ? $"faktura '{f.Numer}' nie ma kontrahenta" : "";
            return err == "";
        }

        /// <summary>
        /// Invoices match by number alone; the external code is discarded.
        /// </summary>
        public override bool IstniejeFaktura(Fakhead f, out int id)
        {
            return Plik.Istnieje("faktury", f.Numer, out id, out _);
        }

        public override int PobierzFakture(int id, string kod, out string ekspdetailstatusinfo)
        {
            // The existence step leaves fkod empty, since IstniejeFaktura yields only an id.
            // SprawdzFakture has already made sure Kontrahent is set before the add step reads its
            // Kod. The external id and code are dropped; only the status and info return.
            return Eksportuj(DB.GetDbEntity<Fakhead>(id, 1), kod, SprawdzFakture,
                (Fakhead f, out int fid, out string fkod) => { fkod = ""; return IstniejeFaktura(f, out fid); },
                (Fakhead f, out string fkod) => Plik.Dodaj("faktury", "FV", f.Numer, new { f.Numer, f.Data, f.Wartosc, Kontrahent = f.Kontrahent.Kod }, out fkod),
                out ekspdetailstatusinfo, out _, out _);
        }
    }
}
