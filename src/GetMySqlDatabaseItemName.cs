/*
 * Lists the names of tables, views, triggers, procedures, functions and events in one database for
 * Get-MySqlDatabaseItemName. For each requested ItemType, WriteNames(ItemType) chooses a query and
 * runs it through DatabaseObjectNames.GetNames on the connection picked by SelectConnection. The
 * names are written either as plain strings or, with -Source, as labelled lines. The database name
 * enters the SQL as an escaped string literal, or as a quoted identifier for SHOW EVENTS.
 */
using System;
using System.Management.Automation;
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    [Cmdlet(VerbsCommon.Get, "MySqlDatabaseItemName")]
    public class GetMySqlDatabaseItemName : Cmdlet
    {
        /// <summary>
        /// Set once per record by SelectConnection: the piped or passed Connection, otherwise the
        /// module default.
        /// </summary>
        MySqlConnection internalConnection;

        [Parameter(Mandatory = false, Position = 0, ValueFromPipeline = true)]
        public MySqlConnection Connection { get; set; }

        [Parameter]
        public ItemType[] Type { get; set; }

        [Parameter]
        public SwitchParameter AllType { get; set; }

        [Parameter(Mandatory = true)]
        public string DatabaseName { get; set; }

        [Parameter]
        public SwitchParameter Source { get; set; }

        /// <summary>
        /// Escapes quotes and backslashes so the name can sit inside the single-quoted literals
        /// below; a null name becomes empty.
        /// </summary>
        private string EscapedDatabaseName => MySqlHelper.EscapeString(DatabaseName ?? string.Empty);

        /// <summary>
        /// SHOW EVENTS FROM takes an identifier rather than a string literal, so this form goes
        /// through DatabaseDump.QuoteName instead of literal escaping.
        /// </summary>
        private string QuotedDatabaseName => DatabaseDump.QuoteName(DatabaseName ?? string.Empty);

        /// <summary>
        /// With -Source each name becomes its own string, such as 'type: View name: v1 '; otherwise
        /// the array is enumerated so that each name is a separate pipeline object.
        /// </summary>
        private void WriteNames(string[] names, ItemType type)
        {
            if (Source)
            {
                string t = type.ToString();
                foreach (string item in names)
                {
                    base.WriteObject($"type: {t} name: {item} ", false);
                }
            }
            else
            {
                base.WriteObject(names, true);
            }
        }

        public enum ItemType
        {
            Table,
            View,
            Trigger,
            Procedure,
            Function,
            Event
        }

        /// <summary>
        /// The table, view and trigger queries select a single name column and so read index 0,
        /// while the SHOW statements return Db before Name and so read index 1. A value outside the
        /// enum writes nothing.
        /// </summary>
        private void WriteNames(ItemType type)
        {
            switch (type)
            {
                case ItemType.Table:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='{EscapedDatabaseName}' AND TABLE_TYPE ='BASE TABLE'",
                            DatabaseObjectNames.ObjectNameKind.table ),
                        ItemType.Table
                    );
                    break;
                case ItemType.View:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA = '{EscapedDatabaseName}'",
                            DatabaseObjectNames.ObjectNameKind.table ),
                        ItemType.View
                    );
                    break;
                case ItemType.Trigger:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SELECT TRIGGER_NAME FROM INFORMATION_SCHEMA.TRIGGERS WHERE TRIGGER_SCHEMA='{EscapedDatabaseName}'",
                            DatabaseObjectNames.ObjectNameKind.table ),
                        ItemType.Trigger
                    );
                    break;
                case ItemType.Procedure:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SHOW PROCEDURE STATUS WHERE DB='{EscapedDatabaseName}'",
                            DatabaseObjectNames.ObjectNameKind.method ),
                        ItemType.Procedure
                    );
                    break;
                case ItemType.Function:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SHOW FUNCTION STATUS WHERE DB='{EscapedDatabaseName}'",
                            DatabaseObjectNames.ObjectNameKind.method ),
                        ItemType.Function
                    );
                    break;
                case ItemType.Event:
                    WriteNames(
                        DatabaseObjectNames.GetNames(
                            internalConnection,
                            $"SHOW EVENTS FROM {QuotedDatabaseName}",
                            DatabaseObjectNames.ObjectNameKind.method ),
                        ItemType.Event
                    );
                    break;
                default:
                    break;
            }
        }

        protected override void ProcessRecord()
        {
            SelectConnection();

            // Without -AllType, Type must be given.
            ItemType[] types = default;

            if (AllType)
            {
                // These are listed in the order the items are queried and written.
                types = new ItemType[] { ItemType.Table, ItemType.View, ItemType.Trigger,
                    ItemType.Procedure, ItemType.Function, ItemType.Event };
            }
            else
            {
                types = Type;
            }

            if (types == null)
            {
                // ThrowTerminatingError throws, so the loop below runs only with a non-null array;
                // an empty -Type array writes nothing.
                ThrowTerminatingError(new ErrorRecord(
                    exception: new ArgumentException("Give -Type or -AllType"),
                    errorId: "MySqlNoItemType",
                    errorCategory: ErrorCategory.InvalidArgument,
                    targetObject: DatabaseName
                ));
            }

            for (int i = 0; i < types.Length; i++)
            {
                base.WriteVerbose($"Getting names for {types[i]}");
                WriteNames(types[i]);

                // Checked after each type, so a stop request still lets the current query finish
                // and its names be written.
                if (Stopping)
                {
                    base.WriteVerbose("Operation canceled");
                    break;
                }
            }
        }

        /// <summary>
        /// When neither connection exists this throws a terminating error, so the code after the
        /// call never sees a null internalConnection.
        /// </summary>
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

    }
}
