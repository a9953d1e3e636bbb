// Part of the trading-core stand-in (not the core itself): the core's one topic bus across the program's
// processes, on the loopback address. The port is the global setting "TCoreTopicBusPort" (GlobalPermanentData.xml;
// without it each process keeps its own bus). The first process to start listens on it and holds the bus; the
// others join it. A message (a topic with its parameters, or the order alert of a member's order) goes to every
// process, one line of JSON each, and is told there to the clients that hear it. When the holding process ends,
// the others take over: the first to listen again holds the bus and the rest join it. Orders, positions and
// quotes stay in each process's core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace TradingCore
{
    public static class TopicBus
    {
        /// <summary>A topic ("Topic") or a member's order alert ("Alert": Member, LParam the code, Param the order as JSON).</summary>
        public class Message
        {
            public string Kind = "Topic", Topic, Param, Value, Member;
            public int LParam;
        }

        /// <summary>Raised in each process for every message on the bus, with the client that published it here (else null).</summary>
        public static event Action<Message, object> Arrived;

        private static readonly object sync = new object();
        /// <summary>The open links: the joined processes when this one holds the bus, else the link to the holder.</summary>
        private static readonly Dictionary<TcpClient, StreamWriter> links = new Dictionary<TcpClient, StreamWriter>();
        private static bool holder, started;
        /// <summary>What this process sent while it had no link to the holder yet (or between holders): sent once it joins.</summary>
        private static readonly List<string> pending = new List<string>();

        /// <summary>Joins the bus (or takes it) once per process, when the port is set.</summary>
        public static void Start()
        {
            int port;
            lock (sync)
            {
                if (started || !int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("TCoreTopicBusPort", ""), out port))
                    return;
                started = true;
            }
            new Thread(() => Run(port)) { IsBackground = true, Name = "TCore topic bus" }.Start();
        }

        /// <summary>Tells the message to this process's clients and sends it to the other processes.</summary>
        public static void Publish(Message message, object sender)
        {
            Start();
            Send(JsonConvert.SerializeObject(message), null);
            Tell(message, sender);
        }

        private static void Run(int port)
        {
            Random wait = new Random();
            while (true)
            {
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    lock (sync)
                    {
                        holder = true;
                        pending.Clear();
                    }
                    while (true)
                    {
                        TcpClient joined = listener.AcceptTcpClient();
                        Open(joined);
                        new Thread(() => Read(joined)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                try
                {
                    TcpClient link = new TcpClient();
                    link.Connect(IPAddress.Loopback, port);
                    Open(link);
                    Read(link);
                }
                catch (SocketException) { }
                catch (IOException) { }
                Thread.Sleep(wait.Next(100, 1000));
            }
        }

        private static void Open(TcpClient client)
        {
            lock (sync)
            {
                links[client] = new StreamWriter(client.GetStream()) { AutoFlush = true };
                foreach (string line in pending)
                    links[client].WriteLine(line);
                pending.Clear();
            }
        }

        /// <summary>Reads a link's messages until it closes: each is told here and, by the holder, sent on to the others.</summary>
        private static void Read(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    bool relay;
                    lock (sync)
                        relay = holder;
                    if (relay)
                        Send(line, client);
                    Tell(JsonConvert.DeserializeObject<Message>(line), null);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (sync)
                links.Remove(client);
            client.Close();
        }

        private static void Send(string line, TcpClient from)
        {
            lock (sync)
            {
                if (started && !holder && links.Count == 0)
                    pending.Add(line);
                foreach (KeyValuePair<TcpClient, StreamWriter> link in new List<KeyValuePair<TcpClient, StreamWriter>>(links))
                    if (link.Key != from)
                        try { link.Value.WriteLine(line); }
                        catch (IOException) { links.Remove(link.Key); }
                        catch (ObjectDisposedException) { links.Remove(link.Key); }
            }
        }

        private static void Tell(Message message, object sender)
        {
            Action<Message, object> handler = Arrived;
            if (handler != null)
                handler(message, sender);
        }
    }
}
