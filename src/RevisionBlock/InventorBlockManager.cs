/*
 * Finds or creates the drawing-scope revision table of an Inventor drawing document and wraps it
 * as an InventorBlock. GetRevisionBlock searches once and caches the outcome in m_revisionBlock.
 * It tries the current selection when restricted to the active sheet, then the active sheet, then
 * the other sheets unless restricted. CreateRevisionBlock adds a table and replaces the cached
 * block. GetRevisionBlocksOfAllSheets wraps one table per sheet, and RefreshAllSheetRowsVisibility
 * hides leading rows in every table.
 */
using System;
using System.Collections.Generic;

namespace InventorServiceWrapper.RevisionBlock
{

    /// <summary>
    /// This class provides a way to get Revision Block object. 
    /// A Drawing document is needed for construction.
    /// </summary>
    public class InventorBlockMgr : IBlockMgr
    {
        private readonly Inventor.DrawingDocument m_doc;
        /// <summary>
        /// Set on the first GetRevisionBlock call, so later calls reuse m_revisionBlock even when
        /// that search found nothing.
        /// </summary>
        private bool m_attempted;
        private IBlock m_revisionBlock;
        /// <summary>
        /// When true, a selected table must lie on the active sheet, the search never goes past the
        /// active sheet, and creation without an active sheet throws.
        /// </summary>
        private readonly bool m_activeSheetOnly;

        /// <summary>
        /// The as cast turns any object that is not a DrawingDocument into null, which the other
        /// constructor rejects with ArgumentException.
        /// </summary>
        public InventorBlockMgr(object drawingDoc, bool activeSheetOnly) : this(drawingDoc as Inventor.DrawingDocument, activeSheetOnly)
        {
        }

        public InventorBlockMgr(Inventor.DrawingDocument doc, bool activeSheetOnly)
        {
            if (null == doc)
            {
                throw new ArgumentException();
            }

            m_doc = doc;
            m_activeSheetOnly = activeSheetOnly;
        }

        /// <summary>
        /// Get existing Revision Block object.
        /// </summary>
        /// <returns>The block object is now found; otherwise, null is returned.</returns>
        public IBlock GetRevisionBlock()
        {
            // only attempt once
            if (!m_attempted)
            {
                // Marked before searching, so even when GetFromSheet throws a BlockException,
                // later calls return the cached value without searching again.
                m_attempted = true;
                Inventor.RevisionTable table = null;

                // (1) selected
                if (m_activeSheetOnly)
                {
                    // A single selected drawing-scope table on the active sheet takes precedence,
                    // but only in active-sheet mode.
                    table = GetFromSelectionSet();
                }

                // (2) active sheet
                // (3) other sheets
                if (null == table)
                {
                    table = GetFromSheet();
                }

                // A null result leaves any block already set by CreateRevisionBlock in place.
                if (null != table)
                {
                    m_revisionBlock = new InventorBlock(table);
                }
            }

            return m_revisionBlock;
        }

        public IEnumerable<IBlock> GetRevisionBlocksOfAllSheets()
        {
            if (null == m_doc.Sheets)
            {
                // An empty Sheets collection is not an error here; it yields an empty list.
                throw new BlockException(BlockStatus.NoSheet);
            }

            List<IBlock> blocks = new List<IBlock>();

            foreach (Inventor.Sheet sh in m_doc.Sheets)
            {
                // Only the first drawing-scope table of each sheet is wrapped; a sheet without one
                // adds nothing.
                Inventor.RevisionTable iRevTable = GetFromSheet(sh);
                if (iRevTable != null)
                {
                    blocks.Add(new InventorBlock(iRevTable));
                }
            }

            return blocks;
        }

        /// <summary>
        /// Create new Revision Block object.
        /// </summary>
        public IBlock CreateRevisionBlock()
        {
            if (null == m_doc.Sheets || m_doc.Sheets.Count == 0)
            {
                throw new BlockException(BlockStatus.NoSheet);
            }

            Inventor.Sheet sheet = m_doc.ActiveSheet;
            if (null == sheet)
            {
                // In active-sheet mode a missing active sheet is an error instead of falling back
                // to another sheet.
                if (m_activeSheetOnly)
                {
                    throw new BlockException(BlockStatus.NoSheet);
                }

                // Inventor collections are indexed from 1, so this is the first sheet.
                sheet = m_doc.Sheets[1];
            }

            Inventor.RevisionTables iTables = sheet.RevisionTables;
            Inventor.Application iApp = iTables.Application as Inventor.Application;
            Inventor.Point2d transientPoint = iApp.TransientGeometry.CreatePoint2d(0, 0);

            // Create new table in bottom left corner
            Inventor.RevisionTable iTable = iTables.Add(transientPoint);

            // Replaces the cached block so GetRevisionBlock returns the new table; if no search
            // has run yet, a later search that finds a table replaces it again.
            m_revisionBlock = new InventorBlock(iTable);
            return m_revisionBlock;
        }

        /// <summary>
        /// Determine if Revision Block is currently selected.
        /// </summary>
        public bool IsRevisionBlockSelected()
        {
            // Reads the selection afresh on each call and ignores the cached block.
            return null != GetFromSelectionSet();
        }

        public void RefreshAllSheetRowsVisibility(int visibleRowStartIndex)
        {
            if (null == m_doc.Sheets || m_doc.Sheets.Count == 0)
                return;

            foreach (Inventor.Sheet sh in m_doc.Sheets)
            {
                Inventor.RevisionTables revTables = sh.RevisionTables;
                if (null == revTables || revTables.Count == 0)
                    continue;

                foreach (Inventor.RevisionTable table in revTables)
                {
                    Inventor.RevisionTableRows revRows = table.RevisionTableRows;
                    if (null == revRows || revRows.Count == 0)
                        continue;

                    // Row i is shown when i - 1 is at least visibleRowStartIndex: with 2, rows 1
                    // and 2 are hidden and row 3 is shown.
                    for (int i = 1; i < revRows.Count; i++)
                    {
                        revRows[i].Visible = (i - 1 >= visibleRowStartIndex);
                    }
                }
    
                // The sheet is updated once, after all its tables are changed, and only when its
                // Status is nonzero.
                if (sh.Status != 0)
                {
                    sh.Update();
                }
            }
        }

        private Inventor.RevisionTable GetFromSelectionSet()
        {
            Inventor.SelectSet iSelSet = m_doc.SelectSet;
            // Exactly one selected item is required; it is read at index 1 because the set is
            // 1-based.
            if (null == iSelSet || iSelSet.Count != 1)
            {
                return null;
            }

            Inventor.RevisionTable iRevTable = iSelSet[1] as Inventor.RevisionTable;

            // REF 13286
            if (null == iRevTable || iRevTable.IsSheetScope || (m_activeSheetOnly && iRevTable.Parent != m_doc.ActiveSheet))
            {
                // Rejects a selection that is not a revision table or is a sheet-scope table. In
                // active-sheet mode it also rejects a table whose parent is not the active sheet.
                return null;
            }

            return iRevTable;
        }

        private Inventor.RevisionTable GetFromSheet(Inventor.Sheet sheet)
        {
            if (null == sheet)
            {
                return null;
            }

            foreach (Inventor.RevisionTable table in sheet.RevisionTables)
            {
                // Sheet-scope tables are skipped; the first drawing-scope table in collection
                // order wins.
                if (!table.IsSheetScope)
                {
                    return table;
                }
            }

            return null;
        }

        private Inventor.RevisionTable GetFromSheet()
        {
            if (null == m_doc.Sheets || m_doc.Sheets.Count == 0)
            {
                throw new BlockException(BlockStatus.NoSheet);
            }

            // ActiveSheet may be null; GetFromSheet then returns null and the other sheets are
            // tried unless restricted.
            Inventor.Sheet sheet = m_doc.ActiveSheet;
            Inventor.RevisionTable iRevTable = GetFromSheet(sheet);

            // if not found in the active sheet, try all sheets
            // REF 13286
            if (null == iRevTable && !m_activeSheetOnly)
            {
                foreach (Inventor.Sheet sh in m_doc.Sheets)
                {
                    // The active sheet was already searched, so it is skipped; iRevTable is still
                    // null there, so the break check below stays correct.
                    if (sh != sheet)
                    {
                        iRevTable = GetFromSheet(sh);
                    }

                    if (null != iRevTable)
                    {
                        break;
                    }
                }
            }

            return iRevTable;
        }

    }

}
