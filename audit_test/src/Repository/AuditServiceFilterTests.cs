/*
 * Exercises AuditService's two query paths against the shared integration database: the structured
 * filter (user id, record id, entity type, date range, action time and combinations) and the
 * free-text or date search. Each test seeds a few AuditRecord documents straight through the
 * service's repository and awaits every insert. It then issues one query and checks the page of
 * results it returns. Setup drops the records collection and rebuilds the service before every
 * test, so tests share only the static IntegrationDb handle and never see each other's data.
 * Expected counts therefore equal exactly what each test inserted and what its filter admits.
 */
using audit.Model;
using audit_logs.Models;
using audit_logs.Models.DTO;
using audit_logs.Repositories;
using audit_logs.Services;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace audit_test.Repository
{
    /// <summary>
    /// Lives in the audit_test.Repository namespace, so the SetUpFixture classes there run their
    /// one-time hooks around it.
    /// </summary>
    public class AuditServiceFilterTests
    {
        /// <summary>
        /// Rebuilt in Setup before every test; each test writes through its AuditLogRepository and
        /// queries through the service itself.
        /// </summary>
        private AuditService _service;

        /// <summary>
        /// NUnit runs this before each test, not once per fixture, so the emptying and rebuilding
        /// happen for every test.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            // Clear the repository's collection
            var repository = new AuditRecordRepository(IntegrationDb.Database);
            // Wait blocks on the drop because this setup method is synchronous. The collection
            // name comes from the repository, so the drop empties the collection that repository
            // reads and writes.
            IntegrationDb.Database.DropCollectionAsync(repository.GetCollectionName()).Wait();

            // The service is built after the drop, so every test starts from an empty collection
            // with a fresh service instance.
            _service = new AuditService(repository);
        }

        #region GetAuditLogsAsync Method tests

        /// <summary>
        /// Two records that differ in user id; a filter naming one of them must return only that
        /// one.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_FilterByUserId_ReturnsMatchingRecords()
        {
            // Arrange
            var records = new List<AuditRecord>
        {
            new AuditRecord
            {
                // The two records differ in every filterable field and no date is filtered, so
                // only the UserId condition can separate them.
                EntityType = "User",
                RecordId = "1",
                UserId = "User123",
                ActionType = "Create",
                ActionTime = DateTime.UtcNow.AddMinutes(-10),
                Reason = "Testing filter",
                Changes = new List<AuditRecord.Change>()
            },
            new AuditRecord
            {
                EntityType = "Admin",
                RecordId = "2",
                UserId = "User456",
                ActionType = "Delete",
                ActionTime = DateTime.UtcNow,
                Reason ="Testing filter",
                Changes = new List<AuditRecord.Change>()
            }
        };

            foreach (var record in records)
            {
                // Each insert is awaited one at a time, so all records are stored before the query
                // in the Act step runs.
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // A page size of 10 exceeds the two stored records, so paging cannot hide a wrong
            // match; only the user id narrows the result.
            var auditLogParametersDto = new SpecificAuditLogFilterDto
            {
                pageNumber = 1,
                pageSize = 10,
                userId = "User123"
            };

            // Act
            var paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

            // Assert
            Assert.That(paginatedResult.Records.Count(), Is.EqualTo(1), "Should return only records matching the UserId.");
            // First() is reached only after the count has been asserted as 1, so it cannot run on
            // an empty sequence when the test passes.
            var result = paginatedResult.Records.First();
            // Checking the UserId confirms that the single returned record is the matching one,
            // not just that the count happens to be 1.
            Assert.That(result.UserId, Is.EqualTo("User123"), "The UserId should match the filter.");
        }

        /// <summary>
        /// Same shape as the user id test. The record ids here are distinct from the user ids, so a
        /// filter applied to the wrong field would not match.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_FilterByRecordId_ReturnsMatchingRecords()
        {
            // Arrange
            var records = new List<AuditRecord>
        {
            new AuditRecord
            {
                EntityType = "User",
                RecordId = "Record123",
                UserId = "User123",
                ActionType = "Create",
                ActionTime = DateTime.UtcNow.AddMinutes(-10),
                Reason = "Testing filter",
                Changes = new List<AuditRecord.Change>()
            },
            new AuditRecord
            {
                EntityType = "Admin",
                RecordId = "Record456",
                UserId = "User456",
                ActionType = "Delete",
                ActionTime = DateTime.UtcNow,
                Reason = "Testing filter",
                Changes = new List<AuditRecord.Change>()
            }
        };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // Only recordId is set besides paging, so the expected result is Record123 alone.
            var auditLogParametersDto = new SpecificAuditLogFilterDto
            {
                pageNumber = 1,
                pageSize = 10,
                recordId = "Record123"
            };

            // Act
            var paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

            // Assert
            Assert.That(paginatedResult.Records.Count(), Is.EqualTo(1), "Should return only records matching the RecordId.");
            var result = paginatedResult.Records.First();
            Assert.That(result.RecordId, Is.EqualTo("Record123"), "The RecordId should match the filter.");
        }

        /// <summary>
        /// Checks that the date window drops a record before its start and keeps one sitting
        /// exactly on its end.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_FilterByDateRange_ReturnsMatchingRecords()
        {
            // Arrange
            var now = DateTime.UtcNow;
            // One shared now feeds both the records and the window, so the newer record's
            // ActionTime equals endDate exactly rather than differing by a few ticks.
            var records = new List<AuditRecord>
        {
            new AuditRecord
            {
                EntityType = "User",
                RecordId = "1",
                UserId = "User1",
                ActionType = "Create",
                ActionTime = now.AddDays(-2),
                Reason = "Old record",
                Changes = new List<AuditRecord.Change>()
            },
            new AuditRecord
            {
                EntityType = "Admin",
                RecordId = "2",
                UserId = "User2",
                ActionType = "Update",
                ActionTime = now,
                Reason = "Current record",
                Changes = new List<AuditRecord.Change>()
            }
        };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // The window runs from now minus one day through now. The record at now minus two days
            // falls before the start and is dropped. The record at now equals endDate and is still
            // expected back, so endDate has to be inclusive.
            var auditLogParametersDto = new SpecificAuditLogFilterDto
            {
                pageNumber = 1,
                pageSize = 10,
                startDate = now.AddDays(-1),
                endDate = now
            };

            // Act
            var paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

            // Assert
            Assert.That(paginatedResult.Records.Count(), Is.EqualTo(1), "Should return only records within the date range.");
            var result = paginatedResult.Records.First();
            // Both records lie within two days of now, so the date window is what tells them
            // apart. EntityType and UserId are not filtered here.
            Assert.That(result.RecordId, Is.EqualTo("2"), "Only the record within the date range should be returned.");
        }

        /// <summary>
        /// Combines a user id with a date window wide enough to hold both records, so the user id
        /// is what leaves one of them out.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_CombinationOfFilters_ReturnsMatchingRecords()
        {
            // Arrange
            var now = DateTime.UtcNow;
            var records = new List<AuditRecord>
        {
            new AuditRecord
            {
                EntityType = "User",
                RecordId = "123",
                UserId = "User123",
                ActionType = "Create",
                ActionTime = now.AddDays(-1),
                Reason = "Testing combinatoin filter",
                Changes = new List<AuditRecord.Change>()
            },
            new AuditRecord
            {
                EntityType = "Admin",
                RecordId = "456",
                UserId = "User456",
                ActionType = "Delete",
                ActionTime = now,
                Reason = "Testng combination filter",
                Changes = new List<AuditRecord.Change>()
            }
        };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // The window from now minus two days through now contains both records (now minus one
            // day, and now), so on its own it excludes nothing. Dropping User456 depends on the
            // user id condition being applied together with the dates.
            var auditLogParametersDto = new SpecificAuditLogFilterDto
            {
                pageNumber = 1,
                pageSize = 10,
                userId = "User123",
                startDate = now.AddDays(-2),
                endDate = now
            };

            // Act
            var paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

            // Assert
            Assert.That(paginatedResult.Records.Count(), Is.EqualTo(1), "Should return only records matching all filters.");
            var result = paginatedResult.Records.First();
            Assert.That(result.RecordId, Is.EqualTo("123"), "The record should match all filters.");
            // Asserting both RecordId and UserId checks that the returned record is the one
            // meeting every condition.
            Assert.That(result.UserId, Is.EqualTo("User123"), "The UserId should match the filter.");
        }

        /// <summary>
        /// Filters on EntityType alone; the second record's Admin type must be excluded.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_FilterByEntityType_ReturnsMatchingRecords()
        {
            // Arrange
            var records = new List<AuditRecord>
            {
                new AuditRecord
                {
                    EntityType = "User",
                    RecordId = "1",
                    UserId = "User123",
                    ActionType = "Create",
                    ActionTime = DateTime.UtcNow.AddMinutes(-10),
                    Reason = "Testing filter by EntityType",
                    Changes = new List<AuditRecord.Change>()
                },
                new AuditRecord
                {
                    EntityType = "Admin",
                    RecordId = "2",
                    UserId = "User456",
                    ActionType = "Delete",
                    ActionTime = DateTime.UtcNow,
                    Reason = "Testing filter by EntityType",
                    Changes = new List<AuditRecord.Change>()
                }
            };
            // The filter DTO is built before the inserts. That order is harmless because the query
            // only runs after every insert has been awaited.
            var auditLogParametersDto = new SpecificAuditLogFilterDto
            {
                pageNumber = 1,
                pageSize = 10,
                entityType = "User"
            };
            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // Act
            var paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

            // Assert
            Assert.That(paginatedResult.Records.Count(), Is.EqualTo(1), "Should return only records matching the EntityType filter.");
            var result = paginatedResult.Records.First();
            Assert.That(result.EntityType, Is.EqualTo("User"), "The EntityType should match the filter.");
        }

        /// <summary>
        /// An action time alone is that whole day; with an end date it starts the range.
        /// </summary>
        [Test]
        public async Task GetAuditLogsAsync_FilterByActionTime_ReturnsThatDayOrRange()
        {
            // A fixed midnight with DateTimeKind.Utc gives exact day boundaries, so the offsets
            // below land on known sides of them whenever the test runs.
            var day = new DateTime(2024, 6, 10, 0, 0, 0, DateTimeKind.Utc);
            // Offsets from that midnight: -1h falls on the previous day, 8h and 23h fall inside
            // the day, and 25h falls on the next day. Only RecordId and ActionTime are set, since
            // nothing else is filtered.
            foreach (var (recordId, time) in new[] { ("before", day.AddHours(-1)), ("morning", day.AddHours(8)), ("night", day.AddHours(23)), ("next", day.AddHours(25)) })
                await _service.AuditLogRepository.InsertOneAsync(new AuditRecord { RecordId = recordId, ActionTime = time });

            // Alone, actionTime at 12:00 stands for its whole UTC day, from 00:00 up to the next
            // midnight. Morning and night qualify; before and next do not. Paging is left unset,
            // so the expected two results rely on the DTO's default paging admitting them.
            var thatDay = await _service.GetAuditLogsBySpecificFilterAsync(new SpecificAuditLogFilterDto { actionTime = day.AddHours(12) });
            // With an endDate, actionTime becomes the exact start, giving 12:00 through 06:00 of
            // the next day (30h). Morning at 08:00 now falls before the start and is dropped,
            // while next at 25h joins night at 23h.
            var range = await _service.GetAuditLogsBySpecificFilterAsync(new SpecificAuditLogFilterDto { actionTime = day.AddHours(12), endDate = day.AddHours(30) });

            // EqualTo on sequences also compares order, so both assertions expect newest first:
            // night (23h) before morning (8h), and next (25h) before night.
            Assert.That(thatDay.Records.Select(r => r.RecordId), Is.EqualTo(new[] { "night", "morning" }));
            Assert.That(range.Records.Select(r => r.RecordId), Is.EqualTo(new[] { "next", "night" }));
        }

        #endregion

        #region GetAuditLogsMatchingTextAsync Tests

        /// <summary>
        /// Text search and date filtering are covered separately here and combined in the
        /// FilterbyTextAndDate fixture.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithSearchText_ReturnsMatchingRecords()
        {
            // Each record carries a distinct UserId and IP address, and only the first contains
            // the searched text.
            var records = new List<AuditRecord>
            {
                new AuditRecord { EntityType = "User", RecordId = "123", UserId = "User123", ActionType = "Create", ActionTime = DateTime.UtcNow, UserIpAddress = "192.168.1.1", Reason = "Testing search text" },
                new AuditRecord { EntityType = "Admin", RecordId = "456", UserId = "User456", ActionType = "Delete", ActionTime = DateTime.UtcNow, UserIpAddress = "192.168.1.2", Reason = "Testing search text" }
            };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // The search text is lower case while the stored UserId is User123, so the single
            // expected match relies on the search ignoring case.
            var searchDto = new AuditLogTextOrDateSearchDTO
            {
                pageNumber = 1,
                pageSize = 10,
                searchText = "user123"
            };

            // Records in these text-search tests leave Changes unset. Any mapping of results must
            // therefore tolerate whatever default AuditRecord gives that property.
            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(searchDto);

            // Only the count is checked, not which of the two records matched.
            Assert.That(result.Records.Count(), Is.EqualTo(1));
        }

        /// <summary>
        /// Expects an absent search text to act as no filter rather than to match nothing.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithoutSearchText_ReturnsAllRecords()
        {
            var records = new List<AuditRecord>
            {
                new AuditRecord { EntityType = "User", RecordId = "123", UserId = "User123", ActionType = "Create", ActionTime = DateTime.UtcNow, UserIpAddress = "192.168.1.1", Reason = "Testing function without search text" },
                new AuditRecord { EntityType = "Admin", RecordId = "456", UserId = "User456", ActionType = "Delete", ActionTime = DateTime.UtcNow, UserIpAddress = "192.168.1.2", Reason = "Testing function without search text" }
            };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            var searchDto = new AuditLogTextOrDateSearchDTO
            {
                pageNumber = 1,
                pageSize = 10,
                searchText = ""
            };

            // No dates are set here, and the expected total of two is every record inserted.
            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(searchDto);

            Assert.That(result.Records.Count(), Is.EqualTo(2));
        }

        /// <summary>
        /// The window's start and end equal the two records' ActionTime values exactly, so the
        /// expected count of two requires both bounds to be inclusive.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithDateRange_ReturnsMatchingRecords()
        {
            var now = DateTime.UtcNow;
            var earlier = now.AddDays(-1);

            var records = new List<AuditRecord>
            {
                new AuditRecord { EntityType = "User", RecordId = "123", UserId = "User123", ActionType = "Create", ActionTime = earlier, Reason = "Old record", UserIpAddress = "192.168.1.1" },
                new AuditRecord { EntityType = "Admin", RecordId = "456", UserId = "User456", ActionType = "Delete", ActionTime = now, Reason = "Recent record", UserIpAddress = "192.168.1.2" }
            };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            var searchDto = new AuditLogTextOrDateSearchDTO
            {
                pageNumber = 1,
                pageSize = 10,
                searchText = "",
                startDate = earlier,
                endDate = now
            };

            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(searchDto);

            Assert.That(result.Records.Count(), Is.EqualTo(2), "Should return records within the date range.");
        }

        /// <summary>
        /// Both records fall within the window, so the dates keep both and the text alone narrows
        /// the result to one.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithTextAndDateFilters_ReturnsCorrectlyFilteredRecords()
        {
            var now = DateTime.UtcNow;
            var earlier = now.AddDays(-1);

            var records = new List<AuditRecord>
            {
                new AuditRecord { EntityType = "User", RecordId = "123", UserId = "User123", ActionType = "Create", ActionTime = earlier, Reason = "Sensitive action", UserIpAddress = "192.168.1.1" },
                new AuditRecord { EntityType = "Admin", RecordId = "456", UserId = "User456", ActionType = "Delete", ActionTime = now, Reason = "Other action", UserIpAddress = "192.168.1.2" }
            };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // Sensitive appears only in the first record's Reason, so the expected single match
            // relies on Reason being among the searched fields.
            var searchDto = new AuditLogTextOrDateSearchDTO
            {
                pageNumber = 1,
                pageSize = 10,
                searchText = "Sensitive",
                startDate = earlier,
                endDate = now
            };

            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(searchDto);

            Assert.That(result.Records.Count(), Is.EqualTo(1), "Should return only records matching text and date range.");
        }

        /// <summary>
        /// The single record sits two days back, outside a window from five to three days back, and
        /// none of its fields contains No match. Either condition alone would therefore exclude it.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_NoMatchingCriteria_ReturnsNoRecords()
        {
            var now = DateTime.UtcNow;
            var records = new List<AuditRecord>
            {
                new AuditRecord { EntityType = "User", RecordId = "123", UserId = "User123", ActionType = "Create", ActionTime = now.AddDays(-2), Reason = "Old record", UserIpAddress = "192.168.1.1" }
            };

            foreach (var record in records)
            {
                await _service.AuditLogRepository.InsertOneAsync(record);
            }

            // The window bounds read DateTime.UtcNow afresh rather than using now. The few ticks
            // between the two reads cannot matter for a window a whole day away from the record.
            var searchDto = new AuditLogTextOrDateSearchDTO
            {
                pageNumber = 1,
                pageSize = 10,
                searchText = "No match",
                startDate = DateTime.UtcNow.AddDays(-5),
                endDate = DateTime.UtcNow.AddDays(-3)
            };

            var result = await _service.GetAuditLogsMatchingTextOrDateAsync(searchDto);

            Assert.That(result.Records.Count(), Is.EqualTo(0));
            // Together with the zero count above, this ties the non-empty Message to the case
            // where no record matched.
            Assert.That(result.Message, Is.Not.Empty, "Nothing found gives the message.");
        }

        #endregion
    }
}
