using System;
using System.Collections.Generic;

namespace InventorServiceWrapper.RevisionBlock
{
    /// <summary>
    /// Represents an Inventor Revision Block.
	/// Only the BOM related code uses Vault's Revision Block object.
    /// </summary>
    public class InventorBlock : IBlock
    {
        private readonly Inventor.RevisionTable m_table;
        private readonly Inventor.RevisionTableRows m_rows;
        private readonly Inventor.RevisionTableColumns m_columns;
        /// <summary>
        /// 1-based Inventor column of the identifier, set by Update. While it is 0 it excludes
        /// nothing, since mapped keys start at 1.
        /// </summary>
        private int m_identifierColumnIndex;
        private List<string> m_columnHeaders;
        /// <summary>
        /// Vault-side header name that matched the identifier column; null when the last mapping
        /// attempt found none.
        /// </summary>
        private string m_vaultIdentifierHeader;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="table">An Inventor Table with Scope=Drawing.</param>
        public InventorBlock(Inventor.RevisionTable table)
        {
            m_table = table;
            m_rows = m_table.RevisionTableRows;
            m_columns = m_table.RevisionTableColumns;
        }

        /// <summary>
        /// Column titles collection.
        /// </summary>
        public List<string> ColumnHeaders
        {
            get
            {
                // Titles are read once and cached, so columns added or renamed afterwards are not
                // reflected.
                if (m_columnHeaders == null)
                {
                    m_columnHeaders = new List<string>();

                    // NOTE: both RevisionTableRow and RevisionTableColumn do not support straight indexing
                    //       falling back into using foreach loop
                    foreach (Inventor.RevisionTableColumn c in m_columns)
                    {
                        m_columnHeaders.Add(c.Title);
                    }
                }

                return m_columnHeaders;
            }
        }


        /// <summary>
        /// Row data collection (through a foreach loop).
        /// It is expected there is no common key between two rows, or it will fail at the Dictionary.Add operation.
        /// It is expected that all rows have the same count as ColumnHeaders.
        /// </summary>
        public List<Tuple<Dictionary<string, string>, bool>> Rows
        {
            get
            {
                List<Tuple<Dictionary<string, string>, bool>> data = new List<Tuple<Dictionary<string, string>, bool>>(m_rows.Count);

                // NOTE: both RevisionTableRow and RevisionTableColumn do not support straight indexing
                //       falling back into using foreach loop
                foreach (Inventor.RevisionTableRow r in m_rows)
                {
                    // Keyed by column title through the indexer, so two columns with the same
                    // title keep only the later column's text.
                    Dictionary<string, string> cellData = new Dictionary<string, string>(r.Count);

                    for (int i = 0; i < ColumnHeaders.Count; i++)
                    {
                        // Inventor cells are 1-based, so list position i reads cell i + 1.
                        cellData[ColumnHeaders[i]] = r[i + 1].Text;
                    }

                    // Item2 carries the row's visibility, so hidden history rows are returned too.
                    data.Add(Tuple.Create(cellData, r.Visible));
                }

                return data;
            }
        }

        public Pair<double, double> Size
        {
            get
            {
                Inventor.Box2d box = m_table.RangeBox;
                Inventor.Point2d max = box.MaxPoint;
                Inventor.Point2d min = box.MinPoint;
                // Width and height from the range box corners: max (12, 5) and min (2, 1) give
                // (10, 4).
                return new Pair<double, double>(max.X - min.X, max.Y - min.Y);
            }
        }

        public Pair<double, double> Position
        {
            get
            {
                return ConvertPoint2D(m_table.Position);
            }

            set
            {
                // The point is changed and then assigned back to Position, which is what gives the
                // table the new coordinates.
                Inventor.Point2d p = m_table.Position;
                p.X = value.First;
                p.Y = value.Second;
                m_table.Position = p;
            }
        }



        private int FindInventorColumnHeaderIndex(string vaultColumnHeader)
        {
            // Returns a 0-based list index, or -1 when no title matches; callers add 1 for
            // Inventor.
            return ColumnHeaders.FindIndex(invHeader => EqualHeader(invHeader, vaultColumnHeader));
        }

        private bool MapInventorIdentifierColumnIndex(List<string> identifierColumnHeaders)
        {
            int count = ColumnHeaders.Count;

            // Scans in Inventor column order, so the leftmost column matching any identifier
            // header wins, whatever the order of identifierColumnHeaders.
            for (int i = 0; i < count; i++)
            {
                m_vaultIdentifierHeader = identifierColumnHeaders.Find(idHeader => EqualHeader(ColumnHeaders[i], idHeader));
                if (m_vaultIdentifierHeader != null)
                {
                    // RevisionTable.RevisionTableRows
                    // RevisionTable.RevisionTableColumns
                    // RevisionTableRow.Item(object)
                    // RevisionTableColumn.Item(object)
                    // All these collections have base 1
                    m_identifierColumnIndex = i + 1;
                    return true;
                }
            }
            // On failure m_identifierColumnIndex keeps its previous value.
            return false;
        }

        /// <summary>
        /// Converts Vault keys to 1-based Inventor columns and drops keys with no matching title.
        /// With titles "Rev" and "Desc", {"desc": "x", "Other": "y"} becomes {2: "x"}. If two keys
        /// match one column, the one enumerated last wins.
        /// </summary>
        private Dictionary<int, string> MapToInventorColumnHeader(Dictionary<string, string> data)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();

            foreach (KeyValuePair<string, string> kv in data)
            {
                int mapped = FindInventorColumnHeaderIndex(kv.Key);
                if (mapped >= 0)
                {
                    // RevisionTable.RevisionTableRows
                    // RevisionTable.RevisionTableColumns
                    // RevisionTableRow.Item(object)
                    // RevisionTableColumn.Item(object)
                    // All these collections have base 1
                    result[mapped + 1] = kv.Value;
                }
            }

            return result;
        }

        // It's the same process as above, although returning a list of mapped results.
        private List<Dictionary<int, string>> MapToInventorColumnHeader(List<Dictionary<string, string>> data)
        {
            List<Dictionary<int, string>> result = new List<Dictionary<int, string>>();

            foreach (Dictionary<string, string> dictionary in data)
            {
                Dictionary<int, string> mapped = MapToInventorColumnHeader(dictionary);
                result.Add(mapped);
            }

            return result;
        }

        private HashSet<int> MapToInventorColumnHeader(List<string> vaultColumnHeaders)
        {
            HashSet<int> mappedHeadersSet = new HashSet<int>();

            foreach (string header in vaultColumnHeaders)
            {
                int mapped = FindInventorColumnHeaderIndex(header);
                if (mapped >= 0)
                {
                    // RevisionTable.RevisionTableRows
                    // RevisionTable.RevisionTableColumns
                    // RevisionTableRow.Item(object)
                    // RevisionTableColumn.Item(object)
                    // All these collections have base 1
                    mappedHeadersSet.Add(mapped + 1);
                }
            }

            return mappedHeadersSet;
        }

        private Pair<double, double> ConvertPoint2D(Inventor.Point2d point)
        {
            return new Pair<double, double>(point.X, point.Y);
        }

        private Inventor.RevisionTableRow AppendRowInternal(Dictionary<int, string> data)
        {
            // The row is written with isNewRow set, so its identifier cell is filled as well.
            Inventor.RevisionTableRow rowAdded = m_rows.Add();
            UpdateRow(rowAdded, data, true);            // existing row is always false because we adding it
            return rowAdded;
        }

        /// <summary>
        /// Values are trimmed before writing and compared trimmed, so whitespace-only differences
        /// never count as a change. For an existing row the identifier column is never written.
        /// Keys must be valid 1-based column indexes.
        /// </summary>
        private bool UpdateRow(Inventor.RevisionTableRow row, Dictionary<int, string> data, bool isNewRow)
        {
            bool changed = false;
            foreach (KeyValuePair<int, string> kv in data)
            {
                if (isNewRow || kv.Key != m_identifierColumnIndex)
                {
                    Inventor.RevisionTableCell iCell = row[kv.Key];
                    string vStr = kv.Value.Trim();

                    if (iCell.Text.Trim() != vStr)
                    {
                        iCell.Text = vStr;
                        changed = true;
                    }
                }
            }

            return changed;
        }

        private HashSet<string> GetVaultRevisions(List<Dictionary<string, string>> data)
        {
            HashSet<string> revisions = new HashSet<string>();
            foreach (Dictionary<string, string> properties in data)
            {
                revisions.Add(properties[m_vaultIdentifierHeader].Trim());
            }

            return revisions;
        }

        /// <summary>
        /// Append new row upon the existing set.
        /// </summary>
        public void AppendRow(Dictionary<string, string> data)
        {
            AppendRowInternal(MapToInventorColumnHeader(data));
        }

        /// <summary>
        /// Delete an existing row.
        /// </summary>
        public void DeleteRow(int index)
        {
            // index goes straight to the Inventor collection, which is 1-based.
            m_rows[index].Delete();
        }

        /// <summary>
        /// Update an existing row by index.
        /// </summary>
        /// <returns>
        /// True if updated, false if no update.
        /// </returns>
        public bool UpdateRow(int index, Dictionary<string, string> data)
        {
            // For an existing row the identifier cell keeps its text even if data holds a new one.
            return UpdateRow(m_rows[index], MapToInventorColumnHeader(data), false);
        }

        /// <summary>
        /// Update Inventor Revision Block.
        /// </summary>
        /// <param name="context">Input context instance.</param>
        /// <returns>True if update is performed, false if update is not needed.</returns>
        /// <exception cref="BlockException">Occurs when identifier is not found or changes are unable to save.</exception>
        public bool Update(UpdateContext context)
        {
            // A null context changes nothing and reports no update.
            if (null == context)
                return false;

            // exit: no identifier
            // Sample Data:
            //
            // property  |rev-a|rev-b|rev-c|
            // identifier|---  |rev-e|rev-f|
            // part      |rev-h|rev-i|rev-j|
            //
            //
            // identifier = "identifier"
            if (!MapInventorIdentifierColumnIndex(context.Identifiers))
            {
                // Error(22507): REVISION BLOCK(s) not updated: No column(s) found for Revision Block identifier(s).
                throw new BlockException(BlockStatus.NoIdentifier, Resource.IDS_ERROR_REVISIONBLOCK_NOIDENTIFIER_CAPTION, Resource.IDS_ERROR_REVISIONBLOCK_NOIDENTIFIER_MESSAGE);
            }

            //
            // After mapping to Inventor column header
            //
            // property  |rev-a|rev-b|rev-c|
            // identifier|0    |rev-e|rev-f|
            // part      |rev-h|rev-i|rev-j|
            // 
            //
            // identifier = 1
            // 0 - 1
            // rev-a - 0
            // rev-b - 1
            // rev-c - 2
            //
            // _vUnknownHeaderList = { }
            // 

            List<Dictionary<string, string>> newBlockData = context.Data;
            // The identifier mapping above must come first: matching, Clear and the cell writes
            // below all rely on m_identifierColumnIndex.
            if (null == newBlockData)
                newBlockData = new List<Dictionary<string, string>>();

            // With no Vault rows the table is cleared down to its active row instead of being
            // rebuilt.
            if (newBlockData.Count == 0)
            {
                // clear old record only - don't delete the block and don't delete the rows
                return Clear(context.Columns);
            }

            // Sample Data:
            //
            // property  |rev-a|rev-b|rev-c|     |property1  |property2  |property3  |
            // identifier|0    |rev-e|rev-f|     |identifier1|identifier2|identifier3|
            // part      |rev-h|rev-i|rev-j|     |part1      |part2      |part3      |

            int rowCountNeeded = newBlockData.Count;

            // mapping each new row into InventorObjectColumnHeaderType
            // property1  |property2  |property3  |
            // identifier1|identifier2|identifier3|
            // part1      |part2      |part3      |
            //
            // properties1 = {
            //                { 1, "property1" },
            //                { 2, "property2" },
            //                { 3, "property3" }
            //               }
            //
            List<Dictionary<int, string>> vNewRowMapping = MapToInventorColumnHeader(newBlockData);
            // invRowMapping = { properties1, properties2, properties3 }

            // Here is what we are going to fill for each row (identifier value is paired into)
            // property1 property2 property3
            // identifier1 = 1 { 1, "property1" }, { 2, "property2" }, { 3, "property3" }
            // identifier2 = 2 { 1, "property1" }, { 2, "property2" }, { 3, "property3" }
            // identifier3 = 3 { 1, "property1" }, { 2, "property2" }, { 3, "property3" }
            bool changed = false;
            List<Pair<Dictionary<int, string>, Pair<int, Inventor.RevisionTableRow>>> dataSet =
                new List<Pair<Dictionary<int, string>, Pair<int, Inventor.RevisionTableRow>>>();
            // Every Vault row starts unpaired; Second later holds its 1-based table position and
            // its Inventor row.
            dataSet.AddRange(vNewRowMapping.ConvertAll(x => new Pair<Dictionary<int, string>, Pair<int, Inventor.RevisionTableRow>>(x, null)));

            // Active row cannot be deleted, so we need to store it separately to decide where to move it.
            // The case of deleting inactive rows will move active row to the end as we force updating the very last row to Active.
            List<Inventor.RevisionTableRow> unusedRows = new List<Inventor.RevisionTableRow>();
            Pair<int, Inventor.RevisionTableRow> invActiveRow = null;

            // Also row order matters, we need to log down which row index the inventor iterate into.
            int inventorRowIndex = 1;
            // Sample Data:
            //
            // property  |rev-a|rev-b|rev-c|     |property1  |property2  |property3  |
            // identifier|0    |rev-e|rev-f|     |identifier1|identifier2|identifier3|
            // part      |rev-h|rev-i|rev-j|     |part1      |part2      |part3      |
            //
            // We collect the following information during the loop:
            //
            // Total rows mapped   = 3
            // Active row (using Inventor row index order) = <1, IsActive>
            // inventorRowIndex = 4 (need to use -1 to get the total row count)
            // Special case: if invActiveRow is not null and vInvRowMapping list is filled up (ie. no blank custom row taken)
            //               (1) bypass the visible check
            //               (2) simply assign <3, invActiveRow> to vInvRowMapping[2]
            //               (2.1) ELSE simply move invActiveRow to the end in IC
            // RESULT:
            //
            // property  |property1|property2|property3  |rev-x|
            // identifier|0        |rev-e    |rev-f      |---  |
            // part      |part1    |part2    |part3      |---  |
            // NOTE: This case is to handle editing latest revision
            foreach (Inventor.RevisionTableRow row in m_rows)
            {
                // not visible - preserve the set
                if (row.Custom)
                {
                    // Custom rows never pair with Vault data; they are removed at the end only if
                    // they are visible.
                    unusedRows.Add(row);
                    // NOTE:(18909) Custom row could not be the intersect set - this comment is most likely not related to us
                }
                else
                {
                    // try to find the row index in vInvRowMapping that matches row index in Revision Block in Inventor
                    int dataIndex = dataSet.FindIndex(x => x.First[m_identifierColumnIndex].Trim() == row[m_identifierColumnIndex].Text.Trim());
                    // Matching compares trimmed identifier text. Every Vault row must contain the
                    // identifier column, or the lookup throws KeyNotFoundException. FindIndex
                    // returns only the first match, so a second table row with the same identifier
                    // is treated as unmatched.
                    if (dataIndex < 0 || dataSet[dataIndex].Second != null)
                    {
                        if (row.IsActiveRow)
                        {
                            // The unmatched active row is kept apart because it cannot be deleted
                            // while it is active.
                            invActiveRow = new Pair<int, Inventor.RevisionTableRow>(inventorRowIndex, row);
                        }
                        else
                        {
                            unusedRows.Add(row);
                        }
                    }
                    else
                    {
                        dataSet[dataIndex].Second = new Pair<int, Inventor.RevisionTableRow>(inventorRowIndex, row);
                    }
                }

                // Counts every row, custom ones included, so the stored positions follow the
                // table's current 1-based order.
                inventorRowIndex++;
            }

            if (invActiveRow != null)
            {
                // if vInvRowMapping has no empty spot, simply assign the active row to the current revision.
                Pair<Dictionary<int, string>, Pair<int, Inventor.RevisionTableRow>> pair = dataSet[dataSet.Count - 1];
                // Only the last Vault row (the current revision) may take over the active row, and
                // only if no table row matched it.
                if (pair.Second == null)
                {
                    // This pair keeps invActiveRow's position, so the loop below also writes the
                    // identifier into this row.
                    pair.Second = invActiveRow;
                }
                else
                {
                    // otherwise move the row at the end.
                    unusedRows.Add(invActiveRow.Second);
                    // Clearing it keeps the identifier rule below from matching this row's
                    // position.
                    invActiveRow = null;
                }
            }

            //
            // vInvRowIndexMapping = { 
            //                         { {1, "property1" }, {2, "property2" }, {3, "property3" } } 
            //                         [ <1, visible>
            //                           <2, visible>
            //                           <3, invisible>, 
            //                         { {1, "property1" }, {2, "property2" }, {3, "property3" } } 
            //                         [ <4, new row> <4, visible>
            //                           <5, invisible>
            //                           <1, invisible> ]
            //                         { {1, "property1" }, {2, "property2" }, {3, "property3" } } 
            // NOTE: This case is to handle editing latest revision
            //                         [ <6, new row> <6, invisible>
            //                           <2, invisible> <2, visible>
            //                           <1, invisible>
            //                           <3, visible> ]
            //

            int rowCount = m_rows.Count;
            int vNewRowMappingCount = dataSet.Count;

            // NOTE: After updating IC Revision Table, its the time to update Vault Revision
            //       Table - PDM.RevisionManager.UpdateBomRev()
            //
            // This information will be pass into IC Revision Block.
            int headerOffsetAtVault = context.VisibleRowStartIndex;
            // rowCount starts at the current row total, so appended rows get the next positions:
            // with 5 rows, two appends are recorded as 6 and 7.
            for (int vInvNewRowMappingIndex = 0; vInvNewRowMappingIndex < vNewRowMappingCount; vInvNewRowMappingIndex++)
            {
                Pair<Dictionary<int, string>, Pair<int, Inventor.RevisionTableRow>> mappingResult = dataSet[vInvNewRowMappingIndex];
                Dictionary<int, string> revisionNewRowMappingData = mappingResult.First;
                Pair<int, Inventor.RevisionTableRow> invEditingRow = mappingResult.Second;

                if (invEditingRow == null)
                {
                    // extra revision row - add it
                    if (vInvNewRowMappingIndex >= headerOffsetAtVault)
                    {
                        Inventor.RevisionTableRow iRow = AppendRowInternal(mappingResult.First);
                        rowCount++;
                        changed = true;
                        mappingResult.Second = new Pair<int, Inventor.RevisionTableRow>(rowCount, iRow);
                    }
                }
                else
                {
                    // NOTE (20040): Somehow this row index is needed later to decide if the row at a index
                    //               exists or not.
                    int invEditingRowIndex = invEditingRow.First;
                    Inventor.RevisionTableRow invRevRow = invEditingRow.Second;

                    // Rows before VisibleRowStartIndex are only hidden; their cell texts are left
                    // as they are.
                    if (vInvNewRowMappingIndex < headerOffsetAtVault)
                    {
                        // no need to update invisible rows
                        if (invRevRow.Visible)
                        {
                            invRevRow.Visible = false;
                            changed = true;
                        }
                    }
                    else
                    {
                        if (invRevRow.Visible != true)
                        {
                            invRevRow.Visible = true;
                            changed = true;
                        }

                        foreach (KeyValuePair<int, string> kv in revisionNewRowMappingData)
                        {
                            // the identifier is only assigned to the former active row taken over for the current revision
                            if (kv.Key != m_identifierColumnIndex || (invActiveRow != null && invEditingRowIndex == invActiveRow.First))
                            {
                                string newValue = kv.Value.Trim();
                                if (invRevRow[kv.Key].Text.Trim() != newValue)
                                {
                                    invRevRow[kv.Key].Text = newValue;
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }

            // last iteration
            Inventor.RevisionTableRow last = dataSet[vNewRowMappingCount - 1].Second.Second;
            // The line above needs the last Vault row to have a table row. That holds when it was
            // matched or its index is at least VisibleRowStartIndex. Making it active before the
            // deletions below releases the former active row so it can be deleted.
            if (last.IsActiveRow == false)
            {
                last.IsActiveRow = true;
                changed = true;
            }

            // delete useless rows
            foreach (Inventor.RevisionTableRow row in unusedRows)
            {
                // Hidden unused rows, custom ones included, are kept; only visible ones are
                // deleted.
                if (row.Visible)
                {
                    row.Delete();
                    changed = true;
                }
            }

            // check if inventor index are in correct order
            // (1, visible)
            // (2, visible)
            // (3, invisible)
            // (2, NEW_ROW)
            // (3, new) <-- wrong and needs to reposition
            // (4, invisible)
            // (2, new) <-- checking this is required
            bool repositioningNeeded = false;
            // visible
            int lastRowIndex = 0;
            // Positions are compared as recorded before the deletions. Deleting shifts positions
            // but keeps relative order, so the check still holds. Positions 1, 3, 6 pass; 4
            // followed by 2 triggers repositioning.
            for (int vInvNewRowMappingIndex = headerOffsetAtVault; vInvNewRowMappingIndex < vNewRowMappingCount; vInvNewRowMappingIndex++)
            {
                // Every entry from VisibleRowStartIndex on has a table row, matched or appended,
                // so Second is not null here.
                int invEditingRowIndex = dataSet[vInvNewRowMappingIndex].Second.First;
                if (invEditingRowIndex >= lastRowIndex)
                {
                    lastRowIndex = invEditingRowIndex;
                }
                else
                {
                    repositioningNeeded = true;
                    break;
                }
            }

            // move the visible rows to the end, in their expected order
            if (repositioningNeeded)
            {
                // Read after the appends and deletions, so it is the current last position.
                int newPos = m_rows.Count;
                for (int vInvNewRowMappingIndex = headerOffsetAtVault; vInvNewRowMappingIndex < vNewRowMappingCount; vInvNewRowMappingIndex++)
                {
                    dataSet[vInvNewRowMappingIndex].Second.Second.Reposition(newPos, false);
                    changed = true;     // must be changed if we are using this repositioning code
                }
            }

            return changed;
        }

        /// <summary>
        /// Clear the existing Revision Block. All rows, except from the identifier column, are cleared.
        /// A single empty row is resulted.
        /// </summary>
        /// <param name="mappedColumns">The mapped set of columns</param>
        /// <returns>True if update is performed, false if update is not needed.</returns>
        public bool Clear(List<string> mappedColumns)
        {
            bool changed = false;

            // headers that are mapped with Vault properties
            HashSet<int> mappedHeadersSet = MapToInventorColumnHeader(mappedColumns);

            // delete custom rows and blank (but mapped) columns
            foreach (Inventor.RevisionTableRow row in m_rows)
            {
                // Every non-active row is deleted, hidden and custom ones included.
                if (!row.IsActiveRow)
                {
                    row.Delete();
                    changed = true;
                }
                else
                {
                    // While m_identifierColumnIndex is still 0, the identifier column is cleared
                    // as well; Update maps it before calling here.
                    foreach (int column in mappedHeadersSet)
                    {
                        // clear all columns, except identifier
                        if (column != m_identifierColumnIndex)
                        {
                            Inventor.RevisionTableCell cell = row[column];
                            // Whitespace-only text already counts as empty and is neither
                            // rewritten nor flagged.
                            if (!string.IsNullOrEmpty(cell.Text.Trim()))
                            {
                                cell.Text = string.Empty;
                                changed = true;
                            }
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Determines if header is a blank column header.
        /// </summary>
        public static bool IsHeaderBlank(string header)
        {
            // Null, empty and whitespace-only headers are all blank.
            return null == header || header.Trim().Length == 0;
        }

        /// <summary>
        /// Determines if the two headers (case-insensitive, whitespace-insensitive comparison) are equal.
        /// </summary>
        public static bool EqualHeader(string header1, string header2)
        {
            // Blank headers never match, not even each other, so blank titles never map to Vault
            // data.
            if (IsHeaderBlank(header1) || IsHeaderBlank(header2))
                return false;

            // Comparison follows the current culture, so the result for the same headers can vary
            // with culture settings.
            return string.Equals(header1.Trim(), header2.Trim(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
