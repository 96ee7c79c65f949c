// Stand-in for a MongoDB server: query filters, sorting and updates over BSON documents.
// Filters: equality (null matching a missing field too), $eq, $ne, $gt, $gte, $lt, $lte, $in,
// $regex with $options, regular-expression values, $and, $or and dotted paths; an array field
// matches when one of its elements does. Updates: a replacement document, or $set.
using MongoDB.Bson;

namespace StubMongod;

public static class Query
{
    public static bool Matches(BsonDocument document, BsonDocument filter) =>
        filter.Elements.All(element => element.Name switch
        {
            "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
            "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
            _ when element.Name.StartsWith('$') => throw new NotSupportedException($"unknown top level operator: {element.Name}"),
            _ => MatchesCondition(Resolve(document, element.Name), element.Value)
        });

    private static bool MatchesCondition(List<BsonValue> values, BsonValue condition)
    {
        if (condition is BsonDocument operators && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith('$'))
            return operators.Elements.All(op => MatchesOperator(values, op, operators));
        return condition is BsonRegularExpression regex ? MatchesRegex(values, regex) : MatchesEqual(values, condition);
    }

    private static bool MatchesOperator(List<BsonValue> values, BsonElement op, BsonDocument operators) => op.Name switch
    {
        "$eq" => MatchesEqual(values, op.Value),
        "$ne" => !MatchesEqual(values, op.Value),
        "$gt" => Candidates(values).Any(v => Comparable(v, op.Value) && v.CompareTo(op.Value) > 0),
        "$gte" => Candidates(values).Any(v => Comparable(v, op.Value) && v.CompareTo(op.Value) >= 0),
        "$lt" => Candidates(values).Any(v => Comparable(v, op.Value) && v.CompareTo(op.Value) < 0),
        "$lte" => Candidates(values).Any(v => Comparable(v, op.Value) && v.CompareTo(op.Value) <= 0),
        "$in" => op.Value.AsBsonArray.Any(c => c is BsonRegularExpression r ? MatchesRegex(values, r) : MatchesEqual(values, c)),
        "$regex" => MatchesRegex(values, op.Value is BsonRegularExpression r
            ? new BsonRegularExpression(r.Pattern, operators.GetValue("$options", r.Options).AsString)
            : new BsonRegularExpression(op.Value.AsString, operators.GetValue("$options", "").AsString)),
        "$options" => true,
        _ => throw new NotSupportedException($"unknown operator: {op.Name}")
    };

    private static bool MatchesEqual(List<BsonValue> values, BsonValue condition) =>
        condition.IsBsonNull
            ? values.Count == 0 || values.Any(v => v.IsBsonNull)
            : Candidates(values).Any(v => Equal(v, condition));

    private static bool MatchesRegex(List<BsonValue> values, BsonRegularExpression regex) =>
        Candidates(values).Any(v => v.IsString && regex.ToRegex().IsMatch(v.AsString));

    // The values themselves and, for arrays, their elements.
    private static IEnumerable<BsonValue> Candidates(List<BsonValue> values) =>
        values.Concat(values.Where(v => v.IsBsonArray).SelectMany(v => v.AsBsonArray));

    public static bool Equal(BsonValue a, BsonValue b) => Comparable(a, b) && a.CompareTo(b) == 0;

    // Comparison operators only compare values of the same kind: numbers with numbers, and so on.
    private static bool Comparable(BsonValue a, BsonValue b) => Kind(a) == Kind(b);

    private static int Kind(BsonValue value) => value.BsonType switch
    {
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => -1,
        BsonType.String or BsonType.Symbol => -2,
        var type => (int)type
    };

    // The values at a dotted path; through an array, of each of its documents (or of one index).
    private static List<BsonValue> Resolve(BsonValue current, string path)
    {
        List<BsonValue> values = [current];
        foreach (var part in path.Split('.'))
        {
            values = values.SelectMany(value => value switch
            {
                BsonDocument document => document.TryGetValue(part, out var child) ? [child] : Array.Empty<BsonValue>(),
                BsonArray array when int.TryParse(part, out var index) => index < array.Count ? [array[index]] : [],
                BsonArray array => array.OfType<BsonDocument>().Where(d => d.Contains(part)).Select(d => d[part]),
                _ => []
            }).ToList();
        }
        return values;
    }

    // Sorts by a {field: 1 | -1, ...} document; a missing field sorts as null. Stable for ties.
    public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonValue sort)
    {
        if (sort is not BsonDocument { ElementCount: > 0 } keys)
            return documents;
        return documents.Order(Comparer<BsonDocument>.Create((a, b) =>
        {
            foreach (var key in keys)
            {
                var order = SortValue(a, key.Name).CompareTo(SortValue(b, key.Name));
                if (order != 0) return key.Value.ToInt32() < 0 ? -order : order;
            }
            return 0;
        }));
    }

    private static BsonValue SortValue(BsonDocument document, string path) =>
        Resolve(document, path).FirstOrDefault() ?? BsonNull.Value;

    // A replacement keeps the document's _id; {$set: {...}} sets fields, dotted paths included.
    public static BsonDocument Apply(BsonDocument document, BsonDocument update)
    {
        if (update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith('$'))
        {
            var replacement = new BsonDocument("_id", document["_id"]);
            replacement.Merge(update, overwriteExistingElements: true);
            return replacement;
        }
        var updated = document.DeepClone().AsBsonDocument;
        foreach (var op in update)
        {
            if (op.Name != "$set")
                throw new NotSupportedException($"unknown update operator: {op.Name}");
            foreach (var field in op.Value.AsBsonDocument)
                Set(updated, field.Name.Split('.'), field.Value);
        }
        return updated;
    }

    private static void Set(BsonDocument document, string[] path, BsonValue value)
    {
        for (var i = 0; i < path.Length - 1; i++)
        {
            if (!document.TryGetValue(path[i], out var child) || child is not BsonDocument)
                document[path[i]] = child = new BsonDocument();
            document = child.AsBsonDocument;
        }
        document[path[^1]] = value;
    }
}
