// Stands in for the "File Transfer Server" Asset Store plug-in: finds senders (stubs/TransferPeer), downloads a file.
// UDP "TORRADOR?" to ip:Port, a peer answers "TORRADOR <tcpPort>"; TCP to it: the client sends the name and "\n", the
// peer answers an 8-byte little-endian length and the bytes. Read in Update, one 64 KiB chunk a frame, never finished
// before the second Update after RequestFile. A frame takes real time: while a search has no answer yet or a transfer
// has no data waiting, Update waits for the network up to the frame's time step.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class FileTransferServer : MonoBehaviour
{
    public int Port = 47111;

    private Socket udp;
    private List<string> servers = new List<string>();
    private List<int> tcpPorts = new List<int>();
    private Socket tcp;
    private FileStream file;
    private string currentFile = "";
    private long length, received;
    private float progress;
    private int updates;
    private byte[] buffer = new byte[65536];

    public void CheckServerStatus(string ip)
    {
        if (udp == null)
        {
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.EnableBroadcast = true;
            udp.Bind(new IPEndPoint(IPAddress.Any, 0));
        }
        udp.SendTo(Encoding.ASCII.GetBytes("TORRADOR?"), new IPEndPoint(IPAddress.Parse(ip), Port));
    }

    public List<string> GetServerList() => new List<string>(servers);

    public void RequestFile(int index, string name, string folder)
    {
        Stop(0);
        index = index >= 0 && index < servers.Count ? index : 0;
        folder = string.IsNullOrEmpty(folder) ? Application.persistentDataPath : folder;
        try
        {
            tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            tcp.Connect(IPAddress.Parse(servers[index]), tcpPorts[index]);
            tcp.Send(Encoding.UTF8.GetBytes(name + "\n"));
            Directory.CreateDirectory(folder);
            file = new FileStream(Path.Combine(folder, name), FileMode.Create);
            currentFile = name;
            length = -1;
            received = 0;
            updates = 0;
        }
        catch (Exception e)
        {
            Debug.Log("FileTransferServer: request of " + name + " failed (" + servers.Count + " servers): " + e.Message);
            Stop(0);
        }
    }

    public string GetCurrentFile() => currentFile;

    public float GetCurrentPartialProgress() => progress;

    public void AbortDownloadInProgress() => Stop(0);

    private void Update()
    {
        Socket awaited = tcp != null ? tcp : servers.Count == 0 ? udp : null;
        awaited?.Poll((int)(Time.deltaTime * 1000000), SelectMode.SelectRead);
        while (udp != null && udp.Available > 0)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            string[] words = Encoding.ASCII.GetString(buffer, 0, udp.ReceiveFrom(buffer, ref from)).Split(' ');
            string address = ((IPEndPoint)from).Address.ToString();
            int tcpPort;
            if (words.Length == 2 && words[0] == "TORRADOR" && int.TryParse(words[1], out tcpPort))
            {
                if (!servers.Contains(address))
                {
                    servers.Add(address);
                    tcpPorts.Add(tcpPort);
                }
                tcpPorts[servers.IndexOf(address)] = tcpPort;
            }
        }
        if (tcp == null)
        {
            return;
        }
        updates++;
        try
        {
            if (length < 0 && tcp.Available >= 8)
            {
                tcp.Receive(buffer, 8, SocketFlags.None);
                length = BinaryPrimitives.ReadInt64LittleEndian(buffer);
            }
            if (length > received && tcp.Available > 0)
            {
                int count = tcp.Receive(buffer, (int)Math.Min(buffer.Length, length - received), SocketFlags.None);
                file.Write(buffer, 0, count);
                received += count;
                progress = (float)received / length;
            }
            if (length == received && updates >= 2)
            {
                Stop(1);
            }
            else if (length != received && tcp.Poll(0, SelectMode.SelectRead) && tcp.Available == 0)
            {
                throw new IOException("the sender closed the connection");
            }
        }
        catch (Exception e)
        {
            Debug.Log("FileTransferServer: download of " + currentFile + " failed: " + e.Message);
            Stop(0);
        }
    }

    private void Stop(float endProgress)
    {
        tcp?.Close();
        tcp = null;
        file?.Dispose();
        file = null;
        currentFile = "";
        progress = endProgress;
    }

    private void OnDestroy()
    {
        Stop(0);
        udp?.Close();
        udp = null;
    }
}
