/*
 * Renders a GrantDump as a MySQL script: first the user creation statements, unless
 * SkipCreateUsers is set, then every grant statement, each ending in ';' and a line break.
 * TransformText returns the collected text and relies on the constructor having stored the dump.
 */
namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class MySqlDatabaseGrantDumpScript : MySqlDatabaseGrantDumpScriptBase
    {
        
#line 1 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
        /// <summary>
        /// Holds the dump that supplies the skip flag and both statement lists. The constructor
        /// sets it, and TransformText reads it.
        /// </summary>
        private GrantDump grantDump;
        
#line default
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public virtual string TransformText()
        {
            this.Write("\r\n");
            
            #line 8 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
 // SkipCreateUsers removes only the CREATE USER part. The grants below are written either way, so
 // they then rely on the accounts already existing.
 if (!grantDump.SkipCreateUsers) { 
            
            #line default
            #line hidden
            
            #line 9 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
 foreach (string createUser in grantDump.CreateUserStatements) { 
            
            #line default
            #line hidden
            
            #line 10 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
            // Each statement is written as stored and finished with ';' and a line break, so the
            // list entries carry no semicolon of their own. Two entries give two lines, and an
            // empty list writes nothing.
            this.Write(this.ToStringHelper.ToStringWithCulture(createUser));
            
            #line default
            #line hidden
            this.Write(";\r\n");
            
            #line 11 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
}}

            
            #line default
            #line hidden
            this.Write("\r\n");
            
            #line 13 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
 // Grants come after users, so when the script runs in order, an account created above exists
 // before any grant names it.
 foreach (string grantStatement in grantDump.CreateGrantStatements) { 
            
            #line default
            #line hidden
            
            #line 14 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
            this.Write(this.ToStringHelper.ToStringWithCulture(grantStatement));
            
            #line default
            #line hidden
            this.Write(";\r\n");
            
            #line 15 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
}

            
            #line default
            #line hidden
            return this.GenerationEnvironment.ToString();
        }
        
        /// <summary>
        /// Stores the dump without checking it. A null grantDump raises a NullReferenceException at
        /// the first flag read in TransformText.
        /// </summary>
        public MySqlDatabaseGrantDumpScript(GrantDump grantDump)
        {
            
            #line 1 "C:\Projects\cs-powershell\MySqlCmdLet\Scripting\MySqlDatabaseGrantDumpScript.tt"
this.grantDump = grantDump;
            
            #line default
            #line hidden
        }
    }
    
    #line default
    #line hidden
}
