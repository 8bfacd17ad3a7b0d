/*
 * Tests connecting and disconnecting through a PowerShellSession. It checks that a login opens the
 * module's default connection, that a bad password raises a connection error, and that the
 * character set option reaches the server session. It also checks that a piped connection serves
 * each cmdlet when no default exists, and that a second disconnect reports an error.
 */
using System.IO;
using Xunit;

namespace it.dorsarel.ps.mysql.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectOpensTheDefaultConnectionAndRefusesAWrongPassword()
        {
            using var session = new PowerShellSession();

            Assert.Equal(new[] { "Open", "1" }, session.RunConnected(
                "[it.dorsarel.ps.mysql.ModuleVariables]::DefaultConnection.State\n" +
                "(Invoke-MySqlQuery -Query 'SELECT 1').Rows[0][0]"));

            // A wrong password ends the command with a terminating error; the script's catch turns
            // its fully qualified id into the single output line.
            var errorId = session.Run(
                "try { Connect-MySqlServer -Server $env:MYSQL_HOST -Port $env:MYSQL_PORT -UserName $env:MYSQL_USER " +
                "-Password (ConvertTo-SecureString 'wrong' -AsPlainText -Force) } catch { $_.FullyQualifiedErrorId }");
            Assert.Equal("MySqlConnectionException,it.dorsarel.ps.mysql.ConnectMySQL", Assert.Single(errorId));
        }

        [Fact]
        public void ConnectSetsTheDefaultCharacterSet()
        {
            using var session = new PowerShellSession();
            string query = "\n(Invoke-MySqlQuery -Query 'SELECT @@character_set_client').Rows[0][0]";

            // Without -DefaultCharacterSet the session reports utf8mb3. Out-Null drops the
            // connection object, so the query's value is the only output.
            Assert.Equal("utf8mb3", Assert.Single(session.Run(PowerShellSession.Connect + " | Out-Null" + query)));
            Assert.Equal("latin1", Assert.Single(session.Run(PowerShellSession.Connect + " -DefaultCharacterSet latin1 | Out-Null" + query)));
        }

        [Fact]
        public void EachCmdletUsesAPipedConnectionWithoutADefault()
        {
            using var session = new PowerShellSession();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "CREATE DATABASE IF NOT EXISTS piped;\nCREATE TABLE IF NOT EXISTS piped.p (v INT);\n");

            // Clearing the default after the first login forces every cmdlet to use the piped
            // connection. The second login becomes the new default, so disconnecting the piped one
            // leaves it open: Closed, then Open.
            Assert.Equal(new[] { "1", "p", "True", "Closed", "Open" }, session.Run(
                $"$piped = {PowerShellSession.Connect}\n[it.dorsarel.ps.mysql.ModuleVariables]::DefaultConnection = $null\n" +
                "($piped | Invoke-MySqlQuery -Query 'SELECT 1').Rows[0][0]\n" +
                $"$piped | Invoke-MySqlScript -Path '{file}'\n" +
                "$piped | Get-MySqlDatabaseItemName -DatabaseName piped -Type Table\n" +
                "($piped | New-MySqlDatabaseDump -Database piped) -match 'CREATE TABLE `p`'\n" +
                $"$default = {PowerShellSession.Connect}\n$null = $piped | Disconnect-MySqlServer\n" +
                "$piped.State\n$default.State\n$null = Invoke-MySqlQuery -Query 'DROP DATABASE piped'"));
            Assert.Empty(session.Errors);
            File.Delete(file);
        }

        [Fact]
        public void DisconnectClosesTheDefaultConnectionOnce()
        {
            using var session = new PowerShellSession();

            Assert.Equal(new[] { "Closed" }, session.RunConnected("(Disconnect-MySqlServer).State"));

            // With the default already closed, a second call reports its error through the error
            // stream, not through output.
            session.Run("Disconnect-MySqlServer");
            Assert.Equal("No connection to close", Assert.Single(session.Errors).Exception.Message);
        }
    }
}
