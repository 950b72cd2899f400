/*
 * Carries one partner's fields as public settable properties with no logic of its own, so whatever
 * builds or reads it works by property name and type. It joins the partner's own values with
 * contact entities from the base service and user models from the identity module.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Identity.Models.UserModels;

namespace GALREVAN.ResContacts.Models;

/// <summary>
/// A partner's data fields with its contacts (when asked for) and its users.
/// </summary>
public class ResPartnerViewModel
{
    /// <summary>
    /// Id and ApplicationId are not nullable, so a model built without them holds Guid.Empty rather
    /// than null.
    /// </summary>
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public string? Title { get; set; }
    public string? Type { get; set; }
    public Guid? CompanyId { get; set; }
    public string? CompanyName { get; set; }
    public DateTime? Date { get; set; }
    public Guid? ParentId { get; set; }
    public string? ParentName { get; set; }
    public string? Ref { get; set; }
    public string? RefName { get; set; }
    public string? Tz { get; set; }
    public string? Lang { get; set; }
    public string? LanguageName { get; set; }
    public Guid? UserId { get; set; }
    public string? Vat { get; set; }
    public string? Website { get; set; }
    public string? Comment { get; set; }
    /// <summary>
    /// CreditLimit and DebitLimit are decimal?, so a missing limit stays null and is told apart
    /// from a limit of zero.
    /// </summary>
    public decimal? CreditLimit { get; set; }
    public decimal? DebitLimit { get; set; }
    public string? Barcode { get; set; }
    /// <summary>
    /// IsActive, Customer, Supplier, Employee, IsCompany and IsSmallStreet are plain bools, so an
    /// unset value reads false, not unknown. IsSynchronized further down is bool? and can stay
    /// null.
    /// </summary>
    public bool IsActive { get; set; }
    public bool Customer { get; set; }
    public bool Supplier { get; set; }
    public bool Employee { get; set; }
    public string? Function { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Fax { get; set; }
    public bool IsCompany { get; set; }
    public Guid? IndustryId { get; set; }
    public int? Color { get; set; }
    public Guid? CommercialPartnerId { get; set; }
    public string? CommercialCompanyName { get; set; }
    public Guid? MessageMainAttachmentId { get; set; }
    public string? MessageMainAttachmentPath { get; set; }
    public int? MessageBounce { get; set; }
    public string? SignupToken { get; set; }
    public string? SignupType { get; set; }
    public DateTime? SignupExpiration { get; set; }
    public int? PartnerGid { get; set; }
    public string? AdditionalInfo { get; set; }
    public string? PickingWarn { get; set; }
    public string? PickingWarnMsg { get; set; }
    public Guid? TeamId { get; set; }
    public DateTime? LastTimeEntriesChecked { get; set; }
    public string? InvoiceWarn { get; set; }
    public string? InvoiceWarnMsg { get; set; }
    public string? SaleWarnMsg { get; set; }
    public string? PurchaseWarn { get; set; }
    public string? PurchaseWarnMsg { get; set; }
    public DateTime? CalendarLastNotifAck { get; set; }
    public int? AccountingObjectType { get; set; }
    public Guid? WebsiteId { get; set; }
    public bool? IsSynchronized { get; set; }
    public Guid? CountryId { get; set; }
    public string? CountryCode { get; set; }
    public string? CountryName { get; set; }
    public Guid? StateId { get; set; }
    public string? Province { get; set; }
    public string? ProvinceName { get; set; }
    public string? District { get; set; }
    public string? DistrictName { get; set; }
    public string? Ward { get; set; }
    public string? Street { get; set; }
    public string? Street2 { get; set; }
    public bool IsSmallStreet { get; set; }
    public string? Zip { get; set; }
    public string? ImageUrl { get; set; }
    public string? Keyword { get; set; }
    public int? CheckInStatus { get; set; }
    /// <summary>
    /// The four audit fields are not nullable: an unset date reads DateTime.MinValue and an unset
    /// user reads Guid.Empty.
    /// </summary>
    public DateTime CreatedOnDate { get; set; }
    public Guid CreatedByUserId { get; set; }
    public DateTime LastModifiedOnDate { get; set; }
    public Guid LastModifiedByUserId { get; set; }
    /// <summary>
    /// UserInfo holds one user model, while UserBases at the end holds a sequence of the same type.
    /// Either may be null.
    /// </summary>
    public UserBaseModel? UserInfo { get; set; }
    /// <summary>
    /// MetadataObj is one string-to-string map and MetadataContentObjs a list of such maps. Neither
    /// is created by default, so readers must allow for null.
    /// </summary>
    public Dictionary<string, string>? MetadataObj { get; set; }
    public List<Dictionary<string, string>>? MetadataContentObjs { get; set; }
    /// <summary>
    /// Contacts and UserBases are typed IEnumerable, so a deferred LINQ query assigned here runs
    /// again each time it is enumerated.
    /// </summary>
    public IEnumerable<ResContactEntity>? Contacts { get; set; }
    public IEnumerable<UserBaseModel>? UserBases { get; set; }
}
