/*
 * Result codes for revision block operations, numbered consecutively from 0 to 5.
 */
namespace InventorServiceWrapper.RevisionBlock
{
    public enum BlockStatus
    {
        Ok = 0,
        NoSheet,
        NoIdentifier,
        NoBlock,
        UpToDate,
        UnknownError = 5,
    }
}
