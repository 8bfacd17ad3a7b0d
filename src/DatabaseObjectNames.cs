/*
 * Runs a caller-supplied query and returns one column of the first result table as strings, one
 * per row, with the column index given by ObjectNameKind.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    public class DatabaseObjectNames
    {
        /// <summary>
        /// The values are column indexes: 0 for selects whose name is the first column, and 1 for
        /// SHOW PROCEDURE/FUNCTION STATUS and SHOW EVENTS, where Name follows Db.
        /// </summary>
        public enum ObjectNameKind
        {
            table = 0,
            method = 1
        }

        public static string[] GetNames(MySqlConnection connection, string query, ObjectNameKind kind )
        {
            return GetNames(connection, query, (int)kind);
        }

        private static string[] GetNames(MySqlConnection connection, string query, int itemIndex)
        {
            DataSet dataSet = MySQLQuery.SQLQuery(connection, query);
            string[] result = new string[dataSet.Tables[0].Rows.Count];

            for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
            {
                // ToString turns a DBNull cell into an empty string.
                result[i] = dataSet.Tables[0].Rows[i].ItemArray[itemIndex].ToString();
            }

            return result;
        }
    }
}
