// Stand-in for Vault's Connectivity assembly, which can't be had here: the one interface that IInventorService extends.
// Nothing calls a member of it.
namespace Connectivity.Services.Inventor
{
    public interface IInventorApplication
    {
    }
}
