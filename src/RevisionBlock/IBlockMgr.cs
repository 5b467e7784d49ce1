using System.Collections.Generic;

namespace InventorServiceWrapper.RevisionBlock
{
    /// <summary>
    /// This interface manages Revision Block.
    /// It provides a way to get existing block or create new one.
    /// </summary>
    public interface IBlockMgr
    {
        /// <summary>
        /// Get existing Revision Block object.
        /// </summary>
        /// <returns>The block object is now found; otherwise, null is returned.</returns>
        IBlock GetRevisionBlock();

        /// <summary>
        /// Get all Revision Block objects in document, regardless of sheet
        /// </summary>
        /// <returns>The block object is now found; otherwise, null is returned.</returns>
        IEnumerable<IBlock> GetRevisionBlocksOfAllSheets();


        /// <summary>
        /// Create new Revision Block object.
        /// </summary>
        /// <returns>The block object.</returns>
        IBlock CreateRevisionBlock();

        /// <summary>
        /// Determine if Revision Block is currently selected.
        /// </summary>
        /// <returns>True if Revision Block is selected.</returns>
        bool IsRevisionBlockSelected();

        /// <summary>
        /// Sets visibility in every table of every sheet: rows before visibleRowStartIndex are
        /// hidden, later ones are shown. The Inventor implementation leaves each table's last row
        /// unchanged.
        /// </summary>
        void RefreshAllSheetRowsVisibility(int visibleRowStartIndex);
    }
}
