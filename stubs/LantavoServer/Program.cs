// Stand-in for the Lantavo server: hosts ILantavoService over net.tcp on this machine, with all
// state in memory. Not the real server; it exists so that the client library can be run and tested.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using De.Lantavo.Common;

namespace De.Lantavo.StandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: LantavoServer.exe PORT. Serves until standard input ends or a line "quit" comes.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: mono LantavoServer.exe PORT");
                return 2;
            }
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue
            };
            binding.ReaderQuotas.MaxDepth = 256;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            var address = new Uri("net.tcp://localhost:" + port + "/LantavoServiceTcp/1.0.0.0");
            var host = new ServiceHost(typeof(LantavoServiceStandIn));
            host.AddServiceEndpoint(typeof(ILantavoService), binding, address);
            host.Description.Behaviors.Add(new LantavoFaultBehavior());
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000, MaxConcurrentInstances = 1000 });
            host.Open();
            Console.WriteLine("Lantavo stand-in server listening at " + address);
            var scanHost = LantavoServiceStandIn.HostScanService();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }
            LantavoServiceStandIn.InformShutdown(LantavoShutdownReason.ServiceStop);
            host.Abort();
            scanHost?.Abort();
            LantavoServiceStandIn.DeleteStore();
            return 0;
        }
    }
}
