/*
 * Tests the query and script cmdlets against the live server. It covers Invoke-MySqlQuery with
 * strings and with script blocks evaluated once per piped object, a wrong query type and failing
 * SQL among good queries, and the refusal to run without an open connection. It also covers
 * Invoke-MySqlScript running several files in order with DELIMITER blocks.
 */
using System.IO;
using Xunit;

namespace it.dorsarel.ps.mysql.Tests
{
    public class QueryTests
    {
        [Fact]
        public void InvokeMySqlQueryRunsStringsAndScriptBlocksPerPipedObject()
        {
            using var session = new PowerShellSession();

            Assert.Equal(new[] { "abc" }, session.RunConnected("(Invoke-MySqlQuery -Query \"SELECT 'abc' AS s\").Rows[0].s"));
            // The script block is evaluated for each piped value, so 1, 2 and 3 give three queries
            // and three result tables: 10, 20 and 30.
            Assert.Equal(new[] { "10", "20", "30" }, session.RunConnected(
                "1, 2, 3 | Invoke-MySqlQuery -Query { \"SELECT $_ * 10 AS x\" } | ForEach-Object { $_.Rows[0].x }"));
            Assert.Equal(new[] { "7" }, session.RunConnected(
                "[pscustomobject]@{ n = 7 } | Invoke-MySqlQuery -Query { 'SELECT ' + $PSItem.n } | ForEach-Object { $_.Rows[0][0] }"));
        }

        [Fact]
        public void InvokeMySqlQueryReportsABadItemAndFailingSqlAndRunsTheRest()
        {
            using var session = new PowerShellSession();

            // Run is used rather than RunConnected because errors are expected. 42 is neither a
            // string nor a script block, and the misspelled SELEC fails on the server, yet the
            // third query still runs and yields after.
            var output = session.Run($"$null = {PowerShellSession.Connect}\n" +
                "Invoke-MySqlQuery -Query 42, 'SELEC nonsense', \"SELECT 'after' AS y\" | ForEach-Object { $_.Rows[0].y }");

            Assert.Equal(new[] { "after" }, output);
            Assert.Equal(2, session.Errors.Count);
            Assert.Equal("MySqlBadQueryType,it.dorsarel.ps.mysql.InvokeMySQLStatement", session.Errors[0].FullyQualifiedErrorId);
            Assert.StartsWith("MySql database error", session.Errors[1].FullyQualifiedErrorId);
        }

        [Fact]
        public void InvokeMySqlQueryWithoutAnOpenConnectionRunsNothing()
        {
            using var session = new PowerShellSession();

            // With no default connection at all, the command ends with a terminating error, caught
            // here for its id.
            var errorId = session.Run("try { Invoke-MySqlQuery -Query 'SELECT 1' } catch { $_.FullyQualifiedErrorId }");
            Assert.Equal("MySqlDisconnectionException,it.dorsarel.ps.mysql.InvokeMySQLStatement", Assert.Single(errorId));

            // A connection that exists but was closed gives no output, and a different error id is
            // written to the error stream.
            Assert.Empty(session.Run($"$closed = {PowerShellSession.Connect}\n$closed.Close()\nInvoke-MySqlQuery -Query 'SELECT 1'"));
            Assert.Equal("MySqlConnectionClosed,it.dorsarel.ps.mysql.InvokeMySQLStatement", Assert.Single(session.Errors).FullyQualifiedErrorId);
        }

        [Fact]
        public void InvokeMySqlScriptRunsFilesInOrderWithDelimiterBlocks()
        {
            using var session = new PowerShellSession();
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            // The procedure body holds semicolons, so it sits in a DELIMITER // block; calling
            // fill(5) inserts 5 and 6.
            File.WriteAllText(first,
                "DROP DATABASE IF EXISTS script_test;\nCREATE DATABASE script_test;\nUSE script_test;\n" +
                "CREATE TABLE n (v INT);\n" +
                "DELIMITER //\nCREATE PROCEDURE fill(k INT)\nBEGIN\n  INSERT INTO n VALUES (k);\n  INSERT INTO n VALUES (k + 1);\nEND//\nDELIMITER ;\n");
            File.WriteAllText(second, "CALL script_test.fill(5);\n");

            // The second path is relative to PowerShell's location, not to the process directory.
            var output = session.RunConnected($"Set-Location '{Path.GetDirectoryName(second)}'\n" +
                $"Invoke-MySqlScript -Path '{first}', '{Path.GetFileName(second)}'\n" +
                "(Invoke-MySqlQuery -Query 'SELECT SUM(v) FROM script_test.n').Rows[0][0]\n" +
                "Invoke-MySqlQuery -Query 'DROP DATABASE script_test'");

            // 11 is 5 plus 6, which shows the second file ran after the first had created the
            // procedure and table.
            Assert.Equal(new[] { "11" }, output);
            File.Delete(first);
            File.Delete(second);
        }
    }
}
