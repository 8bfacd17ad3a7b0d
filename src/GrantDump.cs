/*
 * Collects MySQL account definitions and privileges: the constructor reads user and host pairs
 * from mysql.user (all of them, or those matching given user names), then for each pair gathers
 * SHOW CREATE USER text, unless skipped, and every SHOW GRANTS line. All querying happens in the
 * constructor; Script later renders the collected strings through a template. Unlike DatabaseDump,
 * errors here are not caught and propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Linq;
using System.Text;


namespace it.dorsarel.ps.mysql
{
    public class GrantDump
    {
        public class UserHost
        {
            public string User { get; private set; }
            public string Host { get; private set; }
            public UserHost(string user, string host)
            {
                this.User = user;
                this.Host = host;
            }
        }

        public bool SkipCreateUsers { get; set; }
        public List<string> CreateUserStatements = new List<string>();
        public List<string> CreateGrantStatements = new List<string>();

        /// <summary>
        /// Runs the query and maps columns 0 and 1 of each row to a UserHost, in the order the
        /// server returns them.
        /// </summary>
        List<UserHost> Users(MySqlConnection connection, string query)
        {
            DataSet dataSet = MySQLQuery.SQLQuery(connection, query);

            List<UserHost> users = new List<UserHost>();

            for (int row = 0; row < dataSet.Tables[0].Rows.Count; row++)
            {
                users.Add(new UserHost(dataSet.Tables[0].Rows[row].ItemArray[0].ToString(), dataSet.Tables[0].Rows[row].ItemArray[1].ToString()));
            }

            return users;
        }

        List<UserHost> Users(MySqlConnection connection)
        {
            return Users(connection, "SELECT USER, HOST FROM mysql.user");
        }

        /// <summary>
        /// Builds an OR filter, e.g. {"app","ro"} gives WHERE (user='app') or (user='ro'); a name
        /// matches that user on every host.
        /// </summary>
        List<UserHost> Users(MySqlConnection connection, string[] userNames)
        {
            StringBuilder query = new StringBuilder();

            query.Append("SELECT USER, HOST FROM mysql.user WHERE ");

            StringBuilder users = new StringBuilder();

            for (int i = 0; i < userNames.Count(); i++)
            {
                string userName = MySqlHelper.EscapeString(userNames[i]);
                users.Append(i != userNames.Count() - 1 ? $"(user='{userName}') or " : $"(user='{userName}')");
            }

            query.Append(users);
            return Users(connection, query.ToString());
        }

        void DumpUserStatements(MySqlConnection connection, List<UserHost> users)
        {
            String query = String.Empty;

            foreach (var item in users)
            {
                // User and host are quoted separately, giving `user`@`host`, so special characters
                // in either part stay inside the identifier.
                query = $"SHOW CREATE USER {DatabaseDump.QuoteName(item.User)}@{DatabaseDump.QuoteName(item.Host)}";

                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);


                // SHOW CREATE USER returns the whole statement in the first column of a single
                // row.
                this.CreateUserStatements.Add(dataSet.Tables[0].Rows[0].ItemArray[0].ToString());




            }
        }
        void DumpGrantStatements(MySqlConnection connection, List<UserHost> users)
        {
            String query = String.Empty;

            foreach (var item in users)
            {
                query = $"SHOW GRANTS FOR {DatabaseDump.QuoteName(item.User)}@{DatabaseDump.QuoteName(item.Host)}";

                DataSet dataSet = MySQLQuery.SQLQuery(connection, query);

                // SHOW GRANTS returns one GRANT statement per row; all of them are kept, in order.
                for (int row = 0; row < dataSet.Tables[0].Rows.Count; row++)
                {
                    this.CreateGrantStatements.Add(dataSet.Tables[0].Rows[row].ItemArray[0].ToString());
                }
            }
        }
        /// <summary>
        /// CREATE USER statements, when wanted, are collected before grants for the same account
        /// list.
        /// </summary>
        void Dump(MySqlConnection connection, List<UserHost> users)
        {
            if (!this.SkipCreateUsers)
            {
                DumpUserStatements(connection, users);
            }
            DumpGrantStatements(connection, users);
        }

        /// <summary>
        /// Dumps every account found in mysql.user.
        /// </summary>
        public GrantDump(MySqlConnection connection, bool skipCreateUsers)
        {
            this.SkipCreateUsers = skipCreateUsers;
            List<UserHost> users = Users(connection);
            Dump(connection, users);
        }
        public GrantDump(MySqlConnection connection, string[] userNames, bool skipCreateUsers)
        {
            this.SkipCreateUsers = skipCreateUsers;
            List<UserHost> users = Users(connection, userNames);
            Dump(connection, users);
        }

        public string Script
        {
            get
            {
                MySqlDatabaseGrantDumpScript script = new MySqlDatabaseGrantDumpScript(this);
                return script.TransformText();
            }
        }
    }
}
