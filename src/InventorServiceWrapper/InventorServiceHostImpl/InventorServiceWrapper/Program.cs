using System;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

namespace InventorServiceWrapper
{
    class Program
    {
        static void Main(string[] args)
        {
            IChannel existChannel = ChannelServices.GetChannel("Autodesk.Vault");
            if (existChannel != null)
                ChannelServices.UnregisterChannel(existChannel);
            // Drops every other channel so only the server channel below stays registered.
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
            {
                ChannelServices.UnregisterChannel(channel);
            }

            IpcServerChannel chan = new IpcServerChannel("Autodesk.Vault");
            ChannelServices.RegisterChannel(chan, false);
            // SingleCall makes a new InventorServerService for each remote call, so no state
            // survives between calls.
            RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(InventorServerService), "InventorServerWrapper",
                     WellKnownObjectMode.SingleCall);

           // The server stays up until a line is read.
           System.Console.WriteLine("any key to exit!");
           System.Console.ReadLine();

        }
    }
}
