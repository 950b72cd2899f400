/*
 * Holds paging, sort and filters for listing partners. The EF repository reads PageSize,
 * CurrentPage, Sort, FullTextSearch and ListTextSearch.
 */
using GALREVAN.Metadata.Common.Extensions;

namespace GALREVAN.ResContacts.Models;

/// <summary>
/// Paging, sort and filters of the partner list.
/// </summary>
public class ResPartnerQueryModel
{
    /// <summary>
    /// When these are null, the repository writes 20 and 1 back into the model, so after a call the
    /// model holds the values that were used.
    /// </summary>
    public int? PageSize { get; set; }
    public int? CurrentPage { get; set; }
    /// <summary>
    /// When Sort is blank, the repository uses "-Id,+Name".
    /// </summary>
    public string? Sort { get; set; }
    /// <summary>
    /// FullTextSearch is one keyword and ListTextSearch holds keywords that are ORed. When both are
    /// given, they are ANDed. For example, "ac" with ["01","BE"] keeps partners that contain "ac"
    /// in a searched field and also contain "01" or "BE" in one.
    /// </summary>
    public string? FullTextSearch { get; set; }
    public List<string>? ListTextSearch { get; set; }
    public bool? IsActive { get; set; }
    public string? Name { get; set; }
    public string? NameAndVat { get; set; }
    public string? CodeOrName { get; set; }
    public string? Type { get; set; }
    public bool? IsCustomer { get; set; }
    public bool? IsEmployee { get; set; }
    public bool? IsSupplier { get; set; }
    public bool? IsSmallStreet { get; set; }
    public bool? IsSynchronized { get; set; }
    public DateTime? FromLastModifiedOnDate { get; set; }
    public DateTime? ToLastModifiedOnDate { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public List<MetadataQueryModel>? MetaDataQueries { get; set; }
    public Guid? UserId { get; set; }
    public string? UserInfo { get; set; }
    public Guid? ParentId { get; set; }
    public List<Guid>? ListId { get; set; }
    public int? CheckInStatus { get; set; }
    public string? Province { get; set; }
    public string? District { get; set; }
    public string? Ward { get; set; }
    public List<string>? ListProvince { get; set; }
    public List<string>? ListDistrict { get; set; }
    public List<string>? ListWard { get; set; }
    public string? Vat { get; set; }
    public List<string>? Codes { get; set; }
    public Guid? CompanyId { get; set; }
}
