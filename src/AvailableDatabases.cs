/*
 * Lists the schema names on a MySQL server, leaving out the three excluded in the query. It runs
 * one INFORMATION_SCHEMA query through MySQLQuery.SQLQuery and copies one column of each row into
 * Names.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    public class AvailableDatabases
    {
        public string[] Names { get; private set; }

        public AvailableDatabases(MySqlConnection connection) 
        {
            DataSet dataSet = MySQLQuery.SQLQuery(connection, 
                "SELECT * FROM INFORMATION_SCHEMA.SCHEMATA WHERE (SCHEMA_NAME<>'SYS') AND (SCHEMA_NAME<>'INFORMATION_SCHEMA') AND (SCHEMA_NAME<>'PERFORMANCE_SCHEMA')");
            Names = new string[dataSet.Tables[0].Rows.Count];

            for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
            {
                // Index 1 is SCHEMA_NAME, the second column of SCHEMATA after CATALOG_NAME; rows
                // keep the server's order because the query has no ORDER BY.
                Names[i] = dataSet.Tables[0].Rows[i].ItemArray[1].ToString();
            }
        }
    }
}
