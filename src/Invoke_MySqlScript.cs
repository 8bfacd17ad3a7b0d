/*
 * Runs whole SQL script files for Invoke-MySqlScript on the passed or default connection, one
 * MySqlScript per path in the order given. Each path is resolved against the current PowerShell
 * location, read as text and executed. The first failure ends the loop and is written as a
 * non-terminating error, so later files are not run.
 */
using MySql.Data.MySqlClient;
using System.IO;
using System.Management.Automation;

namespace it.dorsarel.ps.mysql
{
    [Cmdlet(VerbsLifecycle.Invoke, "MySqlScript")]
    public class Invoke_MySqlScript : PSCmdlet
    {
        /// <summary>
        /// Public fields rather than properties; PowerShell binds both.
        /// </summary>
        [Parameter(Mandatory = false, Position = 0, ValueFromPipeline = true)]
        public MySqlConnection Connection;

        [Parameter(Mandatory = true, Position = 1)]
        public string[] Path;

        MySqlConnection internalConnection;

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
                System.ArgumentException exception = new System.ArgumentException(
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
            base.ProcessRecord();
            SelectConnection();

            MySqlScript mySQLScript = null;

            try
            {
                foreach (string file in Path)
                {
                    if (Stopping) break;

                    mySQLScript = new MySqlScript(
                        connection: internalConnection,
                        query: File.ReadAllText(GetUnresolvedProviderPathFromPSPath(file))
                    );
                    mySQLScript.Execute();
                }
            }
            catch (System.Exception e)
            {
                // mySQLScript is assigned only after its file is read, so if reading file 2 fails
                // the target is the script built for file 1, and if the first read fails it is
                // null.
                ErrorRecord errorRecord = new ErrorRecord(
                    exception: e,
                    errorId: "ProcessException",
                    errorCategory: ErrorCategory.InvalidData,
                    targetObject: mySQLScript
                );
                WriteError(errorRecord);
            }
        }
    }
}
