using System;
using System.Diagnostics;
using System.IO;
using InventorServiceWrapper.RevisionBlock;
using Xunit;

namespace InventorServiceWrapper.Tests
{
    public class HostTests
    {
        // Travels by value: the host loads this assembly from its own folder.
        [Serializable]
        public class Provider : IUpdateRevisionBlockParameterProvider
        {
            public UpdateContext GetUpdateContext(IBlock existingData)
            {
                return new UpdateContext();
            }
        }

        [Fact]
        public void ClientCall_ThroughRunningHost_AnswersThatThereIsNoInventor()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The path is quoted so that a folder containing spaces still reaches mono as one
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "InventorServiceWrapperHost.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = folder,
            };

            using (Process host = Process.Start(start))
            {
                try
                {
                    // Waiting for the host's first line keeps the proxy call from starting before
                    // the host is ready.
                    Assert.Equal("any key to exit!", host.StandardOutput.ReadLine());
                    using (InventorServerServiceProxy proxy = new InventorServerServiceProxy())
                    {
                        // No Inventor runs here, so the host's answer to a real call is
                        // UnknownError.
                        Assert.Equal(BlockStatus.UnknownError, proxy.UpdateRevisionBlock("drawing.idw", new Provider()));
                    }
                }
                finally
                {
                    // An empty line is the key press that ends the host. If it has not exited
                    // after 10 s, it is killed so the test cannot hang.
                    host.StandardInput.WriteLine();
                    if (!host.WaitForExit(10000))
                        host.Kill();
                }
            }
        }
    }
}
