/*
 * Static slot holding a MySQL connection shared across the module.
 */
using MySql.Data.MySqlClient;

namespace it.dorsarel.ps.mysql
{
    public static class ModuleVariables
    {
        public static MySqlConnection DefaultConnection;
    }
}
