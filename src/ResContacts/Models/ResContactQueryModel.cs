/*
 * Holds paging, sort, free-text and field filters for listing contacts. Every member is nullable,
 * so a caller sets only what it needs.
 */
namespace GALREVAN.ResContacts.Models;

/// <summary>
/// Paging, sort and filters of the contact list.
/// </summary>
public class ResContactQueryModel
{
    public int? PageSize { get; set; }
    public int? CurrentPage { get; set; }
    public string? Sort { get; set; }
    public string? FullTextSearch { get; set; }
    public List<string>? ListTextSearch { get; set; }
    public string? Name { get; set; }
    public string? Label { get; set; }
    public string? Ref { get; set; }
    public Guid? OwnerId { get; set; }
    public bool? IsShared { get; set; }
}
