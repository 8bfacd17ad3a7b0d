/*
 * Builds a dump of one MySQL schema in memory and renders it as a script through Script. Table
 * CREATE text, table rows as INSERT text and per-table triggers go into TableDumps; views,
 * procedures, functions and events go into their own lists. All queries share the connection
 * passed in, on which the constructor first sets the session time zone and the current database,
 * so it must be constructed before NewDatabaseDump is called. A failure on one object is handed to
 * the log callback and that object is left out, so the other objects are still dumped. Results
 * accumulate: calling NewDatabaseDump again appends a second copy of every entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Text;
using System.Globalization;

using System.Text.RegularExpressions;



namespace it.dorsarel.ps.mysql
{

    public class DatabaseDump
    {
        public string DatabaseName { get; private set; } = String.Empty;
        public List<CreateStatement> TableStatements = new List<CreateStatement>();
        public List<TableContent> Content = new List<TableContent>();

        public List<TableDump> TableDumps = new List<TableDump>();

        public List<CreateViewStatement> ViewStatements = new List<CreateViewStatement>();
        public List<CreateRoutineStatement> ProcedureStatements = new List<CreateRoutineStatement>();
        public List<CreateRoutineStatement> FunctionStatements = new List<CreateRoutineStatement>();
        public List<CreateEventStatement> EventStatements = new List<CreateEventStatement>();
        public List<CreateRoutineStatement> TriggerStatements = new List<CreateRoutineStatement>();

        private MySqlConnection currentConnection;
        /// <summary>
        /// Each Skip flag starts true, so a fresh instance records only table names until a caller
        /// clears the flags it wants.
        /// </summary>
        public bool SkipView { get; set; } = true;

        public bool SkipTrigger { get; set; } = true;

        public bool SkipProcedure { get; set; } = true;

        public bool SkipFunction { get; set; } = true;

        public bool SkipEvent { get; set; } = true;

        public bool SkipData { get; set; } = true;

        public bool SkipTable { get; set; } = true;

        public bool SkipDropDatabase { get; set; } = true;

        public bool SkipDropTable { get; set; } = true;

        public bool SkipDropView { get; set; } = true;

        public bool SkipDropTrigger { get; set; } = true;

        public bool SkipDropProcedure { get; set; } = true;

        public bool SkipDropFunction { get; set; } = true;

        public bool SkipDropEvent { get; set; } = true;

        /// <summary>
        /// May be null; every catch below checks it before invoking, so with no callback failures
        /// are dropped silently.
        /// </summary>
        private LogException logException;

        /// <summary>
        /// Runs two statements at once, so the connection must be usable here; a failure in either
        /// propagates out of the constructor.
        /// </summary>
        public DatabaseDump(MySqlConnection currentConnection, string databaseName, LogException logException)
        {
            this.currentConnection = currentConnection;
            this.DatabaseName = databaseName;
            this.logException = logException;

            // With the session at UTC, MySQL returns TIMESTAMP values in UTC, so dumped row values
            // do not depend on the server's local zone.
            MySQLQuery.SQLQuery(this.currentConnection, "SET TIME_ZONE='+00:00'");
            // USE takes an identifier, not a string, so the name goes through QuoteName rather
            // than EscapeString.
            MySQLQuery.SQLQuery(this.currentConnection, $"USE {QuoteName(this.DatabaseName)}");
        }
        /// <summary>
        /// Quotes a name as an identifier: backticks are doubled, e.g. a`b becomes `a``b`.
        /// </summary>
        public static string QuoteName(string name) => "`" + name.Replace("`", "``") + "`";

        /// <summary>
        /// TABLE_TYPE='BASE TABLE' keeps views out of the table list; the schema name is compared
        /// as a string literal, so it is escaped as one.
        /// </summary>
        private void DumpTables()
        {
            String[] names = DatabaseObjectNames.GetNames(this.currentConnection, $"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='{MySqlHelper.EscapeString(DatabaseName)}' AND TABLE_TYPE ='BASE TABLE'", DatabaseObjectNames.ObjectNameKind.table);

            DumpTables(names);
        }

        /// <summary>
        /// Each table is dumped independently: if one TableDump constructor throws, that table is
        /// logged and missing from TableDumps while later tables still run. Names passed in are not
        /// checked against the schema; an unknown name fails inside TableDump and is only logged.
        /// </summary>
        private void DumpTables(string[] tableNames)
        {
            for (int i = 0; i < tableNames.Length; i++)
            {
                try
                {
                    this.TableDumps.Add(new TableDump(this.currentConnection, DatabaseName, tableNames[i], SkipTable, SkipData, SkipTrigger));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        // Only the message of the original exception is carried over, together
                        // with the table name.
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump table: {tableNames[i]}"));
                    }
                }
            }
        }
        /// <summary>
        /// Names come from INFORMATION_SCHEMA.VIEWS, and each CREATE text comes from SHOW CREATE
        /// VIEW with schema and view quoted separately, e.g. `db`.`v1`.
        /// </summary>
        private void DumpViews()
        {
            String[] views = DatabaseObjectNames.GetNames(this.currentConnection, $"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA = '{MySqlHelper.EscapeString(DatabaseName)}'", DatabaseObjectNames.ObjectNameKind.table);

            for (int i = 0; i < views.Length; i++)
            {
                try
                {
                    this.ViewStatements.Add(new CreateViewStatement(this.currentConnection, views[i], $"SHOW CREATE VIEW {QuoteName(DatabaseName)}.{QuoteName(views[i])}"));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump view: {views[i]}"));
                    }
                }
            }
        }
        /// <summary>
        /// SHOW ... STATUS filters by a string comparison on DB, hence EscapeString here and
        /// QuoteName in the SHOW CREATE that follows.
        /// </summary>
        private void DumpProcedures()
        {
            String[] procedures = DatabaseObjectNames.GetNames(this.currentConnection, $"SHOW PROCEDURE STATUS WHERE DB='{MySqlHelper.EscapeString(DatabaseName)}'", DatabaseObjectNames.ObjectNameKind.method);

            for (int i = 0; i < procedures.Length; i++)
            {
                try
                {
                    this.ProcedureStatements.Add(new CreateRoutineStatement(this.currentConnection, procedures[i], $"SHOW CREATE PROCEDURE {QuoteName(DatabaseName)}.{QuoteName(procedures[i])}"));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump procedure: {procedures[i]}"));
                    }
                }
            }
        }
        private void DumpFunctions()
        {
            // Same flow as procedures, reading SHOW FUNCTION STATUS and SHOW CREATE FUNCTION into
            // FunctionStatements.
            String[] functions = DatabaseObjectNames.GetNames(this.currentConnection, $"SHOW FUNCTION STATUS WHERE DB='{MySqlHelper.EscapeString(DatabaseName)}'", DatabaseObjectNames.ObjectNameKind.method);

            for (int i = 0; i < functions.Length; i++)
            {
                try
                {
                    this.FunctionStatements.Add(new CreateRoutineStatement(this.currentConnection, functions[i], $"SHOW CREATE FUNCTION {QuoteName(DatabaseName)}.{QuoteName(functions[i])}"));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump function: {functions[i]}"));
                    }
                }
            }
        }
        private void DumpEvents()
        {
            // SHOW EVENTS FROM takes the schema as an identifier, so unlike the other listings it
            // uses QuoteName.
            String[] events = DatabaseObjectNames.GetNames(this.currentConnection, $"SHOW EVENTS FROM {QuoteName(DatabaseName)}", DatabaseObjectNames.ObjectNameKind.method);

            for (int i = 0; i < events.Length; i++)
            {
                try
                {
                    this.EventStatements.Add(new CreateEventStatement(this.currentConnection, events[i], $"SHOW CREATE EVENT {QuoteName(DatabaseName)}.{QuoteName(events[i])}"));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump event: {events[i]}"));
                    }
                }
            }
        }

        /// <summary>
        /// Lists every trigger in the schema, not per table; the per-table triggers that TableDump
        /// gathers come from its own query.
        /// </summary>
        private void DumpTriggers()
        {
            String[] triggers = DatabaseObjectNames.GetNames(this.currentConnection, $"SELECT TRIGGER_NAME FROM INFORMATION_SCHEMA.TRIGGERS WHERE TRIGGER_SCHEMA='{MySqlHelper.EscapeString(DatabaseName)}'", DatabaseObjectNames.ObjectNameKind.table);

            for (int i = 0; i < triggers.Length; i++)
            {
                try
                {
                    this.TriggerStatements.Add(new CreateRoutineStatement(this.currentConnection, triggers[i], $"SHOW CREATE TRIGGER {QuoteName(DatabaseName)}.{QuoteName(triggers[i])}"));
                }
                catch (Exception ex)
                {
                    if (logException != null)
                    {
                        logException.Invoke(new Exception($"Exception {ex.Message} during dump trigger: {triggers[i]}"));
                    }
                }
            }
        }
        /// <summary>
        /// Runs the non-table parts in a fixed order (views, procedures, functions, events), each
        /// only when its Skip flag is false.
        /// </summary>
        private void NewDump()
        {
            if (!SkipView)
            {
                DumpViews();
            }

            if (!SkipProcedure)
            {
                DumpProcedures();
            }

            if (!SkipFunction)
            {
                DumpFunctions();
            }

            if (!SkipEvent)
            {
                DumpEvents();
            }
        }

        /// <summary>
        /// Dumps every base table of the schema, then the other objects.
        /// </summary>
        public void NewDatabaseDump()
        {
            DumpTables();
            NewDump();
        }
        /// <summary>
        /// Same as the overload above, but only for the given table names.
        /// </summary>
        public void NewDatabaseDump(string[] tableNames)
        {
            DumpTables(tableNames);
            NewDump();
        }

        /// <summary>
        /// Holds a name and the CREATE text read from one column of the first result row; TableDump
        /// passes column 1 because SHOW CREATE TABLE returns the table name in column 0 and the
        /// statement in column 1.
        /// </summary>
        public class CreateStatement
        {
            // table name...procedure,function,trigger and event
            public string Name { get; set; } = String.Empty;
            // Create Statement
            public string Statement { get; set; } = String.Empty;
            public CreateStatement(MySqlConnection connection, string objectName, string query, int itemPosition)
            {
                this.Name = objectName;

                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);
                // An empty result throws at Rows[0], which the calling loop logs. Each "\n"
                // becomes Environment.NewLine, so on Windows the text gets "\r\n" and elsewhere it
                // is unchanged.
                this.Statement = Regex.Replace(dataSet.Tables[0].Rows[0].ItemArray[itemPosition].ToString(), @"\n", Environment.NewLine);
            }
        }
        /// <summary>
        /// Turns every row of a table into one multi-row INSERT statement kept in a StringBuilder;
        /// TableData returns it as text.
        /// </summary>
        public class TableContent
        {
            public string TableData
            {
                get
                {
                    return this.InsertContent.ToString();
                }
            }
            public string TableName { get; private set; } = String.Empty;
            private StringBuilder InsertContent = new StringBuilder();
            public TableContent(MySqlConnection connection, string databaseName, string tableName)
            {
                this.TableName = tableName;
                // SELECT * loads the whole table into memory before any text is built.
                DataSet dataSet = MySQLQuery.SQLQuery(connection, $"SELECT * FROM {QuoteName(databaseName)}.{QuoteName(tableName)}");

                // With no rows, InsertContent stays empty and TableData is "", not an INSERT with
                // no values.
                if (dataSet.Tables[0].Rows.Count == 0)
                {
                    // Early exit on empty tables
                    return;
                }

                // Example: rows (1,'a') and (2,NULL) give "INSERT INTO `t` VALUES (1,'a')," then a
                // line break, then "(2,NULL)" and a line break; no semicolon is added here. The
                // table name is not schema-qualified, so the script relies on the database in use
                // when it runs.
                InsertContent.Append($"INSERT INTO {QuoteName(tableName)} VALUES ");
                int rowCounter = 0;
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    var currentRowContent = new StringBuilder();

                    for (int column = 0; column < dataSet.Tables[0].Columns.Count; column++)
                    {
                        // The literal form is chosen from the .NET type the DataSet gave the
                        // column, not from the MySQL type name.
                        Type columnType = dataSet.Tables[0].Columns[column].DataType;
                        // Stays NULL, unquoted, when the cell is DBNull.
                        var data = "NULL";

                        if (row.ItemArray[column] != DBNull.Value)
                        {
                            // Integral types are written bare; their ToString output has no group
                            // separators.
                            if (columnType == typeof(bool) || columnType == typeof(sbyte) || columnType == typeof(byte) || columnType == typeof(short) || columnType == typeof(int) || columnType == typeof(long) ||
                                columnType == typeof(ushort) || columnType == typeof(uint) || columnType == typeof(ulong))
                            {
                                data = row.ItemArray[column].ToString();
                            }
                            else if (columnType == typeof(decimal))
                            {
                                // en-US fixes the decimal point, e.g. 1.5 is written 1.5 even when
                                // the current culture would write 1,5.
                                data = ((decimal)row.ItemArray[column]).ToString(CultureInfo.GetCultureInfo("en-US"));
                            }
                            else if (columnType == typeof(float))
                            {
                                data = ((float)row.ItemArray[column]).ToString(CultureInfo.GetCultureInfo("en-US"));
                            }
                            else if (columnType == typeof(double))
                            {
                                data = ((double)row.ItemArray[column]).ToString(CultureInfo.GetCultureInfo("en-US"));
                            }
                            else if (columnType == typeof(DateTime))
                            {
                                // Quoted as 'yyyy-MM-dd HH:mm:ss' plus up to six fraction digits;
                                // FFFFFF drops trailing zeros, and the dot too when the fraction
                                // is zero.
                                data = $"'{((DateTime)row.ItemArray[column]).ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture)}'";
                            }
                            else if (columnType == typeof(TimeSpan))
                            {
                                // TIME runs past 24 hours: written as hours, not .NET's d.hh:mm:ss.
                                TimeSpan time = (TimeSpan)row.ItemArray[column];
                                // Example: 1 day 2 h 3 min 4.5 s has TotalHours 26.05, truncated
                                // to 26, giving '26:03:04.500000'; minus 1 h 30 min gives
                                // '-1:30:00.000000', since the sign is written once up front and
                                // the custom mm/ss format prints no sign.
                                data = $"'{(time < TimeSpan.Zero ? "-" : "")}{(long)Math.Abs(time.TotalHours)}:{time:mm\\:ss\\.ffffff}'";
                            }
                            else if (columnType == typeof(byte[]))
                            {
                                // Bytes become a hex literal, e.g. {0x0A, 0xFF} gives "0A-FF" from
                                // BitConverter, written X'0AFF'; an empty array gives X''.
                                data = $"X'{BitConverter.ToString((byte[])row.ItemArray[column]).Replace("-", String.Empty)}'";
                            }
                            else
                            {
                                // Any other type is written as its ToString text, escaped and
                                // single-quoted.
                                data = $"'{MySqlHelper.EscapeString(row.ItemArray[column].ToString())}'";
                            }
                        }

                        // Parentheses wrap each row: the first column opens "(", the last closes
                        // ")", and a one-column table opens and closes on the same value.
                        if (column == 0 && dataSet.Tables[0].Columns.Count == 1)
                        {
                            currentRowContent.Append($"({data})");
                        }
                        else if (column == 0)
                        {
                            currentRowContent.Append($"({data},");
                        }
                        else if (column == dataSet.Tables[0].Columns.Count - 1)
                        {
                            currentRowContent.Append($"{data})");
                        }
                        else
                        {
                            currentRowContent.Append($"{data},");
                        }
                    }
                    // Every row but the last gets a trailing comma, so the value list stays valid
                    // SQL.
                    if (rowCounter == dataSet.Tables[0].Rows.Count - 1)
                    {
                        // last
                        InsertContent.AppendLine(currentRowContent.ToString());
                    }
                    else
                    {
                        InsertContent.AppendLine($"{currentRowContent},");
                    }

                    rowCounter++;
                }
            }
        }

        // a table along with its content , belonging triggers and other catchups
        public class TableDump
        {
            public string TableName { get; set; }
            public CreateStatement CreateStatement { get; set; }
            public TableContent TableContent { get; set; }
            public List<CreateRoutineStatement> Triggers { get; set; } = new List<CreateRoutineStatement>();
            /// <summary>
            /// Each part is fetched only when its skip flag is false; a skipped part leaves
            /// CreateStatement or TableContent null and Triggers empty. An exception from any part
            /// propagates to DumpTables, so a partly built TableDump is discarded.
            /// </summary>
            public TableDump(MySqlConnection currentConnection, string databaseName, string tableName, bool skipTable, bool skipData, bool skipTrigger)
            {
                this.TableName = tableName;

                if (!skipTable)
                {
                    this.CreateStatement = new CreateStatement(currentConnection, tableName, $"SHOW CREATE TABLE {QuoteName(databaseName)}.{QuoteName(tableName)}", 1);
                }

                if (!skipData)
                {
                    this.TableContent = new TableContent(currentConnection, databaseName, tableName);
                }

                if (!skipTrigger)
                {
                    // Picks only the triggers attached to this table in this schema; both values
                    // are compared as string literals and escaped as such.
                    String[] triggers = DatabaseObjectNames.GetNames(currentConnection, $"SELECT TRIGGER_NAME FROM INFORMATION_SCHEMA.TRIGGERS WHERE EVENT_OBJECT_TABLE='{MySqlHelper.EscapeString(tableName)}' and EVENT_OBJECT_SCHEMA='{MySqlHelper.EscapeString(databaseName)}'", DatabaseObjectNames.ObjectNameKind.table);

                    foreach (var trigger in triggers)
                    {
                        this.Triggers.Add(new CreateRoutineStatement(currentConnection, trigger, $"SHOW CREATE TRIGGER {QuoteName(databaseName)}.{QuoteName(trigger)}"));
                    }
                }
            }
        }

        /// <summary>
        /// Holds the CREATE VIEW text and the character set and collation it was stored with, for
        /// the script template.
        /// </summary>
        public class CreateViewStatement
        {
            public string Name { get; private set; } = String.Empty;
            public string Statement { get; private set; } = String.Empty;
            public string CharacterSetClient { get; private set; } = String.Empty;
            public string CharacterSetResults { get; private set; } = String.Empty;
            public string CollationConnection { get; private set; } = String.Empty;
            public CreateViewStatement(MySqlConnection connection, string objectName, string query)
            {
                this.Name = objectName;
                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);

                // Reads SHOW CREATE VIEW columns 1 to 3: statement, character_set_client and
                // collation_connection.
                this.Statement = Regex.Replace(dataSet.Tables[0].Rows[0].ItemArray[1].ToString(), @"\n", Environment.NewLine);
                this.CharacterSetClient = dataSet.Tables[0].Rows[0].ItemArray[2].ToString();
                this.CollationConnection = dataSet.Tables[0].Rows[0].ItemArray[3].ToString();

                // Each view runs a full SHOW VARIABLES; character_set_results is the current
                // session value, not one stored with the view.
                SystemVariables variables = new SystemVariables(connection);

                this.CharacterSetResults = variables["character_set_results"];
            }
        }

        /// <summary>
        /// Holds the CREATE EVENT text with the sql_mode, time zone, character sets and collations
        /// it was defined under.
        /// </summary>
        public class CreateEventStatement
        {
            public string Name { get; private set; } = String.Empty;
            public string SqlMode { get; private set; } = String.Empty;
            public string TimeZone { get; private set; } = String.Empty;
            public string Statement { get; private set; } = String.Empty;
            public string CharacterSetClient { get; private set; } = String.Empty;
            public string CollationConnection { get; private set; } = String.Empty;
            public string CollationDatabase { get; private set; } = String.Empty;
            public CreateEventStatement(MySqlConnection connection, string objectName, string query)
            {
                this.Name = objectName;
                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);
                // SHOW CREATE EVENT puts the statement in column 3, after name, sql_mode and
                // time_zone; columns 4 to 6 hold client charset, connection collation and database
                // collation.
                this.Statement = Regex.Replace(dataSet.Tables[0].Rows[0].ItemArray[3].ToString(), @"\n", Environment.NewLine);
                this.SqlMode = dataSet.Tables[0].Rows[0].ItemArray[1].ToString();
                this.TimeZone = dataSet.Tables[0].Rows[0].ItemArray[2].ToString();
                this.CharacterSetClient = dataSet.Tables[0].Rows[0].ItemArray[4].ToString();
                this.CollationConnection = dataSet.Tables[0].Rows[0].ItemArray[5].ToString();
                this.CollationDatabase = dataSet.Tables[0].Rows[0].ItemArray[6].ToString();
            }
        }

        /// <summary>
        /// Shared by procedures, functions and triggers, whose SHOW CREATE results use the same
        /// layout for columns 0 to 5: name, sql_mode, statement, character_set_client,
        /// collation_connection, database collation.
        /// </summary>
        public class CreateRoutineStatement
        {
            public string Name { get; private set; } = String.Empty;
            public string Statement { get; private set; } = String.Empty;
            public string SqlMode { get; private set; } = String.Empty;
            public string CharacterSetClient { get; private set; } = String.Empty;
            public string CharacterSetResults { get; private set; } = String.Empty;
            public string CollationConnection { get; private set; } = String.Empty;
            public string CollationDatabase { get; private set; } = String.Empty;
            public CreateRoutineStatement(MySqlConnection connection, string objectName, string query)
            {
                this.Name = objectName;
                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);
                this.Statement = Regex.Replace(dataSet.Tables[0].Rows[0].ItemArray[2].ToString(), @"\n", Environment.NewLine);
                this.SqlMode = dataSet.Tables[0].Rows[0].ItemArray[1].ToString();
                this.CharacterSetClient = dataSet.Tables[0].Rows[0].ItemArray[3].ToString();
                this.CollationConnection = dataSet.Tables[0].Rows[0].ItemArray[4].ToString();
                this.CollationDatabase = dataSet.Tables[0].Rows[0].ItemArray[5].ToString();

                // As for views, character_set_results is read from the session with one SHOW
                // VARIABLES per object.
                SystemVariables variables = new SystemVariables(connection);

                this.CharacterSetResults = variables["character_set_results"];
            }
        }

        /// <summary>
        /// The template is rendered again on every read, so reading Script twice does the work
        /// twice and reflects the lists as they stand.
        /// </summary>
        public string Script
        {
            get
            {
                MySqlDatabaseDumpScript script = new MySqlDatabaseDumpScript(this);
                return script.TransformText();
            }
        }
    }
}
