/*
 * Returns a contact after a patch. Its list fields are lists rather than the entity's JSON text,
 * and it leaves out the entity's creation fields and deletion flag.
 */
namespace GALREVAN.ResContacts.Models;

/// <summary>
/// A contact as returned by a patch.
/// </summary>
public class ResContactResponseModel
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string? Name { get; set; }
    public string? Title { get; set; }
    public string? Fullname { get; set; }
    public DateTime? Birthday { get; set; }
    public List<string>? RefsObject { get; set; }
    public List<string>? LabelsObjs { get; set; }
    public List<string>? EventsObject { get; set; }
    public List<string>? TelephonesObject { get; set; }
    public List<string>? AddressesObject { get; set; }
    public List<string>? OrganizationsObject { get; set; }
    public List<string>? EmailObject { get; set; }
    public List<string>? WebsiteObject { get; set; }
    public string? Notes { get; set; }
    public string? ImageUrl { get; set; }
    public string? QRCodeUrl { get; set; }
    public string? MetadataContent { get; set; }
    public string? MetaContentType { get; set; }
    /// <summary>
    /// IsActive and IsShared are plain bool here, though they are nullable on the patch request.
    /// </summary>
    public bool IsActive { get; set; }
    public bool IsShared { get; set; }
    public int? Order { get; set; }
    public DateTime LastModifiedOnDate { get; set; }
    public Guid LastModifiedByUserId { get; set; }
}
