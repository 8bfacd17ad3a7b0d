/*
 * Builds the opening of a dump script. It writes a comment banner with the dump name, server
 * version and host. It then keeps the client character set, collation, time zone, unique and
 * foreign-key checks and SQL mode in @OLD_ variables before changing them. The footer restores
 * from those same variables, so the database blocks belong between the two in one script.
 */
namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// Opens a dump: names the server, then saves the session settings that the footer restores
    /// and sets those that the database blocks rely on.
    /// </summary>
    public class MySqlServerDumpScriptHeader : MySqlDatabaseDumpScriptBase
    {
        private SystemVariables systemVariables;
        private string defaultCharacterSet;
        private string dumpName;

        public MySqlServerDumpScriptHeader(SystemVariables systemVariables, string defaultCharacterSet, string dumpName)
        {
            this.systemVariables = systemVariables;
            this.defaultCharacterSet = defaultCharacterSet;
            this.dumpName = dumpName;
        }

        public virtual string TransformText()
        {
            // The host comes from the server's own variables rather than from the connection
            // settings.
            systemVariables.TryGetValue("hostname", out string host);

            Write("-- \r\n-- " + ToStringHelper.ToStringWithCulture(dumpName) + " dump\r\n");
            Write("-- Server version: " + ToStringHelper.ToStringWithCulture(systemVariables.ServerVersion) + "\r\n");
            Write("-- Host: " + ToStringHelper.ToStringWithCulture(host) + "\r\n-- \r\n\r\n");
            Write("/*!40101 SET @OLD_CHARACTER_SET_CLIENT=@@CHARACTER_SET_CLIENT */;\r\n" +
                  "/*!40101 SET @OLD_CHARACTER_SET_RESULTS=@@CHARACTER_SET_RESULTS */;\r\n" +
                  "/*!40101 SET @OLD_COLLATION_CONNECTION=@@COLLATION_CONNECTION */;\r\n");
            // SET NAMES takes the character set passed to the constructor, so the dumped
            // statements are read back in that character set.
            Write("/*!40101 SET NAMES " + ToStringHelper.ToStringWithCulture(defaultCharacterSet) + " */;\r\n");
            // Turning checks off lets rows load whatever order tables come in. Fixing the time
            // zone at +00:00 keeps timestamp values unshifted. NO_AUTO_VALUE_ON_ZERO keeps a
            // stored 0 in an auto-increment column from being replaced by a new number.
            Write("/*!40103 SET @OLD_TIME_ZONE=@@TIME_ZONE */;\r\n" +
                  "/*!40103 SET TIME_ZONE='+00:00' */;\r\n" +
                  "/*!40014 SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0 */;\r\n" +
                  "/*!40014 SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0 */;\r\n" +
                  "/*!40101 SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='NO_AUTO_VALUE_ON_ZERO' */;\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
