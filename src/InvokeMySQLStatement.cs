/*
 * Runs SQL statements for Invoke-MySqlQuery on the piped, passed or default connection and writes
 * each DataTable of every result to the pipeline. Each Query entry is either a string or a
 * ScriptBlock invoked with InputObject as its argument, so a stream of piped objects can produce
 * one statement per object. Bad entries and failing statements give non-terminating errors while
 * the remaining entries still run. With -PassThru the input object is written after its
 * statements.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Management.Automation;
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    [Cmdlet("Invoke", "MySqlQuery")]
    public class InvokeMySQLStatement : Cmdlet
    {
        MySqlConnection internalConnection;

        [Parameter(Mandatory = false, Position = 0, ValueFromPipeline = true)]
        public MySqlConnection Connection { get; set; }

        [Parameter(Mandatory = true, Position = 1, ValueFromPipelineByPropertyName = true)]
        [ScriptBlockTransformation]
        public object[] Query { get; set; }

        [Parameter]
        public SwitchParameter PassThru { get; set; }

        /// <summary>
        /// Passed as the only argument to each ScriptBlock in Query.
        /// </summary>
        [Parameter(ValueFromPipeline = true)]
        public object InputObject { get; set; }
        private void SelectConnection()
        {
            if (Connection != null)
            {
                internalConnection = Connection;
            }
            else if (ModuleVariables.DefaultConnection != null)
            {
                internalConnection = ModuleVariables.DefaultConnection;
            }
            else
            {
                ArgumentException exception = new ArgumentException(
                    message: "No connection to open"
                );
                ErrorRecord errorRecord = new ErrorRecord(
                    exception: exception,
                    errorId: "MySqlDisconnectionException",
                    errorCategory: ErrorCategory.ResourceUnavailable,
                    targetObject: ModuleVariables.DefaultConnection
                );
                ThrowTerminatingError(errorRecord);
            }
        }
        protected override void ProcessRecord()
        {
            SelectConnection();

            /*connection not opened*/
            if (internalConnection.State == ConnectionState.Closed)
            {
                ErrorRecord closedRecord = new ErrorRecord(
                    exception: new InvalidOperationException("Connection is closed"),
                    errorId: "MySqlConnectionClosed",
                    errorCategory: ErrorCategory.ResourceUnavailable,
                    targetObject: internalConnection
                );
                WriteError(closedRecord);
                return;
            }

            if (internalConnection != null)
            {
                string statement = string.Empty;

                // Entries run in the order given, and a stop request ends the loop before the next
                // entry starts.
                foreach (var item in Query)
                {
                    if (Stopping) break;

                    // Because the type test is exact, any other type, such as a number, is
                    // reported as bad rather than converted.
                    if (item.GetType() == typeof(ScriptBlock))
                    {
                        // Only the first value the script block returns is used as the statement
                        // text; a script block that returns nothing for this input runs no statement.
                        Collection<PSObject> output = (item as ScriptBlock).Invoke(InputObject);
                        if (output.Count == 0 || output[0] == null) continue;
                        statement = output[0].ToString();
                    }
                    else if (item.GetType() == typeof(string))
                    {
                        statement = item.ToString();
                    }
                    else
                    {
                        Exception exception = new ArgumentException($"Query parameter has bad type {item.GetType()}");
                        ErrorRecord errorRecord = new ErrorRecord(
                            exception: exception,
                            errorId: "MySqlBadQueryType",
                            errorCategory: ErrorCategory.InvalidType,
                            targetObject: item
                        );
                        WriteError(errorRecord);
                        continue;
                    }

                    try
                    {
                        DataSet dataSet = MySQLQuery.SQLQuery(internalConnection, statement);
                        // A query with several statements can return several tables, and each
                        // table is written as its own object.
                        foreach (DataTable table in dataSet.Tables)
                        {
                            WriteObject(table);
                        }
                    }
                    catch (Exception e)
                    {
                        // The target is the statement text, so the failing SQL is shown with the
                        // error.
                        ErrorRecord errorRecord = new ErrorRecord(
                            exception: e,
                            errorId: "MySql database error",
                            errorCategory: ErrorCategory.InvalidOperation,
                            targetObject: statement
                        );
                        WriteError(errorRecord);
                    }
                }
            }

            if (PassThru)
            {
                // Written once per record, after all of its statements, whether or not they
                // succeeded.
                WriteObject(InputObject);
            }
        }
    }
}
