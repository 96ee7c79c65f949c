using Xunit;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Moq;
using Moq.Protected;
using System.Text.Json;
using audit_logs;

namespace audit_test.Service
{
    /// <summary>
    /// xUnit fixture, so NUnit SetUpFixture hooks in this assembly do not run for these facts.
    /// </summary>
    public class AuditServiceTests
    {
        [Fact]
        public async Task RecordAuditAsync_ValidRecord_InsertsRecord()
        {

        }

        /// <summary>
        /// Body is empty, so this test passes without checking any exception.
        /// </summary>
        [Fact]
        public async Task RecordAuditAsync_NullRecord_ThrowsArgumentNullException()
        {

        }


    }
}
