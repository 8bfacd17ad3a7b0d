/*
 * Checks New-MySqlDatabaseDump against a live server. The Plain and Shop databases are built from
 * SQL text, dumped to files, dropped and restored with Invoke-MySqlScript, and a query snapshot
 * must come back unchanged. The other tests read the dump text for what the table, view-only,
 * grant and UDF options write or leave out.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace it.dorsarel.ps.mysql.Tests
{
    public class DumpTests
    {
        /// <summary>
        /// Holds values a dump must quote or escape: a TIME past 24 hours and a negative one, a
        /// NULL date, a hyphenated database name, a table name with a space, and an empty VARBINARY
        /// beside a one-byte one.
        /// </summary>
        internal const string Plain =
            "DROP DATABASE IF EXISTS plain; CREATE DATABASE plain; USE plain;\n" +
            "CREATE TABLE t (a INT, d DATE, n VARCHAR(20), tm TIME);\n" +
            "INSERT INTO t VALUES (1, '2020-02-03', 'Zoe', '26:03:04'), (2, NULL, 'x', '-01:00:00');\n" +
            "CREATE TABLE single (a INT);\nINSERT INTO single VALUES (1), (2);\n" +
            "DROP DATABASE IF EXISTS `odd-db`; CREATE DATABASE `odd-db`;\n" +
            "CREATE TABLE `odd-db`.`order items` (b VARBINARY(4));\nINSERT INTO `odd-db`.`order items` VALUES (''), (0x01);\n";

        /// <summary>
        /// Adds schema objects besides tables: a view, a trigger, a procedure and a function inside
        /// a DELIMITER block, and two events. It also adds fractional-second DATETIME, DECIMAL,
        /// BLOB, a latin1 name holding a quote, and two empty tables.
        /// </summary>
        internal const string Shop =
            "DROP DATABASE IF EXISTS shop; CREATE DATABASE shop; USE shop;\n" +
            "CREATE TABLE customer (id INT PRIMARY KEY, joined DATETIME(3), balance DECIMAL(10,2), photo BLOB, name VARCHAR(30) CHARACTER SET latin1);\n" +
            "INSERT INTO customer VALUES (1, '2024-05-06 07:08:09.250', 12.50, 0x00FF10, 'Zoë O''Hara'), (2, '2024-05-06 07:08:09', NULL, NULL, 'b');\n" +
            "CREATE TABLE empty1 (x INT);\nCREATE TABLE empty2 (y VARCHAR(5));\n" +
            "CREATE VIEW rich AS SELECT id, name FROM customer WHERE balance > 10;\n" +
            "CREATE TRIGGER customer_bi BEFORE INSERT ON customer FOR EACH ROW SET NEW.name = TRIM(NEW.name);\n" +
            "DELIMITER //\n" +
            "CREATE PROCEDURE count_customers() BEGIN SELECT COUNT(*) FROM customer; END//\n" +
            "CREATE FUNCTION twice(v INT) RETURNS INT DETERMINISTIC BEGIN RETURN v * 2; END//\n" +
            "DELIMITER ;\n" +
            "CREATE EVENT cleanup ON SCHEDULE EVERY 1 DAY DO DELETE FROM empty1;\n" +
            "CREATE EVENT cleanup2 ON SCHEDULE EVERY 2 DAY DO DELETE FROM empty2;\n";

        /// <summary>
        /// Each row's fields are joined with bars, one line per row. Dates are formatted, and
        /// binary and latin1 values are read through HEX, so the snapshots compare exact stored
        /// values rather than how the client converts them.
        /// </summary>
        private const string Snapshot =
            "Invoke-MySqlQuery -Query 'SELECT a, DATE_FORMAT(d, ''%Y-%m-%d''), n, CAST(tm AS CHAR) FROM plain.t ORDER BY a', 'SELECT a FROM plain.single ORDER BY a', " +
            "'SELECT HEX(b) FROM `odd-db`.`order items` ORDER BY b', " +
            "'SELECT id, DATE_FORMAT(joined, ''%Y-%m-%d %H:%i:%s.%f''), balance, HEX(photo), HEX(name) FROM shop.customer ORDER BY id', " +
            "'SELECT * FROM shop.rich', 'SELECT shop.twice(4)', " +
            "'SELECT TRIGGER_NAME FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = ''shop''', " +
            "'SELECT ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = ''shop'' ORDER BY 1', " +
            "'SELECT EVENT_NAME FROM information_schema.EVENTS WHERE EVENT_SCHEMA = ''shop'' ORDER BY 1' " +
            "| ForEach-Object { $_.Rows | ForEach-Object { $_.ItemArray -join '|' } }";

        [Fact]
        public void DumpDropAndRestoreBringsBothDatabasesBack()
        {
            using var session = new PowerShellSession();
            session.RunSql(Plain + Shop);
            var before = session.RunConnected(Snapshot);
            // The empty VARBINARY gives an empty line and 0x01 gives 01. The NULL date leaves an
            // empty field between two bars, and shop.twice(4) returns 8.
            Assert.Equal(new[]
            {
                "1|2020-02-03|Zoe|26:03:04", "2||x|-01:00:00", "1", "2", "", "01",
                "1|2024-05-06 07:08:09.250000|12.50|00FF10|5A6FEB204F2748617261", "2|2024-05-06 07:08:09.000000|||62",
                "1|Zoë O'Hara", "8", "customer_bi", "count_customers", "twice", "cleanup", "cleanup2",
            }, before);

            string plainFile = Path.GetTempFileName(), shopFile = Path.GetTempFileName();
            // Two databases share one file and shop gets its own; the drops come only after both
            // dumps are written.
            session.RunConnected($"New-MySqlDatabaseDump -Database plain, 'odd-db' | Set-Content '{plainFile}'\n" +
                $"New-MySqlDatabaseDump -Database shop | Set-Content '{shopFile}'\n" +
                "Invoke-MySqlQuery -Query 'DROP DATABASE plain', 'DROP DATABASE shop', 'DROP DATABASE `odd-db`'");
            Assert.Empty(session.RunConnected("Invoke-MySqlQuery -Query \"SHOW DATABASES LIKE 'shop'\" | ForEach-Object { $_.Rows }"));

            // Both files run in one call, in order. The snapshot must match line for line,
            // routine, trigger and event names included.
            session.RunConnected($"Invoke-MySqlScript -Path '{plainFile}', '{shopFile}'");
            Assert.Equal(before, session.RunConnected(Snapshot));
            File.Delete(plainFile);
            File.Delete(shopFile);
        }

        [Fact]
        public void DumpOptionsChooseWhatIsWritten()
        {
            using var session = new PowerShellSession();
            session.RunSql(Shop);

            string table = string.Join("\n", session.RunConnected("New-MySqlDatabaseDump -Database shop -Table customer"));
            Assert.Contains("CREATE TABLE `customer`", table);
            Assert.Contains("INSERT INTO `customer` VALUES", table);
            Assert.DoesNotContain("CREATE TABLE `empty1`", table);

            // With -OnlyView and the header and footer skipped, only the view remains: no table,
            // row, routine or DROP DATABASE line.
            string onlyView = string.Join("\n", session.RunConnected("New-MySqlDatabaseDump -Database shop -OnlyView -SkipScriptHeader -SkipScriptFooter"));
            Assert.Contains("VIEW `rich` AS", onlyView);
            Assert.DoesNotContain("CREATE TABLE", onlyView);
            Assert.DoesNotContain("INSERT INTO", onlyView);
            Assert.DoesNotContain("PROCEDURE", onlyView);
            Assert.DoesNotContain("DROP DATABASE", onlyView);
        }

        [Fact]
        public void GrantDumpWritesUsersAndGrants()
        {
            using var session = new PowerShellSession();
            session.RunSql(Plain + "DROP USER IF EXISTS 'dumpuser'@'%';\nCREATE USER 'dumpuser'@'%' IDENTIFIED BY 'secret';\nGRANT SELECT ON plain.* TO 'dumpuser'@'%';\n");

            // -User keeps the grant dump to the named account, so nothing for the connecting
            // tester account appears.
            string grants = string.Join("\n", session.RunConnected("New-MySqlDatabaseDump -Database plain -Grant -User dumpuser"));
            Assert.Contains("CREATE USER `dumpuser`@`%`", grants);
            Assert.Contains("GRANT SELECT ON `plain`.* TO `dumpuser`@`%`;", grants);
            Assert.DoesNotContain("`tester`", grants);

            string skipped = string.Join("\n", session.RunConnected("New-MySqlDatabaseDump -Database plain -Grant -User dumpuser -SkipCreateUsers"));
            Assert.DoesNotContain("CREATE USER", skipped);
            Assert.Contains("GRANT SELECT ON `plain`.* TO `dumpuser`@`%`;", skipped);

            // Without -User the grants of other accounts are written as well, tester's included.
            Assert.Contains("GRANT ALL PRIVILEGES ON *.* TO `tester`@`%`",
                string.Join("\n", session.RunConnected("New-MySqlDatabaseDump -Database plain -Grant")));
        }

        [Fact]
        public void UdfDumpWritesStatementsThatTheServerParses()
        {
            using var session = new PowerShellSession();
            // mysql.func is filled by hand, so no UDF library is loaded. The rows with ret 2 and 4
            // are later expected as INTEGER and DECIMAL.
            session.RunSql(Plain + "DELETE FROM mysql.func;\nINSERT INTO mysql.func VALUES ('udf_hello', 0, 'udf_hello.so', 'function'), " +
                "('udf_int', 2, 'udf_int.so', 'function'), ('udf_dec', 4, 'udf_dec.so', 'function');\n");
            try
            {
                // The dump comes back as one string, so it is split into lines and their carriage
                // returns trimmed.
                var lines = session.RunConnected("New-MySqlDatabaseDump -Database plain -IncludeUdf -SkipScriptFooter") [0].Split('\n');
                Assert.Contains("DROP FUNCTION IF EXISTS udf_hello;", lines.Select(l => l.TrimEnd('\r')));
                string create = lines.Single(l => l.StartsWith("CREATE FUNCTION udf_hello")).TrimEnd('\r', ';');

                // Run is used rather than RunConnected, since the CREATE statement, with its
                // semicolon trimmed, is expected to fail.
                session.Run($"$null = {PowerShellSession.Connect}\nInvoke-MySqlQuery -Query \"{create}\"");
                // The server parsed it and only lacks the library.
                Assert.Contains("udf_hello.so", Assert.Single(session.Errors).Exception.Message);
                Assert.DoesNotContain("syntax", session.Errors[0].Exception.Message);

                // A connection that reads the tinyint ret as a number tells INTEGER from DECIMAL.
                string numeric = session.Run("$null = Connect-MySqlServer -ConnectionString \"server=$env:MYSQL_HOST;port=$env:MYSQL_PORT;" +
                    "user id=$env:MYSQL_USER;password=$env:MYSQL_PASSWORD;treattinyasboolean=false\"\nNew-MySqlDatabaseDump -Database plain -IncludeUdf")[0];
                Assert.Empty(session.Errors);
                Assert.Contains("CREATE FUNCTION udf_int RETURNS INTEGER SONAME 'udf_int.so';", numeric);
                Assert.Contains("CREATE FUNCTION udf_dec RETURNS DECIMAL SONAME 'udf_dec.so';", numeric);
            }
            finally
            {
                // Emptying mysql.func again keeps these rows out of any later dump.
                session.RunSql("DELETE FROM mysql.func;");
            }
        }
    }
}
