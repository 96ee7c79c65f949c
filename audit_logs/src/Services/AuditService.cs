/*
 * Turns a change to an entity into a stored audit entry, and runs paged searches over the stored
 * entries. The ClaimsPrincipal overload gathers the user, client address, entity type and record
 * id into an AuditLogData and passes it to the second overload. That overload fills in any field
 * the caller left unset by reading the JSON text of the data, sets State.Scope from the entity
 * type, and passes a record to RecordAuditAsync, with field differences from JsonComparer. Both
 * search methods turn their DTO into a list of criteria, which GetPageAsync joins with And, counts
 * and pages newest first.
 */
using audit.Model;
using audit_logs.Models;
using audit_logs.Models.DTO;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services.Interfaces;
using audit_logs.Utils;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Security.Claims;
using System.Text.RegularExpressions;

namespace audit_logs.Services;

public partial class AuditService(IDeepCopyService deepCopyService, IHttpContextAccessor httpContextAccessor, ILogger<AuditService> logger, IAuditRecordRepository auditLogRepository) : IAuditService
{
    // Esta propiedad representa el repositorio para acceder a los registros de auditoría. 
    public IAuditRecordRepository AuditLogRepository { get; } = auditLogRepository;

    /// <summary>
    /// Delegates to the injected copy service; null input returns default without calling it.
    /// </summary>
    public async Task<T?> JsonDeepCopyAsync<T>(T source)
    {
        if (source == null)
            return default;

        T? deepCopy = await deepCopyService.DeepCopyAsync(source);
        return deepCopy;
    }
    /// <summary>
    /// Copies by a Newtonsoft round trip through JSON text, done synchronously and returned as a
    /// completed task. The copy holds only what the serializer writes and reads back.
    /// </summary>
    public Task<T?> DeepCopyAsync<T>(T source)
    {
        if (source == null)
            return Task.FromResult<T?>(default);

        string json = JsonConvert.SerializeObject(source);
        var deserializeObject = JsonConvert.DeserializeObject<T>(json);
        return Task.FromResult(deserializeObject);
    }

    // Este método crea un registro de auditoría a partir de los datos de un usuario y los datos originales y modificados. 
    public async Task CreateAuditLogAsync(ClaimsPrincipal user, object? dataOriginal, object? dataModified, string? reason)
    {
        if (user == null)
            throw new ArgumentNullException(nameof(user), "El usuario no puede ser nulo.");

        // Prefers the name-identifier claim and falls back to the identity name; if both are
        // missing, UserId stays null.
        var userId = user.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? user.Identity?.Name;

        // Null when there is no current HTTP context.
        var ipAddress = httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

        // The entity is whichever object is not null: its type name and its Id property.
        var entity = dataOriginal ?? dataModified;

        // RecordId is read by reflection from a public property named Id, and is null when the
        // entity has none. The original is kept as the object itself, while the modified data
        // becomes JSON text, since the overload below reads ModifiedJson as a string.
        AuditLogData auditLogData = new()
        {
            EntityType = entity?.GetType().Name,
            RecordId = entity?.GetType().GetProperty("Id")?.GetValue(entity, null)?.ToString(),
            UserId = userId,
            UserIpAddress = ipAddress,
            OriginalJson = dataOriginal,
            ModifiedJson = Utils.JsonConverter.ConvertObjectToJson(dataModified),
            Reason = reason
        };
        // Values set here take precedence; the overload only derives the fields that are still
        // unset.
        await this.CreateAuditLogAsync(auditLogData);
    }

    // Este método crea un registro de auditoría a partir de datos ya convertidos en un objeto AuditLogData. 
    public async Task CreateAuditLogAsync(AuditLogData auditLogData)
    {
        // Fields left unset in auditLogData are derived from JSON text, where a null reference and
        // the text null both count as absent. An ActionTime at its default becomes UtcNow.
        // ActionType is create when the original is absent, delete when only the modified data is
        // absent, and update otherwise. RecordId comes from the first key's value. For { "_id" :
        // "abc", ... the text after the first colon, up to the first comma, is "abc". Removing
        // quotes and spaces leaves abc, and single-quoted text is unwrapped.
        if (auditLogData == null)
            throw new ArgumentNullException(nameof(auditLogData), "Los datos de auditoría no pueden ser nulos.");

        // The original may be any object; its JSON text is what is read below.
        string? dataOriginal = auditLogData.OriginalJson as string ?? Utils.JsonConverter.ConvertObjectToJson(auditLogData.OriginalJson);

        // What the caller set is kept; the rest is derived from the JSON text.
        // Entity type from the first key of the JSON text: a first key like "X.Supplier" gives
        // "supplier" after dropping the closing quote. Uses the modified data when the original is
        // null.
        string? entityType = auditLogData.EntityType ?? (dataOriginal?.ToLower() is "null" or null
            ? auditLogData.ModifiedJson?.ToLower()?.Split(':').First().Split('.').Last()[..^1]
            : dataOriginal.ToLower().Split(':').First().Split('.').Last()[..^1]);

        // Generar tu auditoría y guardarla en MongoDB
        // Id is left at its default so the driver assigns a new ObjectId on insert.
        AuditRecord auditRecord = new()
        {
            ActionTime = auditLogData.ActionTime == default ? DateTime.UtcNow : auditLogData.ActionTime,
            EntityType = entityType,
            ActionType = auditLogData.ActionType ?? (dataOriginal?.ToLower() is "null" or null ? "create" : auditLogData.ModifiedJson?.ToLower() is "null" or null ? "delete" : "update"),
            RecordId = auditLogData.RecordId ?? (dataOriginal?.ToLower() is "null" || dataOriginal == null
                ? Regex.Replace(auditLogData.ModifiedJson?.Split(':')[1].Split(',').First().Replace("\"", "").Replace(" ", ""), @"'([^']*)'", "$1")
                : Regex.Replace(dataOriginal?.Split(':')[1].Split(',').First().Replace("\"", "").Replace(" ", ""), @"'([^']*)'", "$1"))

        };

        if (auditRecord.RecordId is null)
        {

            auditRecord.RecordId = dataOriginal?.ToLower() is "null"
            ? auditLogData.ModifiedJson?.Split(':').LastOrDefault()?.Split(',').First().Replace("}", "").Replace("\"", "").Replace(" ", "")
            : dataOriginal?.Split(':').LastOrDefault()?.Split(',').First().Replace("}", "").Replace("\"", "").Replace(" ", "");
        }
     

        // Cleared on every call so that a create, or an entity type not listed below, leaves it
        // null instead of keeping a value from an earlier call.
        State.Scope = null;
        // The test is case-sensitive, so only the exact text create skips the mapping.
        if (auditRecord.ActionType != "create")
        {
            // Lowercased entity types map to scope names. Singular and plural forms share one
            // scope, and some names differ from the type, such as sexo to Gender and charge to
            // Charges.
            switch (entityType?.ToLower())
            {

                case "department":

                    State.Scope = "Department";

                    break;

                case "city":

                    State.Scope = "City";

                    break;
                case "user":

                    State.Scope = "User";

                    break;
                case "operation":

                    State.Scope = "Operation";

                    break;
                case "oaid":

                    State.Scope = "OAID";

                    break;

                case "ciiu":

                    State.Scope = "CIIU";

                    break;
                case "bank":

                    State.Scope = "Bank";

                    break;
                case "nationality":

                    State.Scope = "Nationality";

                    break;
                case "charge":

                    State.Scope = "Charges";

                    break;
                case "sexo":

                    State.Scope = "Gender";

                    break;
                case "supplier":

                    State.Scope = "Supplier";

                    break;
                case "company":

                    State.Scope = "Company";

                    break;
                case "banksuppliers":
                case "banksupplier":

                    State.Scope = "BankSupplier";

                    break;
                case "temporary":

                    State.Scope = "Temporary";

                    break;
                case "service":

                    State.Scope = "Service";

                    break;
                case "beneficiary":

                    State.Scope = "Beneficiary";

                    break;
                case "contributionpercentages":
                case "contributionpercentage":

                    State.Scope = "ContributionPercentage";

                    break;
                case "fixedterm":

                    State.Scope = "FixedTerm";

                    break;
                case "sena":

                    State.Scope = "SENA";

                    break;
                case "hirings":
                case "hiring":

                    State.Scope = "Hiring";

                    break;
                case "cia":

                    State.Scope = "CIA";

                    break;

            }
        }


        // A new record is built rather than passing auditRecord on, with Id left at its default.
        // Changes compares the original as given against the modified JSON text.
        await RecordAuditAsync(new AuditRecord
        {
            ActionTime = auditRecord.ActionTime,
            ActionType = auditRecord.ActionType,
            EntityType = auditRecord.EntityType,
            RecordId = auditRecord.RecordId,
            UserId = auditLogData.UserId,
            UserIpAddress = auditLogData.UserIpAddress,
            Changes = new JsonComparer().GetDifferences(auditLogData.OriginalJson, auditLogData.ModifiedJson),
            Reason = auditLogData.Reason,

        });
    }

    /// <summary>
    /// Null or empty strings add no criterion, so a DTO with no fields and no dates returns a page
    /// of all entries.
    /// </summary>
    public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsBySpecificFilterAsync(SpecificAuditLogFilterDto filterDto)
    {
        // Each criterion the caller sets is an equality; all of them must hold.
        List<FilterDefinition<AuditRecord>> criteria = [];
        if (!string.IsNullOrEmpty(filterDto.userId))
            criteria.Add(Builders<AuditRecord>.Filter.Eq(u => u.UserId, filterDto.userId));
        if (!string.IsNullOrEmpty(filterDto.recordId))
            criteria.Add(Builders<AuditRecord>.Filter.Eq(u => u.RecordId, filterDto.recordId));
        if (!string.IsNullOrEmpty(filterDto.entityType))
            criteria.Add(Builders<AuditRecord>.Filter.Eq(u => u.EntityType, filterDto.entityType));
        criteria.AddRange(DateCriteria(filterDto.actionTime, filterDto.startDate, filterDto.endDate));

        return await GetPageAsync(criteria, filterDto.pageNumber, filterDto.pageSize);
    }

    /// <summary>
    /// Text is matched as a case-insensitive substring of RecordId, EntityType, UserId or Reason.
    /// That single alternative is then joined with any date criteria.
    /// </summary>
    public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsMatchingTextOrDateAsync(AuditLogTextOrDateSearchDTO filtertTextOrDateDto)
    {
        List<FilterDefinition<AuditRecord>> criteria = [];
        // case is contains text
        var searchText = Regex.Escape($"{filtertTextOrDateDto.searchText}");
        // Regex.Escape above makes characters such as dot or star match themselves, so a search
        // for a.b finds only that literal text.
        FilterDefinition<AuditRecord> mongoFilter = Builders<AuditRecord>.Filter.Regex(u => u.RecordId, new BsonRegularExpression($".*{searchText}.*", "i"))
         | Builders<AuditRecord>.Filter.Regex(u => u.EntityType, new BsonRegularExpression($".*{searchText}.*", "i"));
        // or on user id or reason.
        mongoFilter |= Builders<AuditRecord>.Filter.Regex(u => u.UserId, new BsonRegularExpression($".*{searchText}.*", "i"))
         | Builders<AuditRecord>.Filter.Regex(u => u.Reason, new BsonRegularExpression($".*{searchText}.*", "i"));
        // A null or empty searchText escapes to empty and adds no text criterion. Whitespace
        // escapes to non-empty text and still filters: a single space matches only entries
        // containing a space.
        if (searchText != "")
            criteria.Add(mongoFilter);
        criteria.AddRange(DateCriteria(filtertTextOrDateDto.actionTime, filtertTextOrDateDto.startDate, filtertTextOrDateDto.endDate));

        return await GetPageAsync(criteria, filtertTextOrDateDto.pageNumber, filtertTextOrDateDto.pageSize);
    }

    /// <summary>
    /// startDate: from it on; endDate: up to it; actionTime with endDate starts the range there,
    /// alone it is that whole day.
    /// </summary>
    private static IEnumerable<FilterDefinition<AuditRecord>> DateCriteria(DateTime? actionTime, DateTime? startDate, DateTime? endDate)
    {
        // GetPageAsync ANDs every criterion returned here, so startDate and endDate still apply
        // alongside actionTime.
        if (startDate is not null)
            yield return Builders<AuditRecord>.Filter.Gte(u => u.ActionTime, startDate.Value);
        if (endDate is not null)
            yield return Builders<AuditRecord>.Filter.Lte(u => u.ActionTime, endDate.Value);
        if (actionTime is null)
            yield break;
        // With an endDate, actionTime is only a lower bound; if startDate is also given, the later
        // of the two bounds governs.
        if (endDate is not null)
        {
            yield return Builders<AuditRecord>.Filter.Gte(u => u.ActionTime, actionTime.Value);
            yield break;
        }
        // Without endDate the window is the calendar day of actionTime: 14:30 on some day gives
        // from that day's midnight up to, but not including, the next midnight. Date keeps the
        // DateTimeKind, so no time zone conversion happens.
        yield return Builders<AuditRecord>.Filter.Gte(u => u.ActionTime, actionTime.Value.Date);
        yield return Builders<AuditRecord>.Filter.Lt(u => u.ActionTime, actionTime.Value.Date.AddDays(1));
    }

    /// <summary>
    /// One page of the entries that meet every criterion, newest first; no criterion is every
    /// entry.
    /// </summary>
    private async Task<PaginatedLogsResultDto<AuditRecordDto>> GetPageAsync(List<FilterDefinition<AuditRecord>> criteria, int pageNumber, int pageSize)
    {
        FilterDefinition<AuditRecord> mongoFilter;
        mongoFilter = criteria.Count == 0
            ? Builders<AuditRecord>.Filter.Empty
            : Builders<AuditRecord>.Filter.And(criteria);

        try
        {
            // Counted with the same filter as the page, so that TotalPages matches the pages
            // GetPaginatedAsync returns.
            var totalRecords = await AuditLogRepository.Collection
            .Find(mongoFilter)
            .CountDocumentsAsync();


            var matchingRecords = await AuditLogRepository.GetPaginatedAsync(
                pageNumber,
                pageSize,
                mongoFilter,
                Builders<AuditRecord>.Sort.Descending((x) => x.ActionTime));

            // An empty page, whether from no matches or a page number past the end, returns only
            // the message with no counts.
            if (!matchingRecords.Any()) return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" };

            return new PaginatedLogsResultDto<AuditRecordDto>(matchingRecords.Select(r => r.ToDto()))

            {
                // TotalPages rounds up: 45 entries at pageSize 20 give (45 + 19) / 20 = 3. If a
                // page came back with pageSize 0, this division throws, and the catch turns that
                // into the message-only result.
                PageSize = pageSize,
                TotalRecords = totalRecords,
                CurrentPage = pageNumber,
                TotalPages = (int)((totalRecords + pageSize - 1) / pageSize)
            };
        }
        catch (Exception e)
        {
            // A failure in counting or paging is logged twice: once as text with local time, and
            // once with the exception. It then ends in the same message-only result as an empty
            // page, so callers cannot tell the two apart.
            logger.LogError("[{Timestamp}] {Message}", DateTime.Now, e.Message);
            logger.LogError(e, e.Message);
        }

        return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" }; ;
    }
}
