/*
 * Runs one SQL text on a caller-owned connection and returns all its result sets buffered in a
 * DataSet; the command and adapter are disposed here, the connection is not.
 */
using MySql.Data.MySqlClient;
using System.Data;

namespace it.dorsarel.ps.mysql
{
    class MySQLQuery
    {
        public static DataSet SQLQuery(MySqlConnection Connection, string Query)
        {
            using MySqlCommand cmd = new MySqlCommand
            {
                Connection = Connection,
                CommandText = Query
            };

            using MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
            DataSet ds = new DataSet();

            // A statement with no result set leaves the DataSet with no tables, so callers that
            // index Tables[0] need a query that returns rows.
            adapter.Fill(ds);
            return ds;
        }

    }
}
