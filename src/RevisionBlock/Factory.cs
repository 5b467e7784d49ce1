namespace InventorServiceWrapper.RevisionBlock
{
    public abstract class Factory
    {
        /// <summary>
        /// Returns an instance of IBlockMgr for Inventor.
        /// </summary>
        public static IBlockMgr GetManager(object drawingDoc, bool activeSheetOnly)
        {
            // Always an InventorBlockMgr; a document that is not a drawing makes its constructor
            // throw ArgumentException.
            return new InventorBlockMgr(drawingDoc, activeSheetOnly);
        }
    }
}
