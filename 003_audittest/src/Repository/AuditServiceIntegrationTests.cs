using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using audit_logs;
using NUnit.Framework;
namespace audit_test.Repository
{


    /// <summary>
    /// Same namespace as IntegrationDb and IntegrationDbReal, so both one-time setups wrap these
    /// tests.
    /// </summary>
    public class AuditServiceIntegrationTests
    {


        /// <summary>
        /// Order affects only test methods; on a SetUp method it has no effect on when it runs.
        /// </summary>
        [Order(1)]
        [SetUp]
        public void Setup()
        {

        }


        [Test]
        public async Task RecordAuditAsync_CreatesAndRetrievesAuditRecord()
        {

        }

        [Test]
        public async Task GetAllAuditRecords_ReturnsAllRecords()
        {

        }




        [Test]
        public async Task DetectChangesAsync_DetectsAndRecordsChanges()
        {

        }



        [Test]
        public async Task GetAuditLogsAsync_ReturnsPaginatedRecords()
        {

        }






        [Test]
        public async Task CreateAuditLogAsync_CreatesCorrectAuditLog()
        {

        }




        /// <summary>
        /// Null IP and original data should still yield a log; the companion test covers a null
        /// modified value.
        /// </summary>
        [Test]
        public async Task CreateAuditLogAsync_WithNullIpAndDataOriginal_CreatesCorrectAuditLog()
        {

        }


        [Test]
        public async Task CreateAuditLogAsync_WithNullIpAndDataModified_CreatesCorrectAuditLog()
        {

        }


    }
}
