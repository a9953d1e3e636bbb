// Stand-in for the trade service 016_NorbeNor talks to; not part of the program.
// Starts the peer for one system name: dotnet run --project stubs/NorbeNorPeer -- <SystemName> [data file]
using NetMQ;
using System;
using System.Threading;

namespace NorbeNorPeer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string systemName = args.Length > 0 ? args[0] : "A";
            using (var peer = new TradePeer(systemName, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("NorbeNor peer for {0}: requests on 127.0.0.1:{1}, reports on 127.0.0.1:{2}. Ctrl+C stops.",
                    systemName, peer.Port, peer.SubPort);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            NetMQConfig.Cleanup(false);
        }
    }
}
