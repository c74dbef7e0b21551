// Stands in for the game's multiplayer server (the real one is not here): listens on 127.0.0.1 port 6062 and speaks
// the protocol of src/Multiplayer.cs. A client's message is a length byte then the message; the server's is a
// 4-byte little-endian length then the message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class Server
{
    public const byte UpdateRate = 15;
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 6062);
    readonly List<Peer> peers = new List<Peer>();

    class Peer
    {
        public TcpClient client;
        public string ident, name;
    }

    public static void Main()
    {
        new Server().Start();
        Console.WriteLine("Stand-in server listening on 127.0.0.1:6062");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        _ = AcceptAll();
    }

    public void Stop()
    {
        listener.Stop();
        lock (peers)
            peers.ForEach(peer => peer.client.Close());
    }

    async Task AcceptAll()
    {
        try
        {
            while (true)
                _ = Serve(new Peer { client = await listener.AcceptTcpClientAsync() });
        }
        catch (Exception) { } //stopped
    }

    async Task Serve(Peer peer)
    {
        lock (peers)
            peers.Add(peer);
        var pending = new List<byte>();
        var buffer = new byte[8192];
        try
        {
            int read;
            while ((read = await peer.client.GetStream().ReadAsync(buffer)) > 0)
            {
                pending.AddRange(buffer.Take(read));
                while (pending.Count > 0 && pending.Count > pending[0]) //several messages may share one read.
                {
                    byte[] message = pending.GetRange(1, pending[0]).ToArray();
                    pending.RemoveRange(0, message.Length + 1);
                    if (message.Length > 0)
                        Handle(peer, message);
                }
            }
        }
        catch (Exception) { } //connection ended
        lock (peers)
            peers.Remove(peer);
        peer.client.Close();
        if (peer.ident != null)
            SendOthers(peer, [0x4d, .. Text(peer.ident)]);
    }

    void Handle(Peer peer, byte[] message)
    {
        switch (message[0])
        {
            case 0xcc: //enter
                Send(peer, [0xcd, UpdateRate]);
                break;
            case 0xcd: //user name
                peer.name = Encoding.UTF8.GetString(message, 2, message[1]);
                peer.ident = Guid.NewGuid().ToString();
                Peer[] others = Others(peer);
                Send(peer, [0xcf, .. BitConverter.GetBytes(others.Length), .. others.SelectMany(p => Text(p.ident).Concat(Text(p.name)))]);
                SendOthers(peer, [0xca, .. Text(peer.ident), .. Text(peer.name)]);
                break;
            case 0x72: //state
                if (peer.ident != null)
                    SendOthers(peer, [0x3d, .. Text(peer.ident), .. message.Skip(1)]);
                break;
            case 0x7d: //death
                if (peer.ident != null)
                    SendOthers(peer, [0x3f, .. Text(peer.ident), .. message.Skip(1).Take(8)]);
                break;
        }
    }

    static byte[] Text(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        return [(byte)bytes.Length, .. bytes];
    }

    // The named players besides this one.
    Peer[] Others(Peer from)
    {
        lock (peers)
            return peers.Where(p => p != from && p.ident != null).ToArray();
    }

    void SendOthers(Peer from, byte[] message)
    {
        foreach (Peer peer in Others(from))
            Send(peer, message);
    }

    static void Send(Peer peer, byte[] message)
    {
        try
        {
            lock (peer)
                peer.client.GetStream().Write([.. BitConverter.GetBytes(message.Length), .. message]);
        }
        catch (Exception) { } //its connection has ended: Serve tells the others.
    }
}
