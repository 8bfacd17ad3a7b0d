/*
 * Renders a DatabaseDump as a MySQL script, writing it piece by piece through Write, and
 * TransformText returns the joined text. The constructor stores the dump. TransformText then reads
 * the dump's name, its Skip flags and its lists of tables, views, procedures, functions and
 * events, and writes the sections in that fixed order. Each table's triggers are written inside
 * the table loop, right after that table's structure and data. Around each object definition,
 * session settings such as the client character set are saved into user variables, changed for the
 * definition, and put back once the definition has run.
 */
namespace it.dorsarel.ps.mysql
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class MySqlDatabaseDumpScript : MySqlDatabaseDumpScriptBase
    {
#line 1 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
        /// <summary>
        /// Holds the dump to render. The constructor sets it and TransformText reads it throughout.
        /// Every Skip flag checked below is a property of this one object, so a flag applies to all
        /// tables or all routines alike, never to a single one.
        /// </summary>
        private DatabaseDump DbDump;
        
#line default
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            // The header gives the raw database name inside a SQL line comment, so it has no
            // effect when the script runs.
            this.Write("\r\n-- \r\n-- Current Database: \'");
            
            #line 8 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DbDump.DatabaseName));
            
            #line default
            #line hidden
            this.Write("\'\r\n-- \r\n");
            
            #line 10 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
// When SkipDropDatabase is set, both the DROP and the CREATE DATABASE are left out. The USE below
// is still written, so the script then expects the database to exist already.
if(!DbDump.SkipDropDatabase)
{

            
            #line default
            #line hidden
            this.Write("\r\nDROP DATABASE IF EXISTS ");
            
            #line 13 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            // The name goes through DatabaseDump.QuoteName wherever it becomes part of a
            // statement, but it stays raw in the line comments.
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(DbDump.DatabaseName)));
            
            #line default
            #line hidden
            this.Write("; \r\nCREATE DATABASE /*!32312 IF NOT EXISTS*/ ");
            
            #line 14 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(DbDump.DatabaseName)));
            
            #line default
            #line hidden
            // IF NOT EXISTS and the utf8 default character set sit inside version-gated comments,
            // which MySQL executes only on servers at or above the number given in the comment.
            this.Write(" /*!40100 DEFAULT CHARACTER SET utf8 */;\r\n\r\n");
            
            #line 15 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
}

            
            #line default
            #line hidden
            // USE is written unconditionally, so every later table, view and routine statement
            // lands in this database even when the create step is skipped.
            this.Write("\r\n\r\nUSE ");
            
            #line 20 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(DbDump.DatabaseName)));
            
            #line default
            #line hidden
            this.Write(";\r\n\r\n");
            
            #line 22 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"

			// Makes one pass per entry of TableDumps. For each table it writes the structure, then
			// the data, then that table's triggers, before starting the next table. An empty
			// TableDumps writes no table sections, and the views and routines below still follow.
			foreach (DatabaseDump.TableDump t in DbDump.TableDumps) { 

            
            #line default
            #line hidden
            this.Write("    ");
            
            #line 23 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // SkipTable removes the whole structure part, meaning the DROP TABLE, the CREATE statement and
 // the character set wrap around it. It does not remove the data or the triggers, which are
 // checked separately below.
 if (!DbDump.SkipTable) { 
            
            #line default
            #line hidden
            this.Write("        ");
            
            #line 24 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // DROP TABLE IF EXISTS comes before the create, so a table already present is removed before
 // t.CreateStatement runs. SkipDropTable removes only this line.
 if (!DbDump.SkipDropTable) { 
            
            #line default
            #line hidden
            this.Write("\r\nDROP TABLE IF EXISTS ");
            
            #line 25 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(t.TableName)));
            
            #line default
            #line hidden
            this.Write(";\r\n\r\n        ");
            
            #line 27 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // character_set_client is saved into @saved_cs_client and set to utf8 only for the
            // length of the CREATE statement. The restore after it reads that variable, so the
            // save and the restore must stay paired around the statement.
            this.Write("\r\n/*!40101 SET @saved_cs_client     = @@character_set_client */;\r\n/*!40101 S" +
                    "ET character_set_client = utf8 */;\r\n\r\n");
            
            #line 32 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            // The CREATE text is written as stored, and the next Write supplies the terminating
            // semicolon, so CreateStatement.Statement is expected to carry none of its own.
            this.Write(this.ToStringHelper.ToStringWithCulture(t.CreateStatement.Statement));
            
            #line default
            #line hidden
            this.Write(";\r\n\r\n/*!40101 SET character_set_client = @saved_cs_client */;        \r\n    ");
            
            #line 36 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("    ");
            
            #line 37 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // When data is enabled, the rows are wrapped in LOCK TABLES ... WRITE and UNLOCK TABLES. Keys are
 // disabled before the rows and enabled after them, both inside version-gated comments, so the
 // disable and enable enclose the same TableData text.
 if (!DbDump.SkipData) { 
            
            #line default
            #line hidden
            // This heading line comment shows the raw table name; only the statements below use
            // the quoted form.
            this.Write("\r\n-- \r\n-- Insert Into\'");
            
            #line 39 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(t.TableName));
            
            #line default
            #line hidden
            this.Write("\'\r\n-- \r\n\r\nLOCK TABLES ");
            
            #line 41 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(t.TableName)));
            
            #line default
            #line hidden
            this.Write(" WRITE;\r\n/*!40000 ALTER TABLE ");
            
            #line 42 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(t.TableName)));
            
            #line default
            #line hidden
            this.Write(" DISABLE KEYS */;\r\n\r\n");
            
            #line 44 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            // TableData is written verbatim and followed by ';', so it must hold this table's
            // insert text without a final semicolon.
            this.Write(this.ToStringHelper.ToStringWithCulture(t.TableContent.TableData));
            
            #line default
            #line hidden
            this.Write(";\r\n\r\n/*!40000 ALTER TABLE ");
            
            #line 46 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(t.TableName)));
            
            #line default
            #line hidden
            this.Write(" ENABLE KEYS */;\r\nUNLOCK TABLES;\r\n\r\n    ");
            
            #line 49 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n    ");
            
            #line 50 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // SkipTrigger is tested inside the table loop, so when it is false each table's Triggers list is
 // written right after that table's data.
 if(!DbDump.SkipTrigger) { 
            
            #line default
            #line hidden
            this.Write("        ");
            
            #line 51 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Triggers use CreateRoutineStatement, the same type as procedures and functions, so each one
 // supplies Name, SqlMode and Statement to the block below.
 foreach (DatabaseDump.CreateRoutineStatement t1 in t.Triggers) { 
            
            #line default
            #line hidden
            this.Write("\r\n-- \r\n-- Create Trigger ");
            
            #line 52 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(t1.Name));
            
            #line default
            #line hidden
            // Four session values are saved first: the client and results character sets, the
            // connection collation and sql_mode. The three character set values are then set to
            // utf8 and utf8_general_ci before the trigger body. The block after the body restores
            // all four from these same @saved_ variables.
            this.Write(" dump\r\n-- \r\n\r\n/*!50003 SET @saved_cs_client      = @@character_set_client */ ;\r\n" +
                    "/*!50003 SET @saved_cs_results     = @@character_set_results */ ;\r\n/*!50003 SET @" +
                    "saved_col_connection = @@collation_connection */ ;\r\n/*!50003 SET @saved_sql_mode  " +
                    "     = @@sql_mode */ ;\r\n/*!50003 SET character_set_client  = utf8 */ ;\r\n/*!50003 SE" +
                    "T character_set_results = utf8 */ ;\r\n/*!50003 SET collation_connection  = utf8_gen" +
                    "eral_ci */ ;\r\n        ");
            
            #line 62 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // A trigger with an empty SqlMode gets no SET sql_mode line and runs under the session's current
 // mode. sql_mode is still restored from @saved_sql_mode afterwards, which simply puts back the
 // value saved above.
 if(t1.SqlMode.Length>0) { 
            
            #line default
            #line hidden
            this.Write("/*!50003 SET sql_mode              = \'");
            
            #line 63 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(t1.SqlMode));
            
            #line default
            #line hidden
            this.Write("\' */ ;\r\n        ");
            
            #line 64 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // DELIMITER // lets the trigger body contain semicolons without ending the statement
            // early. The body is closed by the '//' written right after it, and DELIMITER ;
            // switches back before the restore lines.
            this.Write("DELIMITER //\r\n\r\n");
            
            #line 67 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(t1.Statement));
            
            #line default
            #line hidden
            this.Write("//\r\n\r\nDELIMITER ;\r\n\r\n/*!50003 SET sql_mode              = @saved_sql_mode */ " +
                    ";\r\n/*!50003 SET character_set_client  = @saved_cs_client */ ;\r\n/*!50003 SET cha" +
                    "racter_set_results = @saved_cs_results */ ;\r\n/*!50003 SET collation_connection  = " +
                    "@saved_col_connection */ ;\r\n\r\n\r\n        ");
            
            #line 72 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("    ");
            
            #line 73 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 74 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 76 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Views are written after the whole table loop. When the script runs top to bottom, any table of
 // this dump that a view reads from therefore already exists.
 if(!DbDump.SkipView) { 
            
            #line default
            #line hidden
            
            #line 77 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Each view's heading and its optional DROP use v.Name, while v.Statement carries the full
 // definition.
 foreach (DatabaseDump.CreateViewStatement v in DbDump.ViewStatements){ 
            
            #line default
            #line hidden
            this.Write("-- \r\n-- Create View dump ");
            
            #line 78 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(v.Name));
            
            #line default
            #line hidden
            this.Write("\r\n-- \r\n\r\n");
            
            #line 81 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Only the DROP VIEW text is conditional. The ';' that ends it is written afterwards in every
 // case, so with SkipDropView set, a lone ';' stands at this point.
 if(!DbDump.SkipDropView) { 
            
            #line default
            #line hidden
            this.Write("/*!50001 DROP VIEW IF EXISTS ");
            
            #line 82 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(v.Name)));
            
            #line default
            #line hidden
            this.Write(" */");
            
            #line 83 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // Views save and set only the two character sets and the collation, not sql_mode. No
            // DELIMITER switch is used, so the view text is ended by the plain ';' written after
            // it.
            this.Write(";\r\n\r\n/*!50001 SET @saved_cs_client          = @@character_set_client */;\r" +
                    "\n/*!50001 SET @saved_cs_results         = @@character_set_results */;\r\n/*!50001" +
                    " SET @saved_col_connection     = @@collation_connection */;\r\n/*!50001 SET charac" +
                    "ter_set_client      = utf8  */;\r\n/*!50001 SET character_set_results     = utf8  *" +
                    "/;\r\n/*!50001 SET collation_connection      = utf8_general_ci  */;\r\n\r\n");
            
            #line 92 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(v.Statement));
            
            #line default
            #line hidden
            // Puts back the three values saved before this view, so the next view or procedure
            // starts from the session's own settings.
            this.Write(";\r\n\r\n/*!50001 SET character_set_client      = @saved_cs_client */;\r\n/*!5000" +
                    "1 SET character_set_results     = @saved_cs_results */;\r\n/*!50001 SET collation_" +
                    "connection      = @saved_col_connection */;\r\n");
            
            #line 97 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            
            #line 98 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\n\r\n");
            
            #line 100 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Procedures follow views, and each one gets the same sequence as a trigger: save, optional
 // sql_mode, DELIMITER switch, then restore. p.Name is quoted in the DROP but raw in the heading.
 if(!DbDump.SkipProcedure) { 
            
            #line default
            #line hidden
            
            #line 101 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 foreach (DatabaseDump.CreateRoutineStatement p in DbDump.ProcedureStatements){ 
            
            #line default
            #line hidden
            this.Write("\r\n-- \r\n-- Create Procedure \'");
            
            #line 102 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(p.Name));
            
            #line default
            #line hidden
            this.Write("\' dump\r\n-- \r\n\r\n");
            
            #line 105 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // As with views, the ';' after DROP PROCEDURE is written even when SkipDropProcedure leaves out
 // the DROP text.
 if(!DbDump.SkipDropProcedure) { 
            
            #line default
            #line hidden
            this.Write("DROP PROCEDURE IF EXISTS ");
            
            #line 106 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(p.Name)));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 107 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // Each procedure overwrites the @saved_ variables. This holds together only because
            // every procedure restores them before the next one saves again.
            this.Write(";\r\n\r\n/*!50003 SET @saved_cs_client      = @@character_set_client */ ;\r\n/*!50" +
                    "003 SET @saved_cs_results     = @@character_set_results */ ;\r\n/*!50003 SET @saved" +
                    "_col_connection = @@collation_connection */ ;\r\n/*!50003 SET @saved_sql_mode       " +
                    "= @@sql_mode */ ;\r\n/*!50003 SET character_set_client  = utf8 */ ;\r\n/*!50003 SET cha" +
                    "racter_set_results = utf8 */ ;\r\n/*!50003 SET collation_connection  = utf8_general" +
                    "_ci */ ;\r\n");
            
            #line 116 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 if(p.SqlMode.Length>0) { 
            
            #line default
            #line hidden
            this.Write("/*!50003 SET sql_mode              = \'");
            
            #line 117 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(p.SqlMode));
            
            #line default
            #line hidden
            this.Write("\' */ ;\r\n");
            
            #line 118 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // The blank line and DELIMITER // come after the optional sql_mode line, so that SET
            // always runs under the normal ';' delimiter.
            this.Write("\r\nDELIMITER //\r\n\r\n");
            
            #line 122 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(p.Statement));
            
            #line default
            #line hidden
            this.Write("//\r\n\r\nDELIMITER ;\r\n\r\n/*!50003 SET sql_mode              = @saved_sql_mode *" +
                    "/ ;\r\n/*!50003 SET character_set_client  = @saved_cs_client */ ;\r\n/*!50003 SET ch" +
                    "aracter_set_results = @saved_cs_results */ ;\r\n/*!50003 SET collation_connection  =" +
                    " @saved_col_connection */ ;\r\n");
            
            #line 127 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
}}

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 129 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Functions come after procedures and repeat the procedure sequence line for line, with
 // SkipFunction and SkipDropFunction in place of the procedure flags.
 if(!DbDump.SkipFunction) { 
            
            #line default
            #line hidden
            
            #line 130 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 foreach (DatabaseDump.CreateRoutineStatement f in DbDump.FunctionStatements){ 
            
            #line default
            #line hidden
            this.Write("\r\n-- \r\n-- Create Function \'");
            
            #line 131 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Name));
            
            #line default
            #line hidden
            this.Write("\' dump\r\n-- \r\n\r\n");
            
            #line 134 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 if(!DbDump.SkipDropFunction) { 
            
            #line default
            #line hidden
            this.Write("DROP FUNCTION IF EXISTS ");
            
            #line 135 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(f.Name)));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 136 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write(";\r\n\r\n/*!50003 SET @saved_cs_client      = @@character_set_client */ ;\r\n/*!50" +
                    "003 SET @saved_cs_results     = @@character_set_results */ ;\r\n/*!50003 SET @saved" +
                    "_col_connection = @@collation_connection */ ;\r\n/*!50003 SET @saved_sql_mode       " +
                    "= @@sql_mode */ ;\r\n/*!50003 SET character_set_client  = utf8 */ ;\r\n/*!50003 SET cha" +
                    "racter_set_results = utf8 */ ;\r\n/*!50003 SET collation_connection  = utf8_general" +
                    "_ci */ ;\r\n");
            
            #line 145 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 if(f.SqlMode.Length>0) { 
            
            #line default
            #line hidden
            this.Write("/*!50003 SET sql_mode              = \'");
            
            #line 146 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.SqlMode));
            
            #line default
            #line hidden
            this.Write("\' */ ;\r\n");
            
            #line 147 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\nDELIMITER //\r\n\r\n");
            
            #line 151 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(f.Statement));
            
            #line default
            #line hidden
            this.Write("//\r\n\r\nDELIMITER ;\r\n\r\n/*!50003 SET sql_mode              = @saved_sql_mode *" +
                    "/ ;\r\n/*!50003 SET character_set_client  = @saved_cs_client */ ;\r\n/*!50003 SET ch" +
                    "aracter_set_results = @saved_cs_results */ ;\r\n/*!50003 SET collation_connection  =" +
                    " @saved_col_connection */ ;\r\n");
            
            #line 155 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
}}

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 157 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // Events close the script. They take the routine sequence plus a time zone switch, and they are
 // controlled by SkipEvent and SkipDropEvent.
 if(!DbDump.SkipEvent) { 
            
            #line default
            #line hidden
            
            #line 158 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 foreach (DatabaseDump.CreateEventStatement l in DbDump.EventStatements){ 
            
            #line default
            #line hidden
            this.Write("\r\n-- \r\n-- Create Event \'");
            
            #line 159 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(l.Name));
            
            #line default
            #line hidden
            this.Write("\' dump\r\n-- \r\n\r\n");
            
            #line 162 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 // The DROP EVENT text is optional but its ';' is not, the same arrangement as for views,
 // procedures and functions.
 if(!DbDump.SkipDropEvent) { 
            
            #line default
            #line hidden
            this.Write("DROP EVENT IF EXISTS ");
            
            #line 163 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(DatabaseDump.QuoteName(l.Name)));
            
            #line default
            #line hidden
            this.Write(" ");
            
            #line 164 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            // Each event saves @saved_* and @old_time_zone here and restores them right after its
            // definition, as the procedure and function blocks do.
            this.Write(";\r\n\r\n/*!50003 SET @saved_cs_client      = @@character_set_client */ ;\r\n/*!50" +
                    "003 SET @saved_cs_results     = @@character_set_results */ ;\r\n/*!50003 SET @saved" +
                    "_col_connection = @@collation_connection */ ;\r\n/*!50003 SET @saved_sql_mode       " +
                    "= @@sql_mode */ ;\r\n/*!40103 SET @old_time_zone=@@time_zone */;\r\n/*!40103 SET TIME_" +
                    "ZONE=\'");
            
            #line 173 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            // l.TimeZone is written between single quotes exactly as held, and it becomes the
            // session time zone only until the restore that follows the event's definition.
            this.Write(this.ToStringHelper.ToStringWithCulture(l.TimeZone));
            
            #line default
            #line hidden
            this.Write("\' */;\r\n/*!50003 SET character_set_client  = utf8 */ ;\r\n/*!50003 SET character" +
                    "_set_results = utf8 */ ;\r\n/*!50003 SET collation_connection  = utf8_general_ci */ ;" +
                    "\r\n");
            
            #line 176 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 if(l.SqlMode.Length>0) { 
            
            #line default
            #line hidden
            this.Write("/*!50003 SET sql_mode              = \'");
            
            #line 177 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(l.SqlMode));
            
            #line default
            #line hidden
            this.Write("\' */ ;\r\n");
            
            #line 178 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
 } 
            
            #line default
            #line hidden
            this.Write("\r\nDELIMITER //\r\n\r\n");
            
            #line 182 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(l.Statement));
            
            #line default
            #line hidden
            this.Write("//\r\n\r\nDELIMITER ;\r\n\r\n");
            // The time zone is restored first, then sql_mode and the three character set values.
            // Each restore reads a variable set before the event, so these lines must match those
            // SET @ lines name for name.
            this.Write("\r\n/*!40103 SET time_zone=@old_time_zone */;\r\n/*!50003 SET sql_mode              =" +
                    " @saved_sql_mode */ ;\r\n/*!50003 SET character_set_client  = @saved_cs_client */ ;" +
                    "\r\n/*!50003 SET character_set_results = @saved_cs_results */ ;\r\n/*!50003 SET colla" +
                    "tion_connection  = @saved_col_connection */ ;\r\n\r\n");
            
            #line 186 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseDumpScript.tt"
}}

            
            #line default
            #line hidden
            // Returns the text collected by all the Write calls above as one string, in the order
            // they were made.
            return this.GenerationEnvironment.ToString();
        }
        
        /// <summary>
        /// Stores the dump without a null check. A null databaseDump fails only later, with a
        /// NullReferenceException, when TransformText first reads DbDump.DatabaseName.
        /// </summary>
        public MySqlDatabaseDumpScript(DatabaseDump databaseDump)
        {
            this.DbDump = databaseDump;
        }
    }
    
    #line default
    #line hidden
}
