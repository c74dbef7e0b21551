/*
 * Talks to a game server over TCP. TryConnect opens the connection, starts a background read loop
 * and sends an opening message. The read loop cuts the byte stream into whole frames and queues
 * them, and Update parses them each frame: it answers the username request, stores names, and
 * forwards player updates, removals and deaths to MPRenderer. Once the server has confirmed setup,
 * Update also sends the local player's state at most UpdateRate times per second, plus a single
 * death message when the player starts dying. Incoming frames carry a four-byte length before the
 * type byte, while outgoing frames carry a one-byte length.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class Multiplayer : MonoBehaviour
{
    public static Multiplayer instance;

    public string targetIP = "localhost";
    public static Dictionary<string, string> clientNames = new Dictionary<string, string>(); //maps UUIDs to names. This is fully cosmetic.
    public TextMeshProUGUI dbg;
    public static int UpdateRate = 15;
    public float lastUpdate = 0;

    public bool Connected { get { return _connected; } }
    private TcpClient client;
    private NetworkStream stream;
    private byte[] buffer = new byte[8192]; // A buffer for receiving incoming data
    private List<byte> pending = new List<byte>(); // received bytes that don't make a whole message yet
    private bool _connected = false;
    readonly ConcurrentQueue<byte[]> receivedMessages = new ConcurrentQueue<byte[]>();
    private bool _ready = false;
    private bool wasdying = false;

    private void Awake()
    {
        instance = this;
    }

    public async void TryConnect()
    {
        await ConnectToServer();
    }

    /// <summary>
    /// Reads count bytes that follow the enumerator's current element and leaves the enumerator on
    /// the last byte read.
    /// </summary>
    static byte[] GetRangeFromEnumerator(ref IEnumerator enumerator, int count) //chains requests sequentially.
    {
        byte[] msg = new byte[count];
        for (int j = 0; j < count; j++)
        {
            enumerator.MoveNext();
            msg[j] = (byte)(enumerator.Current);
        }
        return msg;
    }

    /// <summary>
    /// Unlike the method above, this one takes the current element as the first byte, so it makes
    /// only count - 1 further moves.
    /// </summary>
    static byte[] GetRangeFromEnumeratorInclusive(ref IEnumerator enumerator, int count) //chains requests sequentially.
    {
        byte[] msg = new byte[count];
        msg[0] = (byte)(enumerator.Current);
        for (int j = 0; j < count - 1; j++)
        {
            enumerator.MoveNext();
            msg[j + 1] = (byte)(enumerator.Current);
        }
        return msg;
    }

    /// <summary>
    /// Both ends are inclusive, so start 2 and end 5 copies four bytes.
    /// </summary>
    static byte[] GetRange(ref byte[] arr, int start, int end)
    {
        int len = end - start + 1;
        byte[] newArr = new byte[len];
        for (int i = 0; i < len; i++)
        {
            newArr[i] = arr[start + i];
        }
        return newArr;
    }

    /// <summary>
    /// Appends 12 bytes of floats (position x, position y and vertical velocity) and then four flag
    /// bytes, matching the layout read back under type 0x3d.
    /// </summary>
    static void InsertPlayerData(ref List<byte> msg)
    {
        Vector2 pos = PlayerScript.instance.transform.position;
        PlayerScript player = PlayerScript.instance;
        msg.AddRange(BitConverter.GetBytes(pos.x));
        msg.AddRange(BitConverter.GetBytes(pos.y));
        msg.AddRange(BitConverter.GetBytes(player.velocity.y));
        msg.Add((byte)(player.Airborne ? 1 : 0));
        msg.Add((byte)(player.hasLanded ? 1 : 0));
        msg.Add((byte)(player.hasEmoted ? 1 : 0));
        msg.Add((byte)(player.hasJumped ? 1 : 0));
        //reset these so it doesn't resend data.
        player.hasEmoted = false;
        player.hasLanded = false;
        player.hasJumped = false;
    }

    private void Update()
    {

        while (receivedMessages.TryDequeue(out byte[] data))
        {
            IEnumerator enumerator = data.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The outer MoveNext has already stepped onto the first prefix byte, so the
                // inclusive read is used. The length counts the bytes after the four-byte prefix,
                // starting with the message type.
                int length = BitConverter.ToInt32(GetRangeFromEnumeratorInclusive(ref enumerator, 4));
                // A bad length ends parsing of the whole chunk, and anything left in that chunk is
                // dropped.
                if (length < 0 || length > data.Length)
                {
                    Debug.LogWarning("Received message with invalid length " + length + ".");
                    break;
                }
                try
                {
                    // After this read the enumerator sits on the message's last byte, so the
                    // loop's next MoveNext reaches the next prefix.
                    byte[] msg = GetRangeFromEnumerator(ref enumerator, length);
                    switch (msg[0])
                    {
                        case 0: //disconnecting
                            Debug.LogWarning("Server is not satisfied.");
                            // The reason text is strlen UTF-8 bytes starting at index 2.
                            byte strlen = msg[1];
                            Debug.LogWarning(Encoding.UTF8.GetString(GetRange(ref msg, 2, strlen + 1)));
                            client.Close();
                            break;
                        case 0xcd: //request username
                            Debug.Log("Server wants your username.");
                            // The server sets the send rate here; it is read from one byte, so it
                            // ranges from 0 to 255 updates per second.
                            UpdateRate = msg[1];
                            List<byte> sendBuff = new List<byte>();
                            string user = System.Environment.UserName;
                            sendBuff.Add(0xcd);
                            sendBuff.Add((byte)Encoding.UTF8.GetByteCount(user));
                            sendBuff.AddRange(Encoding.UTF8.GetBytes(user));
                            // The one-byte length counts the type byte, the name-length byte and
                            // the name itself, so a 5-byte name gives 7.
                            sendBuff.Insert(0, (byte)sendBuff.Count);
                            SendMessageToServer(sendBuff.ToArray());
                            break;
                        case 0xcf: //successful configuration & username set
                            Debug.Log("Successfully connected!");
                            // The body holds a four-byte count at indices 1 to 4. Each entry after
                            // it has an id length, the id bytes, a name length and the name bytes.
                            int nameCount = BitConverter.ToInt32(GetRange(ref msg, 1, 4));
                            Debug.Log("Received " + nameCount + " connected " + (nameCount == 1 ? "username." : "usernames."));
                            int pos = 0;
                            for (int i = 0; i < nameCount; i++)
                            {

                                byte idLen = msg[pos + 5];
                                string ident = Encoding.UTF8.GetString(GetRange(ref msg, pos + 6, pos + 5 + idLen));
                                int nameStart = pos + 6 + idLen;
                                byte nameLen = msg[nameStart];
                                string name = Encoding.UTF8.GetString(GetRange(ref msg, nameStart + 1, nameStart + nameLen));
                                // Example: an id length of 3 and a name length of 4 fill indices 5
                                // to 13, so pos becomes 9 and the next id length is read at index
                                // 14.
                                pos += idLen + nameLen + 2;
                                // TryAdd keeps the first name stored for an identifier that is
                                // already known.
                                clientNames.TryAdd(ident, name);
                            }
                            _ready = true;
                            break;
                        case 0xca: //new username
                            Debug.Log("Received a new connected username.");
                            byte newIdLen = msg[1];
                            string newIdent = Encoding.UTF8.GetString(GetRange(ref msg, 2, 1 + newIdLen));
                            int newNameStart = 2 + newIdLen;
                            byte newNameLen = msg[newNameStart];
                            string newName = Encoding.UTF8.GetString(GetRange(ref msg, newNameStart + 1, newNameStart + newNameLen));
                            clientNames.TryAdd(newIdent, newName);
                            // Either the full name list or a single new name enables sending of
                            // the local state.
                            _ready = true;
                            break;
                        case 0x4d: //Remove client
                            int removedIdLen = msg[1];
                            string removedIdent = Encoding.UTF8.GetString(GetRange(ref msg, 2, removedIdLen + 1));
                            Debug.Log("Client ID " + removedIdent + " disconnected.");
                            clientNames.Remove(removedIdent);
                            MPRenderer.RemoveClient(removedIdent);
                            break;
                        case 0x3d: //write player data
                            int playerIdLen = msg[1];
                            string playerIdent = Encoding.UTF8.GetString(GetRange(ref msg, 2, playerIdLen + 1));
                            // The fields follow the identifier: three floats at offsets 2, 6 and
                            // 10 past its length, then four flag bytes, where only the value 1
                            // counts as true.
                            float x = BitConverter.ToSingle(GetRange(ref msg, playerIdLen + 2, playerIdLen + 5));
                            float y = BitConverter.ToSingle(GetRange(ref msg, playerIdLen + 6, playerIdLen + 9));
                            float vy = BitConverter.ToSingle(GetRange(ref msg, playerIdLen + 10, playerIdLen + 13));
                            bool airborne = (msg[playerIdLen + 14] == 1);
                            bool landed = (msg[playerIdLen + 15] == 1);
                            bool emoted = (msg[playerIdLen + 16] == 1);
                            bool jumped = (msg[playerIdLen + 17] == 1);
                            MPRenderer.WriteData(playerIdent, new MPData
                            {
                                position = new Vector2(x, y),
                                velocityY = vy,
                                airborne = airborne,
                                landed = landed,
                                emoted = emoted,
                                jumped = jumped
                            });
                            break;
                        case 0x3f: //player dies
                            int deadIdLen = msg[1];
                            string deadIdent = Encoding.UTF8.GetString(GetRange(ref msg, 2, deadIdLen + 1));
                            float deadX = BitConverter.ToSingle(GetRange(ref msg, deadIdLen + 2, deadIdLen + 5));
                            float deadY = BitConverter.ToSingle(GetRange(ref msg, deadIdLen + 6, deadIdLen + 9));
                            MPRenderer.KillPlayer(deadIdent, deadX, deadY);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception err)
                {
                    // A malformed message, such as one shorter than its fields need, is logged,
                    // and parsing goes on with the next frame.
                    Debug.LogWarning(err);
                }
            }
        }

        dbg.text = string.Format("Connected: {0}\nConnected clients: {1}", _connected.ToString(), MPRenderer.ClientCount);

        //queue for sending data
        if (_ready && Time.realtimeSinceStartup - lastUpdate > (1f / UpdateRate) && !PlayerScript.instance.dying)
        {
            // Example: at UpdateRate 15 a message goes out at most every 0.067 s, and only while
            // the local player is not dying.
            lastUpdate = Time.realtimeSinceStartup;
            // Clearing the latch lets the next death send its message again.
            wasdying = false;
            List<byte> msg = new List<byte>();
            msg.Add(0x72);
            InsertPlayerData(ref msg);
            // The frame is 0x72 followed by 16 bytes of player data, so its length byte is 17.
            msg.Insert(0, (byte)msg.Count);
            SendMessageToServer(msg.ToArray());
        }
        else if (PlayerScript.instance.dying && !wasdying)
        {
            // This message is sent once per death, even before setup has finished, and wasdying
            // stays set until a normal update goes out.
            wasdying = true;
            List<byte> msg = new List<byte>();
            msg.Add(0x7d);
            Vector2 pos = PlayerScript.instance.transform.position;
            msg.AddRange(BitConverter.GetBytes(pos.x));
            msg.AddRange(BitConverter.GetBytes(pos.y));
            // The length byte is 9: one type byte plus two floats.
            msg.Insert(0, (byte)msg.Count);
            SendMessageToServer(msg.ToArray());
        }

    }

    private async Task ConnectToServer() //creates the tcp client and handshakes protocol. here we set up a connection with the server.
    {
        try
        {
            client = new TcpClient();
            // The port is fixed; only the host comes from targetIP.
            await client.ConnectAsync(targetIP, 6062);
            stream = client.GetStream();
            _connected = true;

            Debug.Log("Connected to Server!");

            // This call is not awaited, so the read loop runs on its own while the opening message
            // is sent.
            ReceivePacketsAsync(); // Start receiving packets

            // The first byte is the one-byte length of the two bytes after it.
            SendMessageToServer(new byte[] { 0x2, 0xcc, 0x2 }); //enter data signal
        }
        catch (Exception ex)
        {
            client.Close();
            Debug.LogError("Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// This is the typed counterpart of the reader above and needs no cast.
    /// </summary>
    static byte[] GetRangeFromEnumerator(ref IEnumerator<byte> enumerator, int count) //chains requests sequentially.
    {
        byte[] msg = new byte[count];
        for (int j = 0; j < count; j++)
        {
            enumerator.MoveNext();
            msg[j] = enumerator.Current;
        }
        return msg;
    }

    private async Task ReceivePacketsAsync()
    {
        try
        {
            while (_connected)
            {
                // One read may hold part of a frame or several frames, and the bytes are gathered
                // in pending.
                int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A read of zero bytes means the server closed the connection, which also ends the
                // loop.
                if (bytesRead == 0)
                {
                    Debug.Log("Server has disconnected.");
                    _connected = false;
                    return;
                }

                pending.AddRange(new ArraySegment<byte>(buffer, 0, bytesRead));
                int whole = 0; //hand on only whole messages; the rest waits for the next read
                // Example: if pending holds a prefix of 10 followed by 6 body bytes, 6 is less
                // than 10, so the scan stops and all 10 buffered bytes wait for the next read.
                while (pending.Count - whole >= 4)
                {
                    int length = BitConverter.ToInt32(pending.GetRange(whole, 4).ToArray());
                    // A negative prefix forwards everything buffered and empties pending, leaving
                    // the length check in Update to drop it.
                    if (length < 0) whole = pending.Count; //Update skips it
                    else if (pending.Count - whole - 4 >= length) whole += 4 + length;
                    else break;
                }
                // Nothing is queued until at least one whole frame has arrived.
                if (whole == 0) continue;
                byte[] receivedData = pending.GetRange(0, whole).ToArray();
                pending.RemoveRange(0, whole);
                receivedMessages.Enqueue(receivedData);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in receiving data: " + ex.Message);
            _connected = false;
        }
    }

    public async void SendMessageToServer(byte[] data)
    {
        // Messages sent before connecting, or after the connection drops, are discarded with a
        // warning.
        if (!_connected)
        {
            Debug.LogWarning("Not connected to the server.");
            return;
        }

        try
        {
            await stream.WriteAsync(data, 0, data.Length);
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in sending data: " + ex.Message);
        }
    }

    private void OnApplicationQuit()
    {
        if (_connected)
        {
            // Clearing the flag first stops the read loop's while condition and makes later sends
            // return early.
            _connected = false;
            stream.Close();
            client.Close();
        }
    }
}
