/*
 * Unit tests for AuditService replace its repository with a Moq mock of IAuditRecordRepository, so
 * no database is touched. xUnit builds a new instance for each test, so the mock, service and
 * sample record made in the constructor are never shared between tests. The tests check that
 * RecordAuditAsync hands a record to InsertOneAsync, that null input to RecordAuditAsync and
 * CreateAuditLogAsync throws ArgumentNullException before anything is inserted, and that both deep
 * copy methods return copies detached from their source.
 */
using Xunit;
using Microsoft.Extensions.Caching.Memory;
using Moq;
using Moq.Protected;
using System.Text.Json;
using audit_logs;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services;
using System.Threading.Tasks;
using System;
using audit.Model;
using System.Collections.Generic;
using System.Security.Claims;
using audit_logs.Models;

namespace audit_test.Service
{
    public class AuditServiceTests
    {
        private readonly Mock<IAuditRecordRepository> _mockRepository;
        private readonly AuditService _auditService;
        private readonly AuditRecord _testAuditRecord;

        public AuditServiceTests()
        {
            _mockRepository = new Mock<IAuditRecordRepository>();
            _auditService = new AuditService(_mockRepository.Object);
            // Sample record with one field change and an IP address, used as valid input.
            _testAuditRecord = new AuditRecord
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
                Reason = "Ingreso de paciente",
                UserIpAddress = "127.0.0.1"
            };
        }

        #region RecordAuditAsync Tests
        [Fact]
        public async Task RecordAuditAsync_ValidRecord_InsertsRecord()
        {
            // Arrange
            _mockRepository.Setup(repo => repo.InsertOneAsync(It.IsAny<AuditRecord>()))
                .Returns(Task.CompletedTask);

            // Act
            await _auditService.RecordAuditAsync(_testAuditRecord);

            // Assert
            _mockRepository.Verify(repo => repo.InsertOneAsync(It.IsAny<AuditRecord>()), Times.Once);
        }

        [Fact]
        public async Task RecordAuditAsync_NullRecord_ThrowsArgumentNullException()
        {
            // Act & Assert
            await Assert.ThrowsAsync<ArgumentNullException>(() => _auditService.RecordAuditAsync(null));
        }
        #endregion

        [Fact]
        public async Task CreateAuditLogAsync_NullUserOrData_ThrowsArgumentNullException()
        {
            // Both leading arguments are null while the data object is not.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _auditService.CreateAuditLogAsync(null, null, new { Id = 1 }, "Alta"));
            // The cast picks the overload that takes an AuditLogData.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _auditService.CreateAuditLogAsync((AuditLogData)null));
            // Never covers both calls above, so validation must throw before any insert is
            // attempted.
            _mockRepository.Verify(repo => repo.InsertOneAsync(It.IsAny<AuditRecord>()), Times.Never);
        }

        /// <summary>
        /// Both copies are independent of the source: changing a nested list of the source leaves
        /// them as they were.
        /// </summary>
        [Fact]
        public async Task DeepCopyAsyncAndJsonDeepCopyAsync_GiveIndependentCopies()
        {
            var source = new Supplier { Name = "Acme", Cities = new List<string> { "Lima" } };

            var copy = await _auditService.DeepCopyAsync(source);
            var jsonCopy = await _auditService.JsonDeepCopyAsync(source);

            source.Name = "Changed";
            // Replacing an element of the source's list catches a copy that only copied the list
            // reference.
            source.Cities[0] = "Quito";

            foreach (var result in new[] { copy, jsonCopy })
            {
                Assert.NotSame(source, result);
                Assert.Equal("Acme", result.Name);
                Assert.Equal(new[] { "Lima" }, result.Cities);
            }
        }

        /// <summary>
        /// Plain type with a string and a nested list, so the test can tell a deep copy from a
        /// shallow one.
        /// </summary>
        public class Supplier
        {
            public string Name { get; set; }
            public List<string> Cities { get; set; }
        }
    }
}
