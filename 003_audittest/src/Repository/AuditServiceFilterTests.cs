using Microsoft.Extensions.Configuration;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using audit_logs;
using NUnit.Framework;



namespace audit_test.Repository
{
    /// <summary>
    /// Lives in the audit_test.Repository namespace, so the SetUpFixture classes there run their
    /// one-time hooks around it.
    /// </summary>
    public class AuditServiceFilterTests
    {
        [SetUp]
        public void Setup()
        {
        
        }

        [Test]
        public async Task GetAuditLogsAsync_FilterByUserId_ReturnsMatchingRecords()
        {

        }




        [Test]
        public async Task GetAuditLogsAsync_FilterByRecordId_ReturnsMatchingRecords()
        {

        }




        [Test]
        public async Task GetAuditLogsAsync_FilterByDateRange_ReturnsMatchingRecords()
        {

        }



        [Test]
        public async Task GetAuditLogsAsync_CombinationOfFilters_ReturnsMatchingRecords()
        {
        
        }


        [Test]
        public async Task GetAuditLogsAsync_FilterByEntityType_ReturnsMatchingRecords()
        {

  
        }






        /// <summary>
        /// Text search and date filtering are covered separately here and combined in the
        /// FilterbyTextAndDate fixture.
        /// </summary>
        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithSearchText_ReturnsMatchingRecords()
        {

        }



         /// <summary>
         /// Expects an absent search text to act as no filter rather than to match nothing.
         /// </summary>
         [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithoutSearchText_ReturnsAllRecords()
        {

        }



        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithDateRange_ReturnsMatchingRecords()
        {

        }


        [Test]
        public async Task GetAuditLogsMatchingTextAsync_WithTextAndDateFilters_ReturnsCorrectlyFilteredRecords()
        {

        }

          /// <summary>
          /// Every test in this fixture has an empty body and passes without touching the database.
          /// </summary>
          [Test]
        public async Task GetAuditLogsMatchingTextAsync_NoMatchingCriteria_ReturnsNoRecords()
        {

        }






    }
}
