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

            Assert.Equal("utf8mb3", Assert.Single(session.Run(PowerShellSession.Connect + " | Out-Null" + query)));
            Assert.Equal("latin1", Assert.Single(session.Run(PowerShellSession.Connect + " -DefaultCharacterSet latin1 | Out-Null" + query)));
        }

        [Fact]
        public void DisconnectClosesTheDefaultConnectionOnce()
        {
            using var session = new PowerShellSession();

            Assert.Equal(new[] { "Closed" }, session.RunConnected("(Disconnect-MySqlServer).State"));

            session.Run("Disconnect-MySqlServer");
            Assert.Equal("No connection to close", Assert.Single(session.Errors).Exception.Message);
        }
    }
}
