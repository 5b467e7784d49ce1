using System.Collections.Generic;
using System.Linq;
using InventorServiceWrapper.RevisionBlock;
using Xunit;

namespace InventorServiceWrapper.Tests
{
    public class RevisionBlockTests
    {
        /// <summary>
        /// One application is shared by every test, so each test builds its own drawing.
        /// </summary>
        private static readonly Inventor.Application App = new Inventor.Application();

        private static Inventor.DrawingDocument Drawing(int sheetCount)
        {
            Inventor.DrawingDocument doc = new Inventor.DrawingDocument(App);
            for (int i = 0; i < sheetCount; i++)
            {
                // Each new sheet becomes active, so Drawing(2) leaves sheet 2 active. The tests
                // below rely on that.
                doc.ActiveSheet = doc.Sheets.Add();
            }

            return doc;
        }

        // A table at (x, 10) with a row per revision, the last one active.
        private static Inventor.RevisionTable AddTable(Inventor.Sheet sheet, double x, params string[] revisions)
        {
            // Inventor numbers columns from 1, so row[1] is Rev, row[2] is Description and row[3]
            // is Date.
            Inventor.RevisionTable table = sheet.RevisionTables.Add(App.TransientGeometry.CreatePoint2d(x, 10), "Rev", "Description", "Date");
            for (int i = 0; i < revisions.Length; i++)
            {
                // A new table already holds one row, which takes the first revision. Because each
                // row is made active in turn, the last one stays active.
                Inventor.RevisionTableRow row = i == 0 ? table.RevisionTableRows[1] : table.RevisionTableRows.Add();
                row[1].Text = revisions[i];
                row[2].Text = "old " + revisions[i];
                row.IsActiveRow = true;
            }

            return table;
        }

        // "A,B(hidden),C*": the Rev column, hidden rows and the active row marked.
        private static string Revisions(Inventor.RevisionTable table)
        {
            return string.Join(",", table.RevisionTableRows.Cast<Inventor.RevisionTableRow>().Select(
                row => row[1].Text + (row.Visible ? "" : "(hidden)") + (row.IsActiveRow ? "*" : "")));
        }

        private static UpdateContext Context(int visibleRowStartIndex, params string[] revisions)
        {
            // " rev " matches the Rev header only after trimming and ignoring case, and "Revision"
            // matches nothing. Date is left unmapped.
            return new UpdateContext
            {
                Identifiers = new List<string> { "Revision", " rev " },
                Columns = new List<string> { " rev ", "DESCRIPTION" },
                Data = revisions.Select(r => new Dictionary<string, string> { { " rev ", r }, { "DESCRIPTION", "new " + r } }).ToList(),
                VisibleRowStartIndex = visibleRowStartIndex,
            };
        }

        [Fact]
        public void GetRevisionBlock_FindsSelectedThenActiveSheetThenOtherSheets()
        {
            Inventor.DrawingDocument doc = Drawing(2);
            AddTable(doc.Sheets[1], 1).IsSheetScope = true;
            AddTable(doc.Sheets[1], 2);

            // the active sheet (2) has none: another sheet's, sheet-scope tables skipped, unless activeSheetOnly
            Assert.Equal(2, Factory.GetManager(doc, false).GetRevisionBlock().Position.First);
            Assert.Null(Factory.GetManager(doc, true).GetRevisionBlock());

            AddTable(doc.Sheets[2], 3);
            doc.SelectSet.Select(AddTable(doc.Sheets[2], 4));
            // With activeSheetOnly, the selected table (x 4) wins. Without it, the first table on
            // the active sheet (x 3) is returned.
            Assert.Equal(4, Factory.GetManager(doc, true).GetRevisionBlock().Position.First);
            Assert.Equal(3, Factory.GetManager(doc, false).GetRevisionBlock().Position.First);

            // A drawing without sheets throws NoSheet instead of giving null.
            BlockException e = Assert.Throws<BlockException>(() => Factory.GetManager(Drawing(0), false).GetRevisionBlock());
            Assert.Equal(BlockStatus.NoSheet, e.Status);
        }

        [Fact]
        public void GetRevisionBlocksOfAllSheets_GivesOneBlockPerSheetWithTable()
        {
            Inventor.DrawingDocument doc = Drawing(3);
            AddTable(doc.Sheets[1], 1);
            AddTable(doc.Sheets[3], 2).IsSheetScope = true;
            AddTable(doc.Sheets[3], 3);

            IEnumerable<IBlock> blocks = Factory.GetManager(doc, true).GetRevisionBlocksOfAllSheets();

            // Sheet 2 has no table and sheet 3's sheet-scope table is skipped, which leaves x 1
            // and 3.
            Assert.Equal(new double[] { 1, 3 }, blocks.Select(b => b.Position.First));
        }

        [Fact]
        public void CreateRevisionBlock_AddsTableAtOriginOfActiveOrFirstSheet()
        {
            Inventor.DrawingDocument doc = Drawing(2);
            IBlock block = Factory.GetManager(doc, true).CreateRevisionBlock();
            // Sheet 2 is active, so the new table goes there, holding a single row.
            Assert.Equal(1, doc.Sheets[2].RevisionTables.Count);
            Assert.Equal(0, block.Position.First);
            Assert.Equal(0, block.Position.Second);
            Assert.Single(block.Rows);

            doc.ActiveSheet = null;
            // With no active sheet, activeSheetOnly throws. Otherwise the table falls back to the
            // first sheet.
            Assert.Equal(BlockStatus.NoSheet, Assert.Throws<BlockException>(() => Factory.GetManager(doc, true).CreateRevisionBlock()).Status);
            Factory.GetManager(doc, false).CreateRevisionBlock();
            Assert.Equal(1, doc.Sheets[1].RevisionTables.Count);

            Assert.Equal(BlockStatus.NoSheet, Assert.Throws<BlockException>(() => Factory.GetManager(Drawing(0), false).CreateRevisionBlock()).Status);
        }

        [Fact]
        public void IsRevisionBlockSelected_OnlyForOneDrawingTableOnTheActiveSheet()
        {
            Inventor.DrawingDocument doc = Drawing(2);
            Inventor.RevisionTable table = AddTable(doc.Sheets[2], 1);
            Assert.False(Factory.GetManager(doc, true).IsRevisionBlockSelected());

            doc.SelectSet.Select(table);
            Assert.True(Factory.GetManager(doc, true).IsRevisionBlockSelected());

            doc.ActiveSheet = doc.Sheets[1];
            // The selection sits on sheet 2, so it counts only when the search is not limited to
            // the active sheet.
            Assert.False(Factory.GetManager(doc, true).IsRevisionBlockSelected());
            Assert.True(Factory.GetManager(doc, false).IsRevisionBlockSelected());

            // A sheet-scope table never counts as a selected revision block.
            table.IsSheetScope = true;
            Assert.False(Factory.GetManager(doc, false).IsRevisionBlockSelected());
        }

        [Fact]
        public void RefreshAllSheetRowsVisibility_HidesRowsBeforeStartOnEverySheetAndUpdatesSheets()
        {
            Inventor.DrawingDocument doc = Drawing(2);
            Inventor.RevisionTable first = AddTable(doc.Sheets[1], 1, "A", "B", "C");
            Inventor.RevisionTable second = AddTable(doc.Sheets[2], 1, "A", "B");
            // B starts hidden. The refresh also shows the rows from the start index on, so B
            // becomes visible again.
            first.RevisionTableRows[2].Visible = false;

            Factory.GetManager(doc, false).RefreshAllSheetRowsVisibility(1);

            Assert.Equal("A(hidden),B,C*", Revisions(first));
            Assert.Equal("A(hidden),B*", Revisions(second));
            Assert.Equal(0, doc.Sheets[1].Status);
            Assert.Equal(0, doc.Sheets[2].Status);
        }

        [Fact]
        public void Block_ReadsHeadersRowsSizeAndPosition()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            AddTable(doc.Sheets[1], 1, "A", "B").RevisionTableRows[1].Visible = false;
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            Assert.Equal(new[] { "Rev", "Description", "Date" }, block.ColumnHeaders);
            Assert.Equal(2, block.Rows.Count);
            Assert.Equal("old A", block.Rows[0].Item1["Description"]);
            // Item2 is the row's visibility.
            Assert.False(block.Rows[0].Item2);
            Assert.True(block.Rows[1].Item2);
            Assert.Equal(6, block.Size.First);
            Assert.Equal(1, block.Size.Second);

            block.Position = new Pair<double, double>(5, 7);
            Assert.Equal(5, block.Position.First);
            Assert.Equal(7, block.Position.Second);
        }

        [Fact]
        public void AppendUpdateDeleteRow_MapVaultHeadersToColumns()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            Inventor.RevisionTable table = AddTable(doc.Sheets[1], 1, "A", "B");
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            // Headers match after trimming and ignoring case. "Approved" has no column and is
            // dropped, and the new row does not become active.
            block.AppendRow(new Dictionary<string, string> { { " rev", "C " }, { "DATE", "today" }, { "Approved", "x" } });
            Assert.Equal("A,B*,C", Revisions(table));
            Assert.Equal("today", table.RevisionTableRows[3][3].Text);

            // UpdateRow and DeleteRow take Inventor's 1-based row number, while block.Rows is
            // indexed from 0.
            Assert.True(block.UpdateRow(1, new Dictionary<string, string> { { "description ", "first" } }));
            // A value that differs only by a leading space counts as unchanged, so the call gives
            // false.
            Assert.False(block.UpdateRow(1, new Dictionary<string, string> { { "Description", " first" } }));
            Assert.Equal("first", table.RevisionTableRows[1][2].Text);

            block.DeleteRow(1);
            Assert.Equal("B*,C", Revisions(table));
        }

        [Fact]
        public void EqualHeader_IgnoresCaseAndSurroundingSpacesButNeverMatchesBlanks()
        {
            Assert.True(InventorBlock.EqualHeader(" Rev", "REV "));
            Assert.False(InventorBlock.EqualHeader("Rev", "Re v"));
            Assert.False(InventorBlock.EqualHeader(" ", " "));
            Assert.False(InventorBlock.EqualHeader(null, null));
        }

        [Fact]
        public void Update_SyncsRowsWithVaultRevisions()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            // B is the active row, and Z is missing from the Vault data used below.
            Inventor.RevisionTable table = AddTable(doc.Sheets[1], 1, "A", "Z", "C", "B");
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            // A hidden, B and C updated, D appended and active, stale Z deleted, rows put in order
            Assert.True(block.Update(Context(1, "A", "B", "C", "D")));
            Assert.Equal("A(hidden),B,C,D*", Revisions(table));
            // Rows before the visible start are hidden but not rewritten, so A keeps its old
            // description.
            Assert.Equal(new[] { "old A", "new B", "new C", "new D" }, block.Rows.Select(r => r.Item1["Description"]));

            // Repeating the same update changes nothing and gives false.
            Assert.False(block.Update(Context(1, "A", "B", "C", "D")));
        }

        [Fact]
        public void Update_FormerActiveRowTakesOverCurrentRevision()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            Inventor.RevisionTable table = AddTable(doc.Sheets[1], 1, "A", "X");
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            // X is not in the Vault data, but as the active row it takes over revision B instead
            // of being deleted.
            Assert.True(block.Update(Context(0, "A", "B")));

            Assert.Equal("A,B*", Revisions(table));
            Assert.Equal("new B", table.RevisionTableRows[2][2].Text);
        }

        [Fact]
        public void Update_WithoutIdentifierColumnThrowsAndWithoutDataClears()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            Inventor.RevisionTable table = AddTable(doc.Sheets[1], 1, "A", "B");
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            UpdateContext context = Context(0);
            context.Identifiers = new List<string> { "Revision" };
            // Neither identifier names a column, so the update stops with NoIdentifier.
            BlockException e = Assert.Throws<BlockException>(() => block.Update(context));
            Assert.Equal(BlockStatus.NoIdentifier, e.Status);
            Assert.Equal("REVISION BLOCK(s) not updated", e.Caption);
            Assert.Contains("22507", e.Message);

            // Empty Data clears the table down to its active row.
            Assert.True(block.Update(Context(0)));
            Assert.Equal("B*", Revisions(table));
            Assert.Equal("", table.RevisionTableRows[1][2].Text);
        }

        [Fact]
        public void Clear_KeepsOnlyTheActiveRowWithMappedCellsEmptied()
        {
            Inventor.DrawingDocument doc = Drawing(1);
            Inventor.RevisionTable table = AddTable(doc.Sheets[1], 1, "A", "B", "C");
            table.RevisionTableRows[3][3].Text = "today";
            IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();

            // Only listed columns that exist are emptied. "Unknown" is ignored and Date keeps its
            // text.
            Assert.True(block.Clear(new List<string> { "Description", "Unknown" }));

            Assert.Equal("C*", Revisions(table));
            Assert.Equal("", table.RevisionTableRows[1][2].Text);
            Assert.Equal("today", table.RevisionTableRows[1][3].Text);
            // With nothing left to change, Clear gives false.
            Assert.False(block.Clear(new List<string> { "Description" }));
        }
    }
}
