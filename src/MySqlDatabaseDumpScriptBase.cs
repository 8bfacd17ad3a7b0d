using System;
using System.Globalization;
using System.Text;

namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// What the script templates write with: text is appended to GenerationEnvironment, and values
    /// are turned into text without the current culture.
    /// </summary>
    public class MySqlDatabaseDumpScriptBase
    {
        protected StringBuilder GenerationEnvironment { get; } = new StringBuilder();

        protected ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        public void Write(string textToAppend)
        {
            GenerationEnvironment.Append(textToAppend);
        }

        public class ToStringInstanceHelper
        {
            public string ToStringWithCulture(object objectToConvert)
            {
                return Convert.ToString(objectToConvert, CultureInfo.InvariantCulture);
            }
        }
    }

    public class MySqlDatabaseGrantDumpScriptBase : MySqlDatabaseDumpScriptBase
    {
    }
}
