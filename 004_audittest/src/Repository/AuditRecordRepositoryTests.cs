using NUnit.Framework;
using audit.Repositories;
using audit_logs.Repositories;
using audit.Model;
using System;
using System.Threading.Tasks;
using audit_test;
using System.Collections.Generic;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;
using audit_logs.Services;
using unit_test;
using audit_logs.Models.DTO;
using audit_logs.Models;

namespace audit_test.Repository
{
    public class AuditRecordRepositoryTests
    {
        [SetUp]
        public void Setup()
        {
            // Each test gets a fresh repository over the shared integration database; state is
            // cleared only by the teardown drop below.
            _repository = new AuditRecordRepository(IntegrationDb.Database); // inyección de db Test
        }

        AuditRecordRepository _repository = null;

        #region Queries
        [Test]
        public async Task InsertRecord_RecordIsInsertedAndCanBeRetrieved()
        {
            // Arrange
            var record = new AuditRecord
            {
                EntityType = "User",
                RecordId = "1",
                UserId = "123",
                ActionType = "Create",
                ActionTime = DateTime.UtcNow,
                Changes = new List<AuditRecord.Change>
                {
                    new AuditRecord.Change
                    {
                        Field = "Username",
                        OldValue = "oldUser",
                        NewValue = "newUser",
                        ValueType = "String"
                    }
                },
                Reason = "Ingreso de paciente"
            };

            // Act
            await _repository.InsertOneAsync(record);
            // record.Id is read after the insert, so this relies on the insert setting the id on
            // the passed object.
            var retrievedRecord = await _repository.FindRecordByIdAsync(record.Id);

            // Assert
            Assert.IsNotNull(retrievedRecord);
            Assert.AreEqual(record.ActionType, retrievedRecord.ActionType);
        }

        [Test]
        public async Task GetAllAuditRecords_ReturnsAllRecords()
        {
            // Arrange
            var records = new List<AuditRecord>
            {
                new AuditRecord
                {
                    EntityType = "User",
                    RecordId = "1",
                    UserId = "123",
                    ActionType = "Create",
                    ActionTime = DateTime.UtcNow,
                    Reason = "Test Reason 1"
                },
                new AuditRecord
                {
                    EntityType = "Admin",
                    RecordId = "2",
                    UserId = "456",
                    ActionType = "Delete",
                    ActionTime = DateTime.UtcNow,
                    Reason = "Test Reason 2"
                }
            };

            foreach (var rec in records)
            {
                await _repository.InsertOneAsync(rec);
            }

            // Act
            var allRecords = await _repository.GetAllAuditRecordsAsync();

            // Assert
            Assert.IsNotNull(allRecords);
            // Exactly 2 holds only if the collection starts empty, which depends on the teardown
            // dropping it after every test.
            Assert.AreEqual(2, allRecords.Count);
            Assert.IsTrue(
                allRecords.Exists(r => r.RecordId == "1" && r.EntityType == "User")
            );
            Assert.IsTrue(
                allRecords.Exists(r => r.RecordId == "2" && r.EntityType == "Admin")
            );
        }

        #endregion

        [TearDown]
        public async Task Cleanup()
        {
            // Dropping "audit_records" after each test keeps counts exact; renaming the collection
            // in the repository would leave records behind and break the count in the next test.
            await IntegrationDb.Database.DropCollectionAsync("audit_records");
        }
    }

    /// <summary>
    /// Runs against a preloaded database rather than the per-test one, and nothing here inserts or
    /// drops, so these counts depend entirely on that data.
    /// </summary>
    [TestFixture]
    [Category("Integration")]
    public class AuditServiceFilterbyTextAndDateTests
    {
        private AuditService _service;

        [SetUp]
        public void Setup()
        {
            // Initialize service with the real database
            _service = new AuditService(IntegrationDbReal.Database);
        }

        [Test]
        public async Task VerifyAllRecordsLoaded_ReturnsCorrectCount()
        {
            // Arrange
            var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

            // Assert
            Assert.That(allRecords.Count(), Is.EqualTo(3), "All records from the JSON file should be loaded."); // Total records should now be 3
        }

        [Test]
        public async Task GetAuditLogsAsync_FilterByDateRange_ReturnsCorrectRecords()
        {
            // Arrange
            var fromDate = new DateTime(2023, 3, 19);
            // Both bounds fall at midnight and have unspecified kind, so a record at exactly
            // 2023-03-20 00:00 sits inside the range; whether the bounds are inclusive is left to
            // the service.
            var toDate = new DateTime(2023, 3, 21);
            var filterWithRange = new AuditLogTextOrDateSearchDTO
            {
                FromDate = fromDate,
                ToDate = toDate
            };

            // Act
            var result = await _service.GetAuditLogsAsync(filterWithRange);

            // Assert
            Assert.That(result.Total, Is.EqualTo(1)); // Only 1 record falls within the range
            // The time comparison is exact, so the stored value must round-trip to exactly
            // 2023-03-20 00:00.
            Assert.That(result.Data.Any(r => r.RecordId == "3" && r.ActionTime == new DateTime(2023, 3, 20)),
                "Record with ID 3 should be in the results.");
        }

        [Test]
        public async Task GetAuditLogsAsync_FilterByTextAndDateRange_ReturnsCorrectRecords()
        {
            // Arrange
            var fromDate = new DateTime(2023, 3, 19);
            var toDate = new DateTime(2023, 3, 21);
            // The text and the range are set together, and the expected total of 1 says the
            // matching record must satisfy both.
            var filterWithTextAndRange = new AuditLogTextOrDateSearchDTO
            {
                SearchText = "updateMedico",
                FromDate = fromDate,
                ToDate = toDate
            };

            // Act
            var result = await _service.GetAuditLogsAsync(filterWithTextAndRange);

            // Assert
            Assert.That(result.Total, Is.EqualTo(1)); // Only 1 record falls within the combined text and date range
            // The search text is matched here against UserId, so the service's text search must
            // cover that field.
            Assert.That(result.Data.Any(r => r.RecordId == "3" && r.UserId == "updateMedico"),
                "Record with ID 3 should be in the results.");
        }
    }
}
