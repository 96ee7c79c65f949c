// Stand-in for Mongo2Go's MongoDbRunner (Mongo2Go is not served here): instead of a mongod
// process it starts the in-process stand-in server of this folder on a free loopback port.
using StubMongod;

namespace Mongo2Go;

public sealed class MongoDbRunner : IDisposable
{
    private readonly WireServer _server;

    private MongoDbRunner(WireServer server)
    {
        _server = server;
        ConnectionString = $"mongodb://127.0.0.1:{server.Port}/";
    }

    public string ConnectionString { get; }

    public static MongoDbRunner Start()
    {
        var server = new WireServer(0);
        server.Start();
        return new MongoDbRunner(server);
    }

    public void Dispose() => _server.Dispose();
}
