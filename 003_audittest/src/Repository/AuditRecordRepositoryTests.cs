using NUnit.Framework;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Mongo2Go;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using audit_logs;

namespace audit_test.Repository
{
    /// <summary>
    /// Uses IntegrationDb.Database, which is only assigned inside IntegrationDb's one-time setup.
    /// </summary>
    public class AuditRecordRepositoryTests
    {

        [SetUp]
        public  void Setup()
        {


        }

        [Test]
        public async Task InsertRecord_RecordIsInsertedAndCanBeRetrieved()
        {

        }

        /// <summary>
        /// The record list is built but never inserted or compared, so nothing is asserted yet.
        /// </summary>
        [Test]
        public async Task GetAllAuditRecords_ReturnsAllRecords()
        {
            //Arrange
            var records = new List<AuditRecord>
                        {
                           
                            new AuditRecord("UPDATE", "user1", "document1", "collection1", "127.0.0.1", "text data")
                        };

        }

        /// <summary>
        /// Runs after every test; it fetches the AuditRecords collection as untyped BsonDocument
        /// but does not yet clear it.
        /// </summary>
        [TearDown]
        public async Task Cleanup()
        {

            var collection = IntegrationDb.Database.GetCollection<BsonDocument>("AuditRecords");
        }


    }

}
