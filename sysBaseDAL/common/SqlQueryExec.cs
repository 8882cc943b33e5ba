/*
 * Holds one SQL text and later runs it, without reading any rows, through sqlHelper.commExec on
 * the connection string given at run time.
 */
namespace sysBaseDAL.common
{
    /// <summary>
    /// 执行一条不返回数据的SQL
    /// </summary>
    public class SqlQueryExec
    {
        private readonly string sql;

        public SqlQueryExec(string sql)
        {
            this.sql = sql;
        }

        public void SqlQueryCommQuery(string connectionString)
        {
            new sqlHelper(connectionString).commExec(sql);
        }
    }
}
