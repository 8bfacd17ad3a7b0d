/*
 * Writes the closing lines of a dump script. Each session setting that the header saved into an
 * @OLD_ variable is set back from that variable, so these lines only work after the header's lines
 * have run in the same session.
 */
namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// Closes a dump: restores the session settings that the header saved.
    /// </summary>
    public class MySqlServerDumpScriptFooter : MySqlDatabaseDumpScriptBase
    {
        public virtual string TransformText()
        {
            Write("\r\n/*!40103 SET TIME_ZONE=@OLD_TIME_ZONE */;\r\n" +
                  "/*!40101 SET SQL_MODE=@OLD_SQL_MODE */;\r\n" +
                  "/*!40014 SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS */;\r\n" +
                  "/*!40014 SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS */;\r\n" +
                  "/*!40101 SET CHARACTER_SET_CLIENT=@OLD_CHARACTER_SET_CLIENT */;\r\n" +
                  "/*!40101 SET CHARACTER_SET_RESULTS=@OLD_CHARACTER_SET_RESULTS */;\r\n" +
                  "/*!40101 SET COLLATION_CONNECTION=@OLD_COLLATION_CONNECTION */;\r\n");
            // The buffer is never cleared, so a second call appends the block again and returns it
            // twice.
            return GenerationEnvironment.ToString();
        }
    }
}
