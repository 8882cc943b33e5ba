// SQL Server stand-in: an ADO.NET provider that runs the site's SQL Server commands on PostgreSQL through Npgsql.
// It translates only what the site sends and PostgreSQL does not take: statements of one batch with no
// separator between them, and "exec Proc 'a','b'" (a function of stubs/SysBase.sql).
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace stubs
{
    public sealed class SqlServerStubFactory : DbProviderFactory
    {
        public static readonly SqlServerStubFactory Instance = new SqlServerStubFactory();

        public override DbConnection CreateConnection()
        {
            // Gives an NpgsqlConnection, so the connection string set on it must be in Npgsql's
            // format; SqlClientFactory gives a SqlConnection.
            return new NpgsqlConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerStubCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new NpgsqlParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new NpgsqlDataAdapter();
        }
    }

    public sealed class SqlServerStubCommand : DbCommand
    {
        private readonly NpgsqlCommand command = new NpgsqlCommand();

        public override string CommandText
        {
            get { return command.CommandText; }
            // The text is rewritten when set, so reading CommandText back gives the translated
            // SQL. SqlCommand returns the text as set and leaves batches and exec to SQL Server.
            set { command.CommandText = Translate(value); }
        }

        public override int CommandTimeout
        {
            get { return command.CommandTimeout; }
            set { command.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return command.CommandType; }
            set { command.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return command.Connection; }
            set { command.Connection = (NpgsqlConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return command.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return command.Transaction; }
            set { command.Transaction = (NpgsqlTransaction)value; }
        }

        public override void Cancel()
        {
            command.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public override void Prepare()
        {
            command.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return command.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return command.ExecuteReader(behavior);
        }

        // "exec Proc 'a','b'" -> "select * from Proc('a','b')"; a batch's statements are separated by ';'
        private static string Translate(string sql)
        {
            Match exec = Regex.Match(sql ?? "", @"^\s*exec\s+(\w+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
            {
                return "select * from " + exec.Groups[1].Value + "(" + exec.Groups[2].Value + ")";
            }
            int depth = 0;
            bool first = true;
            // Worked example: "select 1 select 2" becomes "select 1 ;select 2". A keyword inside a
            // quoted literal or inside parentheses gets no ';', so "insert into T values ((select
            // 1))" stays unchanged.
            return Regex.Replace(sql ?? "", @"'(?:[^']|'')*'|[()]|\b(?:select|insert|update|delete)\b", m =>
            {
                depth += m.Value == "(" ? 1 : m.Value == ")" ? -1 : 0;
                if (m.Value.Length == 1 || m.Value[0] == '\'' || depth > 0)
                {
                    return m.Value;
                }
                string statement = first ? m.Value : ";" + m.Value;
                first = false;
                return statement;
            }, RegexOptions.IgnoreCase);
        }
    }
}
