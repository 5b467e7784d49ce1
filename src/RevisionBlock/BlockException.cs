using System;

namespace InventorServiceWrapper.RevisionBlock
{
    /// <summary>
    /// Thrown when a Revision Block can't be found or updated.
    /// </summary>
    public class BlockException : Exception
    {
        public BlockException(BlockStatus status)
            : base(status.ToString())
        {
            Status = status;
        }

        public BlockException(BlockStatus status, string caption, string message)
            : base(message)
        {
            Status = status;
            Caption = caption;
        }

        public BlockStatus Status { get; private set; }

        public string Caption { get; private set; }
    }
}
