/*
 * Runs SQL text on a new connection opened for each call. CreateCommand opens that connection and
 * returns a command bound to it and to the text. getTableData reads the rows into a DataTable, and
 * commExecAndReturn just calls it. commExec runs the text without reading rows. Both close the
 * connection before they return.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace sysBaseDAL.common
{
    /// <summary>
    /// 执行SysBase的SQL：连接由web.config中SysBase连接字符串的providerName所指的DbProviderFactory打开
    /// </summary>
    public class sqlHelper
    {
        private readonly string connectionString;

        public sqlHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable getTableData(string sql)
        {
            DataTable dt = new DataTable();
            // The connection gets its own using, since disposing a DbCommand does not close its
            // connection; disposal runs reader, then connection, then command.
            using (DbCommand cmd = CreateCommand(sql))
            using (cmd.Connection)
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                dt.Load(reader);
            }
            return dt;
        }

        public DataTable commExecAndReturn(string sql)
        {
            return getTableData(sql);
        }

        public void commExec(string sql)
        {
            using (DbCommand cmd = CreateCommand(sql))
            using (cmd.Connection)
            {
                cmd.ExecuteNonQuery();
            }
        }

        private DbCommand CreateCommand(string sql)
        {
            // This needs a SysBase entry whose providerName is registered with
            // DbProviderFactories. The factory always comes from that entry, even when the
            // connection string passed in points elsewhere.
            DbProviderFactory factory = DbProviderFactories.GetFactory(ConfigurationManager.ConnectionStrings["SysBase"].ProviderName);
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            DbCommand cmd = factory.CreateCommand();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            return cmd;
        }
    }
}
