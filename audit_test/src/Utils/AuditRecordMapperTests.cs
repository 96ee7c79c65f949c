/*
 * Checks that ToDto turns a stored AuditRecord into a DTO whose change values are plain .NET
 * values instead of BSON wrappers.
 */
using Xunit;
using audit.Model;
using audit_logs.Utils;
using MongoDB.Bson;

namespace audit_test.Utils
{
    public class AuditRecordMapperTests
    {
        /// <summary>
        /// Stored values come out as plain .NET values: numbers, dates as UTC, arrays as lists.
        /// </summary>
        [Fact]
        public void ToDto_UnwrapsStoredValues()
        {
            // The value is UTC and has whole seconds, so it survives BsonDateTime's millisecond
            // UTC storage and still compares equal at the date assertion.
            var when = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var record = new AuditRecord
            {
                EntityType = "Supplier",
                Changes = new List<AuditRecord.Change>
                {
                    new AuditRecord.Change { Field = "Qty", OldValue = 1, NewValue = new BsonDateTime(when) },
                    new AuditRecord.Change { Field = "Tags", OldValue = new BsonArray { "a", 2 }, NewValue = "b" }
                }
            };

            var dto = record.ToDto();

            Assert.Equal("Supplier", dto.EntityType);
            Assert.Equal(1, Assert.IsType<int>(dto.Changes[0].OldValue));
            Assert.Equal(when, Assert.IsType<DateTime>(dto.Changes[0].NewValue));
            // Each element of the BsonArray is unwrapped too, so the list holds a string and an
            // int.
            Assert.Equal(new List<object> { "a", 2 }, Assert.IsType<List<object>>(dto.Changes[1].OldValue));
            // This gives ArgumentNullException, not NullReferenceException, so ToDto is an
            // extension method that checks its receiver.
            Assert.Throws<ArgumentNullException>(() => ((AuditRecord)null).ToDto());
        }
    }
}
