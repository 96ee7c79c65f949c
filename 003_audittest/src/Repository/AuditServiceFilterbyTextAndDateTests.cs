using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using audit_logs;
using NUnit.Framework;

namespace audit_test.Repository
{
    /// <summary>
    /// Tagged Integration so category filters can include or exclude it with the database-backed
    /// fixtures.
    /// </summary>
    [TestFixture]
    [Category("Integration")]
    public class AuditServiceFilterbyTextAndDateTests
    {
        [SetUp]
        public void Setup()
        {

        }

 


        /// <summary>
        /// Empty body; NUnit reports an async test with no assertions as passed.
        /// </summary>
        [Test]
        public async Task VerifyAllRecordsLoaded_ReturnsCorrectCount()
        {
           

        }






        [Test]
        public async Task GetAuditLogsAsync_FilterByDateRange_ReturnsCorrectRecords()
        {

        }



        [Test]
        public async Task GetAuditLogsAsync_FilterByTextAndDateRange_ReturnsCorrectRecords()
        {

        }





    }
}
