/*
 * Runs queued export jobs that send contractors, goods and orders to an external accounting system
 * and fetch invoices back, leaving the system-specific work to subclasses. OnCheckArgs reads the
 * export configuration id. OnStart then loads and checks that configuration through GetKonf and
 * stops early when nothing is queued, unless in test mode. After that it gets the connector from
 * the subclass and connects it. OnExecute holds a lock on the configuration id and walks every
 * export header. It rejects headers with mismatched counts and expired ones, and passes the rest
 * to PrzetworzEksphead, which checks each detail row, calls the subclass export method for its
 * table and records links. The header's status, log and optional author messages are then saved in
 * one transaction. The configuration's Dodatkowe text is shared state: GetKonf saves it once and
 * PrzetworzEksphead restores it before each header, so one header's overrides never reach the
 * next.
 */
using ZalleVia;
using static ZalleVia.Consts;
using ZalleVia.DB;
using ZalleVia.Entities;
using ZalleVia.Interfaces;
using ZalleVia.Utils;
using GoNetConsole;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using static ZalleVia.Consts.ExportCodes;
using static ZalleVia.Extensions;
using static ZalleVia.Utils.String;
using static ZalleVia.Utils.StringList;

namespace GoNetEksport
{
    /// <summary>
    /// Definicja abstrakcyjnej klasy GoNetEksportApp
    /// </summary>
    public abstract class GoNetEksportApp : GoNetConsoleApp
    {
        /// <summary>
        /// Stays -1 until OnCheckArgs parses the command line. OnCheckArgs refuses any value of
        /// zero or less, so later code can use it as both the configuration id and the lock key.
        /// </summary>
        public int idEkspkonf = -1;
        /// <summary>
        /// Hides the base DB property with the export-specific type. The cast throws
        /// InvalidCastException if GDB holds any other database class.
        /// </summary>
        public new GoNetEksportDb DB => (GoNetEksportDb)GDB;
        public Ekspkonf Ekspkonf { get; set; }
        /// <summary>
        /// Copy of Ekspkonf.Dodatkowe taken in GetKonf before any header-level override is merged
        /// in; PrzetworzEksphead puts it back at the start of every header.
        /// </summary>
        public string PoczatkowyStanEkspkonfDodatkowe { get; set; }
        /// <summary>
        /// Loaded in GetKonf from the IDKONFIMPORT key in Ekspkonf.Dodatkowe; GetKonf fails when
        /// the key is missing or points to no row.
        /// </summary>
        public Konfimport Konfimport { get; set; }
        /// <summary>
        /// Null until OnStart gets it from OnGetFKConnector, so OnStop and OnTest reach it through
        /// null-conditional calls.
        /// </summary>
        public FKConnector FK;

        #region Metody abstrakcyjne

        /// <summary>
        /// Name of the target program, used only in GetKonf's error message when the configuration
        /// belongs to another system.
        /// </summary>
        public abstract string SystemOut { get; }
        /// <summary>
        /// Compared in GetKonf with Ekspkonf.Idsystemout; a configuration for another system stops
        /// startup.
        /// </summary>
        public abstract int IdSystemOut { get; }
        /// <summary>
        /// Called once in OnStart after the configuration is loaded; returning null stops startup
        /// with an error.
        /// </summary>
        protected abstract FKConnector OnGetFKConnector();
        public abstract bool SprawdzKontrahenta(Kontrahent k, out string err);
        public abstract bool IstniejeKontrahent(Kontrahent k, out int id, out string kod);
        /// <summary>
        /// Returns an EKSPDETAIL_STATUS code. PrzetworzEksphead accepts WYEKSPORTOWANO, BLAD and
        /// ANULOWANO_JUZ_ISTNIEJE, and any other code marks the header as failed. exxid and exxkod
        /// identify the record made in the target system. Pairs added to impeksp are saved as links
        /// after the call returns.
        /// </summary>
        public abstract int EksportujKontrahenta(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp);
        public abstract bool SprawdzTowar(Towar t, out string err);
        public abstract bool IstniejeTowar(Towar t, out int id, out string kod);
        public abstract int EksportujTowar(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp);
        public abstract bool SprawdzZamowienie(Zamhead z, out string err);
        public abstract bool IstniejeZamowienie(Zamhead z, out int id, out string kod);
        public abstract int EksportujZamowienie(int id, string kod, out string ekspdetailstatusinfo, out int exxid, out string exxkod, IDictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> impeksp);
        public abstract bool SprawdzFakture(Fakhead f, out string err);
        public abstract bool IstniejeFaktura(Fakhead f, out int id);
        /// <summary>
        /// Gets no exxid, exxkod or link dictionary, so invoice rows never create links and always
        /// save an empty external code.
        /// </summary>
        public abstract int PobierzFakture(int id, string kod, out string ekspdetailstatusinfo);
        /// <summary>
        /// Called as the last step of GetKonf, only after every configuration check has passed.
        /// </summary>
        public abstract void OnLogEkspkonf();

        #endregion
        #region Metody GoNetConsoleApp

        public override GoNetDb OnCreateDb()
        {
            return new GoNetEksportDb();
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded. The connector is created and
        /// connected only once the configuration is valid and there is work to do.
        /// </summary>
        public override bool OnStart()
        {
            if (!base.OnStart())
            {
                return false;
            }

            if (!GetKonf())
            {
                return false;
            }

            // With no queued jobs startup ends here, so the connector is never created or
            // connected. Test mode skips this check so OnTest can run with an empty queue.
            if (DB.IloscZlecen(Ekspkonf.Id) <= 0 && !TestMode)
            {
                L?.Info("Brak zleceń do eksportu");
                return false;
            }

            FK = OnGetFKConnector();
            if (FK == null)
            {
                L?.Error("Brak implementacji interfejsu IFKConnector!");
                return false;
            }
            
            // A failed connect returns false without a message from this class.
            if (!FK.Connect())
            {
                return false;
            }

            // Runs only after Connect has reported success.
            FK.OnAfterConnect();

            return true;
        }

        public override void OnExecute()
        {
            // The return happens before the try, so EndLock in the finally runs only after a lock
            // was actually taken; when the lock fails, no header is touched.
            if (!BeginLock(2000, idEkspkonf))
            {
                return;
            }

            try
            {
                // Loads every header of this configuration; each one is then either rejected, or
                // processed and saved in its own transaction.
                Eksphead[] ekspheady = DB.GetDbEntities<Eksphead>(("IDEKSPKONF", idEkspkonf));
                if (ekspheady != null && ekspheady.Length > 0)
                {
                    int maxpos = ekspheady.Length;
                    L?.Info("Ilość zleceń do eksportu: " + maxpos);
                    L?.Info("");
                    int pos = 0;
                    foreach (Eksphead eksphead in ekspheady)
                    {
                        pos++;
                        L?.Info($" [{pos}/{maxpos}] zlecenie z {eksphead.Data.ToString("yyyy.MM.dd HH:mm:ss")} od {eksphead.Operator} ({Odmien(eksphead.Eksphead_cnt, "pozycja", "pozycje", "pozycji")}) ...");
                        int ideksphead = eksphead.Id;
                        string info;

                        // A header needs all its expected rows to be ready for export and at least
                        // one row at all. For example, 3 expected against 2 ready, or 0 and 0,
                        // ends the header as ZAKONCZONO_E without exporting anything.
                        if ((eksphead.Eksphead_cnt != eksphead.Ekspdetail_cnt) || (eksphead.Ekspdetail_cnt == 0))
                        {
                            info = "niezgodna ilość pozycji (lub brak pozycji o statusie 'do eksportu')";
                            L?.Error("  - " + info);
                            L?.Info("Wyeksportowano 0/" + eksphead.Eksphead_cnt);
                            L?.Info("");
                            // Status and optional message are saved together. On failure both are
                            // rolled back, the error is logged and the loop goes on to the next
                            // header.
                            using (IDbTransaction tran = DB.StartTransaction(false))
                            {
                                try
                                {
                                    DB.UaktualnijEkspHeadStatus(tran, ideksphead, FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_E, info, "");
                                    if (Ekspkonf.Opcje.GetBit(EKSPKONF_OPCJE_POWIAD_AUTORA_OSTRZ))
                                    {
                                        DB.DodajWiadomosc(tran, FieldValues.WIADOMOSCHEAD.IDTYPU.INFORMACJA, -1, eksphead.Idoperatora,
                                            $"Problem przy eksporcie zleconym {eksphead.Data}" +
                                            $" (eksport pominięty)",
                                            $"Niezgodna ilość (lub brak) pozycji do eksportu ({eksphead.Eksphead_cnt}, {eksphead.Ekspdetail_cnt})",
                                            DateTime.Now, FieldValues.PRIORYTET.NORMALNY);
                                    }
                                    tran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    L?.Error(ex.Message); tran.Rollback();
                                }
                            }
                            // Updated before continue because this skip path bypasses the update
                            // at the end of the loop; for example, the 2nd of 5 headers reports
                            // 40.0.
                            UstawPostep(100.0 * pos / maxpos);
                            continue;
                        }

                        // A header that is no longer valid is cancelled with ANULOWANO_T instead
                        // of being marked as an error.
                        if (eksphead.Wazny == 0)
                        {
                            info = "zlecenie eksportu przeterminowane";
                            L?.Error("  - " + info);
                            L?.Info("Wyeksportowano 0/" + eksphead.Eksphead_cnt);
                            L?.Info("");
                            using (IDbTransaction tran = DB.StartTransaction(false))
                            {
                                try
                                {
                                    DB.UaktualnijEkspHeadStatus(tran, ideksphead, FieldValues.EKSPHEAD.STATUS.ANULOWANO_T, info, "");
                                    if (Ekspkonf.Opcje.GetBit(EKSPKONF_OPCJE_POWIAD_AUTORA_OSTRZ))
                                    {
                                        DB.DodajWiadomosc(tran, FieldValues.WIADOMOSCHEAD.IDTYPU.INFORMACJA, -1, eksphead.Idoperatora,
                                            $"Problem przy eksporcie zleconym {eksphead.Data}" +
                                            $" (eksport anulowany)",
                                            $"Przekroczony czas ważności danych do eksportu. Eksport anulowany.",
                                            DateTime.Now, FieldValues.PRIORYTET.NORMALNY);
                                    }
                                    tran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    L?.Error(ex.Message); tran.Rollback();
                                }
                            }
                            UstawPostep(100.0 * pos / maxpos);
                            continue;
                        }

                        // Marks the header as being exported before its rows are processed; the
                        // transaction below replaces this with the final status.
                        DB.UaktualnijEkspHeadStatus(null, ideksphead, FieldValues.EKSPHEAD.STATUS.EKSPORTOWANE, "", "");
                        int status;
                        string statusinfo = "";
                        string log = "";
                        try
                        {
                            // Out parameters write straight into these locals, so if
                            // PrzetworzEksphead throws, log keeps the lines built before the
                            // failing row and statusinfo holds the empty string it was reset to.
                            status = PrzetworzEksphead(ideksphead, out statusinfo, out log, eksphead);
                        }
                        catch (Exception ex)
                        {
                            status = FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_E;
                            statusinfo = statusinfo + " BŁĄD PODCZAS PRZETWARZANIA ZLECENIA: " + ex.Message;
                        }

                        L?.Info(" " + statusinfo);
                        L?.Info("");
                        using (IDbTransaction tran = DB.StartTransaction(false))
                        {
                            try
                            {
                                DB.UaktualnijEkspHeadStatus(tran, ideksphead, status, statusinfo, log);

                                // Errors send the whole log at high priority; warnings send it at
                                // normal priority. Each message depends on its own option bit in
                                // Ekspkonf.Opcje.
                                if ((status == FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_E) && Ekspkonf.Opcje.GetBit(EKSPKONF_OPCJE_POWIAD_AUTORA_BLAD))
                                {
                                    DB.DodajWiadomosc(tran, FieldValues.WIADOMOSCHEAD.IDTYPU.INFORMACJA, -1, eksphead.Idoperatora,
                                        $"Problem przy eksporcie zleconym {eksphead.Data}" +
                                        $" (eksport zawiera błędy)",
                                        $"Przebieg eksportu zawiera błędy. Popraw je i spróbuj ponownie.\n\n" +
                                        $"Przebieg eksportu:\n" +
                                        log,
                                        DateTime.Now, FieldValues.PRIORYTET.WYSOKI);
                                }

                                if ((status == FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_W) && Ekspkonf.Opcje.GetBit(EKSPKONF_OPCJE_POWIAD_AUTORA_OSTRZ))
                                {
                                    DB.DodajWiadomosc(tran, FieldValues.WIADOMOSCHEAD.IDTYPU.INFORMACJA, -1, eksphead.Idoperatora,
                                        $"Problem przy eksporcie zleconym {eksphead.Data}" +
                                        $" (eksport zawiera ostrzeżenia)",
                                        $"Przebieg eksportu zawiera ostrzeżenia. Zapoznaj się z nimi.\n\n" +
                                        $"Przebieg eksportu:\n" +
                                        log,
                                        DateTime.Now, FieldValues.PRIORYTET.NORMALNY);
                                }

                                tran.Commit();
                            }
                            catch (Exception ex)
                            {
                                L?.Error(ex.Message); tran.Rollback();
                            }
                        }
                        // Progress is a percentage of headers handled, including headers whose
                        // save was rolled back.
                        UstawPostep(100.0 * pos / maxpos);
                    }
                }
                else
                {
                    L?.Info("Brak zleceń do eksportu");
                }
            }
            finally
            {
                // Runs even when processing throws, so the lock on the configuration id is always
                // released once taken.
                EndLock();
            }
        }

        /// <summary>
        /// Merges two "key=value" line lists, and values from the second list win. For example,
        /// "A=1\nB=2" merged with "B=5\nC=7" gives "A=1", "B=5", "C=7". Each line splits at its first
        /// '=', so a value may itself hold '='. Lines of the second list with no '=' are skipped.
        /// Every line of the first list must contain '=' and no key may repeat there, or
        /// ToDictionary throws.
        /// </summary>
        static string UpdateDodatkowe(string ekspkonf, string eksphead)
        {
            // Both texts must be non-null. RemoveEmptyEntries drops the empty pieces left between
            // "\r" and "\n", so Windows and Unix line ends give the same lines.
            string[] lines1 = ekspkonf.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] lines2 = eksphead.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var dictionary = lines1.ToDictionary(line => line.Split('=', 2)[0], line => line.Split('=', 2)[1]);
            foreach (string line in lines2)
            {
                var parts = line.Split('=', 2);
                if (parts.Length == 2)
                {
                    dictionary[parts[0]] = parts[1];
                }
            }
            // The merged text uses the platform's newline, whatever line ends the inputs had.
            return string.Join(Environment.NewLine, dictionary.Select(kvp => kvp.Key + "=" + kvp.Value));
        }

        /// <summary>
        /// Returns the header status and fills statusinfo with a count summary and log with one
        /// line per row. Its Eksphead_dodatkowe is read without a null check, so callers must pass
        /// the header even though the parameter has a default.
        /// </summary>
        private int PrzetworzEksphead(int ideksphead, out string statusinfo, out string log, Eksphead eksphead = default)
        {
            // Starts as plain success and only gets worse: errors set ZAKONCZONO_E outright, and a
            // warning raises the status only while it compares below ZAKONCZONO_W.
            int status = FieldValues.EKSPHEAD.STATUS.ZAKONCZONO;
            statusinfo = "";
            log = "";
            // Only rows for this header, the configured target system and the configured source
            // version are processed.
            Ekspdetail[] ekspdetaile = DB.GetDbEntities<Ekspdetail>(
                ("IDEKSPHEAD", ideksphead), ("IDSYSTEMOUT", Ekspkonf.Idsystemout), ("WERSJAZRODLA", Ekspkonf.Wersjazrodla));
            int nrposok = 0;
            // The saved configuration text is restored first, so an override merged for an earlier
            // header does not carry over into this one.
            Ekspkonf.AktualizujDodatkowe(PoczatkowyStanEkspkonfDodatkowe);
            if (!string.IsNullOrWhiteSpace(eksphead.Eksphead_dodatkowe))
            {
                // Header-level key=value lines override the configuration for this header only;
                // for example "KEY=1" on the header replaces the configured KEY.
                Ekspkonf.AktualizujDodatkowe(UpdateDodatkowe(Ekspkonf.Dodatkowe, eksphead.Eksphead_dodatkowe));
                L?.Info("  - zmiana konfiguracji eksportu: " + eksphead.Eksphead_dodatkowe.Replace("\r\n", ", ").Replace("\n", ", ").Replace("\r", ", "));
            }

            foreach (Ekspdetail ekspdetail in ekspdetaile)
            {
                string info = "";
                // The checks below run one after another. A later failing check overwrites status
                // and info from an earlier one, so the last failure wins. For example, a deleted
                // record that also has zero positions is reported as ANULOWANO with the
                // no-positions message.
                int nrpostatus = EKSPDETAIL_STATUS_DO_EKSPORTU;

                if (string.IsNullOrWhiteSpace(ekspdetail.Rekord_kod))
                {
                    nrpostatus = EKSPDETAIL_STATUS_BLAD;
                    info = $"brak danych lub nieprawidłowa tabela ({ekspdetail.Idtabeli}, {ekspdetail.Idrekordu})";
                }

                // Deleted records are cancelled unless EKSPORTUJ_USUNIETE_REKORDY is "1".
                if ((ekspdetail.Rekord_usuniety == 1) && (Ekspkonf.GetParam("EKSPORTUJ_USUNIETE_REKORDY", "0") != "1"))
                {
                    nrpostatus = EKSPDETAIL_STATUS_ANULOWANO_USUNIETY;
                    info = $"rekord '{ekspdetail.Rekord_kod}' został usunięty, eksport anulowany";
                }

                if (ekspdetail.Rekord_iloscpozycji2 == 0)
                {
                    nrpostatus = EKSPDETAIL_STATUS_ANULOWANO;
                    info = $"rekord '{ekspdetail.Rekord_kod}' gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} nie ma pozycji do eksportu, eksport anulowany";
                }

                if (ekspdetail.Rekord_status > 1)
                {
                    nrpostatus = EKSPDETAIL_STATUS_ANULOWANO;
                    info = $"rekord '{ekspdetail.Rekord_kod}' gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} ma nieprawidłowy status (Anulowany lub Wstrzymany), eksport anulowany";
                }

                // Records whose state is above zero are cancelled unless GetParamAny returns "1"
                // for the ZAMHEAD_IGNORUJ_STAN_GONET or IGNORUJ_STAN_GONET keys.
                if (!Ekspkonf.GetParamAny("", "ZAMHEAD_IGNORUJ_STAN_GONET", "IGNORUJ_STAN_GONET").Equals("1") && ekspdetail.Rekord_stan > 0)
                {
                    nrpostatus = EKSPDETAIL_STATUS_ANULOWANO;
                    info = $"rekord '{ekspdetail.Rekord_kod}' gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} ma stan inny niż 'Przyjęte', eksport anulowany";
                }

                // A row already linked to this target counts as an error. It is linked when it has
                // an external id other than "-1", or an external code while
                // EKSPORTUJ_NIEPUSTE_NUMEREXX is not "1". Contractors with an update flag and
                // goods with TOWARY_AKTUALIZUJ_DANE="1" are exempt. Example: goods with external
                // id "15" and TOWARY_AKTUALIZUJ_DANE="1" are exported again.
                if ((!string.IsNullOrEmpty(ekspdetail.Rekord_exxid) && ekspdetail.Rekord_exxid != "-1" || 
                     (!string.IsNullOrEmpty(ekspdetail.Rekord_exxkod) && Ekspkonf.GetParam("EKSPORTUJ_NIEPUSTE_NUMEREXX", "0") != "1")) &&
                    !((ekspdetail.Idtabeli == Tables.KONTRAHENT && (Ekspkonf.GetParam("KONTRAHENT_AKTUALIZUJ_DANE", "0") == "1" || Ekspkonf.GetParam("AKTUALIZUJ_KONTRAHENTA", "0") == "1")) ||
                      (ekspdetail.Idtabeli == Tables.TOWARY && Ekspkonf.GetParam("TOWARY_AKTUALIZUJ_DANE", "0") == "1")))
                {
                    nrpostatus = EKSPDETAIL_STATUS_BLAD;
                    info = $"rekord '{ekspdetail.Rekord_kod}' gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} jest już powiązany z rekordem w tym systemie zewnętrznym ({ekspdetail.Rekord_exxkod}, {ekspdetail.Rekord_exxid})";
                }

                // -1 means no lock was taken; this value still reaches UsunBlokade in the finally
                // below.
                int blokada = -1;
                // A lock is attempted only for rows that passed every check and are flagged to
                // need one; if another user holds the record, the row is cancelled and the holder
                // is named in info.
                if ((nrpostatus == EKSPDETAIL_STATUS_DO_EKSPORTU) && (ekspdetail.Rekord_blokada == 1))
                {
                    if (!DB.ZalozBlokade(ekspdetail.Idtabeli, ekspdetail.Idrekordu, -1, out string blokista, out blokada))
                    {
                        nrpostatus = EKSPDETAIL_STATUS_ANULOWANO_BLOKADA;
                        info = $"rekord '{ekspdetail.Rekord_kod}' gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} jest w trakcie edycji ({blokista}), eksport anulowany";
                    }
                }

                if (nrpostatus == EKSPDETAIL_STATUS_DO_EKSPORTU)
                {
                    // Marked as being exported before the subclass call; the finally below always
                    // replaces this status.
                    DB.UaktualnijEkspDetailStatus(null, ekspdetail.Id, EKSPDETAIL_STATUS_EKSPORTOWANE, "", "");
                    int exxid = -1;
                    string exxkod = "";
                    try
                    {
                        L?.Info($"  - eksport {ekspdetail.Rekord_kod} gonet://{ekspdetail.Idtabeli}/{ekspdetail.Idrekordu} ...");
                        // A new dictionary for each row, so links collected for one row are never
                        // saved again for the next.
                        var impeksp = new Dictionary<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)>();
                        switch (ekspdetail.Idtabeli)
                        {
                            case Tables.KONTRAHENT: nrpostatus = EksportujKontrahenta(ekspdetail.Idrekordu, ekspdetail.Rekord_kod, out info, out exxid, out exxkod, impeksp); break;
                            case Tables.TOWARY: nrpostatus = EksportujTowar(ekspdetail.Idrekordu, ekspdetail.Rekord_kod, out info, out exxid, out exxkod, impeksp); break;
                            case Tables.ZAMHEAD: nrpostatus = EksportujZamowienie(ekspdetail.Idrekordu, ekspdetail.Rekord_kod, out info, out exxid, out exxkod, impeksp); break;
                            // Invoices leave exxid at -1 and exxkod empty, so the link and order
                            // updates below skip them.
                            case Tables.FAKHEAD: nrpostatus = PobierzFakture(ekspdetail.Idrekordu, ekspdetail.Rekord_kod, out info); break;
                            default:
                                info = $"Lokalizacja ({ekspdetail.Idtabeli}) nie jest obsługiwana!";
                                nrpostatus = EKSPDETAIL_STATUS_BLAD;
                                break;
                        }
                        // A row counts as exported only on WYEKSPORTOWANO. BLAD and
                        // ANULOWANO_JUZ_ISTNIEJE pass through here and are handled by the switch
                        // at the end of the loop.
                        switch (nrpostatus)
                        {
                            case EKSPDETAIL_STATUS_WYEKSPORTOWANO:
                                // The main link is written at once, outside a transaction. This
                                // happens only in the main database, only for rows flagged for
                                // links, not deleted, and with both a positive id and a non-empty
                                // code.
                                if ((ekspdetail.Rekord_impeksp == 1) && (ekspdetail.Rekord_usuniety == 0) && (exxid > 0) && (!string.IsNullOrEmpty(exxkod)))
                                {
                                    if (DB.BazaGlowna)
                                    {
                                        DB.DodajPowiazanieIMPEKSP(null, ekspdetail.Idtabeli, ekspdetail.Idrekordu, Ekspkonf.Idsystemout, exxid.ToString(), exxkod, Ekspkonf.Wersjazrodla, 0);
                                    }
                                }
                                // Exported orders get the external id and code written back,
                                // together with the operator who queued the export.
                                if (ekspdetail.Idtabeli == Tables.ZAMHEAD)
                                {
                                    if ((exxid > 0) && (!string.IsNullOrEmpty(exxkod)))
                                    {
                                        DB.AktualizujZamowienie(null, ekspdetail.Idrekordu, exxid, exxkod, ekspdetail.Eksphead_idoperatora);
                                    }
                                }
                                nrposok++;
                                break;
                            case EKSPDETAIL_STATUS_BLAD: break;
                            case EKSPDETAIL_STATUS_ANULOWANO_JUZ_ISTNIEJE: break;
                            // Any unexpected code, including BRAK_DANYCH, marks the whole header
                            // as failed here.
                            default:
                                status = FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_E;
                                L?.Error($"Nieprawidłowy ({nrpostatus}) rezultat metody OnEksport!");
                                break;
                        }

                        // Extra links from the subclass are saved all at once or not at all. A
                        // failure rolls back every one of them and is logged, but the row's export
                        // status is left as it is.
                        using (IDbTransaction tran = DB.StartTransaction(false))
                        {
                            try
                            {
                                foreach (KeyValuePair<(int tabelaFrom, int idrekordFrom), (int idrekordTo, string kod)> item in impeksp)
                                {
                                    DB.DodajPowiazanieIMPEKSP(tran, item.Key.tabelaFrom, item.Key.idrekordFrom, Ekspkonf.Idsystemout,
                                        item.Value.idrekordTo.ToString(), item.Value.kod, Ekspkonf.Wersjazrodla, 0);
                                    L?.Debug($"+IMPEKSP: ({item.Key.tabelaFrom}, {item.Key.idrekordFrom}) => ({item.Value.idrekordTo}, {item.Value.kod})");
                                }
                                tran.Commit();
                            }
                            catch (Exception ex)
                            {
                                tran.Rollback(); L?.Error("Błąd podczas zapisywania powiązań IMPEKSP: " + ex.Message);
                            }
                        }
                    }
                    finally
                    {
                        // Runs even if the export method throws. In that case nrpostatus still
                        // holds EKSPDETAIL_STATUS_DO_EKSPORTU and that status is saved, and the
                        // exception then reaches OnExecute, which fails the header.
                        DB.UsunBlokade(blokada);
                        DB.UaktualnijEkspDetailStatus(null, ekspdetail.Id, nrpostatus, info, exxkod);
                    }
                }
                else
                {
                    // Rows rejected by the checks are saved with their reason and no external
                    // code.
                    DB.UaktualnijEkspDetailStatus(null, ekspdetail.Id, nrpostatus, info, "");
                }

                // Turns the final row status into the header status and a log level. Successful
                // rows are logged only when the subclass returned an info text.
                switch (nrpostatus)
                {
                    case EKSPDETAIL_STATUS_WYEKSPORTOWANO: if (!string.IsNullOrWhiteSpace(info)) L?.Info("  - " + info); break;
                    case EKSPDETAIL_STATUS_BLAD:
                    case EKSPDETAIL_STATUS_BRAK_DANYCH: status = FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_E; L?.Error("  - " + info); break;
                    case EKSPDETAIL_STATUS_ANULOWANO:
                    case EKSPDETAIL_STATUS_ANULOWANO_BLOKADA:
                    case EKSPDETAIL_STATUS_ANULOWANO_ARC:
                    case EKSPDETAIL_STATUS_ANULOWANO_USUNIETY:
                    case EKSPDETAIL_STATUS_ANULOWANO_TIMEOUT:
                    case EKSPDETAIL_STATUS_ANULOWANO_JUZ_ISTNIEJE: L?.Warning("  - " + info); if (status < FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_W) status = FieldValues.EKSPHEAD.STATUS.ZAKONCZONO_W; break;
                }

                // Every row adds one line, including an empty one when info is empty, so the log
                // lines up with the rows.
                log = log + info + "\r\n";
            }
            // For example, 2 successful rows out of 3 gives "Wyeksportowano 2/3".
            statusinfo = $"Wyeksportowano {nrposok}/{ekspdetaile.Length}";
            return status;
        }


        /// <summary>
        /// FK may be null when OnStart stopped before creating it, hence the null-conditional
        /// disconnect.
        /// </summary>
        public override void OnStop()
        {
            L?.Info("");
            FK?.Disconnect();
            base.OnStop();
        }

        public override void OnHelp()
        {
            base.OnHelp();
            ListHelpParam(CmdLineArgs.EKSPKONF_ID, false, "ID konfiguracji eksportu (EKSKONF.ID)", "1");
            ListHelpParam(CmdLineArgs.ZWZADANIA_ID, false, "ID zadania wsadowego", "-6");
        }

        /// <summary>
        /// The base checks still run. A missing or non-numeric value turns into 0 through ToIntDef
        /// and is rejected with a sample command line, whatever the base result was.
        /// </summary>
        public override bool OnCheckArgs()
        {
            bool result = base.OnCheckArgs();
            idEkspkonf = Env.WartoscPrzelacznika(CmdLineArgs.EKSPKONF_ID, "").ToIntDef(0);
            if (idEkspkonf <= 0)
            {
                L.Error("Nie określono konfiguracji eksportu (" + CmdLineArgs.EKSPKONF_ID + ")!");
                L.Error($"Przykładowe parametry: -{CmdLineArgs.DBHOST}=127.0.0.1 -{CmdLineArgs.NOCLOSE} -{CmdLineArgs.LOGLEVEL}=0 -{CmdLineArgs.DBPATH}=alias -{CmdLineArgs.EKSPKONF_ID}=51 -{CmdLineArgs.ZWZADANIA_ID}=-23");
                return false;
            }

            return result;
        }

        #endregion
        #region Metody klasy GoNetEksportApp

        /// <summary>
        /// Every check returns false on its first failure, and OnStart then stops.
        /// </summary>
        bool GetKonf()
        {
            Ekspkonf = DB.GetDbEntity<Ekspkonf>(idEkspkonf);
            if (Ekspkonf == null)
            {
                L.Error($"Nie udało się pobrać konfiguracji eksportu o ID = {idEkspkonf}!");
                return false;
            }
            L.Info($"Pobrano konfigurację eksportu \"{Ekspkonf.Nazwa}\" (ekspkonf.id={idEkspkonf})");
            
            if (Ekspkonf.Idsystemout != IdSystemOut)
            {
                L.Error($"Konfiguracja eksportu o podanym ID = {Ekspkonf.Id} nie dotyczy programu {SystemOut}");
                return false;
            }
            // Saves the configuration into a static field of the database SQL class, so code
            // reached through that class sees this configuration.
            GoNetEksportDb.SQL.ekspkonf = Ekspkonf;
            
            // An empty path is allowed; a non-empty path must be an existing directory.
            if (!string.IsNullOrWhiteSpace(Ekspkonf.Sciezka) && !Directory.Exists(Ekspkonf.Sciezka))
            {
                L.Error("Nieprawidłowa ścieżka do katalogu instalacyjnego (" + Ekspkonf.Sciezka + ")!");
                return false;
            }

            // Taken before any header-level override, so it holds the configuration exactly as
            // loaded.
            PoczatkowyStanEkspkonfDodatkowe = Ekspkonf.Dodatkowe;
            
            int idkonfimport = StringList.ValueNL(Ekspkonf.Dodatkowe, "IDKONFIMPORT", "").ToIntDef(0);
            if (idkonfimport <= 0)
            {
                L.Error($"Konfiguracja eksportu o podanym ID = {Ekspkonf.Id} nie zawiera prawidłowej konfiguracji importu!");
                return false;
            }
            Konfimport = DB.GetDbEntity<Konfimport>(idkonfimport);
            if (Konfimport == null)
            {
                L.Error($"Nie znaleziono konfiguracji importu o podanym ID = {idkonfimport}!");
                return false;
            }

            // On Windows the account name comes as domain\name, for example "NT AUTHORITY\SYSTEM";
            // only the part after the last backslash is compared.
            if (OperatingSystem.IsWindows() && System.Security.Principal.WindowsIdentity.GetCurrent().Name.Split('\\').Last() == "SYSTEM")
            {
                L.Error("Usługa GoNet nie może działać na koncie systemowym!");
                return false;
            }

            // For this target, the folder must contain Soneta.Start.dll. The first 8 characters of
            // this program's version must equal those of the DLL's file version; for example
            // "2306.1.3.0" and "2306.1.3" both give "2306.1.3". The length checks come first
            // because [..8] throws on a shorter string.
            if (Ekspkonf.Idsystemout == FieldValues.TYPPROGRAMU.ENOVA)
            {
                if (!File.Exists(Path.Combine(Ekspkonf.Sciezka, "Soneta.Start.dll")))
                {
                    L.Error("Sprawdź czy podany katalog '" + Ekspkonf.Sciezka + "' jest prawidłowy, ewentualnie zmień ustawienia. (1)");
                    return false;
                }
                if ((Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "").Length < 8)
                {
                    L.Error("Sprawdź czy podany katalog '" + Ekspkonf.Sciezka + "' jest prawidłowy, ewentualnie zmień ustawienia. (2)");
                    return false;
                }
                if ((FileVersionInfo.GetVersionInfo(Path.Combine(Ekspkonf.Sciezka, "Soneta.Start.dll")).FileVersion ?? "").Length < 8)
                {
                    L.Error("Sprawdź czy podany katalog '" + Ekspkonf.Sciezka + "' jest prawidłowy, ewentualnie zmień ustawienia. (3)");
                    return false;
                }
                if (Assembly.GetEntryAssembly()?.GetName().Version?.ToString()[..8] != FileVersionInfo.GetVersionInfo(Path.Combine(Ekspkonf.Sciezka, "Soneta.Start.dll")).FileVersion?[..8])
                {
                    L.Error("Sprawdź czy podany katalog '" + Ekspkonf.Sciezka + "' jest prawidłowy, ewentualnie zmień ustawienia. (4)");
                    return false;
                }
            }

            OnLogEkspkonf();

            return true;
        }

        #endregion

        /// <summary>
        /// FK is null when OnStart did not get as far as creating it, and then nothing runs.
        /// </summary>
        public override void OnTest()
        {
#pragma warning disable 436
            FK?.OnTest();
#pragma warning restore 436
        }
    }
}
