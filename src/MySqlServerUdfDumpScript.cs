/*
 * Writes the user-defined function block of a dump. For every statement in the UdfDump, a DROP
 * FUNCTION IF EXISTS line comes first unless SkipDropUdf is set, then the CREATE statement with a
 * semicolon added.
 */
namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// Writes the UDF block: each function's CREATE statement, after its DROP unless SkipDropUdf.
    /// </summary>
    public class MySqlServerUdfDumpScript : MySqlDatabaseDumpScriptBase
    {
        private UdfDump udfDump;

        public MySqlServerUdfDumpScript(UdfDump udfDump)
        {
            this.udfDump = udfDump;
        }

        public virtual string TransformText()
        {
            // The leading blank line separates this block from whatever text precedes it in the
            // dump.
            Write("\r\n");
            foreach (UdfDump.UDFStatement udf in udfDump.CreateUdfStatements)
            {
                if (!udfDump.SkipDropUdf)
                {
                    Write("DROP FUNCTION IF EXISTS " + ToStringHelper.ToStringWithCulture(udf.Name) + ";\r\n");
                }
                Write(ToStringHelper.ToStringWithCulture(udf.Statement) + ";\r\n");
            }
            return GenerationEnvironment.ToString();
        }
    }
}
