/*
 * Builds the UpdateContext for an update from a block's existing data.
 */
namespace InventorServiceWrapper.RevisionBlock
{
    public interface IUpdateRevisionBlockParameterProvider
    {
        UpdateContext GetUpdateContext(IBlock existingData);
    }
}
