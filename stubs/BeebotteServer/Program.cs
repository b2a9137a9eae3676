// Stand-in for the streaming server: listens on 127.0.0.1 port 80, sends each client a session id
// line, prints each line a client sends as "subscribed <line>" and sends each line typed on standard
// input to every client. It ends when standard input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BeebotteServer
{
    /// <summary>
    /// The stand-in streaming server.
    /// </summary>
    class Program
    {
        private static readonly List<StreamWriter> _clients = new List<StreamWriter>();

        static void Main()
        {
            var listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:80.");
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (_clients)
                {
                    _clients.RemoveAll(writer => !TryWrite(writer, line));
                }
            }
        }

        private static void Serve(TcpClient client)
        {
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            lock (_clients)
            {
                if (TryWrite(writer, Guid.NewGuid().ToString()))
                {
                    _clients.Add(writer);
                }
            }
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("subscribed " + line);
                }
            }
            catch (IOException)
            {
            }
        }

        private static bool TryWrite(StreamWriter writer, string line)
        {
            try
            {
                writer.WriteLine(line);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
