/*
 * Lists tenant-scoped partner records page by page. It builds a parameterized SQL WHERE clause
 * from the query model and runs a paged query on the context's raw connection. It then reloads
 * full entities for the ids on that page through the inherited ListByIdsAsync.
 * BuildQueryExpression and BuildSearchExpression fill one shared parameter dictionary, and each
 * SQL placeholder they write has a matching entry there.
 */
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.ResContacts.Models;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseContact.Business.ResPartners;

/// <summary>
/// Inherits the EF repository and overrides only GetAllAsync; every other repository member comes
/// from the base class.
/// </summary>
public class ResPartnerDapperQuery : ResPartnerEfRepository, IResPartnerRepository
{
    /// <summary>
    /// Kept so GetAllAsync can reach the underlying DbConnection; the same context is also handed
    /// to the base class.
    /// </summary>
    private readonly BaseServiceDbContext _dataContext;

    public ResPartnerDapperQuery(BaseServiceDbContext dataContext, ICacheService cacheService) : base(dataContext, cacheService)
    {
        _dataContext = dataContext;
    }

    public override async Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
    {
        // A missing page size defaults to 20 and a missing page to 1, so the Value reads passed to
        // GetPagedAsync never hit a null.
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
        queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);

        var conditionParameters = new Dictionary<string, object>();
        // Fills conditionParameters as a side effect; the dictionary must go to GetPagedAsync
        // together with the returned clause.
        var conditionQuery = BuildQueryExpression(applicationId, queryModel, conditionParameters);

        string sortExpression = BuildSortExpression(queryModel);

        var dbConnection = _dataContext.Database.GetDbConnection();
        var projectedColumns = BuildColumnsResPartner();
        var paged = await dbConnection.GetPagedAsync<ResPartnerEntity>(
            ResPartnerEntityTableName,
            projectedColumns,
            conditionQuery,
            conditionParameters,
            queryModel.PageSize.Value, queryModel.CurrentPage.Value,
            sortExpression);
        // The paged SQL result supplies only the ids and totals; the entities on this page are
        // reloaded by id, and the sort is applied again in memory so the list follows
        // sortExpression whatever order ListByIdsAsync returns.
        var list = (await ListByIdsAsync(applicationId, paged.Content.Select(x => x.Id))).AsQueryable().ApplySorting(sortExpression);

        return new(list, paged.TotalRecords, paged.CurrentPage, paged.PageSize);
    }

    private string BuildQueryExpression(Guid applicationId, ResPartnerQueryModel queryModel, Dictionary<string, object> conditionParameters)
    {
        // Every query is limited to one application and to rows not flagged deleted, before any
        // optional filter is appended.
        string conditionQuery = "[ApplicationId] = @ApplicationId ";
        conditionParameters.TryAdd("@ApplicationId", applicationId);

        conditionQuery += " AND [IsDeleted] = 0 ";

        if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            var searchText = new List<string>() { queryModel.FullTextSearch };
            // A single free-text value goes through the same multi-field OR search as a keyword
            // list of one element.
            string searchExpression = BuildSearchExpression(searchText, conditionParameters);

            conditionQuery += $" AND ({searchExpression}) ";
        }

        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            var searchText = queryModel.ListTextSearch;
            string searchExpression = BuildSearchExpression(searchText, conditionParameters);

            // The full-text group and the list group are joined with AND, so a row must match both
            // when both are given.
            conditionQuery += $" AND ({searchExpression}) ";
        }


        if (queryModel.IsActive.HasValue)
        {
            conditionQuery += " AND [IsActive] = @IsActive ";
            conditionParameters.TryAdd("@IsActive", queryModel.IsActive.Value);
        }
        if (!string.IsNullOrWhiteSpace(queryModel.Name))
        {
            // One @Name parameter is reused by all three LIKE tests, so a match in any one of
            // Name, DisplayName or Title is enough.
            conditionQuery += "AND ([Name] LIKE N'%'+ @Name +'%' OR" +
                              "[DisplayName] LIKE N'%'+ @Name +'%' OR" +
                              " [Title] LIKE N'%'+ @Name +'%') ";
            conditionParameters.TryAdd("@Name", queryModel.Name.ToLower());
        }
        if (!string.IsNullOrWhiteSpace(queryModel.NameAndVat))
        {
            conditionQuery += "AND ([Name] LIKE N'%'+ @NameAndVat +'%' OR" +
                              "[Vat] LIKE N'%'+ @NameAndVat +'%') ";
            conditionParameters.TryAdd("@NameAndVat", queryModel.NameAndVat.ToLower());
        }
        if (!string.IsNullOrWhiteSpace(queryModel.Type))
        {
            conditionQuery += " AND [Type] = @Type ";
            conditionParameters.TryAdd("@Type", queryModel.Type);
        }
        if (queryModel.IsCustomer.HasValue)
        {
            conditionQuery += " AND [Customer] = @IsCustomer ";
            conditionParameters.TryAdd("@IsCustomer", queryModel.IsCustomer.Value);
        }
        if (queryModel.IsEmployee.HasValue)
        {
            conditionQuery += " AND [Employee] = @IsEmployee ";
            conditionParameters.TryAdd("@IsEmployee", queryModel.IsEmployee.Value);
        }
        if (queryModel.IsSupplier.HasValue)
        {
            conditionQuery += " AND [Supplier] = @IsSupplier ";
            conditionParameters.TryAdd("@IsSupplier", queryModel.IsSupplier.Value);
        }
        if (queryModel.IsSmallStreet.HasValue)
        {
            conditionQuery += " AND [IsSmallStreet] = @IsSmallStreet ";
            conditionParameters.TryAdd("@IsSmallStreet", queryModel.IsSmallStreet.Value);
        }

        if (queryModel.UserId.HasValue)
        {
            conditionQuery += " AND [UserId] = @UserId ";
            conditionParameters.TryAdd("@UserId", queryModel.UserId.Value);
        }
        if (!string.IsNullOrEmpty(queryModel.UserInfo))
        {
            conditionQuery += " AND [UserInfoJson] LIKE '%' + @UserInfo + '%' ";
            conditionParameters.TryAdd("@UserInfo", queryModel.UserInfo);
        }

        if (queryModel.ParentId.HasValue)
        {
            conditionQuery += " AND [ParentId] = @ParentId ";
            conditionParameters.TryAdd("@ParentId", queryModel.ParentId.Value);
        }

        // Each id gets its own numbered parameter so the IN list stays parameterized.
        if (queryModel.ListId != null && queryModel.ListId.Any())
        {
            string idListCondition = string.Empty;
            // For two ids the loop builds ",@ListId0,@ListId1", and the [1..] slice below drops
            // the leading comma to give "IN (@ListId0,@ListId1)".
            for (int i = 0; i < queryModel.ListId.Count(); i++)
            {
                idListCondition += $",@ListId{i}";
                conditionParameters.TryAdd($"@ListId{i}", queryModel.ListId.ElementAt(i));
            }
            conditionQuery += $" AND ([{nameof(ResPartnerEntity.Id)}] IN ({idListCondition[1..]})) ";
        }

        if (queryModel.IsSynchronized.HasValue)
        {
            conditionQuery += " AND [IsSynchronized] = @IsSynchronized ";
            conditionParameters.TryAdd("@IsSynchronized", queryModel.IsSynchronized.Value);
        }

        if (queryModel.CheckInStatus.HasValue)
        {
            conditionQuery += " AND [CheckInStatus] = @CheckInStatus ";
            conditionParameters.TryAdd("@CheckInStatus", queryModel.CheckInStatus.Value);
        }

        if (!string.IsNullOrEmpty(queryModel.Province))
        {
            conditionQuery += " AND [Province] = @Province ";
            conditionParameters.TryAdd("@Province", queryModel.Province);
        }

        if (!string.IsNullOrEmpty(queryModel.District))
        {
            conditionQuery += " AND [District] = @District ";
            conditionParameters.TryAdd("@District", queryModel.District);
        }

        if (!string.IsNullOrEmpty(queryModel.Ward))
        {
            conditionQuery += " AND [Ward] = @Ward ";
            conditionParameters.TryAdd("@Ward", queryModel.Ward);
        }

        if (!string.IsNullOrEmpty(queryModel.Vat))
        {
            conditionQuery += " AND [Vat] = @Vat ";
            conditionParameters.TryAdd("@Vat", queryModel.Vat);
        }

        return conditionQuery;
    }

    private string BuildSortExpression(ResPartnerQueryModel queryModel)
    {
        string sortExpression;
        if (string.IsNullOrWhiteSpace(queryModel.Sort))
        {
            // With no sort given, falls back to a fixed order on Id then Name.
            sortExpression = "-Id,+Name";
        }
        else
        {
            sortExpression = QueryUtils.FormatSortInput(queryModel.Sort);
        }
        return sortExpression;
    }

    /// <summary>
    /// Virtual so a subclass can change which fields are searched. It returns the keyword clauses
    /// joined with OR, without the outer parentheses, which the caller adds.
    /// </summary>
    protected virtual string BuildSearchExpression(IEnumerable<string> keywords, Dictionary<string, object> conditionParameters)
    {
        string conditionQuery = string.Empty;
        var searchField = new string[]
        {
            nameof(ResPartnerEntity.Code),
            nameof(ResPartnerEntity.Vat),
            nameof(ResPartnerEntity.Name),
            nameof(ResPartnerEntity.Email),
            nameof(ResPartnerEntity.PhoneNumber),
            nameof(ResPartnerEntity.Street),
            nameof(ResPartnerEntity.DisplayName),
        };
        // The loop calls BuildContainsQueryString over the same seven fields once for each
        // keyword, so a row matches if any keyword fits any field as that clause defines.
        for (int i = 0; i < keywords.Count(); i++)
        {
            // Naming the parameter after the dictionary's current size keeps names unique across
            // calls. With only @ApplicationId present, the first keyword becomes @ListTextSearch1;
            // a later call continues from the larger count.
            var paramKeyword = $"@ListTextSearch{conditionParameters.Count}";
            conditionQuery += " OR" + searchField.BuildContainsQueryString(paramKeyword, true);
            conditionParameters.TryAdd(paramKeyword, keywords.ElementAt(i));
        }
        // Drops the leading " OR" from the first clause. At least one keyword is required, because
        // with none the string is empty and this slice throws.
        conditionQuery = conditionQuery[3..^0];
        return conditionQuery;
    }
}
