using System.Data;
using GoNetConsole;
using ZalleVia.Entities;

namespace GoNetEksport
{
    /// <summary>
    /// The export queue of the database: EKSPHEAD orders and their EKSPDETAIL rows.
    /// </summary>
    public class GoNetEksportDb : GoNetDb
    {
        /// <summary>
        /// Holds the export configuration of the run for queries built after it is loaded.
        /// </summary>
        public static class SQL
        {
            public static Ekspkonf ekspkonf;
        }

        /// <summary>
        /// Number of orders of the export configuration still waiting for export (status 0).
        /// </summary>
        public int IloscZlecen(int idEkspkonf)
        {
            return GetScalar<int>("SELECT COUNT(*) FROM EKSPHEAD WHERE IDEKSPKONF = @IDEKSPKONF AND STATUS = 0", 0, P("IDEKSPKONF", idEkspkonf));
        }

        public void UaktualnijEkspHeadStatus(IDbTransaction tran, int id, int status, string info, string log)
        {
            ExecuteNonQuery("UPDATE EKSPHEAD SET STATUS = @STATUS, STATUSINFO = @STATUSINFO, LOG = @LOG WHERE ID = @ID", tran,
                P("STATUS", status), P("STATUSINFO", info), P("LOG", log), P("ID", id));
        }

        public void UaktualnijEkspDetailStatus(IDbTransaction tran, int id, int status, string info, string exxkod)
        {
            ExecuteNonQuery("UPDATE EKSPDETAIL SET STATUS = @STATUS, STATUSINFO = @STATUSINFO, EXXKOD = @EXXKOD WHERE ID = @ID", tran,
                P("STATUS", status), P("STATUSINFO", info), P("EXXKOD", exxkod), P("ID", id));
        }
    }
}
