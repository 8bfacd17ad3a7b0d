/*
 * Loads the server's SHOW VARIABLES output into a name-to-value dictionary, every value kept as a
 * string, and records the version string the connection reports. Each instance runs the query
 * again, so it reflects the session at construction time.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;

namespace it.dorsarel.ps.mysql
{
    public class SystemVariables : Dictionary<string, string>
    {
        public string ServerVersion { get; private set; } = String.Empty;
        public SystemVariables(MySqlConnection connection)
        {
            ServerVersion = connection.ServerVersion;
            DataSet dataSet = MySQLQuery.SQLQuery(connection, "SHOW VARIABLES");

            for (int row = 0; row < dataSet.Tables[0].Rows.Count; row++)
            {
                // Add throws if a variable name appears twice in the result.
                Add(dataSet.Tables[0].Rows[row].ItemArray[0].ToString(), dataSet.Tables[0].Rows[row].ItemArray[1].ToString());
            }
        }
    }
}
