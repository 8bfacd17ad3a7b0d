/*
 * Rebuilds CREATE FUNCTION ... SONAME statements for loadable functions listed in mysql.func.
 * NewUdfDump must be called before Script, or the list is empty. It reads the function name from
 * column 0, a return-type code from column 1 and the library file from column 2, and maps the code
 * to a RETURNS clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;


namespace it.dorsarel.ps.mysql
{
    public class UdfDump
    {
        public class UDFStatement
        {
            public string Name = String.Empty;
            public string Statement = String.Empty;
            public UDFStatement(string name, string statement)
            {
                this.Name = name;
                this.Statement = statement;
            }
        }
        public List<UDFStatement> CreateUdfStatements = new List<UDFStatement>();

        private MySqlConnection currentConnection;
        public bool SkipDropUdf;

        private LogException logException;

        /// <summary>
        /// Only stores its arguments; no query runs until NewUdfDump.
        /// </summary>
        public UdfDump(MySqlConnection currentConnection, LogException logException)
        {
            this.logException = logException;
            this.currentConnection = currentConnection;
        }

        /// <summary>
        /// Appends to CreateUdfStatements, so a second call adds every statement again.
        /// </summary>
        public void NewUdfDump()
        {
            try
            {
                DataSet dataSet = MySQLQuery.SQLQuery(currentConnection, "SELECT * FROM mysql.func");

                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    // Codes 0, 1, 2 and 4 map to STRING, REAL, INTEGER and DECIMAL, as the case
                    // comments say; a row with any other code is skipped with no statement and no
                    // log entry.
                    switch (Convert.ToInt32(dataSet.Tables[0].Rows[i][1]))
                    {
                        // The function name is inserted unquoted, while the library name is
                        // escaped inside a string literal.
                        case 0:
                            //String
                            this.CreateUdfStatements.Add(new UDFStatement(dataSet.Tables[0].Rows[i][0].ToString(), $"CREATE FUNCTION {dataSet.Tables[0].Rows[i][0].ToString()} RETURNS STRING SONAME '{MySqlHelper.EscapeString(dataSet.Tables[0].Rows[i][2].ToString())}'"));
                            break;
                        case 1:
                            //Real                        
                            this.CreateUdfStatements.Add(new UDFStatement(dataSet.Tables[0].Rows[i][0].ToString(), $"CREATE FUNCTION {dataSet.Tables[0].Rows[i][0].ToString()} RETURNS REAL SONAME '{MySqlHelper.EscapeString(dataSet.Tables[0].Rows[i][2].ToString())}'"));
                            break;
                        case 2:
                            // Integer
                            this.CreateUdfStatements.Add(new UDFStatement(dataSet.Tables[0].Rows[i][0].ToString(), $"CREATE FUNCTION {dataSet.Tables[0].Rows[i][0].ToString()} RETURNS INTEGER SONAME '{MySqlHelper.EscapeString(dataSet.Tables[0].Rows[i][2].ToString())}'"));
                            break;
                        case 4:
                            // Decimal
                            this.CreateUdfStatements.Add(new UDFStatement(dataSet.Tables[0].Rows[i][0].ToString(), $"CREATE FUNCTION {dataSet.Tables[0].Rows[i][0].ToString()} RETURNS DECIMAL SONAME '{MySqlHelper.EscapeString(dataSet.Tables[0].Rows[i][2].ToString())}'"));
                            break;
                        default:
                            // Unknown
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                if (logException != null)
                {
                    this.logException(exception);
                }
            }
        }
        /// <summary>
        /// Renders the collected statements through the template on every read.
        /// </summary>
        public string Script
        {
            get
            {
                MySqlServerUdfDumpScript script = new MySqlServerUdfDumpScript(this);
                return script.TransformText();
            }
        }
    }
}
