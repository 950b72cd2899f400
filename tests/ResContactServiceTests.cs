/*
 * Exercises the contact service through a TestHost owned by the class instance. xUnit creates a
 * new instance for each fact and disposes it through IDisposable. Small helpers save a contact as
 * a chosen actor, find it through the service, read the stored row straight from the context, page
 * through GetAllAsync, and collect the audit events the in-memory publisher received. The facts
 * cover save as insert then full replace, paging, sorting, filters, lookup by reference, patching,
 * soft delete with its audit events, and the handling of unknown ids and of another application
 * id.
 */
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.Framework.Logging.Models.IntegrationEvents;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Tests;

public class ResContactServiceTests : IDisposable
{
    private readonly TestHost _host = new();
    private static readonly Guid App = TestHost.AppId;

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// set runs on the new contact before saving, so a fact can fill fields or reuse an existing Id
    /// to turn the call into an update. The actor defaults to TestHost.Actor.
    /// </summary>
    private ResContactEntity Save(string name, Action<ResContactEntity>? set = null, RequestUser? actor = null)
    {
        var contact = new ResContactEntity { Name = name };
        set?.Invoke(contact);
        return _host.Run<IResContactService, ResContactEntity>(s => s.SaveAsync(App, contact, actor ?? TestHost.Actor));
    }

    /// <summary>
    /// The ! only silences the nullable warning on the task. Find still returns null for a missing
    /// or deleted contact.
    /// </summary>
    private ResContactEntity? Find(Guid id) => _host.Run<IResContactService, ResContactEntity?>(s => s.FindAsync(App, id)!);

    /// <summary>
    /// Stored reads the row from the context directly, bypassing the service. It therefore still
    /// sees rows flagged IsDeleted.
    /// </summary>
    private ResContactEntity Stored(Guid id) => _host.Run<BaseServiceDbContext, ResContactEntity>(db => Task.FromResult(db.Contacts.Single(x => x.Id == id)));

    private Pagination<ResContactEntity> Page(ResContactQueryModel query) =>
        _host.Run<IResContactService, Pagination<ResContactEntity>>(s => s.GetAllAsync(App, query));

    private List<string?> Names(ResContactQueryModel query) => Page(query).Content.Select(x => x.Name).ToList();

    /// <summary>
    /// Messages is a FIFO queue, so the filtered list keeps publish order and Last() is the newest
    /// audit event.
    /// </summary>
    private List<LogTrackingCreateEvent> Events => _host.Publisher.Messages.OfType<LogTrackingCreateEvent>().ToList();

    [Fact]
    public void SaveInsertsThenUpdatesTheStoredContactAndPublishesAnUpdatedEvent()
    {
        var saved = Save("Ann", c => { c.TelephonesObject = ["0901"]; c.IsShared = true; });
        Assert.Equal(["0901"], Find(saved.Id)!.TelephonesObject!);

        // The same Id with a different actor turns this call into an update of Ann's record.
        Save("Anna", c => { c.Id = saved.Id; c.Title = "Buyer"; }, new RequestUser { UserId = Guid.NewGuid() });

        var found = Find(saved.Id)!;
        Assert.Equal(("Anna", "Buyer"), (found.Name, found.Title));
        // The update replaces the whole record: TelephonesObject and IsShared, which this save
        // left unset, come back null and false. CreatedByUserId still keeps the first actor.
        Assert.Null(found.TelephonesObject);
        Assert.False(found.IsShared);
        Assert.Equal(TestHost.Actor.UserId, found.CreatedByUserId);
        // Only one row remains after two saves, so the second save did not insert.
        Assert.Single(Page(new ResContactQueryModel()).Content);
        var updated = Events.Last();
        // The event carries the id as text and a description of the action and the new name,
        // ModifyResContact[Anna].
        Assert.Equal((ActionEvent.UPDATED, saved.Id.ToString(), "ModifyResContact[Anna]"), (updated.Action, updated.EntityIds, updated.Description));
    }

    [Fact]
    public void ListPagesInNameOrderWithDefaultsAndLeavesDeletedOut()
    {
        foreach (var name in new[] { "Cid", "Ann", "Eve", "Bob", "Dan" })
        {
            Save(name);
        }
        // Eve is picked by name from a default page, since Save's returned entities were not kept.
        var eve = Page(new ResContactQueryModel()).Content.Single(x => x.Name == "Eve");
        _host.Run<IResContactService, ResContactEntity>(s => s.DeleteAsync(App, eve.Id, TestHost.Actor));

        var query = new ResContactQueryModel();
        var page = Page(query);
        // Without a sort the live rows come back by Name ascending, with the deleted Eve left out.
        // The query model then reads PageSize 20 and CurrentPage 1 as defaults, and the total
        // counts four rows.
        Assert.Equal(["Ann", "Bob", "Cid", "Dan"], page.Content.Select(x => x.Name));
        Assert.Equal((20, 1, 4), (query.PageSize, query.CurrentPage, page.TotalRecords));

        var second = Page(new ResContactQueryModel { PageSize = 3, CurrentPage = 2 });
        // Page 2 of size 3 skips Ann, Bob and Cid, leaving only Dan. TotalPages is 4 rows over 3
        // per page, rounded up to 2.
        Assert.Equal(["Dan"], second.Content.Select(x => x.Name));
        Assert.Equal((4, 2), (second.TotalRecords, second.TotalPages));
        // "-Name" sorts descending, so page size 3 keeps Dan, Cid and Bob and drops Ann.
        Assert.Equal(["Dan", "Cid", "Bob"], Names(new ResContactQueryModel { Sort = "-Name", PageSize = 3 }));
    }

    [Fact]
    public void ListFiltersByTextNameLabelOwnerAndSharing()
    {
        var other = new RequestUser { UserId = Guid.NewGuid() };
        Save("Ann", c => { c.Title = "Buyer"; c.LabelsObjs = ["vip"]; c.TelephonesObject = ["0901"]; });
        Save("Bob", c => { c.Fullname = "Robert Buyer"; c.IsShared = true; c.AddressesObject = ["Hanoi"]; });
        Save("Cid");
        // Dan is saved by another actor. Because the owner filter below also returns the shared
        // Bob, it is expected to match shared contacts as well as the owner's own.
        Save("Dan", actor: other);

        // ListTextSearch matches a contact that equals any of the listed terms.
        Assert.Equal(["Ann", "Cid"], Names(new ResContactQueryModel { ListTextSearch = ["Ann", "Cid"] }));
        // "Buyer" is Ann's Title and part of Bob's Fullname, so the Name filter searches beyond
        // the Name field.
        Assert.Equal(["Ann", "Bob"], Names(new ResContactQueryModel { Name = "Buyer" }));
        // FullTextSearch reaches the telephone list for Ann and, on the next line, the address
        // list for Bob.
        Assert.Equal(["Ann"], Names(new ResContactQueryModel { FullTextSearch = "0901" }));
        Assert.Equal(["Bob"], Names(new ResContactQueryModel { FullTextSearch = "Hanoi" }));
        Assert.Equal(["Ann"], Names(new ResContactQueryModel { Label = "vip" }));
        Assert.Equal(["Bob", "Dan"], Names(new ResContactQueryModel { OwnerId = other.UserId }));
        Assert.Equal(["Bob"], Names(new ResContactQueryModel { IsShared = true }));
        // Filters combine: "Buyer" alone gives Ann and Bob, and the label then keeps only Ann.
        Assert.Equal(["Ann"], Names(new ResContactQueryModel { Name = "Buyer", Label = "vip" }));
    }

    [Fact]
    public void ContactsAreFoundByReference()
    {
        var reference = Guid.NewGuid().ToString();
        Save("Ann", c => c.RefsObject = [reference]);
        Save("Bob", c => c.RefsObject = [Guid.NewGuid().ToString()]);

        // Ann holds the searched reference in RefsObject, while Bob's random reference keeps him
        // out of the result.
        var found = _host.Run<IResContactService, IEnumerable<ResContactEntity>>(s => s.GetContactsByRefAsync(App, reference));

        Assert.Equal(["Ann"], found.Select(x => x.Name));
    }

    [Fact]
    public void PatchChangesOnlyTheFieldsTheModelCarries()
    {
        var ann = Save("Ann", c => { c.Title = "Buyer"; c.TelephonesObject = ["0901"]; });
        var bob = Save("Bob");

        var response = _host.Run<IResContactService, ResContactResponseModel>(s => s.PatchUpdateAsync(App,
            new ResContactPatchUpdateResquestModel { Id = ann.Id, Title = "Chief", IsShared = true }, TestHost.Actor));
        // The list overload patches each request in turn and returns one response per request.
        _host.Run<IResContactService, IEnumerable<ResContactResponseModel>>(s => s.PatchUpdateAsync(App,
            [new ResContactPatchUpdateResquestModel { Id = bob.Id, Notes = "met twice", Order = 2 }], TestHost.Actor));

        Assert.Equal(("Ann", "Chief", ann.Id), (response.Name, response.Title, response.Id));
        var stored = Stored(ann.Id);
        // Fields the patch left null, such as Name and TelephonesObject, keep their stored values,
        // unlike a Save, which replaces them.
        Assert.Equal(("Ann", "Chief", true), (stored.Name, stored.Title, stored.IsShared));
        Assert.Equal(["0901"], stored.TelephonesObject!);
        var storedBob = Stored(bob.Id);
        Assert.Equal(("Bob", "met twice", 2), (storedBob.Name, storedBob.Notes, storedBob.Order));
    }

    [Fact]
    public void PatchOfAnUnknownIdThrowsAndSavesNothing()
    {
        var ann = Save("Ann");

        // The first request is valid and the second names an unknown id. The lines after show that
        // Ann's change was neither stored nor served by Find, so no patch in the batch is applied.
        var error = Assert.Throws<ArgumentException>(() => _host.Run<IResContactService, IEnumerable<ResContactResponseModel>>(s => s.PatchUpdateAsync(App,
            [new ResContactPatchUpdateResquestModel { Id = ann.Id, Name = "Changed" }, new ResContactPatchUpdateResquestModel { Id = Guid.NewGuid(), Name = "X" }],
            TestHost.Actor)));

        Assert.Equal(IResContactService.Message_ResContactNotFound, error.Message);
        Assert.Equal("Ann", Stored(ann.Id).Name);
        Assert.Equal("Ann", Find(ann.Id)!.Name);
    }

    [Fact]
    public void DeleteIsSoftAndPublishesADeletedEventPerBatch()
    {
        var ann = Save("Ann");
        var bob = Save("Bob");
        var cid = Save("Cid");

        _host.Run<IResContactService, ResContactEntity>(s => s.DeleteAsync(App, ann.Id, TestHost.Actor));
        _host.Run<IResContactService, IEnumerable<ResContactEntity>>(s => s.DeleteManyAsync(App, [bob.Id, cid.Id], TestHost.Actor));

        Assert.Null(Find(ann.Id));
        Assert.Null(Find(cid.Id));
        Assert.Empty(Page(new ResContactQueryModel()).Content);
        Assert.True(Stored(bob.Id).IsDeleted);
        var deleted = Events.Where(x => x.Action == ActionEvent.DELETED).ToList();
        // DeleteManyAsync publishes one DELETED event for the whole batch, joining the names with
        // a comma, and EntityIds joins the ids in request order.
        Assert.Equal(["DeleteResContact[Ann]", "DeleteResContact[Bob,Cid]"], deleted.Select(x => x.Description));
        Assert.Equal($"{bob.Id},{cid.Id}", deleted[1].EntityIds);
    }

    [Fact]
    public void DeleteOfAnUnknownIdThrowsAndTheBatchDeletesNothing()
    {
        var ann = Save("Ann");

        var single = Assert.Throws<ArgumentException>(() => _host.Run<IResContactService, ResContactEntity>(s => s.DeleteAsync(App, Guid.NewGuid(), TestHost.Actor)));
        // One unknown id among known ones is enough for the whole batch to throw.
        Assert.Throws<ArgumentException>(() => _host.Run<IResContactService, IEnumerable<ResContactEntity>>(s => s.DeleteManyAsync(App, [ann.Id, Guid.NewGuid()], TestHost.Actor)));

        // The single delete throws the repository's not-found message, whereas the failed patch
        // above threw the service's message.
        Assert.Equal(IResContactRepository.Message_ResContactNotFound, single.Message);
        Assert.False(Stored(ann.Id).IsDeleted);
        // Ann can still be saved over and found afterwards, so neither failure left her deleted,
        // and no DELETED event was published.
        Save("Ann 2", c => c.Id = ann.Id);
        Assert.Equal("Ann 2", Find(ann.Id)?.Name);
        Assert.DoesNotContain(Events, x => x.Action == ActionEvent.DELETED);
    }

    [Fact]
    public void AContactIsNeitherFoundNorDeletedThroughAnotherApplication()
    {
        var ann = Save("Ann");
        var otherApp = Guid.NewGuid();
        Assert.NotNull(Find(ann.Id));

        // The same id under another application id is neither found nor deletable, and the stored
        // row stays live.
        Assert.Null(_host.Run<IResContactService, ResContactEntity?>(s => s.FindAsync(otherApp, ann.Id)!));
        Assert.Throws<ArgumentException>(() => _host.Run<IResContactService, ResContactEntity>(s => s.DeleteAsync(otherApp, ann.Id, TestHost.Actor)));
        Assert.False(Stored(ann.Id).IsDeleted);
    }
}
