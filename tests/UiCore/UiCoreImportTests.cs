/*
 * Tests ExcelReader against a MariaDB table of ImportLot rows. Pasted text is put straight into
 * the reader's private clipboard-lines field, validated into new and modified objects, and then
 * saved. The test covers matching existing rows by Shortcut or by Id, refusing values that do not
 * parse, unknown columns and rows short of a cell, and keeping a semicolon inside a tab-separated
 * cell.
 */
using System;
using System.Linq;
using System.Reflection;
using Tests.Worm;
using Worm;
using Worm.Ui.Core;
using Xunit;

namespace Tests.UiCore
{
    [DbTable("UiImportLot")]
    public sealed class ImportLot : DbObject<ImportLot>
    {
        /// <summary>
        /// The reader matches pasted rows to existing ones on this column when the header has no
        /// Id.
        /// </summary>
        [DbField(40)] public string Shortcut { get; set; }
        [DbField] public decimal Quantity { get; set; }
    }

    [Collection("Worm")]
    public sealed class UiCoreImportTests
    {
        /// <summary>
        /// The rows as the desktop clipboard would hold them (the clipboard needs the desktop host).
        /// </summary>
        private static ExcelReader Pasted(string text)
        {
            var reader = new ExcelReader(typeof(ImportLot));
            // The private field _clipboardLines is set by reflection; lines are split on CRLF with
            // empty entries removed, so a trailing newline adds no row.
            typeof(ExcelReader).GetField("_clipboardLines", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(reader, text.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries));
            return reader;
        }

        [Fact]
        public void ExcelReaderValidatesAndSavesPastedRows()
        {
            WormFixture.CreateDatabase("worm_test_uicore_import");
            Assert.True(DbObject<ImportLot>.Adapter.CreateTable().Succeed);
            Assert.True(new ImportLot {Shortcut = "P-1", Quantity = 1}.Save().Succeed);

            // P-1 already exists and becomes the one modified object; the semicolon row P-2;3 is
            // split into Shortcut P-2 and Quantity 3 and becomes the one new object.
            var reader = Pasted("Shortcut\tQuantity\r\nP-1\t7\r\nP-2;3");
            Assert.True(reader.Save().Fail);   // not validated yet
            var validated = reader.ValidateData();
            Assert.True(validated.Succeed, validated.ToString());
            Assert.Equal(1, reader.NewObjects.Count);
            Assert.Equal(1, reader.ModifiedObjects.Count);
            var saved = reader.Save();
            Assert.True(saved.Succeed, saved.ToString());
            Assert.Equal(new[] {("P-1", 7m), ("P-2", 3m)},
                DbObject<ImportLot>.All().AsEnumerable().OrderBy(l => l.Shortcut).Select(l => (l.Shortcut, l.Quantity)));

            // With an Id header the row updates the stored P-2, so nothing new is made and its
            // quantity becomes 5.
            var byId = Pasted("Id\tQuantity\r\n" + DbObject<ImportLot>.Get(l => l.Shortcut == "P-2").Id + "\t5");
            Assert.True(byId.ValidateData().Succeed);
            Assert.Equal(0, byId.NewObjects.Count);
            Assert.True(byId.Save().Succeed);
            Assert.Equal(new[] {7m, 5m}, DbObject<ImportLot>.All().AsEnumerable().OrderBy(l => l.Shortcut).Select(l => l.Quantity));

            // The quantity text is not a decimal, so validation fails.
            Assert.True(Pasted("Shortcut\tQuantity\r\nP-3\tdużo").ValidateData().Fail);
            // The error names the unknown column Waga.
            Assert.Contains("Waga", Pasted("Shortcut\tWaga\r\nP-3\t1").ValidateData().ToString());
            // a tab-separated row keeps a semicolon in its text; a row short of a cell is refused
            var semicolon = Pasted("Shortcut\tQuantity\r\nP;4\t2");
            Assert.True(semicolon.ValidateData().Succeed);
            Assert.Equal("P;4", semicolon.NewObjects.Cast<ImportLot>().Single().Shortcut);
            Assert.True(Pasted("Shortcut\tQuantity\r\nP-5").ValidateData().Fail);
        }
    }
}
