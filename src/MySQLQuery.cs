using System.Management.Automation;
using System.Diagnostics.Tracing;
using MySql.Data.Common;
using MySql.Data.MySqlClient;
using System.Data;

namespace it.dorsarel.ps.mysql
{
    class MySQLQuery
    {
        public static DataSet SQLQuery(MySqlConnection Connection, string Query)
        {
            MySqlCommand cmd = new MySqlCommand
            {
                Connection = Connection,
                CommandText = Query
            };

            MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
            DataSet ds = new DataSet();

            adapter.Fill(ds);
            return ds;
        }

    }
}
