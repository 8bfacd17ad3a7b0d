/*
 * Opens a MySQL connection for Connect-MySqlServer and stores it as the module's default
 * connection, which the other cmdlets fall back on when no connection is passed. The connection
 * string is either used as given and extended with credentials, or assembled from the server list,
 * port, character set, credentials and database. Credentials come from -Credential when it is
 * bound; otherwise GetDynamicParameters exposes UserName and Password through a
 * ManualUserNamePassword instance that PowerShell fills before BeginProcessing reads it. On
 * failure the new connection is disposed and a terminating error is raised.
 */
using MySql.Data.MySqlClient;
using System.Management.Automation;
using System.Text;

namespace it.dorsarel.ps.mysql
{
    [Cmdlet(VerbsCommunications.Connect, "MySqlServer")]
    public class ConnectMySQL : Cmdlet, IDynamicParameters
    {
        /// <summary>
        /// Set only when GetDynamicParameters ran without a bound Credential and null otherwise,
        /// which is why BeginProcessing checks it for null before reading it.
        /// </summary>
        ManualUserNamePassword manualUserNamePassword;

        /// <summary>
        /// Server and ConnectionString are mandatory in different parameter sets, so a call binds
        /// one of them; Port and Database exist only alongside Server.
        /// </summary>
        [Parameter(Mandatory = true, ParameterSetName = SetNames.CommonConnection)]
        public string[] Server { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = SetNames.CommonConnection)]
        public int Port { get; set; } = 3306;

        [Parameter(Mandatory = false, ParameterSetName = SetNames.CommonConnection)]
        public string Database { get; set; }

        [Parameter(Mandatory = true, ParameterSetName = SetNames.ConnectionString)]
        public string ConnectionString { get; set; }

        /// <summary>
        /// A public field, not a property, and read only when the connection string is built from
        /// Server.
        /// </summary>
        [Parameter]
        public string DefaultCharacterSet = "utf8";

        [Parameter(Mandatory = false)]
        public PSCredential Credential { get; set; }

        /// <summary>
        /// PowerShell calls this during binding and turns the returned object's Parameter-marked
        /// properties into extra parameters; returning null when Credential is bound hides UserName
        /// and Password.
        /// </summary>
        public object GetDynamicParameters()
        {
            if (Credential == null)
            {
                manualUserNamePassword = new ManualUserNamePassword();
                return manualUserNamePassword;
            }

            return null;
        }

        protected override void BeginProcessing()
        {
            MySqlConnection connection = null;

            try
            {
                string connectionString = string.Empty;

                if (ConnectionString != null)
                {
                    connectionString = ConnectionString;

                    if (Credential != null)
                    {
                        // Credential takes precedence over the manual pair; for example, the
                        // string 'server=h' becomes 'server=h;uid=u;pwd=p;'.
                        connectionString = string.Format("{0};uid={1};pwd={2};", connectionString, Credential.UserName, Credential.GetNetworkCredential().Password);
                    }
                    else if (manualUserNamePassword != null && manualUserNamePassword.UserName != null)
                    {
                        // Wrapping the SecureString in a PSCredential lets GetNetworkCredential
                        // return the plain-text password needed for the string.
                        PSCredential credential = new PSCredential(manualUserNamePassword.UserName, manualUserNamePassword.Password);
                        connectionString = string.Format("{0};uid={1};pwd={2};", connectionString, credential.UserName, credential.GetNetworkCredential().Password);
                    }
                }
                else if (Server != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append("server=");

                    // Hosts are joined by commas and the last one ends with a semicolon, so Server
                    // 'a','b' gives 'server=a,b;'.
                    for (int i = 0; i < Server.Length; i++)
                    {
                        if (i < Server.Length - 1)
                        {
                            stringBuilder.Append(string.Format("{0},", Server[i]));
                        }
                        else
                        {
                            stringBuilder.Append(string.Format("{0};", Server[i]));
                        }
                    }

                    // With the defaults this adds 'port=3306;charset=utf8;'.
                    stringBuilder.Append(string.Format("port={0};", Port));
                    stringBuilder.Append(string.Format("charset={0};", DefaultCharacterSet));

                    if (Credential != null)
                    {
                        stringBuilder.Append(string.Format("uid={0};", Credential.UserName));
                        stringBuilder.Append(string.Format("pwd={0};", Credential.GetNetworkCredential().Password));
                    }
                    else if (manualUserNamePassword != null && manualUserNamePassword.UserName != null)
                    {
                        PSCredential credential = new PSCredential(manualUserNamePassword.UserName, manualUserNamePassword.Password);
                        stringBuilder.Append(string.Format("uid={0};", credential.UserName));
                        stringBuilder.Append(string.Format("pwd={0};", credential.GetNetworkCredential().Password));
                    }

                    // A null or empty Database leaves the key out, so no schema is selected when
                    // the connection opens.
                    if (Database != null && Database != string.Empty)
                    {
                        stringBuilder.Append(string.Format("database={0};", Database));
                    }

                    // Makes the connector return zero dates as DateTime.MinValue instead of
                    // failing to convert them.
                    stringBuilder.Append("Convert Zero Datetime=True;");

                    connectionString = stringBuilder.ToString();
                    stringBuilder.Clear();
                }

                // Any previous default connection is replaced, without being closed here, once the
                // new one has opened.
                connection = new MySqlConnection(connectionString);
                connection.Open();
                ModuleVariables.DefaultConnection = connection;

                WriteObject(ModuleVariables.DefaultConnection);
            }
            catch (System.Exception ex)
            {
                // The target is the new connection if it was created before Open failed; the
                // default connection stays as it was.
                connection?.Dispose();
                ErrorRecord e = new ErrorRecord(ex, "MySqlConnectionException", ErrorCategory.ResourceUnavailable, connection);
                // ThrowTerminatingError stops the cmdlet, so no connection is written to the
                // pipeline on failure.
                ThrowTerminatingError(e);
            }
        }


        /// <summary>
        /// Parameter set names used by the attributes above; they must stay constants to be valid
        /// attribute arguments.
        /// </summary>
        private class SetNames
        {
            public const string CommonConnection = "Common connection parameters";
            public const string ConnectionString = "Connection string";
        }

        /// <summary>
        /// Holds the dynamic parameters; PowerShell sets its properties when -UserName or -Password
        /// is passed, and a null UserName means no credentials are added to the string.
        /// </summary>
        public class ManualUserNamePassword
        {
            private string userName;
            private System.Security.SecureString password;

            [Parameter]
            public string UserName { get => userName; set => userName = value; }
            [Parameter]
            public System.Security.SecureString Password { get => password; set => password = value; }
        }
    }
}
