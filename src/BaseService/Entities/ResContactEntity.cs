/*
 * Defines the stored shape of a contact: plain text, date and flag columns, audit fields and a
 * soft-delete flag. Each list-valued field lives in a string column that holds JSON. A matching
 * [NotMapped] property goes through JsonColumn to parse that string on every read and serialize it
 * on every write, so EF Core only ever maps the strings.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;

namespace GALREVAN.BaseService.Entities;

/// <summary>
/// A contact person. The *Object and LabelsObjs properties are views over JSON text columns.
/// </summary>
public class ResContactEntity : BaseIdEntity
{
    public string? Name { get; set; }
    public string? Title { get; set; }
    public string? Fullname { get; set; }
    public DateTime? Birthday { get; set; }
    public string? Refs { get; set; }
    /// <summary>
    /// LabelsJson is the column behind LabelsObjs.
    /// </summary>
    public string? LabelsJson { get; set; }
    public string? Events { get; set; }
    public string? Telephones { get; set; }
    public string? Addresses { get; set; }
    public string? Organizations { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? Notes { get; set; }
    public string? ImageUrl { get; set; }
    public string? QRCodeUrl { get; set; }
    public string? MetadataContent { get; set; }
    public string? MetaContentType { get; set; }
    public bool IsActive { get; set; }
    public bool IsShared { get; set; }
    public int? Order { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// These audit fields are not nullable. Until set, they hold DateTime.MinValue and Guid.Empty.
    /// </summary>
    public DateTime CreatedOnDate { get; set; }
    public Guid CreatedByUserId { get; set; }
    public DateTime LastModifiedOnDate { get; set; }
    public Guid LastModifiedByUserId { get; set; }

    /// <summary>
    /// Each get deserializes a new list, so adding to the returned list leaves Refs unchanged.
    /// Assign the whole list back to store it. For example, TelephonesObject = ["0901 000 001"]
    /// writes Telephones as ["0901 000 001"], and assigning null writes null.
    /// </summary>
    [NotMapped] public List<string>? RefsObject { get => JsonColumn.Read<List<string>>(Refs); set => Refs = JsonColumn.Write(value); }
    [NotMapped] public List<string>? LabelsObjs { get => JsonColumn.Read<List<string>>(LabelsJson); set => LabelsJson = JsonColumn.Write(value); }
    [NotMapped] public List<string>? EventsObject { get => JsonColumn.Read<List<string>>(Events); set => Events = JsonColumn.Write(value); }
    [NotMapped] public List<string>? TelephonesObject { get => JsonColumn.Read<List<string>>(Telephones); set => Telephones = JsonColumn.Write(value); }
    [NotMapped] public List<string>? AddressesObject { get => JsonColumn.Read<List<string>>(Addresses); set => Addresses = JsonColumn.Write(value); }
    [NotMapped] public List<string>? OrganizationsObject { get => JsonColumn.Read<List<string>>(Organizations); set => Organizations = JsonColumn.Write(value); }
    /// <summary>
    /// EmailObject and WebsiteObject write into Email and Website, so those columns hold JSON
    /// arrays. A bare address written straight into Email is not valid JSON, and reading
    /// EmailObject would then throw.
    /// </summary>
    [NotMapped] public List<string>? EmailObject { get => JsonColumn.Read<List<string>>(Email); set => Email = JsonColumn.Write(value); }
    [NotMapped] public List<string>? WebsiteObject { get => JsonColumn.Read<List<string>>(Website); set => Website = JsonColumn.Write(value); }
}
