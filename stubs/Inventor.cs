// Stand-in for Autodesk Inventor's interop types (Inventor is a CAD system and can't be had here).
// A plain in-memory drawing with only the members that the project calls, plus constructors and adders
// (Sheets.Add, RevisionTables.Add with column titles, SelectSet.Select, settable ActiveSheet, IsSheetScope, Custom)
// so that a caller can lay out a drawing. Like Inventor, every collection is base 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class Application
    {
        public Application()
        {
            TransientGeometry = new TransientGeometry();
            Documents = new Documents();
        }

        public TransientGeometry TransientGeometry { get; private set; }

        public Documents Documents { get; private set; }
    }

    public class TransientGeometry
    {
        public Point2d CreatePoint2d(double x, double y)
        {
            return new Point2d { X = x, Y = y };
        }
    }

    public class Point2d
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class Box2d
    {
        public Point2d MinPoint { get; set; }

        public Point2d MaxPoint { get; set; }
    }

    public class Documents
    {
        public Document Open(string fullDocumentName)
        {
            throw new NotSupportedException("The Inventor stand-in reads no drawing files: " + fullDocumentName);
        }
    }

    /// <summary>
    /// The stand-in keeps documents in memory only: there is nothing to update, save or close.
    /// </summary>
    public class Document
    {
        public void Update()
        {
        }

        public void Save()
        {
        }

        public void Close()
        {
        }
    }

    public class DrawingDocument : Document
    {
        public DrawingDocument(Application application)
        {
            Sheets = new Sheets(application);
            SelectSet = new SelectSet();
        }

        public Sheets Sheets { get; private set; }

        public Sheet ActiveSheet { get; set; }

        public SelectSet SelectSet { get; private set; }
    }

    /// <summary>
    /// A base 1 collection. Its enumeration walks a copy, so that a loop may delete items.
    /// </summary>
    public class ItemList<T> : IEnumerable
    {
        internal readonly List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }
    }

    public class Sheets : ItemList<Sheet>
    {
        private readonly Application m_application;

        internal Sheets(Application application)
        {
            m_application = application;
        }

        public Sheet Add()
        {
            Sheet sheet = new Sheet(m_application);
            Items.Add(sheet);
            return sheet;
        }
    }

    public class SelectSet : ItemList<object>
    {
        public void Select(object entity)
        {
            Items.Add(entity);
        }
    }

    public class Sheet
    {
        internal Sheet(Application application)
        {
            RevisionTables = new RevisionTables(this, application);
        }

        public RevisionTables RevisionTables { get; private set; }

        /// <summary>
        /// Nonzero while a change to the sheet's tables waits for Update().
        /// </summary>
        public int Status { get; internal set; }

        public void Update()
        {
            Status = 0;
        }
    }

    public class RevisionTables : ItemList<RevisionTable>
    {
        private static readonly string[] DefaultColumnTitles = { "REV", "DESCRIPTION", "DATE", "APPROVED" };
        private readonly Sheet m_sheet;

        internal RevisionTables(Sheet sheet, Application application)
        {
            m_sheet = sheet;
            Application = application;
        }

        public object Application { get; private set; }

        /// <summary>
        /// Puts a new table with its top-left corner at the position: the given column titles, or a default set,
        /// and one empty active row.
        /// </summary>
        public RevisionTable Add(Point2d position, params string[] columnTitles)
        {
            RevisionTable table = new RevisionTable(m_sheet, position, columnTitles.Length > 0 ? columnTitles : DefaultColumnTitles);
            Items.Add(table);
            table.RevisionTableRows.Add().IsActiveRow = true;
            return table;
        }
    }

    public class RevisionTable
    {
        private const double ColumnWidth = 2.0;
        private const double RowHeight = 0.5;
        private Point2d m_position;

        internal RevisionTable(Sheet sheet, Point2d position, string[] columnTitles)
        {
            Parent = sheet;
            m_position = position;
            RevisionTableColumns = new RevisionTableColumns();
            RevisionTableColumns.Items.AddRange(columnTitles.Select(title => new RevisionTableColumn { Title = title }));
            RevisionTableRows = new RevisionTableRows(this);
        }

        public Sheet Parent { get; private set; }

        public RevisionTableRows RevisionTableRows { get; private set; }

        public RevisionTableColumns RevisionTableColumns { get; private set; }

        public bool IsSheetScope { get; set; }

        /// <summary>
        /// The top-left corner.
        /// </summary>
        public Point2d Position
        {
            get { return new Point2d { X = m_position.X, Y = m_position.Y }; }
            set { m_position = new Point2d { X = value.X, Y = value.Y }; Changed(); }
        }

        /// <summary>
        /// Spans the columns and the visible rows below a title row, down from Position.
        /// </summary>
        public Box2d RangeBox
        {
            get
            {
                double width = RevisionTableColumns.Count * ColumnWidth;
                double height = (1 + RevisionTableRows.Items.Count(row => row.Visible)) * RowHeight;
                return new Box2d
                {
                    MinPoint = new Point2d { X = m_position.X, Y = m_position.Y - height },
                    MaxPoint = new Point2d { X = m_position.X + width, Y = m_position.Y },
                };
            }
        }

        internal void Changed()
        {
            Parent.Status = 1;
        }
    }

    public class RevisionTableColumns : ItemList<RevisionTableColumn>
    {
    }

    public class RevisionTableColumn
    {
        public string Title { get; set; }
    }

    public class RevisionTableRows : ItemList<RevisionTableRow>
    {
        private readonly RevisionTable m_table;
        internal RevisionTableRow Active;

        internal RevisionTableRows(RevisionTable table)
        {
            m_table = table;
        }

        /// <summary>
        /// Appends an empty row, one cell per column.
        /// </summary>
        public RevisionTableRow Add()
        {
            RevisionTableRow row = new RevisionTableRow(m_table);
            Items.Add(row);
            m_table.Changed();
            return row;
        }
    }

    public class RevisionTableRow : ItemList<RevisionTableCell>
    {
        private readonly RevisionTable m_table;
        private bool m_visible = true;

        internal RevisionTableRow(RevisionTable table)
        {
            m_table = table;
            for (int i = 0; i < table.RevisionTableColumns.Count; i++)
            {
                Items.Add(new RevisionTableCell(table));
            }
        }

        public bool Custom { get; set; }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; m_table.Changed(); }
        }

        /// <summary>
        /// Setting it makes this row the table's only active row.
        /// </summary>
        public bool IsActiveRow
        {
            get { return m_table.RevisionTableRows.Active == this; }
            set
            {
                if (value)
                {
                    m_table.RevisionTableRows.Active = this;
                }
                else if (IsActiveRow)
                {
                    m_table.RevisionTableRows.Active = null;
                }

                m_table.Changed();
            }
        }

        public void Delete()
        {
            if (IsActiveRow)
            {
                throw new InvalidOperationException("The active row cannot be deleted.");
            }

            m_table.RevisionTableRows.Items.Remove(this);
            m_table.Changed();
        }

        /// <summary>
        /// Moves this row before or after the row now at the position.
        /// </summary>
        public void Reposition(int position, bool before)
        {
            List<RevisionTableRow> rows = m_table.RevisionTableRows.Items;
            RevisionTableRow target = rows[position - 1];
            if (target == this)
            {
                return;
            }

            rows.Remove(this);
            rows.Insert(rows.IndexOf(target) + (before ? 0 : 1), this);
            m_table.Changed();
        }
    }

    public class RevisionTableCell
    {
        private readonly RevisionTable m_table;
        private string m_text = string.Empty;

        internal RevisionTableCell(RevisionTable table)
        {
            m_table = table;
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value; m_table.Changed(); }
        }
    }
}
