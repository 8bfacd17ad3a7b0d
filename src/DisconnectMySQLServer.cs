/*
 * Closes a MySQL connection for Disconnect-MySqlServer, either the one passed in or the module's
 * default, and writes the closed connection to the pipeline. Clearing
 * ModuleVariables.DefaultConnection stops later cmdlets from falling back on a closed connection.
 * When neither connection exists a non-terminating error is written, whereas an exception while
 * closing is terminating.
 */
using MySql.Data.MySqlClient;
using System.Management.Automation;

namespace it.dorsarel.ps.mysql
{
    [Cmdlet(VerbsCommunications.Disconnect, "MySqlServer")]
    public class DisconnectMySQLServer : Cmdlet
    {
        [Parameter(Mandatory = false, ValueFromPipeline = true, Position = 0)]
        public MySqlConnection Connection { get; set; }
        protected override void ProcessRecord()
        {
            try
            {
                if (Connection != null)
                {
                    Connection.Close();
                    // When the passed connection is also the default, the default is cleared as
                    // well.
                    if (Connection.Equals(ModuleVariables.DefaultConnection))
                    {
                        ModuleVariables.DefaultConnection.Close();
                        ModuleVariables.DefaultConnection = null;
                    }
                    WriteObject(Connection);
                }
                else if (ModuleVariables.DefaultConnection != null)
                {
                    ModuleVariables.DefaultConnection.Close();
                    // This is written before the field is cleared so that the closed object, not
                    // null, reaches the pipeline.
                    WriteObject(ModuleVariables.DefaultConnection);
                    ModuleVariables.DefaultConnection = null;
                }
                else
                {
                    System.ArgumentException argumentException = new System.ArgumentException("No connection to close");
                    // The target here is always null, because this branch runs only when the
                    // default connection is null.
                    ErrorRecord e = new ErrorRecord(argumentException, "MySqlDisconnectionException", ErrorCategory.ResourceUnavailable, ModuleVariables.DefaultConnection);
                    WriteError(e);
                }

            }
            catch (System.Exception ex)
            {
                ErrorRecord e = new ErrorRecord(ex, "MySqlDisconnectionException", ErrorCategory.ResourceUnavailable, ModuleVariables.DefaultConnection);
                ThrowTerminatingError(e);
            }
        }
    }
}
