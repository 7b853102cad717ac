/*
 * Checks two parsing helpers without a database. The first is how work-item files in a folder are
 * chosen, numbered, sorted and paired with their data and alternate files. The second is how the
 * CSV reader handles quotes, embedded newlines and a trailing empty field.
 */
using System.IO;
using System.Linq;
using WeltaZo.Setup.Database;
using WeltaZo.Setup.Database.Import;
using Xunit;

namespace SetupDatabase.Tests
{
    public class RuleTests
    {
        [Fact]
        public void WorkItemsAreNumberedSortedAndFilteredWithTheirCompanions()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            foreach (string name in new[] { "builddb_10.sql.gz", "builddb_9.sql.gz", "builddb_1500.sql.gz", "builddb_1500.dat.gz", "builddb_10.alt.gz", "other_2000.sql.gz" })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }

            // Item 9 is expected to be dropped, and 10 and 1500 come back in numeric order;
            // other_2000 is left out by its prefix.
            var items = DatabaseWorkItemHelper.GetWorkItems(dir, 9);

            Assert.Equal(new[] { 10, 1500 }, items.Select(i => i.Number));
            Assert.True(items[0].HasAltScript);
            Assert.False(items[0].HasData);
            Assert.Equal(string.Empty, items[1].AltScript);
            Assert.EndsWith("builddb_1500.dat.gz", items[1].Data);
        }

        [Fact]
        public void CsvReaderSplitsQuotedFieldsAndSkipsHeader()
        {
            // Passing 1 skips the header line. Leading spaces are trimmed, commas and newlines
            // inside quotes are kept, and doubled quotes become one quote.
            var reader = new CsvReader(new StringReader("h1,h2\r\n a,\"b, \"\"c\"\"\"\r\n\"x\ny\",z\n"), 1);

            Assert.Equal(new[] { "a", "b, \"c\"" }, reader.GetNextRow());
            Assert.Equal(new[] { "x\ny", "z" }, reader.GetNextRow());
            Assert.Equal(new[] { "a", "" }, new CsvReader(new StringReader("h\na,"), 1).GetNextRow());
        }
    }
}
