using System;
using System.Data;
using System.Data.Common;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using ZalleVia;
using ZalleVia.DB;

namespace GoNetConsole
{
    /// <summary>
    /// The Firebird database of the programs: connection from Host, Name, User and Pass over the
    /// Consts.FirebirdDb settings, operator messages, record edit locks, links to external systems
    /// (IMPEKSP) and the write-back of exported orders.
    /// </summary>
    public class GoNetDb : Db
    {
        static GoNetDb()
        {
            // WIN1250 connections need the code page provider on .NET.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Only the main database stores links of exported records (see GoNetEksportApp).
        /// </summary>
        public bool BazaGlowna { get; set; } = true;

        public override DbProviderFactory Factory() => FirebirdClientFactory.Instance;

        public override string GetConnectionString()
        {
            return new FbConnectionStringBuilder
            {
                DataSource = string.IsNullOrWhiteSpace(Host) ? Consts.FirebirdDb.Localhost : Host,
                Port = Consts.FirebirdDb.Port,
                Database = Name,
                UserID = string.IsNullOrEmpty(User) ? Consts.FirebirdDb.User : User,
                Password = string.IsNullOrEmpty(Pass) ? Consts.FirebirdDb.Pass : Pass,
                Dialect = Consts.FirebirdDb.Dialect,
                Charset = Consts.FirebirdDb.Charset,
                Pooling = Consts.FirebirdDb.Pooling,
                FetchSize = Consts.FirebirdDb.FetchSize,
                PacketSize = Consts.FirebirdDb.PacketSize,
            }.ToString();
        }

        public override string GetServerVersion()
        {
            CheckConnection();
            return connection.ServerVersion;
        }

        /// <summary>
        /// Adds a message (WIADOMOSCHEAD) from sender idnadawcy (-1 is the system) to operator idodbiorcy.
        /// </summary>
        public void DodajWiadomosc(IDbTransaction tran, int idtypu, int idnadawcy, int idodbiorcy, string temat, string tresc, DateTime data, int priorytet)
        {
            ExecuteNonQuery("INSERT INTO WIADOMOSCHEAD (IDTYPU, IDNADAWCY, IDODBIORCY, TEMAT, TRESC, DATA, PRIORYTET) " +
                "VALUES (@IDTYPU, @IDNADAWCY, @IDODBIORCY, @TEMAT, @TRESC, @DATA, @PRIORYTET)", tran,
                P("IDTYPU", idtypu), P("IDNADAWCY", idnadawcy), P("IDODBIORCY", idodbiorcy), P("TEMAT", temat),
                P("TRESC", tresc), P("DATA", data), P("PRIORYTET", priorytet));
        }

        /// <summary>
        /// Takes the edit lock of a record for operator idoperatora (-1 is the system). When another
        /// holds it, returns false with the holder in blokista; otherwise blokada is the lock to hand
        /// to UsunBlokade.
        /// </summary>
        public bool ZalozBlokade(int idtabeli, int idrekordu, int idoperatora, out string blokista, out int blokada)
        {
            string Blokista() => GetScalar("SELECT COALESCE(KTO, '') FROM BLOKADY WHERE IDTABELI = @IDTABELI AND IDREKORDU = @IDREKORDU", (string)null,
                P("IDTABELI", idtabeli), P("IDREKORDU", idrekordu));
            blokada = -1;
            // Looked up first, so a held record is not an insert that Db logs as an error.
            blokista = Blokista();
            if (blokista != null)
            {
                return false;
            }
            blokista = "";
            try
            {
                ExecuteNonQuery("INSERT INTO BLOKADY (IDTABELI, IDREKORDU, IDOPERATORA, KTO) VALUES (@IDTABELI, @IDREKORDU, @IDOPERATORA, @KTO) RETURNING ID",
                    out var output, P("IDTABELI", idtabeli), P("IDREKORDU", idrekordu), P("IDOPERATORA", idoperatora),
                    P("KTO", Environment.UserName + "@" + Environment.MachineName), PO("ID"));
                blokada = output["ID"].As<int>();
                return true;
            }
            catch (FbException)
            {
                // taken by another between the look-up and the insert
                blokista = Blokista() ?? "";
                return false;
            }
        }

        public void UsunBlokade(int blokada)
        {
            if (blokada > 0)
            {
                ExecuteNonQuery("DELETE FROM BLOKADY WHERE ID = @ID", P("ID", blokada));
            }
        }

        /// <summary>
        /// Links a local record to the record exxid/exxkod of external system idsystemout, replacing
        /// an earlier link of the same record, system and source version.
        /// </summary>
        public void DodajPowiazanieIMPEKSP(IDbTransaction tran, int idtabeli, int idrekordu, int idsystemout, string exxid, string exxkod, int wersjazrodla, int typ)
        {
            ExecuteNonQuery("UPDATE OR INSERT INTO IMPEKSP (IDTABELI, IDREKORDU, IDSYSTEMOUT, EXXID, EXXKOD, WERSJAZRODLA, TYP) " +
                "VALUES (@IDTABELI, @IDREKORDU, @IDSYSTEMOUT, @EXXID, @EXXKOD, @WERSJAZRODLA, @TYP) " +
                "MATCHING (IDTABELI, IDREKORDU, IDSYSTEMOUT, WERSJAZRODLA)", tran,
                P("IDTABELI", idtabeli), P("IDREKORDU", idrekordu), P("IDSYSTEMOUT", idsystemout), P("EXXID", exxid),
                P("EXXKOD", exxkod), P("WERSJAZRODLA", wersjazrodla), P("TYP", typ));
        }

        /// <summary>
        /// Writes the external id and number of an exported order onto it, with the operator who changed it.
        /// </summary>
        public void AktualizujZamowienie(IDbTransaction tran, int idzamhead, int exxid, string exxkod, int idoperatora)
        {
            ExecuteNonQuery("UPDATE ZAMHEAD SET EXXID = @EXXID, NUMEREXX = @NUMEREXX, IDOPERATORAMOD = @IDOPERATORA WHERE ID = @ID", tran,
                P("EXXID", exxid), P("NUMEREXX", exxkod), P("IDOPERATORA", idoperatora), P("ID", idzamhead));
        }
    }
}
