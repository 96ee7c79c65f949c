// Stand-in for a MongoDB server: the commands MongoDB.Driver sends for this library's calls, run
// against collections kept in memory per database, in insertion order.
using MongoDB.Bson;

namespace StubMongod;

public sealed class Commands
{
    private readonly object _lock = new();
    private readonly Dictionary<string, List<BsonDocument>> _collections = new();
    private int _connections;

    public BsonDocument Run(string db, BsonDocument command)
    {
        var name = command.GetElement(0).Name;
        try
        {
            lock (_lock)
            {
                var answer = name switch
                {
                    "hello" or "isMaster" or "ismaster" => Hello(),
                    "ping" or "endSessions" => new BsonDocument(),
                    "insert" => Insert(db, command),
                    "find" => Find(db, command),
                    "aggregate" => Aggregate(db, command),
                    "update" => Update(db, command),
                    "delete" => Delete(db, command),
                    "findAndModify" => FindAndModify(db, command),
                    "drop" => Drop(db, command),
                    _ => null
                };
                if (answer is null)
                    return Error(59, "CommandNotFound", $"no such command: '{name}'");
                answer["ok"] = 1.0;
                return answer;
            }
        }
        catch (Exception e) when (e is NotSupportedException or ArgumentException or InvalidCastException or FormatException)
        {
            return Error(2, "BadValue", e.Message);
        }
    }

    private static BsonDocument Error(int code, string codeName, string message) =>
        new() { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };

    // A standalone server: writable primary, no replica set name, no topology version.
    private BsonDocument Hello() => new()
    {
        { "helloOk", true },
        { "ismaster", true },
        { "isWritablePrimary", true },
        { "maxBsonObjectSize", 16 * 1024 * 1024 },
        { "maxMessageSizeBytes", 48_000_000 },
        { "maxWriteBatchSize", 100_000 },
        { "localTime", DateTime.UtcNow },
        { "logicalSessionTimeoutMinutes", 30 },
        { "connectionId", ++_connections },
        { "minWireVersion", 0 },
        { "maxWireVersion", 21 },
        { "readOnly", false }
    };

    private List<BsonDocument> Collection(string db, BsonDocument command)
    {
        var key = $"{db}.{command[0].AsString}";
        if (!_collections.TryGetValue(key, out var documents))
            _collections[key] = documents = [];
        return documents;
    }

    private BsonDocument Insert(string db, BsonDocument command)
    {
        var documents = Collection(db, command);
        var ordered = command.GetValue("ordered", true).ToBoolean();
        var writeErrors = new BsonArray();
        var inserted = 0;
        var index = 0;
        foreach (var document in command["documents"].AsBsonArray.Select(d => d.AsBsonDocument))
        {
            if (!document.Contains("_id"))
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            if (documents.Any(d => Query.Equal(d["_id"], document["_id"])))
            {
                writeErrors.Add(new BsonDocument
                {
                    { "index", index },
                    { "code", 11000 },
                    { "errmsg", $"E11000 duplicate key error collection: {db}.{command[0]} index: _id_ dup key: {{ _id: {document["_id"]} }}" }
                });
                if (ordered) break;
            }
            else
            {
                documents.Add(document);
                inserted++;
            }
            index++;
        }
        var answer = new BsonDocument("n", inserted);
        if (writeErrors.Count > 0)
            answer["writeErrors"] = writeErrors;
        return answer;
    }

    private BsonDocument Find(string db, BsonDocument command)
    {
        IEnumerable<BsonDocument> found = Query.Sort(
            Collection(db, command).Where(d => Query.Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument)),
            command.GetValue("sort", BsonNull.Value));
        if (command.TryGetValue("skip", out var skip))
            found = found.Skip(skip.ToInt32());
        if (command.TryGetValue("limit", out var limit) && limit.ToInt32() != 0)
            found = found.Take(Math.Abs(limit.ToInt32()));
        return Cursor(db, command, found);
    }

    private BsonDocument Aggregate(string db, BsonDocument command)
    {
        IEnumerable<BsonDocument> documents = Collection(db, command);
        foreach (var stage in command["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            documents = stage.Name switch
            {
                "$match" => documents.Where(d => Query.Matches(d, stage.Value.AsBsonDocument)).ToList(),
                "$skip" => documents.Skip(stage.Value.ToInt32()).ToList(),
                "$limit" => documents.Take(stage.Value.ToInt32()).ToList(),
                "$group" => Group(documents.ToList(), stage.Value.AsBsonDocument),
                _ => throw new NotSupportedException($"Unrecognized pipeline stage name: '{stage.Name}'")
            };
        }
        return Cursor(db, command, documents);
    }

    // The counting $group: a constant _id and $sum accumulators, as CountDocuments sends.
    private static List<BsonDocument> Group(List<BsonDocument> documents, BsonDocument spec)
    {
        if (documents.Count == 0)
            return [];
        var group = new BsonDocument("_id", spec["_id"]);
        foreach (var accumulator in spec.Elements.Where(e => e.Name != "_id"))
        {
            var sum = accumulator.Value.AsBsonDocument.GetValue("$sum", BsonNull.Value);
            if (!sum.IsNumeric)
                throw new NotSupportedException($"only a constant $sum is supported, not {accumulator.Value}");
            long total = documents.Count * sum.ToInt64();
            group[accumulator.Name] = total <= int.MaxValue ? new BsonInt32((int)total) : new BsonInt64(total);
        }
        return [group];
    }

    private static BsonDocument Cursor(string db, BsonDocument command, IEnumerable<BsonDocument> documents) =>
        new("cursor", new BsonDocument
        {
            { "firstBatch", new BsonArray(documents) },
            { "id", 0L },
            { "ns", $"{db}.{command[0]}" }
        });

    private BsonDocument Update(string db, BsonDocument command)
    {
        var documents = Collection(db, command);
        int matched = 0, modified = 0;
        foreach (var statement in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
        {
            var targets = documents.Where(d => Query.Matches(d, statement["q"].AsBsonDocument)).ToList();
            if (!statement.GetValue("multi", false).ToBoolean())
                targets = targets.Take(1).ToList();
            foreach (var target in targets)
            {
                matched++;
                var updated = Query.Apply(target, statement["u"].AsBsonDocument);
                if (updated.Equals(target)) continue;
                documents[documents.IndexOf(target)] = updated;
                modified++;
            }
        }
        return new BsonDocument { { "n", matched }, { "nModified", modified } };
    }

    private BsonDocument Delete(string db, BsonDocument command)
    {
        var documents = Collection(db, command);
        var deleted = 0;
        foreach (var statement in command["deletes"].AsBsonArray.Select(d => d.AsBsonDocument))
        {
            var targets = documents.Where(d => Query.Matches(d, statement["q"].AsBsonDocument)).ToList();
            if (statement.GetValue("limit", 0).ToInt32() == 1)
                targets = targets.Take(1).ToList();
            foreach (var target in targets)
                documents.Remove(target);
            deleted += targets.Count;
        }
        return new BsonDocument("n", deleted);
    }

    private BsonDocument FindAndModify(string db, BsonDocument command)
    {
        var documents = Collection(db, command);
        var target = Query.Sort(
            documents.Where(d => Query.Matches(d, command.GetValue("query", new BsonDocument()).AsBsonDocument)),
            command.GetValue("sort", BsonNull.Value)).FirstOrDefault();
        BsonValue value = target ?? (BsonValue)BsonNull.Value;
        if (target is not null && command.GetValue("remove", false).ToBoolean())
            documents.Remove(target);
        else if (target is not null && command.TryGetValue("update", out var update))
        {
            var updated = Query.Apply(target, update.AsBsonDocument);
            documents[documents.IndexOf(target)] = updated;
            if (command.GetValue("new", false).ToBoolean())
                value = updated;
        }
        return new BsonDocument
        {
            { "lastErrorObject", new BsonDocument { { "n", target is null ? 0 : 1 }, { "updatedExisting", target is not null && command.Contains("update") } } },
            { "value", value }
        };
    }

    private BsonDocument Drop(string db, BsonDocument command)
    {
        _collections.Remove($"{db}.{command[0].AsString}");
        return new BsonDocument();
    }
}
