/*
 * A small web app keeps suppliers in memory and writes an audit entry through IAuditService with
 * the before and after snapshots for each create, update and delete. A create passes null as the
 * before snapshot and a delete passes null as the after snapshot. Two GET endpoints pass their
 * query parameters to the service's filter and search reads.
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using audit_logs.Extensions;
using audit_logs.Models.DTO;
using audit_logs.Services.Interfaces;
using audit_logs.Utils;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseMongo();
builder.Services.AddAuditServices(builder.Configuration);
var app = builder.Build();

// Stand-in for the back end's sign-in: the caller's name comes from the X-User header.
app.Use((context, next) => { context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, context.Request.Headers["X-User"].ToString())], "X-User")); return next(context); });

// The back end's own records, kept in memory.
var suppliers = new ConcurrentDictionary<int, Supplier>();
var lastId = 0;

app.MapPost("/suppliers", async (SupplierInput input, string? reason, HttpContext http, IAuditService audit) =>
{
    // Interlocked.Increment gives each concurrent request its own id, so the first supplier gets
    // id 1.
    var supplier = new Supplier { Id = Interlocked.Increment(ref lastId), Name = input.Name, City = input.City };
    suppliers[supplier.Id] = supplier;
    // Because reason is a nullable simple type not in the route, it binds from the optional query
    // string.
    await audit.CreateAuditLogAsync(http.User, null, supplier, reason);
    return Results.Created($"/suppliers/{supplier.Id}", supplier);
});

app.MapPut("/suppliers/{id:int}", async (int id, SupplierInput input, string? reason, HttpContext http, IAuditService audit) =>
{
    if (!suppliers.TryGetValue(id, out var supplier)) return Results.NotFound();
    // The copy has to be taken before the fields change. The stored supplier is the same object
    // that gets edited, so without the copy both snapshots would show the new values.
    var before = await audit.DeepCopyAsync(supplier);
    supplier.Name = input.Name;
    supplier.City = input.City;
    await audit.CreateAuditLogAsync(http.User, before, supplier, reason);
    return Results.Ok(supplier);
});

app.MapDelete("/suppliers/{id:int}", async (int id, string? reason, HttpContext http, IAuditService audit) =>
{
    // The removed object itself is the before snapshot, since nothing else refers to it
    // afterwards.
    if (!suppliers.TryRemove(id, out var supplier)) return Results.NotFound();
    await audit.CreateAuditLogAsync(http.User, supplier, null, reason);
    return Results.NoContent();
});

app.MapGet("/audit", ([AsParameters] SpecificAuditLogFilterDto filter, IAuditService audit) =>
    audit.GetAuditLogsBySpecificFilterAsync(filter));

app.MapGet("/audit/search", ([AsParameters] AuditLogTextOrDateSearchDTO search, IAuditService audit) =>
    audit.GetAuditLogsMatchingTextOrDateAsync(search));

app.Run();

class Supplier
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string City { get; set; } = "";
}

record SupplierInput(string Name, string City);
