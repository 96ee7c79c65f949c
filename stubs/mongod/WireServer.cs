// Stand-in for a MongoDB server: the TCP side. It reads the driver's messages (OP_QUERY for the
// first handshake, OP_MSG for everything after), hands each command to Commands and writes the
// answer back as OP_REPLY or OP_MSG.
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace StubMongod;

/// <summary>
/// Accepts loopback connections and answers each OP_QUERY or OP_MSG request with the reply from
/// Commands. Any other opcode ends that connection. Unlike MongoDB, it does not answer other
/// opcodes with an error.
/// </summary>
public sealed class WireServer : IDisposable
{
    private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private readonly Commands _commands = new();
    private int _nextRequestId;

    public WireServer(int port) => _listener = new TcpListener(IPAddress.Loopback, port);

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _ = AcceptLoop();
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) { return; }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        await using (var stream = client.GetStream())
        {
            try
            {
                while (!_stop.IsCancellationRequested)
                {
                    var header = new byte[16];
                    await stream.ReadExactlyAsync(header, _stop.Token);
                    var length = BitConverter.ToInt32(header, 0);
                    var requestId = BitConverter.ToInt32(header, 4);
                    var opCode = BitConverter.ToInt32(header, 12);
                    var body = new byte[length - 16];
                    await stream.ReadExactlyAsync(body, _stop.Token);

                    var reply = opCode switch
                    {
                        OpQuery => AnswerQuery(body, requestId),
                        OpMsg => AnswerMsg(body, requestId),
                        _ => throw new InvalidDataException($"opcode {opCode} is not spoken here")
                    };
                    if (reply is not null)
                        await stream.WriteAsync(reply, _stop.Token);
                }
            }
            catch (Exception e) when (e is EndOfStreamException or IOException or OperationCanceledException or ObjectDisposedException)
            {
                // The client closed the connection, or the server is stopping.
            }
        }
    }

    // OP_QUERY: flags, full collection name, skip, count, query document. Only "db.$cmd" commands.
    private byte[] AnswerQuery(byte[] body, int requestId)
    {
        using var reader = new BinaryReader(new MemoryStream(body));
        reader.ReadInt32();
        var fullName = ReadCString(reader);
        reader.ReadInt32();
        reader.ReadInt32();
        var command = ReadDocument(reader);
        if (command.TryGetValue("$query", out var wrapped))
            command = wrapped.AsBsonDocument;
        var answer = _commands.Run(fullName[..fullName.IndexOf('.')], command);

        using var output = new MemoryStream();
        using var writer = new BinaryWriter(output);
        writer.Write(0); // response flags
        writer.Write(0L); // cursor id
        writer.Write(0); // starting from
        writer.Write(1); // number returned
        writer.Write(answer.ToBson());
        return Frame(output.ToArray(), requestId, OpReply);
    }

    // OP_MSG: flags, then a kind-0 section (the command) and kind-1 sections (document sequences).
    private byte[]? AnswerMsg(byte[] body, int requestId)
    {
        var flags = BitConverter.ToUInt32(body, 0);
        // The CRC-32C checksum is only cut off and never verified, unlike MongoDB, which checks
        // it.
        var end = (flags & 1) != 0 ? body.Length - 4 : body.Length; // checksum present
        using var reader = new BinaryReader(new MemoryStream(body, 0, end));
        reader.ReadUInt32();
        BsonDocument command = new();
        var sequences = new List<(string Name, BsonArray Documents)>();
        while (reader.BaseStream.Position < end)
        {
            var kind = reader.ReadByte();
            if (kind == 0)
            {
                command = ReadDocument(reader);
                continue;
            }
            var sectionEnd = reader.BaseStream.Position + reader.ReadInt32();
            var name = ReadCString(reader);
            var documents = new BsonArray();
            while (reader.BaseStream.Position < sectionEnd)
                documents.Add(ReadDocument(reader));
            sequences.Add((name, documents));
        }
        foreach (var (name, documents) in sequences)
            command[name] = documents;

        var answer = _commands.Run(command.GetValue("$db", "admin").AsString, command);
        if ((flags & 2) != 0)
            return null; // moreToCome: the client wants no answer

        using var output = new MemoryStream();
        using var writer = new BinaryWriter(output);
        writer.Write(0u);
        writer.Write((byte)0);
        writer.Write(answer.ToBson());
        return Frame(output.ToArray(), requestId, OpMsg);
    }

    private byte[] Frame(byte[] body, int responseTo, int opCode)
    {
        var message = new byte[16 + body.Length];
        BitConverter.GetBytes(message.Length).CopyTo(message, 0);
        BitConverter.GetBytes(Interlocked.Increment(ref _nextRequestId)).CopyTo(message, 4);
        BitConverter.GetBytes(responseTo).CopyTo(message, 8);
        BitConverter.GetBytes(opCode).CopyTo(message, 12);
        body.CopyTo(message, 16);
        return message;
    }

    private static BsonDocument ReadDocument(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        reader.BaseStream.Position -= 4;
        return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(length));
    }

    private static string ReadCString(BinaryReader reader)
    {
        var bytes = new List<byte>();
        for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            bytes.Add(b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}
