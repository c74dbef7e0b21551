/*
 * Runs the scene's consent dialog, multiplayer connection and remote-player rendering against
 * either the in-process Server or a TcpListener on loopback port 6062, where the test plays the
 * server. Console output goes to a shared StringWriter, and tests wait on log lines while pumping
 * frames with a real-time limit. In these tests, messages received from the server carry a
 * four-byte length before a type byte, while messages sent to the Server carry a single length
 * byte. Dispose calls Engine.Quit and restores the console writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// J7 to J9: the scene's MPConsent, Multiplayer and MPRenderer against the stand-in server, or a server played by the test.
public class MultiplayerTests : IDisposable
{
    readonly Scene scene = new Scene();
    /// <summary>
    /// Static because Console.SetOut is process-wide; the constructor clears it so each test sees
    /// only its own log.
    /// </summary>
    static readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Field initialisers run before the constructor body, so this holds the writer that was in
    /// place before redirection.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public MultiplayerTests()
    {
        Console.SetOut(log);
        log.GetStringBuilder().Clear();
        Engine.Frame();
    }

    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(console);
    }

    static string Logged()
    {
        lock (Console.Out) //the writer that Console.SetOut synchronizes
            return log.ToString();
    }

    /// <summary>
    /// Unlike a frame-count limit, this allows five seconds of wall-clock time and sleeps 2 ms
    /// between frames so socket activity can progress; a timeout fails with the whole log.
    /// </summary>
    static void FramesUntil(Func<bool> done)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done(); Thread.Sleep(2))
        {
            Assert.True(clock.ElapsedMilliseconds < 5000, "timed out: " + Logged());
            Engine.Frame();
        }
    }

    // A second player, or a server, speaking the protocol from the test.
    class Peer : IDisposable
    {
        public readonly TcpClient client;
        public Peer(TcpClient client) => this.client = client;
        public void Dispose() => client.Close();

        /// <summary>
        /// Writes bytes exactly as given; any length prefix must already be part of the message.
        /// </summary>
        public void Send(params byte[] message) => client.GetStream().Write(message);

        /// <summary>
        /// Pumps frames until data arrives, reads a four-byte length in the machine's byte order
        /// and then that many bytes, and discards messages whose first byte is not the wanted type.
        /// ReceiveTimeout stops a partial message from blocking the read forever.
        /// </summary>
        public byte[] Receive(byte type)
        {
            client.ReceiveTimeout = 5000;
            while (true)
            {
                FramesUntil(() => client.Available > 0);
                byte[] length = new byte[4], message;
                client.GetStream().ReadExactly(length);
                client.GetStream().ReadExactly(message = new byte[BitConverter.ToInt32(length)]);
                if (message[0] == type)
                    return message;
            }
        }
    }

    /// <summary>
    /// A type 0x72 message: three floats (x, y, then 0) followed by the flag bytes; with four flags
    /// it is 1 + 12 + 4 = 17 bytes.
    /// </summary>
    static byte[] State(float x, float y, params byte[] flags) =>
        [0x72, .. BitConverter.GetBytes(x), .. BitConverter.GetBytes(y), .. BitConverter.GetBytes(0f), .. flags];

    /// <summary>
    /// The single length byte means a message must be shorter than 256 bytes; a four-flag state
    /// gets the prefix 17.
    /// </summary>
    static byte[] Prefixed(byte[] message) => [(byte)message.Length, .. message];

    [Fact]
    public void TwoPlayersSeeEachOtherThroughTheServer()
    {
        var server = new Server();
        server.Start();
        try
        {
            Assert.Equal("Connect to global multiplayer?\nYou will appear as " + Environment.UserName, scene.consent.Info.text);
            scene.consent.Accept.onClick.Invoke();
            Assert.False(scene.consent.gameObject.activeSelf);
            // The in-process server starts with nobody else connected, so the first user list is
            // empty.
            FramesUntil(() => Logged().Contains("Received 0 connected usernames."));
            Assert.StartsWith("Connected: True", Multiplayer.instance.dbg.text);

            using var other = new Peer(new TcpClient("localhost", 6062));
            // A two-byte message (0xcc, 2); the reply of type 0xcd carries UpdateRate at byte 1.
            other.Send(2, 0xcc, 2);
            Assert.Equal(Server.UpdateRate, other.Receive(0xcd)[1]);
            other.Send(Prefixed([0xcd, 5, .. Encoding.UTF8.GetBytes("other")]));
            // Layout: a player count at byte 1, the ident length at byte 5 and the ident from byte
            // 6, then the name length at 6 + n and the name from 7 + n, where n is the ident
            // length.
            byte[] known = other.Receive(0xcf);
            Assert.Equal(1, BitConverter.ToInt32(known, 1));
            string ident = Encoding.UTF8.GetString(known, 6, known[5]);
            Assert.Equal(Environment.UserName, Encoding.UTF8.GetString(known, 7 + known[5], known[6 + known[5]]));

            // The local player's state and death reach the other player.
            byte[] state = other.Receive(0x3d);
            Assert.Equal(ident, Encoding.UTF8.GetString(state, 2, state[1]));
            // In a 0x3d state message the ident starts at byte 2, and x and y are the floats at
            // bytes 38 and 42.
            Assert.Equal(Vector2.zero, new Vector2(BitConverter.ToSingle(state, 38), BitConverter.ToSingle(state, 42)));
            // The 0x3f message sent after this move carries x = 30 at byte 38.
            PlayerScript.instance.transform.position = new Vector3(30, 0);
            byte[] death = other.Receive(0x3f);
            Assert.Equal(30, BitConverter.ToSingle(death, 38));

            // The other player's state makes a remote visual with its name, which glides between states.
            other.Send(Prefixed(State(2, 0, 0, 0, 0, 0)));
            FramesUntil(() => MPRenderer.ClientCount == 1);
            // One more frame after the count reaches 1 is needed before the remote visual's
            // position and label are checked.
            Engine.Frame();
            Transform remote = scene.remotePlayers.GetChild(0);
            Assert.Equal("other", remote.GetComponent<PlayerAnimator>().nameLabel.text);
            Assert.Equal(new Vector3(2, 0), remote.position);
            Assert.StartsWith("Connected: True\nConnected clients: 1", Multiplayer.instance.dbg.text);
            Color color = remote.GetChild(0).GetComponent<SpriteRenderer>().color;
            // Remote players are tinted, not left white.
            Assert.NotEqual(new Color(1, 1, 1), color);
            other.Send(Prefixed(State(3, 0, 1, 0, 0, 1)));
            // The remote glides: for a time it is strictly between the old x and the new one,
            // before a 0.1-second frame brings it to x = 3.
            FramesUntil(() => remote.position.x > 2);
            Assert.True(remote.position.x < 3);
            Assert.True(remote.GetComponent<MPSFX>().Sounds[0].isPlaying);
            Engine.Frame(0.1f);
            Assert.Equal(new Vector3(3, 0), remote.position);
            Assert.True(remote.GetChild(0).localScale.y > 1); //falls with Gravity while airborne

            // A 0x7d message with the position (3, -11); it hides the remote and plays its sound
            // 2.
            other.Send(Prefixed([0x7d, .. BitConverter.GetBytes(3f), .. BitConverter.GetBytes(-11f)]));
            FramesUntil(() => !remote.gameObject.activeSelf);
            Assert.True(remote.GetComponent<MPSFX>().Sounds[2].isPlaying);
            // The particles of Effects[1] take the remote player's tint as their start colour.
            Assert.Equal(color, GameManager.instance.Effects[1].transform.GetChild(0).GetComponent<ParticleSystem>().main.startColor);
            other.Send(Prefixed(State(9, 0, 0, 0, 0, 0)));
            // A new state brings the hidden remote back, and one frame later it is at the new
            // position.
            FramesUntil(() => remote.gameObject.activeSelf);
            Engine.Frame();
            Assert.Equal(new Vector3(9, 0), remote.position);

            // Closing the peer's socket must remove its visual and bring the client count back to
            // 0.
            other.Dispose();
            FramesUntil(() => MPRenderer.ClientCount == 0);
            Assert.Equal(0, scene.remotePlayers.childCount);
            Engine.Quit();
            Assert.False(Multiplayer.instance.Connected);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ARefusalClosesTheConnectionABadLengthIsSkippedAndASplitMessageJoined()
    {
        var listener = new TcpListener(IPAddress.Loopback, 6062);
        listener.Start();
        try
        {
            scene.consent.Accept.onClick.Invoke();
            // AcceptTcpClient blocks the test thread, so no frame runs until the game's connection
            // arrives after the Accept click.
            using var server = new Peer(listener.AcceptTcpClient());
            FramesUntil(() => Multiplayer.instance.Connected);

            // A length of -1 is logged as invalid, and the connection stays usable for the
            // messages that follow.
            server.Send([.. BitConverter.GetBytes(-1), 0xca]);
            FramesUntil(() => Logged().Contains("invalid length -1"));
            // The body is 12 bytes: type 0xcf, a count of 1, the ident "x" with its length byte,
            // and "Xena" with its length byte.
            byte[] names = [.. BitConverter.GetBytes(12), 0xcf, .. BitConverter.GetBytes(1), 1, (byte)'x', 4, .. Encoding.UTF8.GetBytes("Xena")];
            // NoDelay makes the first seven bytes leave as their own segment, so the client sees
            // the four length bytes plus three body bytes before the rest.
            server.client.NoDelay = true;
            server.Send(names[..7]); //one message over two reads
            // Twenty frames with 5 ms sleeps give the client time to read the partial message
            // before the remainder is sent.
            for (int i = 0; i < 20; i++, Thread.Sleep(5))
                Engine.Frame();
            server.Send(names[7..]);
            FramesUntil(() => Multiplayer.clientNames.ContainsKey("x"));
            Assert.Equal("Xena", Multiplayer.clientNames["x"]);
            // clientNames is static, so the entry is removed to keep it out of later tests.
            Multiplayer.clientNames.Remove("x");

            // A type 0 message whose body holds "Full" with its length byte; the client logs the
            // reason and closes the socket.
            server.Send([.. BitConverter.GetBytes(6), 0, 4, .. Encoding.UTF8.GetBytes("Full")]);
            FramesUntil(() => Logged().Contains("Full"));
            server.client.ReceiveTimeout = 5000;
            byte[] rest = new byte[16];
            // A read returning 0 means the game closed the connection; the five-second timeout
            // makes a read throw if it never does.
            while (server.client.GetStream().Read(rest) > 0) { } //until closed
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void DenyConnectsNothingAndWithoutAServerTheStatusSaysSo()
    {
        var listener = new TcpListener(IPAddress.Loopback, 6062);
        listener.Start();
        scene.consent.Deny.onClick.Invoke();
        for (int i = 0; i < 30; i++)
            Engine.Frame();
        Assert.False(scene.consent.gameObject.activeSelf || scene.consent.MPDebug.gameObject.activeSelf);
        // No pending connection means Deny made no attempt to connect, even with a listener up.
        Assert.False(listener.Pending());
        listener.Stop();

        // The listener has stopped, so a second scene's Accept finds nothing on the port, logs an
        // exception and reports itself as not connected.
        var again = new Scene();
        Engine.Frame();
        again.consent.Accept.onClick.Invoke();
        FramesUntil(() => Logged().Contains("Error: Exception: "));
        Engine.Frame();
        Assert.StartsWith("Connected: False", Multiplayer.instance.dbg.text);
    }
}
