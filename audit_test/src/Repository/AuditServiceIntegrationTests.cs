using audit.Model;
using audit_logs.Models;
using NUnit.Framework;
using System.Security.Claims;
using audit_logs.Services;
using audit_logs.Models.DTO;
using MongoDB.Bson;
using audit_logs.Extensions;
using audit_logs.Repositories;
using audit_logs.Services.Interfaces;
using audit_logs.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using System.Net;

namespace audit_test.Repository;

/// <summary>
/// Integration tests that run AuditService against the Mongo2Go instance started once by
/// IntegrationDb, so every test talks to a real database rather than a mock.
/// Same namespace as IntegrationDb and IntegrationDbReal, so both one-time setups wrap these
/// tests.
/// </summary>
public class AuditServiceIntegrationTests
{
    private AuditService _service;
    private AuditRecordRepository _repository;

    /// <summary>
    /// Order affects only test methods; on a SetUp method it has no effect on when it runs.
    /// </summary>
    [SetUp]
    [Order(1)]
    public void Setup()
    {
        _repository = new AuditRecordRepository(IntegrationDb.Database);
        // Dropping the collection before each test is what lets the count assertions expect exact
        // totals; without it, records left by earlier tests would inflate every count.
        IntegrationDb.Database.DropCollectionAsync(_repository.GetCollectionName()).Wait();
        // A new service per test keeps no state between tests; it shares only the static database
        // handle.
        _service = new AuditService(_repository);
    }

    [Test]
    public async Task RecordAuditAsync_CreatesAndRetrievesAuditRecord()
    {
        // Arrange
        var changes = new List<AuditRecord.Change>()
        {
            new AuditRecord.Change
            {
                Field = "Username",
                OldValue = "oldUser",
                NewValue = "newUser",
                ValueType = "String"
            }
        };

        // Inserting an AuditRecord directly tests storage and retrieval alone, with no change
        // detection involved.
        var auditLogData = new AuditRecord
        {
            EntityType = "User",
            RecordId = "1",
            UserId = "123",
            ActionType = "Update",
            ActionTime = DateTime.UtcNow,
            Reason = "Testing change detection",
            UserIpAddress = "127.0.0.1",
            Changes = changes
        };

        // Act
        await _service.RecordAuditAsync(auditLogData);
        // Reading goes through the repository rather than the service, so the assertions check
        // what was actually persisted.
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        // Assert

        Assert.AreEqual(1, allRecords.Count, "There should be exactly three audit record in the database.");

        // With exactly one record in a freshly dropped collection, index 0 is unambiguous.
        var storedRecord = allRecords[0];
        Assert.AreEqual(auditLogData.EntityType, storedRecord.EntityType);
        Assert.AreEqual(auditLogData.RecordId, storedRecord.RecordId);
        Assert.AreEqual(auditLogData.UserId, storedRecord.UserId);
        Assert.AreEqual(auditLogData.ActionType, storedRecord.ActionType);
        Assert.AreEqual(auditLogData.Reason, storedRecord.Reason);

    }

    [Test]
    public async Task GetAllAuditRecords_ReturnsAllRecords()
    {
        // Arrange: Create two audit records
        var records = new List<AuditRecord>
        {
        new AuditRecord {
            EntityType = "User",
            RecordId = "1",
            UserId = "123",
            ActionType = "Create",
            ActionTime = DateTime.UtcNow,
            Reason = "Test Reason 1"},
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

        // Records are inserted one at a time through the repository, so this test does not depend
        // on any batching in the service.
        foreach (var rec in records)
        {
            await _service.AuditLogRepository.InsertOneAsync(rec);
        }

        // Act: Retrieve all records
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        // Assert: Verify that the records exist in the database
        Assert.AreEqual(2, allRecords.Count, "All records should be retrieved.");
        // Exists is used instead of indexing because the test does not assume the order in which
        // records are returned.
        Assert.IsTrue(allRecords.Exists(r => r.RecordId == "1" && r.EntityType == "User"));
        Assert.IsTrue(allRecords.Exists(r => r.RecordId == "2" && r.EntityType == "Admin"));
    }

    /// <summary>
    /// The ClaimsPrincipal built here is never passed to the service; this overload takes
    /// everything it needs from AuditLogData.
    /// It keeps what the caller set and compares the two snapshots field by field, nested fields as
    /// dotted paths.
    /// </summary>
    [Test]
    public async Task DetectChangesAsync_DetectsAndRecordsChanges()
    {
        // Arrange: Create ClaimsPrincipal for authenticated user
        var user = new ClaimsPrincipal(new ClaimsIdentity(new Claim[]
        {
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "testUser"),
            new Claim("IpAddress", "127.0.0.1")
        }));

        // Create sample audit log data
        var auditLogData = new AuditLogData
        {
            OriginalJson = "{\"nhc\":\"C469\",\"person\":{\"admTime\":\"2024-11-26T12:03:36.276Z\",\"birthDate\":\"2024-11-02\",\"firstName\":\"Test Name\",\"secondName\":\"Sample\",\"gender\":\"Male\",\"allergies\":\"\",\"ids\":{\"MR\":\"C469\"},\"historicalIds\":{}},\"unitId\":\"662760a96bdc7150b49fe29d\",\"admissionDate\":\"2024-11-26T12:03:36.276Z\",\"allergies\":\"\",\"diagnosis\":{\"optionType\":null,\"name\":\"Absceso amebiano del cerebro\",\"iconDefault\":null,\"iconLight\":null,\"iconDark\":null,\"color\":null,\"bgColor\":null,\"description\":\"A06.6\",\"initDate\":null,\"endDate\":null},\"origin\":{\"optionType\":null,\"name\":\"3A ucip\",\"iconDefault\":null,\"iconLight\":null,\"iconDark\":null,\"color\":null,\"bgColor\":null,\"description\":null,\"initDate\":null,\"endDate\":null},\"pointOfCareId\":null,\"languageBarrier\":\"\",\"originAux\":\"\",\"diagnosisAux\":\"Absceso amebiano del cerebro\"}",
            ModifiedJson = null,
            EntityType = "User",
            RecordId = "1",
            UserId = "123",
            ActionType = "Update",
            ActionTime = DateTime.UtcNow,
            Reason = "Testing change detection",
            UserIpAddress = "127.0.0.1"
        };

        // A few values changed, two of them nested.
        var modifiedJson = JObject.Parse((string)auditLogData.OriginalJson);
        modifiedJson["nhc"] = "C470";
        modifiedJson["person"]["firstName"] = "Other Name";
        modifiedJson["diagnosis"]["description"] = "A06.7";
        // A value that becomes an array or an object is stored as its cleaned JSON.
        modifiedJson["unitId"] = new JArray("662760a96bdc7150b49fe29d", null);
        modifiedJson["diagnosisAux"] = new JObject { ["name"] = "Absceso amebiano del cerebro" };
        auditLogData.ModifiedJson = modifiedJson.ToString();

        // Act: Call CreateAuditLogAsync
        await _service.CreateAuditLogAsync(auditLogData);

        // Assert: Verify audit log record in the database
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        // Verify that one audit log was created
        Assert.AreEqual(1, allRecords.Count, "Debe haber exactamente un registro de auditoría en la base de datos.");

        // Only the five changed values count; the nested ones are named by their dotted paths.
        var storedRecord = allRecords[0];

        // Validate basic fields
        Assert.AreEqual(auditLogData.EntityType, storedRecord.EntityType);
        Assert.AreEqual(auditLogData.RecordId, storedRecord.RecordId);
        Assert.AreEqual(auditLogData.UserId, storedRecord.UserId);
        Assert.AreEqual(auditLogData.ActionType, storedRecord.ActionType);
        Assert.AreEqual(auditLogData.Reason, storedRecord.Reason);

        // Verify changes
        Assert.That(storedRecord.Changes.Count, Is.EqualTo(5), "Debería detectar cinco cambios.");
        Assert.That(storedRecord.Changes.Select(c => $"{c.Field}:{c.OldValue.AsString}>{c.NewValue.AsString}"), Is.EquivalentTo(new[]
        {
            "nhc:C469>C470", "person.firstName:Test Name>Other Name", "diagnosis.description:A06.6>A06.7",
            "unitId:662760a96bdc7150b49fe29d>[\"662760a96bdc7150b49fe29d\"]",
            "diagnosisAux:Absceso amebiano del cerebro>{ \"name\" : \"Absceso amebiano del cerebro\" }"
        }));

    }

    [Test]
    public async Task GetAuditLogsAsync_ReturnsPaginatedRecords()
    {
        // Arrange: Create enough audit records to span multiple pages. For example, 20 records.
        var records = new List<AuditRecord>();
        // Twenty records with a page size of five give 20 / 5 = 4 full pages, which is the
        // TotalPages value asserted below.
        // Each is a minute older than the one before, so newest first is insertion order here.
        var start = DateTime.UtcNow;
        for (int i = 1; i <= 20; i++)
        {
            // Each record carries one change whose values depend on i, so a returned record can be
            // traced back to its insertion index.
            records.Add(new AuditRecord
            {
                EntityType = "TestEntity",
                RecordId = i.ToString(),
                UserId = $"User{i}",
                ActionType = "Create",
                ActionTime = start.AddMinutes(-i),
                Reason = $"Test Reason {i}",
                Changes = new List<AuditRecord.Change>
                {
                    new AuditRecord.Change
                    {
                        Field = $"Field{i}",
                        OldValue = $"OldValue{i}",
                        NewValue = $"NewValue{i}",
                        ValueType = "String"
                    }
                }
            });
        }
        foreach (var record in records)
        {
            await _service.AuditLogRepository.InsertOneAsync(record);
        }

        // These locals must match the values placed in the DTO, because the assertions compare
        // against the locals rather than the DTO.
        int pageNumber = 1;
        int pageSize = 5;
        var auditLogParametersDto = new SpecificAuditLogFilterDto
        {
            pageNumber = 1,
            pageSize = 5
        };
        // The filter sets only paging fields, so every stored record matches and TotalRecords
        // should equal the number inserted.
        PaginatedLogsResultDto<AuditRecordDto> paginatedResult = await _service.GetAuditLogsBySpecificFilterAsync(auditLogParametersDto);

        // Assert

        Assert.AreEqual(pageSize, paginatedResult.Records.Count(), "The number of records should match the page size.");
        Assert.AreEqual(20, paginatedResult.TotalRecords, "The total number of records should match the inserted records.");
        // Assuming there are 20 records total and 5 per page, there should be 4 pages.
        Assert.AreEqual(4, paginatedResult.TotalPages, "The total pages should be calculated correctly.");
        Assert.AreEqual(pageNumber, paginatedResult.CurrentPage, "The current page should be correct.");


        // As an additional check, verify one record's content in the returned page.
        var firstRecord = paginatedResult.Records.First();
        Assert.AreEqual("TestEntity", firstRecord.EntityType);
        // Newest first: the first record inserted is the newest.
        Assert.AreEqual("1", firstRecord.RecordId);
        Assert.AreEqual("User1", firstRecord.UserId);
        Assert.AreEqual("Create", firstRecord.ActionType);
        Assert.IsNotNull(firstRecord.Changes);
        Assert.AreEqual(1, firstRecord.Changes.Count, "There should be exactly one change in the first record.");

        // Checking the nested change shows that the entity-to-DTO mapping copies the change list
        // and not just the top-level fields.
        ChangeDto firstChange = firstRecord.Changes.First();
        Assert.AreEqual("Field1", firstChange.Field);
        Assert.AreEqual("OldValue1", firstChange.OldValue);
        Assert.AreEqual("NewValue1", firstChange.NewValue);
        Assert.AreEqual("String", firstChange.ValueType);
    }


    /// <summary>
    /// This overload takes the user identity from the ClaimsPrincipal, the IP address from the
    /// request, and works out the action type itself from which of the two objects is null.
    /// </summary>
    [Test]
    public async Task CreateAuditLogAsync_CreatesCorrectAuditLog()
    {
        // Arrange
        var user = new ClaimsPrincipal(new ClaimsIdentity(new Claim[]
        {
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "testUser"),
            new Claim("IpAddress", "127.0.0.1")
        }));

        // The stored EntityType is the type's name, and the shared Id makes the record id line up
        // with dataOriginal.Id.
        var dataOriginal = new { Id = ObjectId.GenerateNewId(), Name = "OldName", Email = "old@example.com" };
        var dataModified = new { Id = dataOriginal.Id, Name = "NewName", Email = "new@example.com" };

        string reason = "Updating user details";
        var requestAccessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
        requestAccessor.HttpContext.Connection.RemoteIpAddress = IPAddress.Loopback;
        _service = new AuditService(new DeepCopyService(), requestAccessor, NullLogger<AuditService>.Instance, _repository);

        // Act
        await _service.CreateAuditLogAsync(user, dataOriginal, dataModified, reason);

        // Assert
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        Assert.AreEqual(1, allRecords.Count, "There should be exactly one audit log entry.");

        var storedRecord = allRecords[0];
        // The service writes the lowercase action names "update", "create" and "delete", unlike
        // the capitalised values the tests insert directly.
        Assert.AreEqual(dataOriginal.GetType().Name, storedRecord.EntityType);
        Assert.AreEqual(dataOriginal.Id.ToString(), storedRecord.RecordId);
        Assert.AreEqual("testUser", storedRecord.UserId);
        Assert.AreEqual("update", storedRecord.ActionType);
        Assert.AreEqual(reason, storedRecord.Reason);
        Assert.AreEqual("127.0.0.1", storedRecord.UserIpAddress);

        // Verify the changes recorded
        Assert.AreEqual(2, storedRecord.Changes.Count, "There should be exactly two detected changes.");

        // Changes are looked up by field name, so their order within the list does not matter.
        var nameChange = storedRecord.Changes.Find(c => c.Field == "Name");
        Assert.NotNull(nameChange, "There should be a change in the 'Name' field.");
        // The stored values are BsonValues, so AsString is needed to compare them as strings, and
        // it throws if the stored value is not a BSON string.
        Assert.AreEqual("OldName", nameChange.OldValue.AsString);
        Assert.AreEqual("NewName", nameChange.NewValue.AsString);
        // The comparer sets no value type.
        Assert.IsNull(nameChange.ValueType);

        var emailChange = storedRecord.Changes.Find(c => c.Field == "Email");
        Assert.NotNull(emailChange, "There should be a change in the 'Email' field.");
        Assert.AreEqual("old@example.com", emailChange.OldValue.AsString);
        Assert.AreEqual("new@example.com", emailChange.NewValue.AsString);
        Assert.IsNull(emailChange.ValueType);
    }

    /// <summary>
    /// Outside a request there is no IP address to record.
    /// Null IP and original data should still yield a log; the companion test covers a null
    /// modified value.
    /// </summary>
    [Test]
    public async Task CreateAuditLogAsync_WithNullIpAndDataOriginal_CreatesCorrectAuditLog()
    {
        // Arrange
        var user = new ClaimsPrincipal(new ClaimsIdentity(new Claim[]
        {
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "testUser")
            // No IP claim to test null IP handling
        }));

        // A null original marks a creation, which records no field changes.
        object dataOriginal = null; // No original data; simulates creation

        var dataModified = new { Id = ObjectId.GenerateNewId(), Name = "NewName", Email = "new@example.com" };

        string reason = "Creating new user";

        // Act
        await _service.CreateAuditLogAsync(user, dataOriginal, dataModified, reason);

        // Assert
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        Assert.AreEqual(1, allRecords.Count, "There should be exactly one audit log entry.");

        var storedRecord = allRecords[0];
        Assert.AreEqual(dataModified.GetType().Name, storedRecord.EntityType);
        Assert.AreEqual(dataModified.Id.ToString(), storedRecord.RecordId);
        Assert.AreEqual("testUser", storedRecord.UserId);
        Assert.AreEqual("create", storedRecord.ActionType);
        Assert.AreEqual(reason, storedRecord.Reason);
        Assert.IsNull(storedRecord.UserIpAddress);

        // Verify the changes recorded
        Assert.IsEmpty(storedRecord.Changes, "A creation records no field changes.");
    }

    [Test]
    public async Task CreateAuditLogAsync_WithNullIpAndDataModified_CreatesCorrectAuditLog()
    {
        // Arrange
        var user = new ClaimsPrincipal(new ClaimsIdentity(new Claim[]
        {
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "testUser")
            // No IP claim to test null IP handling
        }));

        // A null modified object marks a deletion; the record id then has to come from
        // dataOriginal.
        // A deletion records no field changes.
        object dataModified = null; // No modified data; simulates deletion

        var dataOriginal = new { Id = ObjectId.GenerateNewId(), Name = "OldName", Email = "old@example.com" };

        string reason = "Deleting user";

        // Act
        await _service.CreateAuditLogAsync(user, dataOriginal, dataModified, reason);

        // Assert
        var allRecords = await _service.AuditLogRepository.GetAllAuditRecordsAsync();

        Assert.AreEqual(1, allRecords.Count, "There should be exactly one audit log entry.");

        var storedRecord = allRecords[0];
        Assert.AreEqual(dataOriginal.GetType().Name, storedRecord.EntityType);
        Assert.AreEqual(dataOriginal.Id.ToString(), storedRecord.RecordId);
        Assert.AreEqual("testUser", storedRecord.UserId);
        Assert.AreEqual("delete", storedRecord.ActionType);
        Assert.AreEqual(reason, storedRecord.Reason);

        // Verify the changes recorded
        Assert.IsEmpty(storedRecord.Changes, "A deletion records no field changes.");
    }

    /// <summary>
    /// A host wires the library in as a back end does: UseMongo and AddAuditServices with a
    /// "MongoDbAudit" section; the entry lands in that database, the user id from NameIdentifier.
    /// </summary>
    [Test]
    public async Task AddAuditServices_WithUseMongo_ResolvesServiceWritingToConfiguredDatabase()
    {
        using var host = new HostBuilder()
            .ConfigureAppConfiguration(configuration => configuration.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["MongoDbAudit:ConnectionString"] = IntegrationDb.Runner.ConnectionString,
                ["MongoDbAudit:DatabaseName"] = "HostedAuditDb"
            }))
            .UseMongo()
            .ConfigureServices((context, services) => services.AddAuditServices(context.Configuration))
            .Build();
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IAuditService>();
        var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "id-7"), new Claim(ClaimTypes.Name, "testUser") }));

        await service.CreateAuditLogAsync(user, null, new { Id = 7, Name = "New" }, "Alta");

        var stored = await new AuditRecordRepository(IntegrationDb.Client.GetDatabase("HostedAuditDb")).GetAllAuditRecordsAsync();
        Assert.AreEqual(1, stored.Count);
        Assert.AreEqual(("7", "id-7", "create", "Alta"), (stored[0].RecordId, stored[0].UserId, stored[0].ActionType, stored[0].Reason));
    }
}
