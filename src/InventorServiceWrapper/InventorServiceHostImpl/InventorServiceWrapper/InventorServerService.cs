/*
 * Runs Inventor work for remote callers. Initialize creates one Inventor application in a static
 * field that every per-call service object shares, and the update methods open a file with it,
 * change and save it, then close it. Until Initialize has succeeded, both update methods return a
 * failure value without opening anything.
 */
using InventorServiceWrapper.RevisionBlock;
using System;

namespace InventorServiceWrapper
{
    /// <summary>
    /// The service that the host program serves. Every call gets a new object (SingleCall),
    /// so the Inventor application is kept for all of them.
    /// </summary>
    public class InventorServerService : MarshalByRefObject, IInventorService
    {
        private static Inventor.Application s_inventorApp;

        public bool Initialize()
        {
            if (s_inventorApp == null)
            {
                try
                {
                    // Any exception is swallowed, so the field stays null, this call returns false
                    // and a later call tries again.
                    s_inventorApp = InventorLTUtility.CreateInventorLTObj();
                }
                catch (Exception)
                {
                    // no COM here: the application can't be created
                }
            }

            return s_inventorApp != null;
        }

        public object GetInventorObject()
        {
            return s_inventorApp;
        }

        /// <summary>
        /// Update Revision Block for one drawing file.
        /// </summary>
        public BlockStatus UpdateRevisionBlock(string drawingFile,
            IUpdateRevisionBlockParameterProvider provider)
        {
            if (s_inventorApp == null)
                return BlockStatus.UnknownError;

            // The document is opened before the try, so the finally block closes only a document
            // that was actually opened.
            Inventor.Document doc = s_inventorApp.Documents.Open(drawingFile);
            try
            {
                IBlock block = Factory.GetManager(doc, false).GetRevisionBlock();
                if (block == null)
                    return BlockStatus.NoBlock;

                // The provider builds its context from the block it is given. A false result means
                // nothing changed, so the file is closed without saving.
                if (!block.Update(provider.GetUpdateContext(block)))
                    return BlockStatus.UpToDate;

                doc.Save();
                return BlockStatus.Ok;
            }
            catch (BlockException e)
            {
                // Only BlockException is turned into a status. Other exceptions still propagate
                // after the document is closed.
                return e.Status;
            }
            finally
            {
                doc.Close();
            }
        }

        public bool UpdateDocument(string filePath)
        {
            if (s_inventorApp == null)
                return false;

            Inventor.Document doc = s_inventorApp.Documents.Open(filePath);
            try
            {
                doc.Update();
                doc.Save();
                return true;
            }
            finally
            {
                doc.Close();
            }
        }

        public int Increment
        {
            get { return 1; }
        }

        public int Count
        {
            get { return 1; }
        }
    }
}
