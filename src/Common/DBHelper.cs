/*
 * Wraps SQL Server calls behind one shared instance. Command makes a command on a new connection
 * from Helper.GetCon, adds any parameters and opens it. Each Exe method then runs it and disposes
 * both the command and the connection, except ExeDataReader, whose reader closes the connection
 * when it is closed.
 */
using System.Data;
using System.Data.SqlClient;

namespace Common
{
    /// <summary>Runs SQL on the site's connection string; each call opens and closes its own connection.</summary>
    public class DBHelper
    {
        public static readonly DBHelper Instance = new DBHelper();

        SqlCommand Command(string sql, SqlParameter[] parameters)
        {
            var cmd = new SqlCommand(sql, new SqlConnection(Helper.GetCon()));
            // The params methods pass an empty array when called with no parameters; only
            // ExeDataReader passes null.
            if (parameters != null) cmd.Parameters.AddRange(parameters);
            cmd.Connection.Open();
            return cmd;
        }

        public int ExeNonquery(string sql, params SqlParameter[] parameters)
        {
            // Disposing a SqlCommand does not close its connection, so the inner using does.
            using (var cmd = Command(sql, parameters))
            using (cmd.Connection)
                return cmd.ExecuteNonQuery();
        }

        public object ExeScalar(string sql, params SqlParameter[] parameters)
        {
            using (var cmd = Command(sql, parameters))
            using (cmd.Connection)
                return cmd.ExecuteScalar();
        }

        public DataSet ExeDataSet(string sql, params SqlParameter[] parameters)
        {
            var ds = new DataSet();
            using (var cmd = Command(sql, parameters))
            using (cmd.Connection)
                new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>An open reader; closing it closes its connection.</summary>
        public SqlDataReader ExeDataReader(string sql)
        {
            return Command(sql, null).ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
