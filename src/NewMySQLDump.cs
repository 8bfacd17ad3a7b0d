/*
 * Builds a SQL dump script for New-MySqlDatabaseDump and writes it to the pipeline as one string.
 * ProcessRecord picks a connection, optionally flushes the logs, then appends the script header,
 * grants, one block per database from DatabaseDump, user-defined functions and the footer, in that
 * order, and may finally flush privileges. The 'Skip object' set tunes each DatabaseDump through
 * its Skip flags, while each 'Include only' set turns on one part. A -Table dynamic parameter
 * appears only for a single named database. The dump helpers report through Log, and any exception
 * that escapes becomes a terminating error.
 */
using System;
using System.Management.Automation;
using System.Text;
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// 'Skip object' is the default set, so a call without an Only switch gets the individual Skip
    /// switches.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "MySqlDatabaseDump", DefaultParameterSetName = "Skip object")]
    [OutputType(typeof(string))]
    public class NewMySQLDump : Cmdlet, IDynamicParameters
    {
        [Parameter]
        public string DefaultCharacterSet { get; set; } ="utf8";
        /// <summary>
        /// Not tied to a parameter set, but copied to DatabaseDump only in the final branch of
        /// NewDatabaseDump.
        /// </summary>
        [Parameter]
        public SwitchParameter SkipDropDatabase;
        /// <summary>
        /// Non-null only when GetDynamicParameters offered -Table; PowerShell binds Table into this
        /// instance.
        /// </summary>
        private DynamicParameters dynamicParameters;
        MySqlConnection internalConnection;

        [Parameter(Position = 0, ValueFromPipeline = true)]
        public MySqlConnection Connection { get; set; }
        [Parameter]
        public SwitchParameter Grant { get; set; }
        [Parameter]
        public string[] User { get; set; }
        [Parameter(Mandatory = true)]
        public string[] Database { get; set; }
        [Parameter]
        public SwitchParameter IncludeUdf { get; set; }
        [Parameter]
        public SwitchParameter SkipDropUdf { get; set; }
        [Parameter]
        public SwitchParameter SkipScriptHeader { get; set; }
        [Parameter]
        public SwitchParameter SkipScriptFooter { get; set; }
        [Parameter]
        public SwitchParameter FlushLog { get; set; }
        [Parameter]
        public SwitchParameter FlushPrivileges { get; set; }

        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipCreateUsers { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipData { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipTable { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipView { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipTrigger { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipProcedure { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipFunction { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipEvent { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropTable { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropView { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropTrigger { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropProcedure { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropFunction { get; set; }
        [Parameter(ParameterSetName = "Skip object")]
        public SwitchParameter SkipDropEvent { get; set; }
        /// <summary>
        /// Each Only switch has its own parameter set, so at most one can be bound per call and
        /// none can be combined with the Skip switches.
        /// </summary>
        [Parameter(ParameterSetName = "Include only data")]
        public SwitchParameter OnlyData { get; set; }
        [Parameter(ParameterSetName = "Include only tables")]
        public SwitchParameter OnlyTable { get; set; }
        [Parameter(ParameterSetName = "Include only views")]
        public SwitchParameter OnlyView { get; set; }
        [Parameter(ParameterSetName = "Include only triggers")]
        public SwitchParameter OnlyTrigger { get; set; }
        [Parameter(ParameterSetName = "Include only procedures")]
        public SwitchParameter OnlyProcedure { get; set; }
        [Parameter(ParameterSetName = "Include only function")]
        public SwitchParameter OnlyFunction { get; set; }
        [Parameter(ParameterSetName = "Include only events")]
        public SwitchParameter OnlyEvent { get; set; }

        public object GetDynamicParameters()
        {
            // -Table is offered only when exactly one database name is given and that name is not
            // the all-databases marker '*'.
            if (Database != null && Database.Length == 1)
            {
                if (!Database[0].Equals("*"))
                {
                    dynamicParameters = new DynamicParameters();
                    return dynamicParameters;
                }
            }

            return null;
        }
        public class DynamicParameters
        {
            private string[] table;
            [Parameter]
            public string[] Table { get => table; set => table = value; }
        }

        /// <summary>
        /// Passed to DatabaseDump and UdfDump as a callback so they can report exceptions as
        /// non-terminating records tagged DumpException.
        /// </summary>
        private void Log(Exception e)
        {
            var errorRecord = new ErrorRecord(
                exception: e,
                errorId: "DumpException",
                errorCategory: ErrorCategory.WriteError,
                targetObject: null);
            WriteError(errorRecord);
        }
        private string ScriptHeader
        {
            get
            {
                // Each read builds a new header from the server's system variables, which is why
                // ProcessRecord reads it once.
                MySqlServerDumpScriptHeader header = new MySqlServerDumpScriptHeader(new SystemVariables(internalConnection), DefaultCharacterSet, "Server");
                return header.TransformText();
            }
        }
        private string ScriptFooter
        {
            get
            {
                MySqlServerDumpScriptFooter footer = new MySqlServerDumpScriptFooter();
                return footer.TransformText();
            }
        }
        private void IncludeUdfBlock(StringBuilder script)
        {
            UdfDump udfDump = new UdfDump(internalConnection, Log);
            udfDump.SkipDropUdf = SkipDropUdf;
            udfDump.NewUdfDump();

            script.AppendLine(udfDump.Script);
        }
        private void IncludeGrantBlock(StringBuilder script)
        {
            // Without -User the constructor without a user list is used; SkipCreateUsers is passed
            // in either case.
            GrantDump grantDump = User == null ?
                new GrantDump(internalConnection, SkipCreateUsers) :
                new GrantDump(internalConnection, User, SkipCreateUsers);

            script.AppendLine(grantDump.Script);
        }
        private void IncludeDatabaseBlock(StringBuilder script)
        {
            //All databases
            if (Database.Length == 1 && Database[0].Equals("*"))
            {
                // A lone '*' dumps each schema that AvailableDatabases returns, and a stop request
                // is checked after each one.
                AvailableDatabases availableDatabases = new AvailableDatabases(internalConnection);
                foreach (var item in availableDatabases.Names)
                {
                    NewDatabaseDump(item, script);
                    if (Stopping) break;
                }
            }
            //Selected databases
            else if (Database.Length > 1)
            {
                // With several names each one is dumped as given, so a '*' among them is treated
                // as a literal name, and -Table is never offered.
                foreach (var item in Database)
                {
                    NewDatabaseDump(item, script);
                    if (Stopping) break;
                }
            }
            //All items in one database
            else if (Database.Length == 1 && !Database[0].Equals("*"))
            {
                // Only this single-database path can carry the -Table list, through
                // NewDatabaseDump; an empty Database array matches no branch and adds nothing.
                NewDatabaseDump(Database[0], script);
            }
        }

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
                System.ArgumentException argumentException = new System.ArgumentException("No connection to open");
                ErrorRecord e = new ErrorRecord(
                    exception: argumentException,
                    errorId: "MySqlDisconnectionException",
                    errorCategory: ErrorCategory.ResourceUnavailable,
                    targetObject: ModuleVariables.DefaultConnection);
                ThrowTerminatingError(e);
            }
        }
        protected override void ProcessRecord()
        {
            SelectConnection();

            try
            {
                //Flush logs
                if (FlushLog)
                {
                    // Runs before the script is built, on the same connection the dump then reads
                    // from.
                    MySQLQuery.SQLQuery(internalConnection,
                        "FLUSH LOGS");
                }

                StringBuilder script = new StringBuilder();

                //Script header
                if (!SkipScriptHeader)
                {
                    // Each part checks Stopping first, so a stop request leaves out the remaining
                    // parts and the final WriteObject is skipped.
                    if (!Stopping) script.AppendLine(ScriptHeader);
                }

                //---User dump
                if (Grant)
                {
                    if(!Stopping) IncludeGrantBlock(script);
                }

                //Database dump
                IncludeDatabaseBlock(script);

                //---UDF dump
                if (IncludeUdf)
                {
                    if(!Stopping) IncludeUdfBlock(script);
                }

                //Script footer
                if (!SkipScriptFooter)
                {
                    if (!Stopping) script.AppendLine(ScriptFooter);
                }

                // The whole dump is written as one string, so no output appears until every part
                // has been built.
                if(!Stopping) WriteObject(script.ToString());

                if (FlushPrivileges)
                {
                    MySQLQuery.SQLQuery(internalConnection,
                        "FLUSH PRIVILEGES");
                }
            }
            catch (Exception e)
            {
                // A failure before WriteObject means no script is written at all, because the
                // parts exist only in the StringBuilder.
                ErrorRecord errorRecord = new ErrorRecord(
                    exception: e,
                    errorId: "ProcessError",
                    errorCategory: ErrorCategory.InvalidOperation,
                    targetObject: null);
                ThrowTerminatingError(errorRecord);
            }
        }
        private void NewDatabaseDump(string databaseName, StringBuilder script)
        {
            DatabaseDump databaseDump = new DatabaseDump(internalConnection, databaseName, Log);

            // An Only switch sets one Skip flag to false and leaves every other flag, including
            // the Drop flags, as DatabaseDump initialises them; for example, -OnlyView sets only
            // SkipView.
            if (OnlyData)
            {
                databaseDump.SkipData = false;
            }
            else if (OnlyEvent)
            {
                databaseDump.SkipEvent = false;
            }
            else if (OnlyFunction)
            {
                databaseDump.SkipFunction = false;
            }
            else if (OnlyProcedure)
            {
                databaseDump.SkipProcedure = false;
            }
            else if (OnlyTable)
            {
                databaseDump.SkipTable = false;
            }
            else if (OnlyTrigger)
            {
                databaseDump.SkipTrigger = false;
            }
            else if (OnlyView)
            {
                databaseDump.SkipView = false;
            }
            else
            {
                // In the default set every Skip and SkipDrop switch is copied, and an unset switch
                // gives false.
                databaseDump.SkipView = SkipView;
                databaseDump.SkipTrigger = SkipTrigger;
                databaseDump.SkipProcedure = SkipProcedure;
                databaseDump.SkipFunction = SkipFunction;
                databaseDump.SkipEvent = SkipEvent;
                databaseDump.SkipData = SkipData;
                databaseDump.SkipTable = SkipTable;
                databaseDump.SkipDropDatabase = SkipDropDatabase;
                databaseDump.SkipDropTable = SkipDropTable;
                databaseDump.SkipDropView = SkipDropView;
                databaseDump.SkipDropTrigger = SkipDropTrigger;
                databaseDump.SkipDropProcedure = SkipDropProcedure;
                databaseDump.SkipDropFunction = SkipDropFunction;
                databaseDump.SkipDropEvent = SkipDropEvent;
            }

            // A -Table list goes to the overload that takes table names; otherwise the
            // parameterless dump runs.
            if (dynamicParameters != null && dynamicParameters.Table != null)
            {
                databaseDump.NewDatabaseDump(dynamicParameters.Table);
            }
            else
            {
                databaseDump.NewDatabaseDump();
            }

            // Each database block is appended after the previous one, in the order the databases
            // were processed.
            script.AppendLine(databaseDump.Script);
        }
    }
}
