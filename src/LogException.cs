using System;

namespace it.dorsarel.ps.mysql
{
    /// <summary>
    /// Receives an error met while dumping, so the dump goes on and the cmdlet reports it.
    /// </summary>
    public delegate void LogException(Exception exception);
}
