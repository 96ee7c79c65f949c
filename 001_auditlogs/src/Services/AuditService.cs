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

public partial class AuditService(IDeepCopyService deepCopyService, IJwtService jwtService, IHttpContextAccessor httpContextAccessor, IAppLogger<AuditService> logger, IAuditRecordRepository auditLogRepository) : IAuditService
{
    public IAuditRecordRepository AuditLogRepository { get; } = auditLogRepository;
    // Método que guarda el log de auditoría
    public async Task RecordAuditAsync(AuditRecord auditRecord)
    {
        await AuditLogRepository.InsertOneAsync(auditRecord);
    }

    /// <summary>
    /// Delegates to IDeepCopyService; null input returns default without calling it.
    /// </summary>
    public async Task<T?> JsonDeepCopyAsync<T>(T source)
    {
        if (source == null)
            return default;

        T? deepCopy = await deepCopyService.DeepCopyAsync(source);
        return deepCopy;
    }
    public Task<T?> DeepCopyAsync<T>(T source)
    {
        if (source == null)
            return Task.FromResult<T?>(default);

        // Copies through Newtonsoft JSON, so only serializable members survive.
        object jsonObject = JsonConvert.SerializeObject(source);
        var deserializeObject = JsonConvert.DeserializeObject<T>(jsonObject.ToString());
        return Task.FromResult(deserializeObject);
    }

    public async Task CreateAuditLogAsync(ClaimsPrincipal user, object? dataOriginal, object? dataModified, string? reason)
    {
        // Prefers the NameIdentifier claim, then the identity name; both missing leaves UserId
        // null.
        var userId = user.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? user.Identity?.Name;

        // Null outside an HTTP request.
        var ipAddress = httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

        AuditLogData auditLogData = new()
        {
            UserId = userId,
            UserIpAddress = ipAddress,
            DataOriginal = Utils.JsonConverter.ConvertObjectToJson(dataOriginal),
            DataModified = Utils.JsonConverter.ConvertObjectToJson(dataModified),
            Reason = reason
        };
        await this.CreateAuditLogAsync(auditLogData);
    }

    public async Task CreateAuditLogAsync(AuditLogData auditLogData)
    {
        // Entity type from the first key of the JSON text: a first key like "X.Supplier" gives
        // "supplier" after dropping the closing quote. Uses the modified data when the original is
        // null.
        string? entityType = auditLogData.DataOriginal?.ToLower() is "null" or null
            ? auditLogData.DataModified?.ToLower()?.Split(':').First().Split('.').Last()[..^1]
            : auditLogData.DataOriginal.ToLower().Split(':').First().Split('.').Last()[..^1];

        // Generar tu auditoría y guardarla en MongoDB
        AuditRecord auditRecord = new()
        {
            ActionTime = DateTime.UtcNow,
            EntityType = entityType,
            ActionType = auditLogData.DataOriginal?.ToLower() is "null" or null ? "create" : auditLogData.DataModified?.ToLower() == "null" ? "delete" : "update",
            RecordId = auditLogData.DataOriginal?.ToLower() is "null" || auditLogData.DataOriginal == null
                ? Regex.Replace(auditLogData.DataModified?.Split(':')[1].Split(',').First().Replace("\"", "").Replace(" ", ""), @"'([^']*)'", "$1")
                : Regex.Replace(auditLogData.DataOriginal?.Split(':')[1].Split(',').First().Replace("\"", "").Replace(" ", ""), @"'([^']*)'", "$1")

        };

        // Fallback takes the last value in the JSON text when the first pass gave null.
        if (auditRecord.RecordId is null)
        {

            auditRecord.RecordId = auditLogData.DataOriginal?.ToLower() is "null"
            ? auditLogData.DataModified?.Split(':').LastOrDefault()?.Split(',').First().Replace("}", "").Replace("\"", "").Replace(" ", "")
            : auditLogData.DataOriginal?.Split(':').LastOrDefault()?.Split(',').First().Replace("}", "").Replace("\"", "").Replace(" ", "");
        }
     

        // Reset before each entry so a scope from an earlier call does not leak; creates leave it
        // null.
        State.Scope = null;
        if (auditRecord.ActionType != "create")
        {
            // Sets State.Scope for the entity type before the comparison runs; unknown types leave
            // it null.
            switch (entityType)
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


        await RecordAuditAsync(new AuditRecord
        {
            ActionTime = auditRecord.ActionTime,
            ActionType = auditRecord.ActionType,
            EntityType = auditRecord.EntityType,
            RecordId = auditRecord.RecordId,
            UserId = auditLogData.UserId,
            UserIpAddress = auditLogData.UserIpAddress,
            Reason = auditLogData.Reason,
            Changes = new JsonComparer().GetDifferences(auditLogData.DataOriginal, auditLogData.DataModified)

        });
    }

    public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsBySpecificFilterAsync(SpecificAuditLogFilterDto filterDto)
    {
        FilterDefinition<AuditRecord> mongoFilter;

        switch (filterDto.Scope)
        {
            case "User":

                mongoFilter = Builders<AuditRecord>.Filter.Eq(u => u.UserId, filterDto.FilterData.UserId);
                break;


            case "DateRange":

                // Parsed with the server culture, so the same date text can mean different days on
                // differently configured hosts.
                DateTime startDate = DateTime.Parse(filterDto.FilterData.StartDate, CultureInfo.CurrentCulture);

                DateTime endDate = DateTime.Parse(filterDto.FilterData.EndDate, CultureInfo.CurrentCulture);

                mongoFilter = Builders<AuditRecord>.Filter.Gte(u => u.ActionTime, startDate)
                       & Builders<AuditRecord>.Filter.Lte(u => u.ActionTime, endDate);
                break;


            case "EntityType":

                mongoFilter = Builders<AuditRecord>.Filter.Eq(u => u.EntityType, filterDto.FilterData.EntityType);
                break;

            case "Action":

                // Lowercased to match the stored "create", "update" and "delete".
                mongoFilter = Builders<AuditRecord>.Filter.Eq(u => u.ActionType, filterDto.FilterData.Action?.ToLower());
                break;

            default:


                // Other scopes are handled by searching FilterData; State.Scope must be set before
                // building the query.
                State.Scope = filterDto.Scope;
                Console.WriteLine($"filterData ==> {JsonConvert.SerializeObject(filterDto.FilterData)}");
                // Convertir filterDto a JObject
                JObject operationObj;
                operationObj = ConvertToJObject(filterDto.FilterData);

                Console.WriteLine($"Abastecimiento ==> {operationObj["Abastecimiento"]}");
                // Llamar a la función para encontrar el primer valor de cualquier ranura
                Tuple<BsonDocument, string>? mongoFilterTuple = FindFirstValueInAnySlot(operationObj["ID"], operationObj);

                // No value found in FilterData ends with the not-found message and no query.
                if (mongoFilterTuple is null) return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" };

                mongoFilter = CreateQueryByOption(mongoFilterTuple);

                break;
        }

        // Cleared before querying so later calls start without a scope.
        State.Scope = null;


        try
        {
            // Counted with the same filter as the page so TotalRecords and TotalPages match the
            // results.
            var totalRecords = await AuditLogRepository.Collection
            .Find(mongoFilter)
            .CountDocumentsAsync();


            var matchingRecords = await AuditLogRepository.GetPaginatedAsync(
                filterDto.PaginationFilterDto.Page,
                filterDto.PaginationFilterDto.RecordsPerPage,
                mongoFilter,
                Builders<AuditRecord>.Sort.Descending((x) => x.ActionTime));

            if (!matchingRecords.Any()) return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" };

            return new PaginatedLogsResultDto<AuditRecordDto>(matchingRecords.Select(r => r.ToDto()))

            {
                RecordsPerPage = filterDto.PaginationFilterDto.RecordsPerPage,
                TotalRecords = totalRecords,
                Page = filterDto.PaginationFilterDto.Page,
                TotalPages = (totalRecords + filterDto.PaginationFilterDto.RecordsPerPage - 1) / filterDto.PaginationFilterDto.RecordsPerPage
            };
        }
        catch (Exception e)
        {
            logger.LogError("[{Timestamp}] {Message}", DateTime.Now, e.Message);
            logger.LogError(e, e.Message);
        }

        // Query errors are logged and reported as not found, not rethrown.
        return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" }; ;
    }

    public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsMatchingTextOrDateAsync(AuditLogTextOrDateSearchDTO filtertTextOrDateDto)
    {
        // case is contains text
        var searchText = Regex.Escape($"{filtertTextOrDateDto.RecordId}");
        // Case-insensitive substring match on record id or entity type; empty text matches every
        // entry.
        FilterDefinition<AuditRecord> mongoFilter = Builders<AuditRecord>.Filter.Regex(u => u.RecordId, new BsonRegularExpression($".*{searchText}.*", "i"))
         | Builders<AuditRecord>.Filter.Regex(u => u.EntityType, new BsonRegularExpression($".*{searchText}.*", "i"));


        try
        {
            var totalRecords = await AuditLogRepository.Collection
            .Find(mongoFilter)
            .CountDocumentsAsync();


            var matchingRecords = await AuditLogRepository.GetPaginatedAsync(
                filtertTextOrDateDto.PaginationFilterDto.Page,
                filtertTextOrDateDto.PaginationFilterDto.RecordsPerPage,
                mongoFilter,
                Builders<AuditRecord>.Sort.Descending((x) => x.ActionTime));

            if (!matchingRecords.Any()) return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" };

            return new PaginatedLogsResultDto<AuditRecordDto>(matchingRecords.Select(r => r.ToDto()))

            {
                RecordsPerPage = filtertTextOrDateDto.PaginationFilterDto.RecordsPerPage,
                TotalRecords = totalRecords,
                Page = filtertTextOrDateDto.PaginationFilterDto.Page,
                TotalPages = (totalRecords + filtertTextOrDateDto.PaginationFilterDto.RecordsPerPage - 1) / filtertTextOrDateDto.PaginationFilterDto.RecordsPerPage
            };
        }
        catch (Exception e)
        {

            logger.LogError("[{Timestamp}] {Message}", DateTime.Now, e.Message);
            logger.LogError(e, e.Message);
        }

        return new PaginatedLogsResultDto<AuditRecordDto>() { Message = "Datos no encontrados, intente de nuevo o intente agregando palabras clave a su búsqueda" }; ;
    }
}
