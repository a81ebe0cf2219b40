/*
 * Runs SQL against the database given by Database.ConnectionString. Select fills a DataTable that
 * callers read through Table or test with SatirVarMi, while InUpDe runs a statement whose result
 * is not kept. Each call opens its own connection, but the last Select result stays in a field
 * until the next Select, so Table must be read before another Select on the same instance.
 */
using System.Data.SqlClient;
using System.Data;

namespace ValdeRel.Database
{
    public class DbManager
    {
        SqlConnection? con;
        SqlDataAdapter? adaptor;
        DataTable? dtblRequests;
        IDataReader? reader;
        SqlCommand? cmd;
        /// <summary>
        /// True only after a Select that returned at least one row; false before any Select or on
        /// an empty result.
        /// </summary>
        public bool SatirVarMi
        {
            get
            {
                return HasRows();
            }
        }
        public IDataReader Reader
        {
            get
            {
                return reader!;
            }
        }
        public DataTable Table
        {
            get
            {
                return dtblRequests!;
            }
        }
        public void Select(string sorgu)
        {
            Database db = new Database();
            con = new SqlConnection(db.ConnectionString());
            con.Open();
            adaptor = new SqlDataAdapter(sorgu, con);
            dtblRequests = new DataTable();
            // Fill copies all rows into a new DataTable, so Table stays readable after the
            // connection closes.
            adaptor.Fill(dtblRequests);
            con.Close();
        }
        public void Select(string sorgu, params SqlParameter[] parametreler)
        {
            Database db = new Database();
            con = new SqlConnection(db.ConnectionString());
            con.Open();
            adaptor = new SqlDataAdapter(sorgu, con);
            // Values are bound as SqlCommand parameters rather than spliced into sorgu; a
            // SqlParameter already held by another command's collection throws here.
            adaptor.SelectCommand.Parameters.AddRange(parametreler);
            dtblRequests = new DataTable();
            adaptor.Fill(dtblRequests);
            con.Close();
        }
        /// <summary>
        /// Leaves dtblRequests untouched, so Table and SatirVarMi still show the last Select; the
        /// affected-row count is discarded.
        /// </summary>
        public void InUpDe(string sorgu)
        {
            Database db = new Database();
            using (con = new SqlConnection(db.ConnectionString()))
            using (cmd = new SqlCommand(sorgu, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }//güncelleme, silme, ekleme sorguları
        }
        private bool HasRows()
        {
            return dtblRequests != null && dtblRequests.Rows.Count > 0;
        }
    }
}
