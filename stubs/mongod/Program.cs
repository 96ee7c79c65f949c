// Stand-in for a MongoDB server: not MongoDB, but a small in-memory server that speaks the part of
// the wire protocol that MongoDB.Driver uses for this library's calls.
// Usage: dotnet run --project stubs/mongod [port]   (listens on 127.0.0.1, port 27017 by default)
using StubMongod;

var port = args.Length > 0 ? int.Parse(args[0]) : 27017;
using var server = new WireServer(port);
server.Start();
Console.WriteLine($"mongod stand-in listening on 127.0.0.1:{server.Port}");
await Task.Delay(Timeout.Infinite);
