using System.Collections.Generic;

namespace InventorServiceWrapper.RevisionBlock
{
    /// <summary>
    /// The Vault revision data that a provider hands to IBlock.Update.
    /// </summary>
    public class UpdateContext
    {
        /// <summary>
        /// Vault headers that may name the identifier column.
        /// </summary>
        public List<string> Identifiers { get; set; }

        /// <summary>
        /// One row a revision, oldest first, keyed by Vault header.
        /// </summary>
        public List<Dictionary<string, string>> Data { get; set; }

        /// <summary>
        /// Vault headers mapped to the block's columns.
        /// </summary>
        public List<string> Columns { get; set; }

        /// <summary>
        /// Rows of Data before this index are hidden.
        /// </summary>
        public int VisibleRowStartIndex { get; set; }
    }
}
