/*
 * Constant user-facing texts: a caption and message pair, the two strings BlockException's second
 * constructor takes alongside a status.
 */
namespace InventorServiceWrapper.RevisionBlock
{
    /// <summary>
    /// User-facing texts.
    /// </summary>
    internal static class Resource
    {
        internal const string IDS_ERROR_REVISIONBLOCK_NOIDENTIFIER_CAPTION = "REVISION BLOCK(s) not updated";
        internal const string IDS_ERROR_REVISIONBLOCK_NOIDENTIFIER_MESSAGE = "Error(22507): No column(s) found for Revision Block identifier(s).";
    }
}
