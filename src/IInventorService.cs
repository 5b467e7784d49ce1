/*
 * Declares an Inventor service contract extending IInventorApplication with revision-block
 * updating, document updating, initialization and two read-only integers.
 */
using Connectivity.Services.Inventor;
using InventorServiceWrapper.RevisionBlock;

namespace InventorServiceWrapper
{
    public interface IInventorService : IInventorApplication
    {
        object GetInventorObject();

        BlockStatus UpdateRevisionBlock(string drawingFile, IUpdateRevisionBlockParameterProvider provider);
        bool UpdateDocument(string filePath);
        bool Initialize();

        int Increment { get; }

        int Count { get; }
    }
}
