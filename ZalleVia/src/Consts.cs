/*
 * Holds the program's shared constants in nested static classes of Consts. They cover command-line
 * keys, Firebird and SQL Server connection defaults, export and import status codes, setting key
 * names, table numbers and code lists for documents, goods and orders. Most members are plain
 * values, and the few methods either build SQL text or translate between a numeric code and its
 * display name. BeforeAfterImport joins a procedure prefix with a suffix from a private array
 * indexed by a stage constant, so the constants and the array order must stay aligned. Several
 * groups repeat the same keys or numbers, and those copies must be kept equal by hand.
 */
namespace ZalleVia
{
  using System;
  using System.Data;
  using FirebirdSql.Data.FirebirdClient;

  public static class Consts {

    /// <summary>
    /// NOCLOSE is a read-only property, but the other keys are public static fields, not const, so
    /// any code can reassign them at run time. ExportCodes copies DBHOST, DBPATH, DBFILE, LOGLEVEL,
    /// DEBUG and AUTOCLOSE when it is first initialized, and later changes here do not reach those
    /// copies.
    /// </summary>
    public static class CmdLineArgs {
      public static string NOCLOSE { get { return "noclose"; } }

      public static string DBHOST = "dbhost";
      public static string DBPATH = "dbpath";
      public static string DBFILE = "dbfile";
      public static string DBUSER = "dbuser";
      public static string DBPASS = "dbpass";
      public static string LOGLEVEL = "loglevel";
      public static string DEBUG = "debug";
      public static string AUTOCLOSE = "autoclose";

      public static string TEST = "test";
      public static string PRETEST = "pretest";

      public static string KONFIMPORT_ID = "konfimport.id";
      
      public static string ZWZADANIA_ID = "zwzadania.id";
      public static string EKSPKONF_ID = "ekspkonf.id";

      public static string BZMOFF = "bzmoff";

      public static string APPNAME = "appname";
      public static string APPUSER = "appuser";
      public static string APPPASS = "apppass";
      public static string APPPATH = "apppath";

      public static string TYPE = "type";
    }

    /// <summary>
    /// The EKSPDETAIL_STATUS_* values are the same numbers as FieldValues.EKSPDETAIL.STATUS. The
    /// INFOBLOB_* strings equal FieldValues.KONFIMPORT.INFOBLOB.CENA_*, and every DODATKOWE_*
    /// string except IDKONFIMPORT equals a key in FieldValues.EKSPKONF.DODATKOWE, so a change to
    /// one copy must be repeated in the other.
    /// </summary>
    public static class ExportCodes {
      /// <summary>
      /// The three outcome levels start at 1, so 0 is not one of them and cannot be read as
      /// success.
      /// </summary>
      public const int WORK_DETAIL_OK = 1;
      public const int WORK_DETAIL_WARNING = 2;
      public const int WORK_DETAIL_ERROR = 3;

      /// <summary>
      /// The values run without gaps from 0 to 10, and ANULOWANO with its five ANULOWANO_* variants
      /// occupies 5 to 10.
      /// </summary>
      public const int EKSPDETAIL_STATUS_DO_EKSPORTU = 0;
      public const int EKSPDETAIL_STATUS_EKSPORTOWANE = 1;
      public const int EKSPDETAIL_STATUS_WYEKSPORTOWANO = 2; 
      public const int EKSPDETAIL_STATUS_BLAD = 3;
      public const int EKSPDETAIL_STATUS_BRAK_DANYCH = 4;
      public const int EKSPDETAIL_STATUS_ANULOWANO = 5;
      public const int EKSPDETAIL_STATUS_ANULOWANO_BLOKADA = 6;
      public const int EKSPDETAIL_STATUS_ANULOWANO_ARC = 7;
      public const int EKSPDETAIL_STATUS_ANULOWANO_USUNIETY = 8;
      public const int EKSPDETAIL_STATUS_ANULOWANO_TIMEOUT = 9;
      public const int EKSPDETAIL_STATUS_ANULOWANO_JUZ_ISTNIEJE = 10;

      public const string DODATKOWE_KONTRAHENT_GRUPASCIEZKA = "KONTRAHENT_GRUPASCIEZKA";
      public const string DODATKOWE_TOWARY_GRUPASCIEZKA = "TOWARY_GRUPASCIEZKA";

      public const string DODATKOWE_ZAMHEAD_SERIA = "ZAMHEAD_SERIA";
      public const string DODATKOWE_ZAMHEAD_IGNORUJ_STAN_GONET = "ZAMHEAD_IGNORUJ_STAN_GONET";
      public const string DODATKOWE_ZAMHEAD_DODAJ_KONTRAHENTA = "ZAMHEAD_DODAJ_KONTRAHENTA";
      public const string DODATKOWE_ZAMHEAD_DODAJ_TOWAR = "ZAMHEAD_DODAJ_TOWAR";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZS = "ZAMHEAD_DOKUMENTOBCY_ZS";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZS_PREFIX = "ZAMHEAD_DOKUMENTOBCY_ZS_PREFIX";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZS_SUFIX = "ZAMHEAD_DOKUMENTOBCY_ZS_SUFIX";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZZ = "ZAMHEAD_DOKUMENTOBCY_ZZ";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZZ_PREFIX = "ZAMHEAD_DOKUMENTOBCY_ZZ_PREFIX";
      public const string DODATKOWE_ZAMHEAD_DOKUMENTOBCY_ZZ_SUFIX = "ZAMHEAD_DOKUMENTOBCY_ZZ_SUFIX";
      public const string DODATKOWE_ZAMHEAD_OPIS_NUMEROBCY = "ZAMHEAD_OPIS_NUMEROBCY";
      public const string DODATKOWE_ZAMHEAD_OPIS_NUMEROBCY_PREFIX = "ZAMHEAD_OPIS_NUMEROBCY_PREFIX";
      public const string DODATKOWE_ZAMHEAD_OPIS_UWAGI = "ZAMHEAD_OPIS_UWAGI";
      public const string DODATKOWE_ZAMHEAD_OPIS_UWAGI_PREFIX = "ZAMHEAD_OPIS_UWAGI_PREFIX";
      public const string DODATKOWE_ZAMHEAD_OPIS_OPIS = "ZAMHEAD_OPIS_OPIS";
      public const string DODATKOWE_ZAMHEAD_OPIS_OPIS_PREFIX = "ZAMHEAD_OPIS_OPIS_PREFIX";

      public const string DODATKOWE_ZAMHEAD_CECHA_KATEGORIA = "ZAMHEAD_CECHA_KATEGORIA";
      public const string DODATKOWE_ZAMHEAD_ZZ_IDKATEGORII = "ZAMHEAD_ZZ_IDKATEGORII";
      public const string DODATKOWE_ZAMHEAD_SPOSOBDST = "ZAMHEAD_SPOSOBDOSTAWY";
      public const string DODATKOWE_ZAMHEAD_BUFOR = "ZAMHEAD_BUFOR";

      public const string DODATKOWE_FAKHEAD_DO_ZS = "FAKHEAD_DO_ZS";
      public const string DODATKOWE_FAKHEAD_DO_ZS_DATASPRZEDAZY_TERMINREALIZACJI = "FAKHEAD_DO_ZS_DATASPRZEDAZY_TERMINREALIZACJI";
      public const string DODATKOWE_FAKHEAD_DO_ZS_KOPIUJ_OPIS = "FAKHEAD_DO_ZS_KOPIUJ_OPIS";
      public const string DODATKOWE_FAKHEAD_DO_ZS_BUFOR = "FAKHEAD_DO_ZS_BUFOR";

      public const string DODATKOWE_IDKONFIMPORT = "IDKONFIMPORT";

      public const string INFOBLOB_CENA_DETAL = "C_CENY_IMPORT_DETAL";
      public const string INFOBLOB_CENA_A = "C_CENY_IMPORT_A";
      public const string INFOBLOB_CENA_B = "C_CENY_IMPORT_B";
      public const string INFOBLOB_CENA_C = "C_CENY_IMPORT_C";
      public const string INFOBLOB_CENA_D = "C_CENY_IMPORT_D";
      public const string INFOBLOB_CENA_ZAKUP = "C_CENY_IMPORT_ZAKUP";



      /// <summary>
      /// P_DBHOST, P_DBPATH, P_DBFILE, P_LOGLEVEL, P_DEBUG and P_AUTOCLOSE take the current
      /// CmdLineArgs values during type initialization. They therefore equal those keys unless a
      /// CmdLineArgs field is reassigned before ExportCodes is first touched.
      /// </summary>
      public static string P_SHOW = "SHOW";
      public static string P_DBHOST = Consts.CmdLineArgs.DBHOST;
      public static string P_DBPATH = Consts.CmdLineArgs.DBPATH;
      public static string P_DBFILE = Consts.CmdLineArgs.DBFILE;
      public static string P_CHECK = "sprawdz";
      public static string P_ID = "ID";
      public static string P_AUTOIMPORT = "AUTOIMPORT";
      public static string P_HANDLE = "HANDLE";
      public static string P_LOGLEVEL = Consts.CmdLineArgs.LOGLEVEL;
      public static string P_DEBUG = Consts.CmdLineArgs.DEBUG;
      public static string P_AUTOCLOSE = Consts.CmdLineArgs.AUTOCLOSE;

      /// <summary>
      /// WMCD_P_START to WMCD_P_ZAKOCZENIE form the sequence 2 to 8, while the three
      /// WMCD_P_ZAKOCZENIE_* values reuse 0 to 2. The value 2 is therefore both WMCD_P_START and
      /// WMCD_P_ZAKOCZENIE_E, and only the context tells them apart.
      /// </summary>
      public static int WMCD_P_START = 2;
      public static int WMCD_P_PRACUJE = 3;
      public static int WMCD_P_POSTEP = 4;
      public static int WMCD_P_LOG = 5;
      public static int WMCD_P_WARNING = 6;
      public static int WMCD_P_ERROR = 7;
      public static int WMCD_P_ZAKOCZENIE = 8;
      public static int WMCD_P_ZAKOCZENIE_OK = 0;
      public static int WMCD_P_ZAKOCZENIE_W = 1;
      public static int WMCD_P_ZAKOCZENIE_E = 2;

      /// <summary>
      /// LOG_NIE_PODANO_SCIEZKI names the KonfEksp.Sciezka setting inside its text, so renaming
      /// that setting means editing this string too. Being static fields rather than const, these
      /// texts can also be replaced at run time.
      /// </summary>
      public static string LOG_START = "Rozpoczęcie pracy";
      public static string LOG_KONIEC = "Koniec pracy";
      public static string LOG_ROZNA_ILOSC = "Niezgodna ilość danych";
      public static string LOG_BLOKADA_BLAD = "Nie można zablokować danych do eksportu";
      public static string LOG_BRAK_DANYCH = "Brak danych do przetworzenia";
      public static string LOG_DETAIL_PRZETWORZONY = "Pozycja jest już przetwarzana";
      public static string LOG_NIE_PODANO_SCIEZKI = "Brak konfiguracji ścieżki do zapisu (KonfEksp.Sciezka)";
      public static string LOG_BRAK_KONFIGURACJI = "Brak konfiguracji";

      public static int EKSPKONF_OPCJE_POWIAD_AUTORA_BLAD = 0;
      public static int EKSPKONF_OPCJE_POWIAD_AUTORA_OSTRZ = 1;
      public static int EKSPKONF_OPCJE_POWIAD_AUTORA_INFO = 2;


    }

    /// <summary>
    /// The GoNet* constants form a second connection set that uses SQL dialect 1 instead of 3 and
    /// has its own user. Charset and GoNetCharset are separate constants although both are WIN1250,
    /// the Windows Central European code page, so either can change without the other.
    /// </summary>
    public static class FirebirdDb {
      public const int Dialect = 3;
      public const string Charset = "WIN1250";
      /// <summary>
      /// This const of the System.Data enum type matches the ReadCommitted flag used in
      /// transactionOptions below.
      /// </summary>
      public const IsolationLevel IsolationLevel = System.Data.IsolationLevel.ReadCommitted;
      public const int Port = 3050;
      public const string Localhost = "127.0.0.1";
      /// <summary>
      /// sysdba is Firebird's built-in administrator account.
      /// </summary>
      public const string User = "sysdba";
      public const string Pass = "masterkey";
      /// <summary>
      /// In the Firebird ADO.NET provider, FetchSize is the number of rows fetched per round trip
      /// and PacketSize is the network packet size in bytes.
      /// </summary>
      public const int FetchSize = 1500;
      public const int PacketSize = 16384;
      /// <summary>
      /// With pooling on, the provider reuses open connections whose connection strings are
      /// identical instead of opening new ones.
      /// </summary>
      public const bool Pooling = true;

      public const int GoNetDialect = 1;
      public const string GoNetUser = "planer";
      public const string GoNetPass = "<GONET_DB_PASSWORD>";
      public const string GoNetCharset = "WIN1250";

      /// <summary>
      /// With RecVersion, a read returns the latest committed version of a row even while another
      /// transaction holds an uncommitted change to it. NoWait makes an update that collides with
      /// such a change fail at once with a lock conflict instead of waiting. The object is a
      /// shared, mutable static instance, so changing its TransactionBehavior affects every later
      /// transaction that uses it.
      /// </summary>
      public static FbTransactionOptions transactionOptions = new FbTransactionOptions { TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion | FbTransactionBehavior.NoWait };
      /// <summary>
      /// The added Read flag makes these transactions read-only, so the server rejects any write
      /// made inside them.
      /// </summary>
      public static FbTransactionOptions readTransactionOptions = new FbTransactionOptions { TransactionBehavior = FbTransactionBehavior.Read | FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion | FbTransactionBehavior.NoWait };
    }

    /// <summary>
    /// Each C_ON_IMPORT_* value is an index into C_ON_IMPORT_TABLES, so the constants must follow
    /// the array order. For example, C_ON_IMPORT_FAKHEAD is 6 and entry 6 is "_FAKHEAD".
    /// </summary>
    public static class BeforeAfterImport {
      public const int SP_ON_BEFORE_IMPORT_RESULT_BIT_POMIN = 0;

      public const int C_ON_IMPORT_IMPORT = 0;
      public const int C_ON_IMPORT_TOWARY = 1;
      public const int C_ON_IMPORT_STANYMAG = 2;
      public const int C_ON_IMPORT_TOWARYKODY = 3;
      public const int C_ON_IMPORT_KONTRAHENT = 4;
      public const int C_ON_IMPORT_KONTAKTY = 5;
      public const int C_ON_IMPORT_FAKHEAD = 6;
      public const int C_ON_IMPORT_FAKDETAIL = 7;
      public const int C_ON_IMPORT_FAKWPLATY = 8;
      public const int C_ON_IMPORT_MAGHEAD = 9;
      public const int C_ON_IMPORT_MAGDETAIL = 10;
      /// <summary>
      /// Entry 0 adds no suffix, so stage C_ON_IMPORT_IMPORT calls the bare prefix. Adding a stage
      /// means appending a suffix here and declaring a constant equal to its new index.
      /// </summary>
      private static string[] C_ON_IMPORT_TABLES = {
        "",
        "_TOWARY",
        "_STANYMAG",
        "_TOWARYKODY",
        "_KONTRAHENT",
        "_KONTAKTY", 
        "_FAKHEAD",
        "_FAKDETAIL",
        "_FAKWPLATY",
        "_MAGHEAD",
        "_MAGDETAIL"
      };

      /// <summary>
      /// Both prefixes are static fields read on every call, so a change to C_BEFORE shows up in
      /// the next BeforeImportSQL result.
      /// </summary>
      public static string C_BEFORE = "SP_ON_BEFORE_I";
      private static string C_AFTER = "SP_ON_AFTER_I";

      public static string BeforeImportSQL(int etap) {
        return "SELECT ORESULT, OMESSAGE FROM " + C_BEFORE + C_ON_IMPORT_TABLES[etap] + "(@AID)";
      }

      public static string AfterImportSQL(int etap) {
        return "SELECT ORESULT, OMESSAGE FROM " + C_AFTER + C_ON_IMPORT_TABLES[etap] + "(@AID)";
      }
    }

    public static class FieldValues {
      /// <summary>
      /// These values stand for "no value" in a field of each type: -1 for integers and OLE
      /// Automation date 0 for dates. They are static fields, not const, so they cannot serve as
      /// switch labels or optional-parameter defaults, and any code can reassign them.
      /// </summary>
      public static class Empty {
        public static string String = string.Empty;
        public static int Integer = -1;
        public static DateTime DateTime = DateTime.FromOADate(0);
      }

      /// <summary>
      /// _NAME is indexed by code, so its order must follow the constants from NONE (0) to POBRANIE
      /// (9).
      /// </summary>
      public static class IDFORMYPLATNOSCI {
        private static string[] _NAME = { "", "Gotówka", "Czek", "Przelew", "Kredyt", "Inne", "Karta", "Kompensata", "Przedpłata", "Pobranie" };
        public const int NONE = 0;
        public const int GOTOWKA = 1;
        public const int CZEK = 2;
        public const int PRZELEW = 3;
        public const int KREDYT = 4;
        public const int INNE = 5;
        public const int KARTA = 6;
        public const int KOMPENSATA = 7;
        public const int PRZEDPLATA = 8;
        public const int POBRANIE = 9;

        public const int DEFAULT = IDFORMYPLATNOSCI.GOTOWKA;

        /// <summary>
        /// A code from 0 to 9 returns its entry, and any other code returns Consts.String.EMPTY
        /// instead of throwing. For example, NAME(PRZELEW) returns "Przelew".
        /// </summary>
        public static string NAME(int aIdFormyPlatnosci) {
          if (aIdFormyPlatnosci < 0 || aIdFormyPlatnosci > 9) {
            return Consts.String.EMPTY;
          }
          return _NAME[aIdFormyPlatnosci];
        }

        /// <summary>
        /// Maps free text to a code in two passes over the names from GOTOWKA upward. The first
        /// pass looks for a whole-text match ignoring case, and the second looks for a name
        /// contained in the text, with the first hit in index order winning. Null or blank text
        /// gives NONE even when ifNotFound is set, while text with no match gives ifNotFound. For
        /// "karta - inne", the exact pass finds nothing, then "Inne" at 5 is found before "Karta"
        /// at 6, so the result is 5.
        /// </summary>
        public static int GET(string forma, int ifNotFound = NONE) {
          if (string.IsNullOrWhiteSpace(forma)) 
            return NONE;
          // rv keeps ifNotFound up to the check below, so the substring pass runs whenever the
          // exact pass returned nothing.
          int rv = ifNotFound;
          // Starting at GOTOWKA skips index 0, so no match can ever return NONE.
          for (int i = GOTOWKA; i < _NAME.Length; i++) {
            if (forma.Equals(_NAME[i], StringComparison.OrdinalIgnoreCase)) {
              return i;
            }
          }
          if (rv == ifNotFound) {
            for (int i = GOTOWKA; i < _NAME.Length; i++) {
              // This is a substring match: "Przelew bankowy" returns PRZELEW (3).
              if (forma.Contains(_NAME[i], StringComparison.OrdinalIgnoreCase)) {
                return i;
              }
              // Text such as "płatne za pobraniem" maps to POBRANIE (9).
              if (i == POBRANIE && forma.Contains("za pobraniem", StringComparison.OrdinalIgnoreCase)) {
                return i;
              }
            }
          }
          return rv;
        }

      }
  
      /// <summary>
      /// Codes start at 0 with ODBIOR_WLASNY and NONE is -1, so 0 is a real transport value here,
      /// unlike in IDFORMYPLATNOSCI. _NAME must keep the order of the constants 0 to 4.
      /// </summary>
      public class IDTRANSPORTU {
        private static string[] _NAME = { "Odbiór własny", "Nasz transport", "Kurier - dostawca", "Inny", "Kurier - odbiorca", };
        public const int NONE = -1;
        public const int ODBIOR_WLASNY = 0;
        public const int NASZ_TRANSPORT = 1;
        public const int KURIER_KOSZ_DOSTAWCY = 2;
        public const int INNY = 3;
        public const int KURIER_KOSZ_ODBIORCY = 4;

        /// <summary>
        /// Codes outside 0 to 4, NONE included, return Consts.String.EMPTY.
        /// </summary>
        public static string NAME(int aIdTransportu) {
          if (aIdTransportu < 0 || aIdTransportu > 4) {
            return Consts.String.EMPTY;
          }
          return _NAME[aIdTransportu];
        }

        /// <summary>
        /// Only an exact, case-insensitive match of a whole name counts, with no substring pass. So
        /// "Kurier" alone returns ifNotFound, while "kurier - odbiorca" returns 4. Null or blank
        /// text returns NONE whatever ifNotFound is.
        /// </summary>
        public static int GET(string transport, int ifNotFound = NONE) {
          if (string.IsNullOrWhiteSpace(transport))
            return NONE;
          int rv = ifNotFound;
          for (int i = ODBIOR_WLASNY; i < _NAME.Length; i++) {
            if (transport.Equals(_NAME[i], StringComparison.OrdinalIgnoreCase)) {
              return i;
            }
          }
          return rv;
        }


      }

      public static class EKSPDETAIL {
        public static class STATUS {
          public const int DO_EKSPORTU = 0;
          public const int EKSPORTOWANE = 1;
          public const int WYEKSPORTOWANO = 2; 
          public const int BLAD = 3;
          public const int BRAK_DANYCH = 4;
          public const int ANULOWANO = 5;
          public const int ANULOWANO_BLOKADA = 6;
          public const int ANULOWANO_ARC = 7;
          public const int ANULOWANO_USUNIETY = 8;
          public const int ANULOWANO_TIMEOUT = 9;
          /// <summary>
          /// This has the same value as ExportCodes.EKSPDETAIL_STATUS_ANULOWANO_JUZ_ISTNIEJE,
          /// though the name here drops the ANULOWANO prefix.
          /// </summary>
          public const int JUZ_ISTNIEJE = 10;
        }
      }

      /// <summary>
      /// Numbers from 2 upward mean different things here than in EKSPDETAIL.STATUS (ZAKONCZONO is
      /// 2 here, while WYEKSPORTOWANO is 2 there), so header and detail statuses cannot be compared
      /// directly.
      /// </summary>
      public static class EKSPHEAD {
        public static class STATUS {
          public const int DO_EKSPORTU = 0;
          public const int EKSPORTOWANE = 1;
          public const int ZAKONCZONO = 2;
          public const int ZAKONCZONO_W = 3;
          public const int ZAKONCZONO_E = 4;
          public const int ANULOWANO_U = 5; // ręcznie
          public const int ANULOWANO_T = 6; // timeout

 
        }
      }

      /// <summary>
      /// Each key string equals its constant's name, except ZAMHEAD_SPOSOBDST, whose text is
      /// ZAMHEAD_SPOSOBDOSTAWY. The four *_DEFAULT constants break that pattern and hold other
      /// texts.
      /// </summary>
      public static class EKSPKONF {
        public static class DODATKOWE {
          public const string KONTRAHENT_GRUPASCIEZKA = "KONTRAHENT_GRUPASCIEZKA";
          public const string TOWARY_GRUPASCIEZKA = "TOWARY_GRUPASCIEZKA";
          public const string TOWARY_JM_SZUKAJ_WG_SYNONIMU = "TOWARY_JM_SZUKAJ_WG_SYNONIMU";

          public const string ZAMHEAD_SERIA = "ZAMHEAD_SERIA";
          /// <summary>
          /// This is a value rather than a key name, kept beside ZAMHEAD_SERIA.
          /// </summary>
          public const string ZAMHEAD_SERIA_DEFAULT_ENOVA = "ZOO";

          public const string ZAMHEAD_IGNORUJ_STAN_GONET = "ZAMHEAD_IGNORUJ_STAN_GONET";
          public const string ZAMHEAD_DODAJ_KONTRAHENTA = "ZAMHEAD_DODAJ_KONTRAHENTA";
          public const string ZAMHEAD_DODAJ_TOWAR = "ZAMHEAD_DODAJ_TOWAR";
          public const string ZAMHEAD_DOKUMENTOBCY_ZS = "ZAMHEAD_DOKUMENTOBCY_ZS";
          public const string ZAMHEAD_DOKUMENTOBCY_ZS_PREFIX = "ZAMHEAD_DOKUMENTOBCY_ZS_PREFIX";
          public const string ZAMHEAD_DOKUMENTOBCY_ZS_SUFIX = "ZAMHEAD_DOKUMENTOBCY_ZS_SUFIX";
          public const string ZAMHEAD_DOKUMENTOBCY_ZZ = "ZAMHEAD_DOKUMENTOBCY_ZZ";
          public const string ZAMHEAD_DOKUMENTOBCY_ZZ_PREFIX = "ZAMHEAD_DOKUMENTOBCY_ZZ_PREFIX";
          public const string ZAMHEAD_DOKUMENTOBCY_ZZ_SUFIX = "ZAMHEAD_DOKUMENTOBCY_ZZ_SUFIX";

          public const string ZAMHEAD_OPIS_NUMERSTR = "ZAMHEAD_OPIS_NUMERSTR";
          public const string ZAMHEAD_OPIS_NUMERSTR_PREFIX = "ZAMHEAD_OPIS_NUMERSTR_PREFIX";
          public const string ZAMHEAD_OPIS_NUMEROBCY = "ZAMHEAD_OPIS_NUMEROBCY";
          public const string ZAMHEAD_OPIS_NUMEROBCY_PREFIX = "ZAMHEAD_OPIS_NUMEROBCY_PREFIX";

          public const string ZAMHEAD_OPIS_NUMEREXX = "ZAMHEAD_OPIS_NUMEREXX";
          public const string ZAMHEAD_OPIS_NUMEREXX_PREFIX = "ZAMHEAD_OPIS_NUMEREXX_PREFIX";

          public const string ZAMHEAD_OPIS_UWAGI = "ZAMHEAD_OPIS_UWAGI";
          public const string ZAMHEAD_OPIS_UWAGI_PREFIX = "ZAMHEAD_OPIS_UWAGI_PREFIX";
          public const string ZAMHEAD_OPIS_OPIS = "ZAMHEAD_OPIS_OPIS";
          public const string ZAMHEAD_OPIS_OPIS_PREFIX = "ZAMHEAD_OPIS_OPIS_PREFIX";

          public const string ZAMHEAD_NUMEROBCY = "ZAMHEAD_NUMEROBCY";
          /// <summary>
          /// Its text equals the suffix of ZAMHEAD_OPIS_NUMERSTR, not a full key.
          /// </summary>
          public const string ZAMHEAD_NUMEROBCY_DEFAULT = "NUMERSTR";
          public const string ZAMHEAD_NUMEROBCY_PREFIX = "ZAMHEAD_NUMEROBCY_PREFIX";
          public const string ZAMHEAD_NUMEROBCY_SUFIX = "ZAMHEAD_NUMEROBCY_SUFIX";

          public const string ZAMHEAD_CECHA_KATEGORIA = "ZAMHEAD_CECHA_KATEGORIA";
          public const string ZAMHEAD_ZZ_IDKATEGORII = "ZAMHEAD_ZZ_IDKATEGORII";
          public const string ZAMHEAD_SPOSOBDST = "ZAMHEAD_SPOSOBDOSTAWY";
          public const string ZAMHEAD_BUFOR = "ZAMHEAD_BUFOR";
          public const string ZAMHEAD_BUFOR_DEFAULT = "1";

          public const string FAKHEAD_DO_ZS = "FAKHEAD_DO_ZS";
          public const string FAKHEAD_DO_ZS_DATASPRZEDAZY_TERMINREALIZACJI = "FAKHEAD_DO_ZS_DATASPRZEDAZY_TERMINREALIZACJI";
          public const string FAKHEAD_DO_ZS_KOPIUJ_OPIS= "FAKHEAD_DO_ZS_KOPIUJ_OPIS";         
          public const string FAKHEAD_DO_ZS_BUFOR = "FAKHEAD_DO_ZS_BUFOR";

          public const string ZAPISZ_XML = "ZAPISZ_XML";

          public const string ZAMHEAD_ZD_IDKATEGORII = "ZAMHEAD_ZD_IDKATEGORII";
          public const string ZAMHEAD_REZERWUJ_STAN = "ZAMHEAD_REZERWUJ_STAN";
          public const string ZAMHEAD_REZERWACJA_DOSTAWY = "ZAMHEAD_REZERWACJA_DOSTAWY";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZK = "ZAMHEAD_NUMERZEWNETRZNY_ZK";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZK_PREFIX = "ZAMHEAD_NUMERZEWNETRZNY_ZK_PREFIX";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZK_SUFIX = "ZAMHEAD_NUMERZEWNETRZNY_ZK_SUFIX";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZD = "ZAMHEAD_NUMERZEWNETRZNY_ZD";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZD_PREFIX = "ZAMHEAD_NUMERZEWNETRZNY_ZD_PREFIX";
          public const string ZAMHEAD_NUMERZEWNETRZNY_ZD_SUFIX = "ZAMHEAD_NUMERZEWNETRZNY_ZD_SUFIX";
          public const string ZAMHEAD_PODTYTUL_ZK = "ZAMHEAD_PODTYTUL_ZK";
          public const string ZAMHEAD_PODTYTUL_ZK_PREFIX = "ZAMHEAD_PODTYTUL_ZK_PREFIX";
          public const string ZAMHEAD_PODTYTUL_ZK_SUFIX = "ZAMHEAD_PODTYTUL_ZK_SUFIX";
          public const string ZAMHEAD_PODTYTUL_ZD = "ZAMHEAD_PODTYTUL_ZD";
          public const string ZAMHEAD_PODTYTUL_ZD_PREFIX = "ZAMHEAD_PODTYTUL_ZD_PREFIX";
          public const string ZAMHEAD_PODTYTUL_ZD_SUFIX = "ZAMHEAD_PODTYTUL_ZD_SUFIX";
          public const string ZAMHEAD_REALIZUJJAKO_ZK = "ZAMHEAD_REALIZUJJAKO_ZK";

          public const string ZAMHEAD_FLAGAWLASNA_ZD = "ZAMHEAD_FLAGAWLASNA_ZD";
          public const string ZAMHEAD_FLAGAWLASNA_ZK = "ZAMHEAD_FLAGAWLASNA_ZK";

          public const string ZAMHEAD_UWAGI_NUMERSTR = "ZAMHEAD_UWAGI_NUMERSTR";
          public const string ZAMHEAD_UWAGI_NUMERSTR_PREFIX = "ZAMHEAD_UWAGI_NUMERSTR_PREFIX";
          public const string ZAMHEAD_UWAGI_NUMEROBCY = "ZAMHEAD_UWAGI_NUMEROBCY";
          public const string ZAMHEAD_UWAGI_NUMEROBCY_PREFIX = "ZAMHEAD_UWAGI_NUMEROBCY_PREFIX";
          public const string ZAMHEAD_UWAGI_UWAGI = "ZAMHEAD_UWAGI_UWAGI";
          public const string ZAMHEAD_UWAGI_UWAGI_PREFIX = "ZAMHEAD_UWAGI_UWAGI_PREFIX";
          public const string ZAMHEAD_UWAGI_OPIS = "ZAMHEAD_UWAGI_OPIS";
          public const string ZAMHEAD_UWAGI_OPIS_PREFIX = "ZAMHEAD_UWAGI_OPIS_PREFIX";

          public const string ZAMHEAD_POZYCJA_OPIS = "ZAMHEAD_POZYCJA_OPIS";
          public const string ZAMHEAD_POZYCJA_OPIS_DEFAULT = "MODYFIKATOR";

          public const string FAKHEAD_DO_ZK = "FAKHEAD_DO_ZK";

          public const string EKSPORT_KATALOG = "EKSPORT_KATALOG";
          public const string EKSPORT_IDWYDRUK = "EKSPORT_IDWYDRUK";
          public const string EKSPORT_IDZRODLO = "EKSPORT_IDZRODLO";
          public const string EKSPORT_IDFORMAT = "EKSPORT_IDFORMAT";

          public const string KONTRAHENT_SKROT_MAX_DLUGOSC = "KONTRAHENT_SKROT_MAX_DLUGOSC";
          public const string KONTRAHENT_BLOKADA_ARC_LUB_USUNIETY = "KONTRAHENT_BLOKADA_ARC_LUB_USUNIETY";
          public const string KONTRAHENT_AKTUALIZUJ_DANE = "KONTRAHENT_AKTUALIZUJ_DANE";
          public const string KONTRAHENT_EKSPORTUJ_WWW = "KONTRAHENT_EKSPORTUJ_WWW";
          public const string TOWARY_AKTUALIZUJ_DANE = "TOWARY_AKTUALIZUJ_DANE";


        }
      }

      /// <summary>
      /// Both nested code sets use 0 for NONE, so an unset column reads as no kind and no type.
      /// </summary>
      public static class FAKHEAD {
        public static class IDRODZAJ {
          public const int NONE = 0;

          public const int ZALICZKOWA_SPRZED = 1;
          public const int ZALICZKOWA_ZAKUP = 2;
          public const int PROFORMA_SPRZED = 3;
          public const int PROFORMA_ZAKUP = 4;
          /// <summary>
          /// FAKHEAD.IDRODZAJ.PZ is 5 while MAGHEAD.IDTYPU.PZ is 3, so the two constants must not
          /// be mixed up.
          /// </summary>
          public const int PZ = 5;
        }

        public static class IDTYPU {
          public const int NONE = 0;

          public const int ZAKUP = 1;
          public const int SPRZEDAZ = 2;
          public const int ANULOWANA = 3;
        }

      }

      /// <summary>
      /// NONE is -1 and DETAL, at 0, is the default. The six groups 0 to 5 follow the same order as
      /// the six CENA_* keys in KONFIMPORT.INFOBLOB.
      /// </summary>
      public static class GRUPACENOWA {
        public const int NONE = -1;
        public const int DETAL = 0;
        public const int A = 1;
        public const int B = 2;
        public const int C = 3;
        public const int D = 4;
        public const int ZAKUP = 5;
        public const int DEFAULT = GRUPACENOWA.DETAL;
      }

      /// <summary>
      /// The CENA_* texts are the same as ExportCodes.INFOBLOB_CENA_*, so a change in one class
      /// must be repeated in the other.
      /// </summary>
      public static class KONFIMPORT {
        public static class INFOBLOB {
          public const string CENA_DETAL = "C_CENY_IMPORT_DETAL";
          public const string CENA_A = "C_CENY_IMPORT_A";
          public const string CENA_B = "C_CENY_IMPORT_B";
          public const string CENA_C = "C_CENY_IMPORT_C";
          public const string CENA_D = "C_CENY_IMPORT_D";
          public const string CENA_ZAKUP = "C_CENY_IMPORT_ZAKUP";
          public const string OPIS_TOWARU_DO = "C_OPIS_TOWARU_DO";
          /// <summary>
          /// These two are int values, unlike the string keys above them.
          /// </summary>
          public const int cOpisTowarDoModyfikatora = 0;
          public const int cOpisTowarDoOpisu = 1;


        }
      }

      /// <summary>
      /// There is no NONE member, so 0 means WZ rather than an empty type.
      /// </summary>
      public static class MAGHEAD {
        public static class IDTYPU {
          public const int WZ = 0;
          public const int WZK = 1;
          public const int MW = 2;
          public const int PZ = 3;
          public const int PZK = 4;
          public const int MP = 5;
        }
      }

      /// <summary>
      /// NISKI (2) is numerically above WYSOKI (1), so sorting by the raw value does not follow
      /// priority order.
      /// </summary>
      public static class PRIORYTET {
        public const int NORMALNY = 0;
        public const int WYSOKI = 1;
        public const int NISKI = 2;
        public const int DEFAULT = PRIORYTET.NORMALNY;
      }

      /// <summary>
      /// NONE is -1 and TOWAR, at 0, is the default.
      /// </summary>
      public static class TOWARY {
        public static class IDRODZAJ {
          public const int NONE = -1;
          public const int TOWAR = 0;
          public const int USLUGA = 1;
          public const int PRODUKT = 2;
          public const int KOSZT = 3;
          public const int OPAKOWANIE = 4;
          public const int DEFAULT = IDRODZAJ.TOWAR;
        }
      }

      /// <summary>
      /// Codes run from 1 to 13 with no member for 0, so 0 is not any program type.
      /// </summary>
      public static class TYPPROGRAMU {
        public const int FAKT = 1;
        public const int OPTIMA = 2;
        public const int SYMFONIA = 3;
        public const int SUBIEKT5 = 4;
        public const int SUBIEKTGT = 5;
        public const int WFMAG = 6;
        public const int FPPCS = 7;
        public const int FPP = 8;
        public const int XL = 9;
        public const int RAKS = 10;
        public const int ENOVA = 11;
        public const int SUBIEKTNEXO = 12;
        public const int SIMPLE = 13;
      }
     
      /// <summary>
      /// The three message types are 0 to 2, and the default is WIADOMOSC (0).
      /// </summary>
      public static class WIADOMOSCHEAD {
        public static class IDTYPU {
          public const int WIADOMOSC = 0;
          public const int INFORMACJA = 1;
          public const int PRZYPOMNIENIE = 2;
          public const int DEFAULT = WIADOMOSCHEAD.IDTYPU.WIADOMOSC;
        }
      }


      public static class ZAMHEAD {
        public static class IDTRANSPORTU {
          public const int ODBIOR_WLASNY = 0;
          public const int NASZ_TRANSPORT = 1;
          public const int FIRMA_SPEDYC = 2;
          public const int INNY = 3;
        }

        /// <summary>
        /// Order types start at 1 and there is no member for 0.
        /// </summary>
        public static class IDTYPU {
          public const int OD_ODBIORCY = 1;
          public const int DO_DOSTAWCY = 2;
          public const int DEFAULT = IDTYPU.OD_ODBIORCY;
        }

        /// <summary>
        /// STAN and STATUS are separate code sets: 2 is ZREALIZOWANE_DO_ODBIORU in STAN but
        /// ANULOWANE in STATUS.
        /// </summary>
        public static class STAN {
          public const int PRZYJETE = 0;
          public const int REALIZOWANE = 1;
          public const int ZREALIZOWANE_DO_ODBIORU = 2;
          public const int DO_WYJASNIENIA = 3;
          public const int ZAMKNIETE = 4;
          public const int DEFAULT = STAN.PRZYJETE;
        }

        public static class STATUS {
          public const int OFERTA = 0;
          public const int ZAAKCEPTOWANE = 1;
          public const int ANULOWANE = 2;
          public const int WSTRZYMANE = 3;
          public const int DEFAULT = STATUS.OFERTA;
        }
      }
     

    }

    public static class Apps {
      public const string EWSubiektNexoSfera = "EWSubiektNexoSfera.exe";
    }
    public static class Events {
      public const string ZAMHEAD = "ZAMOWIENIE"; // insert do zamhead, bo ZAMHEAD jest nazwą tabeli
      public const string EKSPHEAD = "EKSPHEAD";


    }
    /// <summary>
    /// Only 0 is success, and a run that ends with warnings returns 3. A caller that treats any
    /// non-zero code as failure will therefore treat warnings as failure too.
    /// </summary>
    public static class ExitCodes {
      public const int ExitCodeSuccess = 0;
      public const int ExitCodeError = 1;
      public const int ExitCodeTerminated = 2;
      public const int ExitCodeWarning = 3;
      public const int ExitCodeTerminatedTimeout = 4;
    }

    /// <summary>
    /// The values rise with the names from Debug (0) to Error (3).
    /// </summary>
    public static class LogLevel {
      public const int Debug = 0;
      public const int Info = 1;
      public const int Warning = 2;
      public const int Error = 3;
    }

    /// <summary>
    /// 1433 is SQL Server's standard port, and sa is its built-in administrator login.
    /// </summary>
    public static class SqlDB{
      public const string User = "sa";
      public const bool Pooling = true;
      public const int Port = 1433;
    }

    /// <summary>
    /// EMPTY is const, unlike FieldValues.Empty.String, so it can be used in switch labels and
    /// optional-parameter defaults. Both NAME methods return it for codes out of range.
    /// </summary>
    public static class String {
      public const string CRLF = "\r\n";
      public const string EMPTY = "";
    }

    /// <summary>
    /// Table numbers run without gaps from 0 to 100, then from 110 to 120, leaving 101 to 109
    /// unassigned, with 1000 and 2000 set aside for virtual views. Nothing here checks for
    /// duplicates, so a new number must not reuse an existing one.
    /// </summary>
    public static class Tables {
      public const int DOKUMENTOP = 0;
      public const int DOKUMENTY = 1;
      public const int DOKUMENTYBLB = 2;
      public const int FAKDETAIL = 3;
      public const int FAKHEAD = 4;
      public const int FAKWPLATY = 5;
      public const int FAXBODY = 6;
      public const int FAXDETAIL = 7;
      public const int FAXERROR = 8;
      public const int FAXHEAD = 9;
      public const int FORMPRODDETAIL = 10;
      public const int GRUPYADRESATOW = 11;
      public const int GRUPYETAPU = 12;
      public const int GRUPYINWESTYCJI = 13;
      public const int GRUPYKONTRAHENTOW = 14;
      public const int GRUPYPROJEKGRKONTRAH = 15;
      public const int GRUPYTOWAROWE = 16;
      public const int GRUPYUZYTKOWNIKOW = 17;
      public const int HISTORIA = 18;
      public const int HZ = 19;
      public const int HZSLOWNIK = 20;
      public const int INWESTYCJA = 21;
      public const int INWESTYCJAETAP = 22;
      public const int KONFIGURACJA = 23;
      public const int KONTAKTY = 24;
      public const int KONTRAHENT = 25;
      public const int KORESPONDENCJA = 26;
      public const int KORESPONDENCJADZIENNIK = 27;
      public const int MATDETAIL = 28;
      public const int MATHEAD = 29;
      public const int MODYFIKACJE = 30;
      public const int NOTATKI = 31;
      public const int OBDOKHEAD = 32;
      public const int OPERATOR = 33;
      public const int POCZTAHEAD = 34;
      public const int POLADODATKOWE = 35;
      public const int POWIADOMIENIA = 36;
      public const int REPINFO = 37;
      public const int REPZMIANY = 38;
      public const int SESJE = 39;
      public const int SESJELOG = 40;
      public const int SLOWNIK = 41;
      public const int TOWARY = 42;
      public const int TYP = 43;
      public const int WIADOMOSCBODY = 44;
      public const int WIADOMOSCHEAD = 45;
      public const int ZADANIA = 46;
      public const int ZADANIAOP = 47;
      public const int ZALACZNIKI = 48;
      public const int ZALACZNIKIBLB = 49;
      public const int ZAMCARGO = 50;
      public const int ZAMDETAIL = 51;
      public const int ZAMHEAD = 52;
      public const int ZAMMAGAZYN = 53;
      public const int ZAMPRODDETAIL = 54;
      public const int ZAMPRODHEAD = 55;
      public const int ZAMSERIAL = 56;
      public const int ZASOBY = 57;
      public const int ZASOBYREZERWACJE = 58;
      public const int SLOWNIKDETAIL = 59;
      public const int URZADZENIA = 60;
      public const int INSTALACJE = 61;
      public const int URZADZENIADANE = 62;
      public const int PRZEGLADY = 63;
      public const int KONTRAHENCIINSTALACJE = 64;
      public const int MIEJSCAINSTALACJI = 65;
      public const int OPERATORZYPOWIAZANI = 66;
      public const int MONITOROWANEPOLA = 67;
      public const int PARAMETRY = 68;
      public const int POCZTAKONF = 69;
      public const int WYDRUKI = 70;
      public const int WYDRUKILOG = 71;
      public const int WYDRUKISEL = 72;
      public const int GRUPYUPRAWNIEN = 73;
      public const int TOWARYOPISY = 74;
      public const int ZWHARMONOGRAMY = 75;
      public const int ZWLOG = 76;
      public const int ZWZADANIA = 77;
      public const int ZASOBYREZERWACJEDETAIL = 78;
      public const int MAGHEAD = 79;
      public const int MAGDETAIL = 80;
      public const int EKSPKONF = 81;
      public const int EKSPHEAD = 82;
      public const int EKSPDETAIL = 83;
      public const int TOWARYKODY = 84;
      public const int CTIKONF = 85;
      public const int WALUTY = 86;
      public const int KURSY = 87;
      public const int KURSYWALUT = 88;
      public const int KOLORY = 89;
      public const int ZAMDETAILDOST = 90;
      public const int QUICKSEARCH = 91;
      public const int OPERATORZYPODWLADNI = 92;
      public const int GRIDLAYOUT = 93;
      public const int ADRESYEMAIL = 94;
      public const int DEVICES = 95;
      public const int INWESTYCJATOWARY = 96;
      public const int ZAMWPLATY = 97;
      public const int TOWARYPOWIAZANE = 98;
      public const int POCZTAPRZYP = 99;
      public const int KONTRAHENTTOWARY = 100;


      // widoki wirtualne (TWIRT)
      public const int cIMPORT = 1000;
      /// <summary>
      /// 1000 and 2000 lie far above the real table numbers, so they cannot collide with them.
      /// </summary>
      public const int cEXPORT = 2000;

      // nowe tabele gonet 08/2020
      public const int PLANY = 110;
      public const int PLANY_OKRESY = 111;
      public const int PLANY_MNOZNIKI = 112;
      public const int PLANY_WAGI = 113;
      public const int PLANY_POZYCJE = 114;
      public const int PLANY_OPERATORZY = 115;
      public const int PLANY_KONTRAHENCI = 116;
      public const int PLANY_TOWARY = 117;
      public const int ZADANIAPRACE = 118;
      public const int ZADANIATOWARY = 119;
      /// <summary>
      /// This is the last number of the 110 block, so the next free number after it is 121.
      /// </summary>
      public const int OPERATORZYOFERTY = 120;
      
    }
  }
}
