/*
 * Checks Get-MySqlDatabaseItemName on the shop database. With -AllType and -Source every object
 * comes back as a type-and-name line, and -Type returns bare names for the kinds asked for.
 */
using System;
using System.Linq;
using Xunit;

namespace it.dorsarel.ps.mysql.Tests
{
    public class ItemNameTests
    {
        [Fact]
        public void GetMySqlDatabaseItemNameListsEachKind()
        {
            using var session = new PowerShellSession();
            session.RunSql(DumpTests.Shop);

            // Sorted, since the server lists the names of one kind in an order of its own.
            Assert.Equal(new[]
            {
                "type: Event name: cleanup ", "type: Event name: cleanup2 ", "type: Function name: twice ", "type: Procedure name: count_customers ",
                "type: Table name: customer ", "type: Table name: empty1 ", "type: Table name: empty2 ",
                "type: Trigger name: customer_bi ", "type: View name: rich ",
            }, session.RunConnected("Get-MySqlDatabaseItemName -DatabaseName shop -AllType -Source").OrderBy(n => n, StringComparer.Ordinal));

            // Here the function comes before the view, as in the -Type list, and no type prefix is
            // added without -Source.
            Assert.Equal(new[] { "twice", "rich" },
                session.RunConnected("Get-MySqlDatabaseItemName -DatabaseName shop -Type Function, View"));
        }
    }
}
