using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace audit.Model
{
    /// <summary>
    /// One stored audit entry: which record of which entity changed, who changed it, when, why,
    /// from which address, and the field-level differences.
    /// </summary>
    public class AuditRecord
    {
        [BsonId]
        public ObjectId Id { get; set; }

        [BsonElement("entity_type")]
        public string EntityType { get; set; }

        [BsonElement("record_id")]
        public string RecordId { get; set; }

        [BsonElement("user_id")]
        public string UserId { get; set; }

        [BsonElement("action_type")]
        public string ActionType { get; set; }

        [BsonElement("action_time")]
        public DateTime ActionTime { get; set; }

        [BsonElement("changes")]
        public List<Change> Changes { get; set; }

        [BsonElement("reason")]
        public string? Reason { get; set; }

        [BsonElement("user_ip_address")]
        public string UserIpAddress { get; set; }

        public override string ToString()
        {
            // Changes must not be null here, or string.Join throws.
            return $"Id: {Id}, EntityType: {EntityType}, RecordId: {RecordId}, UserId: {UserId}, ActionType: {ActionType}, ActionTime: {ActionTime}, " +
                   $"Changes: {string.Join(", ", Changes)}, Reason: {Reason}, UserIpAddress: {UserIpAddress}";
        }

        public class Change
        {
            [BsonElement("field")]
            public string Field { get; set; }

            /// <summary>
            /// Kept as BsonValue so a value of any BSON type can be stored without a fixed C# type.
            /// </summary>
            [BsonElement("old_value")]
            public BsonValue OldValue { get; set; }

            [BsonElement("new_value")]
            public BsonValue NewValue { get; set; }

            [BsonElement("value_type")]
            public string ValueType { get; set; }

            /// <summary>
            /// Unwraps common BSON scalars into plain .NET values so they serialize cleanly; dates
            /// become UTC, and any other type is returned still wrapped.
            /// </summary>
            public static object ConvertBsonValue(BsonValue bsonValue)
            {
                return bsonValue switch
                {
                    BsonString bsonString => bsonString.Value,
                    BsonInt32 bsonInt32 => bsonInt32.Value,
                    BsonInt64 bsonInt64 => bsonInt64.Value,
                    BsonDouble bsonDouble => bsonDouble.Value,
                    BsonBoolean bsonBoolean => bsonBoolean.Value,
                    BsonDateTime bsonDateTime => bsonDateTime.ToUniversalTime(),
                    _ => bsonValue
                };
            }
        }
    }
}
