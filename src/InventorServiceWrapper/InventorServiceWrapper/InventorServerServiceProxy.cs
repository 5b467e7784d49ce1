using InventorServiceWrapper.RevisionBlock;
using System;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace InventorServiceWrapper
{
    /// <summary>
    /// Each public call connects, forwards one remote call and then tears the channel down again.
    /// </summary>
    public class InventorServerServiceProxy : IInventorService, IDisposable
    {
        private IInventorService m_inventorServerServiceObj;
        /// <summary>
        /// Static, so it is shared by all instances, and Release on any instance unregisters it for
        /// all of them.
        /// </summary>
        private static IpcClientChannel m_clientIpcChannel;

        public InventorServerServiceProxy()
        {
        }

        /// <summary>
        /// Update Revision Block for one drawing file.
        /// </summary>
        public BlockStatus UpdateRevisionBlock(string drawingFile,
            IUpdateRevisionBlockParameterProvider provider)
        {
            return Forward(service => service.UpdateRevisionBlock(
                    drawingFile,
                        provider));
        }

        public object GetInventorObject()
        {
            return Forward(service => service.GetInventorObject());
        }

        public bool UpdateDocument(string filePath)
        {
            return Forward(service => service.UpdateDocument(filePath));
        }

        /// <summary>
        /// Initialize, call the remote service, release.
        /// </summary>
        private T Forward<T>(Func<IInventorService, T> call)
        {
            try
            {
                // Initialize returning false is not an error here; only a missing proxy object
                // throws.
                if (m_inventorServerServiceObj == null)
                {
                    Initialize();
                    if (m_inventorServerServiceObj == null)
                        throw new Exception("Inventor is not intialized");
                }
                // Remote failures surface here, because the proxy is only contacted on first use.
                return call(m_inventorServerServiceObj);
            }
            finally
            {
                // Runs even after an exception, so the next call always reconnects from scratch.
                Release();
            }
        }

        public bool Initialize()
        {
            if (m_inventorServerServiceObj != null)
                return true;

            try
            {
                m_clientIpcChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(m_clientIpcChannel, false);

                // GetObject builds a transparent proxy without contacting the server, so an absent
                // server is not detected here.
                m_inventorServerServiceObj = (IInventorService)Activator.GetObject(
                    typeof(IInventorService),
                    "ipc://Autodesk.Vault/InventorServerWrapper");
            }
            catch (RemotingException)
            {
                // The RemotingException detail is not kept in the new exception.
                throw new Exception("Something wrong with your Inventor server service.");
            }

            if (m_inventorServerServiceObj == null)
                return false;

            return m_inventorServerServiceObj.Initialize();
        }

        public bool Release()
        {
            if (m_clientIpcChannel != null)
            {
                ChannelServices.UnregisterChannel(m_clientIpcChannel);
                m_clientIpcChannel = null;
            }
            m_inventorServerServiceObj = null;
            return true;
        }

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Increment and Count are constant 1.
        /// </summary>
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
