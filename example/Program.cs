using System;
using System.Collections.Generic;
using InventorServiceWrapper.RevisionBlock;

namespace Example
{
    /// <summary>
    /// Updates the revision block of a small drawing, laid out in the Inventor stand-in, from Vault revision data.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // the host's part: a drawing with one sheet and a revision table holding revisions A and B
            Inventor.Application app = new Inventor.Application();
            Inventor.DrawingDocument drawing = new Inventor.DrawingDocument(app);
            drawing.ActiveSheet = drawing.Sheets.Add();
            Inventor.RevisionTable table = drawing.ActiveSheet.RevisionTables.Add(app.TransientGeometry.CreatePoint2d(0, 0));
            table.RevisionTableRows[1][1].Text = "A";
            table.RevisionTableRows[1][2].Text = "Initial release";
            Inventor.RevisionTableRow row = table.RevisionTableRows.Add();
            row[1].Text = "B";
            row.IsActiveRow = true;

            IBlock block = Factory.GetManager(drawing, false).GetRevisionBlock();
            Print("Before", block);

            // Vault's revision data: B gets its description, C is new
            UpdateContext context = new UpdateContext
            {
                Identifiers = new List<string> { "Rev" },
                Columns = new List<string> { "Rev", "Description", "Approved" },
                Data = new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string> { { "Rev", "A" }, { "Description", "Initial release" }, { "Approved", "JS" } },
                    new Dictionary<string, string> { { "Rev", "B" }, { "Description", "Hole moved" }, { "Approved", "JS" } },
                    new Dictionary<string, string> { { "Rev", "C" }, { "Description", "New material" }, { "Approved", "KL" } },
                },
            };
            Console.WriteLine("Updated: " + block.Update(context));
            Print("After", block);
        }

        static void Print(string title, IBlock block)
        {
            Console.WriteLine(title + ": " + string.Join(" | ", block.ColumnHeaders));
            foreach (Tuple<Dictionary<string, string>, bool> row in block.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.Item1.Values) + (row.Item2 ? "" : "  (hidden)"));
            }
        }
    }
}
