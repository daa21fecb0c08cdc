// Stands in for the desktop editor that sends a session to the app (stubs/FileTransferServer receives it).
// Answers every UDP datagram on udpPort with "TORRADOR <tcpPort>"; on TCP 127.0.0.1:tcpPort it reads a file name
// and "\n" and answers with an 8-byte little-endian length and the file's bytes (whatever name was asked).
// Usage: dotnet run --project stubs/TransferPeer -- <file.torrador> [udpPort]   (udpPort 47111 by default)
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class TransferPeer
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: TransferPeer <file.torrador> [udpPort]");
            return 1;
        }
        Serve(args[0], args.Length > 1 ? int.Parse(args[1]) : 47111, CancellationToken.None);
        return 0;
    }

    public static void Serve(string file, int port, CancellationToken token)
    {
        using (Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            udp.Bind(new IPEndPoint(IPAddress.Any, port));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            byte[] answer = Encoding.ASCII.GetBytes("TORRADOR " + tcpPort);
            byte[] buffer = new byte[1024];
            Console.WriteLine("serving " + file + " as TransmittableSession.torrador, udp " + port + ", tcp " + tcpPort);
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        if (udp.Poll(10000, SelectMode.SelectRead))
                        {
                            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                            udp.ReceiveFrom(buffer, ref from);
                            udp.SendTo(answer, from);
                            Console.WriteLine("answered " + ((IPEndPoint)from).Address);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                    if (listener.Pending())
                    {
                        Socket client = listener.AcceptSocket();
                        ThreadPool.QueueUserWorkItem(_ => Send(client, file));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    private static void Send(Socket client, string file)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 5000;
                StringBuilder name = new StringBuilder();
                byte[] one = new byte[1];
                while (client.Receive(one) == 1 && one[0] != '\n')
                {
                    name.Append((char)one[0]);
                }
                byte[] bytes = File.ReadAllBytes(file);
                byte[] header = new byte[8];
                BinaryPrimitives.WriteInt64LittleEndian(header, bytes.Length);
                client.Send(header);
                client.Send(bytes);
                Console.WriteLine("sent " + bytes.Length + " bytes for " + name);
            }
            catch (Exception e)
            {
                Console.WriteLine("transfer failed: " + e.Message);
            }
        }
    }
}
