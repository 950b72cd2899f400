/*
 * Serves partner listings for one application by building a parameterized SQL WHERE clause from a
 * ResPartnerQueryModel and running it on the EF Core connection. The query selects only Id and
 * ApplicationId, and the full entities are then loaded by those ids through the inherited
 * ListByIdsAsync. BuildQueryExpression, BuildSearchExpression and AddParameter all write into one
 * shared parameter dictionary, so the SQL text and its values are built together before the query
 * runs. GetAllAsync returns a page with totals, while ListAllAsync passes the same paging values
 * to GetListAsync and returns only the entities.
 */
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.SignalRUtils;
using GALREVAN.Metadata.Common.Extensions;
using System.Net.Mail;
using GALREVAN.ResContacts.Models;
using GALREVAN.Framework.Business;
using System.Data.Common;
using Dapper;

namespace GALREVAN.BaseContact.Business.ResPartners;

/// <summary>
/// Overrides the two listing methods of ResPartnerEfRepository and inherits its other members,
/// including ListByIdsAsync and the table name.
/// </summary>
public class ResPartnerDapperRepository : ResPartnerEfRepository, IResPartnerRepository
{
	/// <summary>
	/// Same context the base class receives; it is used here only for its raw database connection.
	/// </summary>
	private readonly BaseServiceDbContext _dataContext;

	public ResPartnerDapperRepository(BaseServiceDbContext dataContext,
		ICacheService cacheService) : base(dataContext, cacheService)
	{
		_dataContext = dataContext;
	}

	public override async Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId,
		ResPartnerQueryModel queryModel)
	{
		// Missing paging values default to page 1 of 20 rows, and because the model is changed in
		// place, the caller sees these defaults afterwards.
		queryModel.PageSize ??= 20;
		queryModel.CurrentPage ??= 1;
		queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);
		var conditionParameters = new Dictionary<string, object>();
		var sqlConditionExpression = BuildQueryExpression(applicationId, queryModel, conditionParameters);

		var sortExpression = BuildSortExpression(queryModel);
		// Filtering, sorting and paging run in SQL over just the id columns, and the full rows are
		// fetched afterwards.
		var pagedResult = await _dataContext.Database.GetDbConnection().GetPagedAsync<BaseIdEntity>(ResPartnerEntityTableName,
			"[Id],[ApplicationId]",
			sqlConditionExpression, conditionParameters,
			queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpression);
		// The loaded entities are sorted again with the same expression so the result follows the
		// SQL page order rather than the order ListByIdsAsync returns.
		var entities = (await ListByIdsAsync(applicationId, pagedResult.Content.Select(x => x.Id)))
			.AsQueryable()
			.ApplySorting(sortExpression);
		// Totals and page numbers come from the SQL result, not from the count of loaded entities.
		return new Pagination<ResPartnerEntity>(entities, pagedResult.TotalRecords, pagedResult.CurrentPage, pagedResult.PageSize);
	}

	public override async Task<IEnumerable<ResPartnerEntity>> ListAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
	{
		queryModel.PageSize ??= 20;
		queryModel.CurrentPage ??= 1;
		var conditionParameters = new Dictionary<string, object>();
		var sqlConditionExpression = BuildQueryExpression(applicationId, queryModel, conditionParameters);

		var sortExpression = BuildSortExpression(queryModel);
		// Sort is not pre-formatted here as it is in GetAllAsync; BuildSortExpression formats it.
		// The entities come back in the order ListByIdsAsync yields, with no in-memory re-sort.
		var dataRows = await _dataContext.Database.GetDbConnection().GetListAsync<BaseIdEntity>(ResPartnerEntityTableName,
			"[Id],[ApplicationId]",
			sqlConditionExpression, conditionParameters,
			queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpression);
		return await ListByIdsAsync(applicationId, dataRows.Select(x => x.Id));
	}

	/// <summary>
	/// Starts from a clause limited to the application and to rows with IsDeleted = 0, appends one
	/// AND clause per filter that is set, and records each value under its placeholder. TryAdd
	/// keeps the first value when a name already exists, so a later filter never overwrites an
	/// earlier parameter.
	/// </summary>
	private string BuildQueryExpression(Guid applicationId, ResPartnerQueryModel queryModel, Dictionary<string, object> conditionParameters)
	{
		#region Build Sql Condition

		var sqlConditionExpression = "[ApplicationId] = @ApplicationId ";
		conditionParameters.TryAdd("@ApplicationId", applicationId);
		sqlConditionExpression += " AND [IsDeleted] = 0 ";

		// The single full-text term goes through the same builder as ListTextSearch; every keyword
		// gets a parameter name of its own.
		if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
		{
			var fullTextSearchExpression = BuildSearchExpression(
				new[] { queryModel.FullTextSearch },
				conditionParameters);
			sqlConditionExpression += $" AND ({fullTextSearchExpression}) ";
		}

		if (queryModel.ListTextSearch?.Any() == true)
		{
			var fullTextSearchExpression = BuildSearchExpression(
				queryModel.ListTextSearch,
				conditionParameters);
			sqlConditionExpression += $" AND ({fullTextSearchExpression}) ";
		}

		if (queryModel.IsActive is not null)
		{
			sqlConditionExpression += " AND [Active] = @IsActive ";
			conditionParameters.TryAdd("@IsActive", queryModel.IsActive.Value);
		}

		// The value is lower-cased before it is matched against Name, DisplayName or Title;
		// whether LIKE then ignores case depends on the column collation.
		if (queryModel.Name is not null && !string.IsNullOrWhiteSpace(queryModel.Name))
		{
			sqlConditionExpression += " AND ([Name] LIKE N'%'+ @Name +'%' OR  [DisplayName] LIKE N'%'+ @Name +'%' OR  [Title] LIKE N'%'+ @Name +'%') ";
			conditionParameters.TryAdd("@Name", queryModel.Name.ToLower());
		}

		if (queryModel.NameAndVat is not null && !string.IsNullOrWhiteSpace(queryModel.NameAndVat))
		{
			sqlConditionExpression += " AND ([Name] LIKE N'%'+ @NameAndVat +'%' OR [Vat] LIKE N'%'+ @NameAndVat +'%') ";
			conditionParameters.TryAdd("@NameAndVat", queryModel.NameAndVat.ToLower());
		}

		if (queryModel.CodeOrName is not null && !string.IsNullOrWhiteSpace(queryModel.CodeOrName))
		{
			sqlConditionExpression += " AND ([Code] LIKE N'%'+ @CodeOrName +'%' OR [Name] LIKE N'%'+ @CodeOrName +'%') ";
			conditionParameters.TryAdd("@CodeOrName", queryModel.CodeOrName.ToLower());
		}

		if (queryModel.Type is not null && !string.IsNullOrWhiteSpace(queryModel.Type))
		{
			sqlConditionExpression += " AND [Type] = @Type ";
			conditionParameters.TryAdd("@Type", queryModel.Type);
		}

		if (queryModel.IsCustomer is not null)
		{
			sqlConditionExpression += " AND [Customer] = @IsCustomer ";
			conditionParameters.TryAdd("@IsCustomer", queryModel.IsCustomer.Value);
		}

		if (queryModel.IsEmployee is not null)
		{
			sqlConditionExpression += " AND [Employee] = @IsEmployee ";
			conditionParameters.TryAdd("@IsEmployee", queryModel.IsEmployee.Value);
		}

		// Both date bounds are inclusive, and either one can be given alone.
		if (queryModel.FromLastModifiedOnDate != null)
		{
			sqlConditionExpression += $" AND [LastModifiedOnDate] >= @FromLastModifiedOnDate";
			conditionParameters.TryAdd("@FromLastModifiedOnDate", queryModel.FromLastModifiedOnDate);
		}

		if (queryModel.ToLastModifiedOnDate != null)
		{
			sqlConditionExpression += $" AND [LastModifiedOnDate] <= @ToLastModifiedOnDate";
			conditionParameters.TryAdd("@ToLastModifiedOnDate", queryModel.ToLastModifiedOnDate);
		}

		// The metadata builder adds its own parameters to the same dictionary, and an empty
		// condition adds nothing.
		if (queryModel.MetaDataQueries?.Any() == true)
		{
			var condition = queryModel.MetaDataQueries.BuildMetadataQuery<ResPartnerEntity>(conditionParameters);
			if (!string.IsNullOrEmpty(condition))
			{
				sqlConditionExpression += $" AND ({condition})";
			}
		}

		if (queryModel.IsSupplier.HasValue)
		{
			sqlConditionExpression += " AND [Supplier] = @IsSupplier ";
			conditionParameters.TryAdd("@IsSupplier", queryModel.IsSupplier.Value);
		}

		if (queryModel.IsSmallStreet.HasValue)
		{
			sqlConditionExpression += " AND [IsSmallStreet] = @IsSmallStreet ";
			conditionParameters.TryAdd("@IsSmallStreet", queryModel.IsSmallStreet.Value);
		}

		if (queryModel.UserId is not null)
		{
			sqlConditionExpression += " AND [UserId] = @UserId ";
			conditionParameters.TryAdd("@UserId", queryModel.UserId.Value);
		}

		if (!string.IsNullOrEmpty(queryModel.UserInfo))
		{
			sqlConditionExpression += " AND [UserInfoJson] LIKE '%' + @UserInfo + '%' ";
			conditionParameters.TryAdd("@UserInfo", queryModel.UserInfo);
		}

		if (queryModel.ParentId is not null)
		{
			sqlConditionExpression += " AND [ParentId] = @ParentId ";
			conditionParameters.TryAdd("@ParentId", queryModel.ParentId.Value);
		}

		// Builds ",@ListId0,@ListId1" and strips the leading comma with [1..], so two ids give
		// [Id] IN (@ListId0,@ListId1).
		if (queryModel.ListId is not null && queryModel.ListId.Any())
		{
			var listIdsParameterStrings = string.Empty;
			for (var i = 0; i < queryModel.ListId.Count(); i++)
			{
				listIdsParameterStrings += $",@ListId{i}";
				conditionParameters.TryAdd($"@ListId{i}", queryModel.ListId.ElementAt(i));
			}

			sqlConditionExpression += $" AND ([Id] IN ({listIdsParameterStrings[1..]})) ";
		}

		if (queryModel.IsSynchronized.HasValue)
		{
			sqlConditionExpression += " AND [IsSynchronized] = @IsSynchronized ";
			conditionParameters.TryAdd("@IsSynchronized", queryModel.IsSynchronized.Value);
		}

		if (queryModel.CheckInStatus.HasValue)
		{
			sqlConditionExpression += " AND [CheckInStatus] = @CheckInStatus ";
			conditionParameters.TryAdd("@CheckInStatus", queryModel.CheckInStatus.Value);
		}

		if (queryModel.ListProvince != null && queryModel.ListProvince.Any())
		{
			// AddParameter registers each value and returns its name, so string.Join yields the
			// placeholder list, for example @ListProvince0,@ListProvince1. The column name comes
			// from nameof(Province).
			sqlConditionExpression +=
				$" AND [{nameof(queryModel.Province)}] IN ({string.Join(",", queryModel.ListProvince.Select((p, i) => AddParameter(conditionParameters, $"@ListProvince{i}", p)))}) ";
		}

		if (queryModel.ListDistrict != null && queryModel.ListDistrict.Any())
		{
			sqlConditionExpression +=
				$" AND [{nameof(queryModel.District)}] IN ({string.Join(",", queryModel.ListDistrict.Select((d, i) => AddParameter(conditionParameters, $"@ListDistrict{i}", d)))}) ";
		}

		if (queryModel.ListWard != null && queryModel.ListWard.Any())
		{
			sqlConditionExpression +=
				$" AND [{nameof(queryModel.Ward)}] IN ({string.Join(",", queryModel.ListWard.Select((w, i) => AddParameter(conditionParameters, $"@ListWard{i}", w)))}) ";
		}

		// The single Province filter applies only when no province list was given, so the list
		// wins when both are set; District and Ward below follow the same rule.
		if (!string.IsNullOrEmpty(queryModel.Province)
			&& (queryModel.ListProvince == null || !queryModel.ListProvince.Any()))
		{
			sqlConditionExpression += " AND [Province] = @Province ";
			conditionParameters.TryAdd("@Province", queryModel.Province);
		}

		if (!string.IsNullOrEmpty(queryModel.District)
			&& (queryModel.ListDistrict == null || !queryModel.ListDistrict.Any()))
		{
			sqlConditionExpression += " AND [District] = @District ";
			conditionParameters.TryAdd("@District", queryModel.District);
		}

		if (!string.IsNullOrEmpty(queryModel.Ward)
			&& (queryModel.ListWard == null || !queryModel.ListWard.Any()))
		{
			sqlConditionExpression += " AND [Ward] = @Ward ";
			conditionParameters.TryAdd("@Ward", queryModel.Ward);
		}

		if (!string.IsNullOrEmpty(queryModel.Vat))
		{
			sqlConditionExpression += " AND [Vat] = @Vat ";
			conditionParameters.TryAdd("@Vat", queryModel.Vat);
		}

		if (queryModel.FromDate != null)
		{
			sqlConditionExpression += $" AND [Date] >= @FromDate";
			conditionParameters.TryAdd("@FromDate", queryModel.FromDate);
		}

		if (queryModel.ToDate != null)
		{
			sqlConditionExpression += $" AND [Date] <= @ToDate";
			conditionParameters.TryAdd("@ToDate", queryModel.ToDate);
		}

		if (queryModel.Codes != null && queryModel.Codes.Any())
		{
			sqlConditionExpression +=
				$" AND [Code] IN ({string.Join(",", queryModel.Codes.Select((c, i) => AddParameter(conditionParameters, $"@Codes{i}", c)))}) ";
		}
		if (queryModel.CompanyId.HasValue)
		{
			sqlConditionExpression += $" AND [CompanyId] = @CompanyId";
			conditionParameters.TryAdd("@CompanyId", queryModel.CompanyId);
		}
		#endregion

		return sqlConditionExpression;
	}

	/// <summary>
	/// Returns the name so the call can sit inline in a Select projection that builds an IN list.
	/// </summary>
	private static string AddParameter(Dictionary<string, object> conditionParameters, string name, object value)
	{
		conditionParameters.TryAdd(name, value);
		return name;
	}

	private string BuildSortExpression(ResPartnerQueryModel queryModel)
	{
		// Falls back to -Id,+Name when no sort is given; otherwise the caller's sort is normalized
		// by QueryUtils.
		return string.IsNullOrWhiteSpace(queryModel.Sort) ? "-Id,+Name" : QueryUtils.FormatSortInput(queryModel.Sort);
	}

	/// <summary>
	/// ORs together one contains-condition per keyword over the listed columns. It expects at least
	/// one keyword, which both callers guarantee. It is virtual so a derived repository can change
	/// the searched columns or the condition shape.
	/// </summary>
	protected virtual string BuildSearchExpression(IEnumerable<string> keywords,
		Dictionary<string, object> conditionParameters)
	{
		var conditionString = string.Empty;
		var field = new[] { "Code", "Vat", "Name", "Email", "PhoneNumber", "Street", "DisplayName" };
		for (var i = 0; i < keywords.Count(); i++)
		{
			// Each name comes from the dictionary's current count, which rises by one per keyword,
			// so names differ within one build. With only @ApplicationId present, keywords a and b
			// get @ListTextSearch1 and @ListTextSearch2.
			var search = $"@ListTextSearch{conditionParameters.Count}";
			conditionString += " OR" + DapperDbContextExtensions.BuildContainsQueryString(field, search);
			_ = conditionParameters.TryAdd(search, keywords.ElementAt(i));
		}

		// Drops the leading " OR" left by the first keyword.
		conditionString = conditionString[3..];
		return conditionString;
	}
}
