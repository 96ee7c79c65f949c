using Xunit;
using Moq;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services;
using System.Threading.Tasks;
using System;
using audit.Model;
using System.Collections.Generic;

namespace audit_test.Service
{
    public class AuditServiceTests
    {
        private readonly Mock<IAuditRecordRepository> _mockRepository;
        private readonly AuditService _auditService;
        private readonly AuditRecord _testAuditRecord;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own mock with no setups or
        /// recorded calls from another test.
        /// </summary>
        public AuditServiceTests()
        {
            _mockRepository = new Mock<IAuditRecordRepository>();
            _auditService = new AuditService(_mockRepository.Object);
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

        /// <summary>
        /// The service must reject null before reaching the repository; the mock has no setup for
        /// this case.
        /// </summary>
        [Fact]
        public async Task RecordAuditAsync_NullRecord_ThrowsArgumentNullException()
        {
            // Act & Assert
            await Assert.ThrowsAsync<ArgumentNullException>(() => _auditService.RecordAuditAsync(null));
        }
        #endregion
    }
}
