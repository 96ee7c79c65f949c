using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace audit.Model;
/// <summary>
/// One audit entry: which record of which entity type was created, updated or deleted, by whom,
/// when, from which address and why.
/// One stored audit entry: which record of which entity changed, who changed it, when, why,
/// from which address, and the field-level differences.
/// </summary>
public class AuditRecord
{
    [BsonId]
    public ObjectId Id { get; set; }  // ID del registro de auditoría
    [BsonElement("entity_type")]
    public string? EntityType { get; set; }  // Tipo de entidad (ej. Supplier, Serie)

    [BsonElement("record_id")]
    public string? RecordId { get; set; }  // ID del registro modificado

    [BsonElement("user_id")]
    public string? UserId { get; set; }  // ID del usuario que realizó la acción

    [BsonElement("action_type")]
    public string? ActionType { get; set; }  // Create, Update, Delete

    /// <summary>
    /// Set from DateTime.UtcNow when written, so date filters compare against UTC.
    /// </summary>
    [BsonElement("action_time")]
    public DateTime ActionTime { get; set; }  // Fecha y hora en que se realizó la acción

    /// <summary>
    /// Starts empty, so ToString and mapping can enumerate it without a null check.
    /// </summary>
    [BsonElement("changes")]
    public List<Change> Changes { get; set; } = [];

    [BsonElement("reason")]
    public string? Reason { get; set; }

    // Clase para representar los cambios en cada campo
    public class Change
    {
        [BsonElement("field")]
        public string? Field { get; set; }  // Nombre del campo modificado

        /// <summary>
        /// Kept as BsonValue so a changed field can hold a string, number, document or array.
        /// Kept as BsonValue so a value of any BSON type can be stored without a fixed C# type.
        /// </summary>
        [BsonElement("old_value")]
        public BsonValue OldValue { get; set; }  // Valor antiguo

        [BsonElement("new_value")]
        public BsonValue NewValue { get; set; }  // Nuevo valor

        /// <summary>
        /// Not set by JsonComparer, so it stays null on generated entries.
        /// </summary>
        [BsonElement("value_type")]
        public string? ValueType { get; set; }  // "reference", "simple" o "array"

        /// <summary>
        /// Unwraps common BSON scalars into plain .NET values so they serialize cleanly; dates
        /// become UTC, and any other type is returned still wrapped.
        /// </summary>
        // Método para procesar manualmente la conversión
        public static object ConvertBsonValue(BsonValue bsonValue)
        {
            // Turns BSON into plain .NET values, recursing into arrays and documents; other
            // scalars come back as the original BsonValue.
            if (bsonValue.IsString)  // Si es una cadena
                return bsonValue.AsString;

            if (bsonValue.IsBsonArray)  // Si es un array
                return bsonValue.AsBsonArray.Select(b => ConvertBsonValue(b)).ToList();

            if (bsonValue.IsBsonDocument)  // Si es un documento (objeto)
                return bsonValue.AsBsonDocument.ToDictionary(k => k.Name, v => ConvertBsonValue(v.Value));

            // Si no es ninguno de los anteriores, devolver el valor original
            return bsonValue switch
            {
                BsonInt32 bsonInt32 => bsonInt32.Value,
                BsonInt64 bsonInt64 => bsonInt64.Value,
                BsonDouble bsonDouble => bsonDouble.Value,
                BsonBoolean bsonBoolean => bsonBoolean.Value,
                BsonDateTime bsonDateTime => bsonDateTime.ToUniversalTime(),
                _ => (object)bsonValue
            };
        }
    }

    // get string
    public override string ToString()
    {
        return $"AuditRecord(Id: {Id}, EntityType: {EntityType}, RecordId: {RecordId}, UserId: {UserId}, ActionTime: {ActionTime}, ActionType: {ActionType}, Reason: {Reason},UserIpAddress: {UserIpAddress}, Changes: {string.Join(", ", Changes.Select(x => x.Field))})";
    }

    /// <summary>
    /// Declared after ToString but still mapped as user_ip_address.
    /// </summary>
    [BsonElement("user_ip_address")]
    public string? UserIpAddress { get; set; }  // IP del usuario que realizó la acción
}
