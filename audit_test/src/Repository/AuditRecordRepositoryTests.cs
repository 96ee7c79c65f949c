/*
 * Integration tests run AuditRecordRepository against a live MongoDB database and AuditService
 * text and date filtering against a preloaded one. In the first fixture, SetUp builds a fresh
 * repository on IntegrationDb.Database before every test and TearDown drops that repository's
 * collection afterwards, so each test starts from an empty collection and can assert exact counts.
 * Each test inserts its own records, calls one repository operation, then checks what is stored
 * through other repository reads. The second fixture only reads, so its expected counts and ids
 * come from whatever data IntegrationDbReal holds.
 */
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
using MongoDB.Driver.Linq;
using audit_logs;
using audit_logs.Services;
using audit_logs.Models.DTO;
using audit_logs.Models;

namespace audit_test.Repository
{
    public class AuditRecordRepositoryTests
    {
        [SetUp]
        public void Setup()
        {
            _repository = new AuditRecordRepository(IntegrationDb.Database); // inyección de db Test
        }

        /// <summary>
        /// Reassigned in SetUp before each test; TearDown asks it for the collection name to drop,
        /// so SetUp must have run first.
        /// </summary>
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
            // Looks the record up by the Id held on the same instance that was inserted, so the
            // lookup depends on that Id being set by the time InsertOneAsync completes.
            var retrievedRecord = await _repository.FindRecordByIdAsync(record.Id);

            // Assert
            Assert.IsNotNull(retrievedRecord);
            // Only ActionType is compared after the round trip; the other fields and the Changes
            // list are not checked.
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

            // Records are inserted one at a time; the assertions below use Exists, so they do not
            // depend on the order GetAllAuditRecordsAsync returns.
            foreach (var rec in records)
            {
                await _repository.InsertOneAsync(rec);
            }

            // Act
            var allRecords = await _repository.GetAllAuditRecordsAsync();

            // Assert
            Assert.IsNotNull(allRecords);
            // The exact count of 2 holds only because TearDown emptied the collection after the
            // previous test.
            Assert.AreEqual(2, allRecords.Count);
            Assert.IsTrue(
                allRecords.Exists(r => r.RecordId == "1" && r.EntityType == "User")
            );
            Assert.IsTrue(
                allRecords.Exists(r => r.RecordId == "2" && r.EntityType == "Admin")
            );
        }

        [Test]
        public async Task GetPaginatedAsync_ReturnsNewestFirstPageAndCount()
        {
            // Records 1, 2 and 3 get ActionTime of start plus 1, 2 and 3 days, so record 3 is the
            // newest and record 1 the oldest.
            var start = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            for (var i = 1; i <= 3; i++)
                await _repository.InsertOneAsync(new AuditRecord { RecordId = i.ToString(), ActionTime = start.AddDays(i) });

            // With newest first and two per page, page 1 holds records 3 and 2 and page 2 holds
            // only record 1; getting exactly that one record shows the page number counts from 1.
            var secondPage = await _repository.GetPaginatedAsync(2, 2);

            Assert.AreEqual(new[] { "1" }, secondPage.Select(r => r.RecordId).ToArray());
            // CountDocumentsAsync counts the whole collection rather than the page, so it gives 3
            // here.
            Assert.AreEqual(3, await _repository.CountDocumentsAsync());
        }

        [Test]
        public async Task FindAllFromOrigin_ReturnsOnlyRecordsOfThatOrigin()
        {
            // A fresh ObjectId serves as the origin, and the records store its string form in
            // RecordId.
            var origin = ObjectId.GenerateNewId();
            await _repository.InsertOneAsync(new AuditRecord { RecordId = origin.ToString(), ActionType = "create" });
            await _repository.InsertOneAsync(new AuditRecord { RecordId = origin.ToString(), ActionType = "update" });
            await _repository.InsertOneAsync(new AuditRecord { RecordId = ObjectId.GenerateNewId().ToString(), ActionType = "create" });

            // FindAllFromOrigin takes the ObjectId itself; the assertions show it matches records
            // whose RecordId equals origin.ToString(), giving 2 of the 3 inserted.
            var fromOrigin = await _repository.FindAllFromOrigin(origin);

            Assert.AreEqual(2, fromOrigin.Count);
            Assert.IsTrue(fromOrigin.TrueForAll(r => r.RecordId == origin.ToString()));
        }

        [Test]
        public async Task DeleteBeforeDate_DeletesRecordsUpToThatDate()
        {
            var date = new DateTime(2024, 1, 10, 0, 0, 0, DateTimeKind.Utc);
            await _repository.InsertOneAsync(new AuditRecord { RecordId = "older", ActionTime = date.AddDays(-1) });
            await _repository.InsertOneAsync(new AuditRecord { RecordId = "same", ActionTime = date });
            await _repository.InsertOneAsync(new AuditRecord { RecordId = "newer", ActionTime = date.AddDays(1) });

            // The cutoff is inclusive: the record at exactly date is deleted along with the older
            // one, leaving only newer.
            await _repository.DeleteBeforeDate(date);

            var left = await _repository.GetAllAuditRecordsAsync();
            Assert.AreEqual(new[] { "newer" }, left.Select(r => r.RecordId).ToArray());
        }

        /// <summary>
        /// A batch that fails (here on a duplicate id) is logged and reported as 0, not thrown.
        /// </summary>
        [Test]
        public async Task InsertBatch_ReturnsCountAndZeroWhenTheBatchFails()
        {
            // Ids are assigned up front so that the second InsertBatch call reuses first's Id and
            // collides with the document already stored.
            var first = new AuditRecord { Id = ObjectId.GenerateNewId(), RecordId = "1" };
            var second = new AuditRecord { Id = ObjectId.GenerateNewId(), RecordId = "2" };

            // A successful batch returns the number of records inserted, here 2.
            Assert.AreEqual(2, await _repository.InsertBatch(new[] { first, second }));
            Assert.AreEqual(0, await _repository.InsertBatch(new[] { first }));
            // Still 2 after the failed batch, so nothing from it was added.
            Assert.AreEqual(2, await _repository.CountDocumentsAsync());
        }

        [Test]
        public async Task UpdateOneAsyncAndDeleteAsync_ActOnTheRecordWithThatId()
        {
            // Two records are stored so the checks can show that update and delete touch only the
            // one with the given Id.
            var record = new AuditRecord { RecordId = "1", Reason = "before" };
            var other = new AuditRecord { RecordId = "2", Reason = "other" };
            await _repository.InsertOneAsync(record);
            await _repository.InsertOneAsync(other);

            record.Reason = "after";
            // The whole record is passed along with its Id; the reads below show Reason changed to
            // after while the other record keeps other.
            await _repository.UpdateOneAsync(record.Id, record);
            Assert.AreEqual("after", (await _repository.FindRecordByIdAsync(record.Id)).Reason);
            Assert.AreEqual("other", (await _repository.FindRecordByIdAsync(other.Id)).Reason);

            // DeleteAsync returns the removed document, which carries the updated Reason, and
            // afterwards a lookup by that Id returns null.
            var deleted = await _repository.DeleteAsync(record.Id);
            Assert.AreEqual("after", deleted.Reason);
            Assert.IsNull(await _repository.FindRecordByIdAsync(record.Id));
            Assert.IsNotNull(await _repository.FindRecordByIdAsync(other.Id));
        }

        #endregion

        [TearDown]
        public async Task Cleanup()
        {
            // Dropping the repository's own collection after each test keeps counts exact.
            await IntegrationDb.Database.DropCollectionAsync(_repository.GetCollectionName());
        }
    }

    /// <summary>
    /// Runs against a preloaded database rather than the per-test one, and nothing here inserts or
    /// drops, so these counts depend entirely on that data.
    /// Tagged Integration so category filters can include or exclude it with the database-backed
    /// fixtures.
    /// </summary>
    [TestFixture]
    [Category("Integration")]
    public class AuditServiceFilterbyTextAndDateTests
    {
        /// <summary>
        /// Rebuilt in SetUp for each test over a repository on IntegrationDbReal.Database.
        /// </summary>
        private AuditService _service;

        [SetUp]
        public void Setup()
        {
            // Initialize service with the real database
            _service = new AuditService(new AuditRecordRepository(IntegrationDbReal.Database));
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
            var toDate = new DateTime(2023, 3, 21);
            // Only the date bounds are set and searchText is left unset, so the range alone
            // selects records.
            var filterWithRange = new AuditLogTextOrDateSearchDTO
            {
                startDate = fromDate,
                endDate = toDate
            };

            // Act
            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(filterWithRange);

            // Assert
            Assert.That(result.TotalRecords, Is.EqualTo(1)); // Only 1 record falls within the range
            // Record 3 is expected because its ActionTime lies between fromDate and toDate, one
            // day after fromDate.
            Assert.That(result.Records.Any(r => r.RecordId == "3" && r.ActionTime == new DateTime(2023, 3, 20)),
                "Record with ID 3 should be in the results.");
        }

        [Test]
        public async Task GetAuditLogsAsync_FilterByTextAndDateRange_ReturnsCorrectRecords()
        {
            // Arrange
            var fromDate = new DateTime(2023, 3, 19);
            var toDate = new DateTime(2023, 3, 21);
            // Adds searchText to the same range; the assertion below shows the expected match
            // carries updateMedico as its UserId.
            var filterWithTextAndRange = new AuditLogTextOrDateSearchDTO
            {
                searchText = "updateMedico",
                startDate = fromDate,
                endDate = toDate
            };

            // Act
            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(filterWithTextAndRange);

            // Assert
            Assert.That(result.TotalRecords, Is.EqualTo(1)); // Only 1 record falls within the combined text and date range
            Assert.That(result.Records.Any(r => r.RecordId == "3" && r.UserId == "updateMedico"),
                "Record with ID 3 should be in the results.");
        }
    }
}
