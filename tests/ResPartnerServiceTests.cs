/*
 * Drives the partner service end to end across many areas: paged and sorted listing, text search
 * and filters, lookups, saving with id derivation and VAT checks, copying partners from another
 * application, patching, user assignment, saving with contacts, and soft delete. The constructor
 * adds three Recorder interceptors to the host before the provider is built. Every save therefore
 * appends to the shared _calls list in the order the service runs them. Helpers make one service
 * call per DI scope. Stored reads rows straight from the DbContext, and Events reads tracking
 * events captured by the host's in-memory publisher.
 */
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseContact.Business.ResPartners.Interceptors;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.Framework.Logging.Models.IntegrationEvents;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.Metadata.Common.Extensions;
using GALREVAN.ResContacts.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.BaseContact.Tests;

public class ResPartnerServiceTests : IDisposable
{
    private static readonly Guid App = TestHost.AppId;
    /// <summary>
    /// Shared by every Recorder the scopes create, so it collects entries across all saves in one
    /// test.
    /// </summary>
    private readonly List<string> _calls = new();
    private readonly TestHost _host;

    public ResPartnerServiceTests()
    {
        _host = new TestHost(services =>
        {
            // before-2 is registered first but has Order 2; the save test sees before-1 run first,
            // so execution follows Order rather than registration.
            services.AddScoped<IRespartnerBeforeSaveInterceptor>(_ => new Recorder("before-2", 2, _calls));
            services.AddScoped<IRespartnerBeforeSaveInterceptor>(_ => new Recorder("before-1", 1, _calls));
            // The same Recorder type also serves as the after-save interceptor.
            services.AddScoped<IRespartnerAfterSavedInterceptor>(_ => new Recorder("after", 1, _calls));
        });
    }

    public void Dispose() => _host.Dispose();

    private class Recorder(string name, int order, List<string> calls) : IRespartnerBeforeSaveInterceptor, IRespartnerAfterSavedInterceptor
    {
        public int Order => order;

        public Task Intercept(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, RequestUser actor)
        {
            // For a batch with codes A and B this records "before-1:A,B".
            calls.Add($"{name}:{string.Join(",", resPartners.Select(x => x.Code))}");
            return Task.CompletedTask;
        }
    }

    private T Run<T>(Func<IResPartnerService, Task<T>> step) => _host.Run(step);

    /// <summary>
    /// set adjusts the new partner before it is saved; the application defaults to the shared App.
    /// </summary>
    private ResPartnerEntity Save(string code, Action<ResPartnerEntity>? set = null, Guid? applicationId = null)
    {
        var partner = new ResPartnerEntity { Code = code, Name = "Partner " + code };
        set?.Invoke(partner);
        return Run(s => s.SaveAsync(applicationId ?? App, partner, TestHost.Actor));
    }

    private Pagination<ResPartnerEntity> Page(ResPartnerQueryModel query) => Run(s => s.GetAllAsync(App, query));

    /// <summary>
    /// Codes are sorted here so assertions do not depend on the service's own ordering.
    /// </summary>
    private List<string?> Codes(ResPartnerQueryModel query) => Page(query).Content.Select(x => x.Code).Order().ToList();

    /// <summary>
    /// Bypasses the service's filters, so soft-deleted rows and raw columns are still visible.
    /// </summary>
    private ResPartnerEntity Stored(Guid id) => _host.Run<BaseServiceDbContext, ResPartnerEntity>(db => Task.FromResult(db.ResPartners.Single(x => x.Id == id)));

    /// <summary>
    /// Keeps only tracking events, in publish order.
    /// </summary>
    private List<LogTrackingCreateEvent> Events => _host.Publisher.Messages.OfType<LogTrackingCreateEvent>().ToList();

    [Fact]
    public void ListPagesWithDefaultsAndTheDefaultSortLeavingDeletedAndOtherApplicationsOut()
    {
        var saved = new[] { "P1", "P2", "P3", "P4" }.Select(code => Save(code)).ToList();
        // The deleted P4 and the partner saved under a random application must both stay out of
        // the list.
        Run(s => s.DeleteAsync(App, saved[3].Id, TestHost.Actor));
        Save("OTHER", applicationId: Guid.NewGuid());

        var query = new ResPartnerQueryModel();
        var page = Page(query);
        // With no Sort the page is ordered by Id descending, over the three remaining rows.
        Assert.Equal(saved.Take(3).OrderByDescending(x => x.Id).Select(x => x.Code), page.Content.Select(x => x.Code));
        // GetAllAsync fills the query's defaults in place, so the caller's model reads page size
        // 20 and page 1 afterwards.
        Assert.Equal((20, 1, 3), (query.PageSize, query.CurrentPage, page.TotalRecords));

        // Sorted by code at size 2, three records make 2 pages, and page 2 holds only P3.
        var second = Page(new ResPartnerQueryModel { Sort = "Code", PageSize = 2, CurrentPage = 2 });
        Assert.Equal(["P3"], second.Content.Select(x => x.Code));
        Assert.Equal((3, 2, 2), (second.TotalRecords, second.TotalPages, second.CurrentPage));
        // A leading minus reverses the sort; P4 is deleted, so the first page is P3 then P2.
        Assert.Equal(["P3", "P2"], Page(new ResPartnerQueryModel { Sort = "-Code", PageSize = 2 }).Content.Select(x => x.Code));
    }

    [Fact]
    public void ListSearchesTextAndJoinedNameClauses()
    {
        Save("A1", p => { p.Name = "Acme Trading"; p.Vat = "0101"; p.Email = "sales@acme.test"; });
        Save("B1", p => { p.Name = "Beta"; p.Title = "Acme reseller"; p.Street = "Main street"; });
        Save("C1", p => { p.Name = "Gamma"; p.PhoneNumber = "0909"; });

        // The full-text term matches A1's email only.
        Assert.Equal(["A1"], Codes(new ResPartnerQueryModel { FullTextSearch = "sales@" }));
        // List terms are ORed: "Main" hits B1's street and "0909" hits C1's phone.
        Assert.Equal(["B1", "C1"], Codes(new ResPartnerQueryModel { ListTextSearch = ["Main", "0909"] }));
        // Full text and list terms are ANDed: "a" matches all three names, but only B1 also
        // matches "Main".
        Assert.Equal(["B1"], Codes(new ResPartnerQueryModel { FullTextSearch = "a", ListTextSearch = ["Main"] }));
        // The Name filter ignores case and also searches Title, so "ACME" hits A1's name and B1's
        // title.
        Assert.Equal(["A1", "B1"], Codes(new ResPartnerQueryModel { Name = "ACME" }));
        // NameAndVat matches part of a VAT, here "010" within "0101".
        Assert.Equal(["A1"], Codes(new ResPartnerQueryModel { NameAndVat = "010" }));
        // CodeOrName ignores case and matches part of the code ("b1") or of the name ("gamm").
        Assert.Equal(["B1", "C1"], Codes(new ResPartnerQueryModel { CodeOrName = "b1" }).Concat(Codes(new ResPartnerQueryModel { CodeOrName = "gamm" })));
    }

    [Fact]
    public void ListFiltersByFlags()
    {
        Save("A", p => { p.IsActive = true; p.Customer = true; });
        Save("B", p => { p.Employee = true; p.Supplier = true; p.IsSmallStreet = true; });
        Save("C", p => p.IsSynchronized = true);

        // B and C never set IsActive, so they count as inactive.
        Assert.Equal(["B", "C"], Codes(new ResPartnerQueryModel { IsActive = false }));
        Assert.Equal(["A"], Codes(new ResPartnerQueryModel { IsCustomer = true }));
        // Several flags combine with AND; only B has all three.
        Assert.Equal(["B"], Codes(new ResPartnerQueryModel { IsEmployee = true, IsSupplier = true, IsSmallStreet = true }));
        Assert.Equal(["C"], Codes(new ResPartnerQueryModel { IsSynchronized = true }));
    }

    [Fact]
    public void ListFiltersByDateRangesWithInclusiveBounds()
    {
        Save("A", p => p.Date = new DateTime(2024, 1, 10));
        // Taken after A is saved and before B, so it splits the rows by last-modified time.
        var between = DateTime.Now;
        Save("B", p => p.Date = new DateTime(2024, 2, 10));
        Save("C", p => p.Date = new DateTime(2024, 3, 10));

        // Both bounds include B's exact date: FromDate gives B and C, and ToDate gives A and B.
        Assert.Equal(["B", "C"], Codes(new ResPartnerQueryModel { FromDate = new DateTime(2024, 2, 10) }));
        Assert.Equal(["A", "B"], Codes(new ResPartnerQueryModel { ToDate = new DateTime(2024, 2, 10) }));
        Assert.Equal(["B", "C"], Codes(new ResPartnerQueryModel { FromLastModifiedOnDate = between }));
        // B was saved after this instant, so an upper bound at it leaves only A.
        Assert.Equal(["A"], Codes(new ResPartnerQueryModel { ToLastModifiedOnDate = between }));
    }

    [Fact]
    public void ListFiltersByEqualValues()
    {
        Guid user = Guid.NewGuid(), company = Guid.NewGuid();
        var parent = Save("A", p => { p.Type = "company"; p.Vat = "0101"; p.CheckInStatus = 1; });
        Save("B", p => { p.ParentId = parent.Id; p.UserId = user; p.UserInfo = new UserBaseModel { Id = user, UserName = "alice" }; });
        Save("C", p => { p.CompanyId = company; p.CheckInStatus = 2; });

        Assert.Equal(["A"], Codes(new ResPartnerQueryModel { Type = "company" }));
        Assert.Equal(["A"], Codes(new ResPartnerQueryModel { Vat = "0101" }));
        Assert.Equal(["C"], Codes(new ResPartnerQueryModel { CheckInStatus = 2 }));
        // UserInfo matches part of the stored user name, here "alic" for "alice".
        Assert.Equal(["B"], Codes(new ResPartnerQueryModel { ParentId = parent.Id, UserId = user, UserInfo = "alic" }));
        Assert.Equal(["C"], Codes(new ResPartnerQueryModel { CompanyId = company }));
    }

    [Fact]
    public void ListFiltersByValueListsWhichTakePrecedenceOverSingleValues()
    {
        var a = Save("A", p => { p.Province = "HN"; p.District = "D1"; p.Ward = "W1"; });
        Save("B", p => { p.Province = "HN"; p.District = "D2"; p.Ward = "W2"; });
        var c = Save("C", p => { p.Province = "DN"; p.District = "D1"; p.Ward = "W1"; });

        // When ListProvince is set, the single Province "DN" is ignored, so C is absent.
        Assert.Equal(["A", "B"], Codes(new ResPartnerQueryModel { ListProvince = ["HN"], Province = "DN" }));
        Assert.Equal(["A", "C"], Codes(new ResPartnerQueryModel { ListDistrict = ["D1"], District = "D2" }));
        // W3 matches nothing, and the single W1 is ignored in favour of the list.
        Assert.Equal(["B"], Codes(new ResPartnerQueryModel { ListWard = ["W2", "W3"], Ward = "W1" }));
        Assert.Equal(["C"], Codes(new ResPartnerQueryModel { Province = "DN", District = "D1", Ward = "W1" }));
        Assert.Equal(["A", "C"], Codes(new ResPartnerQueryModel { ListId = [a.Id, c.Id] }));
        // The unknown code X simply matches nothing.
        Assert.Equal(["B", "C"], Codes(new ResPartnerQueryModel { Codes = ["B", "C", "X"] }));
    }

    [Fact]
    public void ListFiltersByMetadata()
    {
        Save("A", p => p.MetadataObj = new() { ["color"] = "red", ["size"] = "L" });
        Save("B", p => p.MetadataObj = new() { ["color"] = "red", ["size"] = "S" });
        Save("C", p => p.MetadataObj = new() { ["color"] = "blue" });

        Assert.Equal(["A", "B"], Codes(new ResPartnerQueryModel { MetaDataQueries = [new() { Field = "color", Value = "red" }] }));
        // Every metadata query must match, so adding size S narrows the result to B.
        Assert.Equal(["B"], Codes(new ResPartnerQueryModel { MetaDataQueries = [new() { Field = "color", Value = "red" }, new() { Field = "size", Value = "S" }] }));
    }

    [Fact]
    public void ListAllAndListOverSeveralApplications()
    {
        var otherApp = Guid.NewGuid();
        Save("A", p => p.Customer = true);
        Save("B");
        Save("C", applicationId: otherApp);
        Save("D", applicationId: Guid.NewGuid());

        // ListAllAsync applies the same filters without paging and returns a plain sequence.
        Assert.Equal(["A"], Run(s => s.ListAllAsync(App, new ResPartnerQueryModel { IsCustomer = true })).Select(x => x.Code));
        // Only the two listed applications count; D under a third application is left out.
        var several = Run(s => s.GetAllAsync([App, otherApp], new ResPartnerQueryModel { Sort = "Code" }));
        Assert.Equal(["A", "B", "C"], several.Content.Select(x => x.Code));
        // Searching across applications also uses the generated name "Partner B".
        Assert.Equal(["B"], Run(s => s.GetAllAsync([App, otherApp], new ResPartnerQueryModel { FullTextSearch = "Partner B" })).Content.Select(x => x.Code));
    }

    [Fact]
    public void PartnersAreFoundByIdCodeVatEmailAndUser()
    {
        var user = Guid.NewGuid();
        var a = Save("A", p => { p.Type = "company"; p.Vat = "0101"; p.Email = "a@test"; p.UserId = user; });
        var b = Save("B", p => p.UserId = user);
        var elsewhere = Save("E", applicationId: Guid.NewGuid());

        Assert.Equal("A", Run(s => s.FindAsync(App, a.Id)).Code);
        // With an application id, lookup requires that application to own the partner.
        Assert.Null(Run(s => s.FindAsync(elsewhere.ApplicationId, a.Id)));
        // The overload without an application finds the partner in any application.
        Assert.Equal("E", Run(s => s.FindAsync(elsewhere.Id)).Code);
        Assert.Null(Run(s => s.FindAsync(App, Guid.NewGuid())));
        Assert.Equal(a.Id, Run(s => s.FindByCodeAsync(App, "A")).Id);
        Assert.Null(Run(s => s.FindByCodeAsync(App, "E")));
        // The typed code lookup matches A only as "company"; "person" gives null.
        Assert.Equal(a.Id, Run(s => s.FindByCodeAsync(App, "company", "A")).Id);
        Assert.Null(Run(s => s.FindByCodeAsync(App, "person", "A")));
        Assert.Equal(a.Id, Run(s => s.FindByVatAsync(App, "0101")).Id);
        Assert.Equal(a.Id, Run(s => s.FindByEmailAsync(App, "a@test")).Id);
        Assert.Equal(["A", "B"], Run(s => s.FindByUserIdAsync(App, user)).Select(x => x.Code).Order());
        // ListByIdsAsync keeps the requested order and skips the unknown id.
        Assert.Equal(["B", "A"], Run(s => s.ListByIdsAsync(App, [b.Id, Guid.NewGuid(), a.Id])).Select(x => x.Code));
    }

    [Fact]
    public void SaveDerivesTheIdFromTheCodeRunsInterceptorsInOrderAndPublishesUpdated()
    {
        // A batch save runs each interceptor once with both codes.
        var first = Run(s => s.SaveAsync(App, [new ResPartnerEntity { Code = "A", Name = "Alpha" }, new ResPartnerEntity { Code = "B", Name = "Beta" }], TestHost.Actor)).ToList();
        var again = Save("A", p => p.Name = "Alpha 2");

        // Saving code A again without an id resolves to the same id, so it updates the row: the
        // new name is stored, CreatedOnDate is kept, and the count stays 2.
        Assert.Equal(first[0].Id, again.Id);
        Assert.Equal(("Alpha 2", first[0].CreatedOnDate), (Stored(again.Id).Name, Stored(again.Id).CreatedOnDate));
        Assert.Equal(2, _host.Run<BaseServiceDbContext, int>(db => Task.FromResult(db.ResPartners.Count())));
        // Each save runs before-1, then before-2, then after, and a single save repeats that
        // order.
        Assert.Equal(["before-1:A,B", "before-2:A,B", "after:A,B", "before-1:A", "before-2:A", "after:A"], _calls);
        var updated = Events.First();
        // The first event marks the batch as updated, with the ids comma-joined and the names
        // listed in the description.
        Assert.Equal((ActionEvent.UPDATED, $"{first[0].Id},{first[1].Id}", "ModifyResPartner[Alpha,Beta]"), (updated.Action, updated.EntityIds, updated.Description));
    }

    [Fact]
    public void PartnersWithoutIdOrCodeGetIdsOfTheirOwn()
    {
        // An empty code still yields a distinct id per partner, so the two saves do not collide.
        var one = Save("", p => p.Name = "One");
        var two = Save("", p => p.Name = "Two");

        Assert.NotEqual(one.Id, two.Id);
        Assert.Equal(("One", "Two"), (Stored(one.Id).Name, Stored(two.Id).Name));
    }

    [Fact]
    public void SaveRejectsAVatHeldByAnotherPartner()
    {
        var a = Save("A", p => p.Vat = "0101");

        // B's VAT is already held by A, so the save throws and B is not stored; A re-saving its
        // own VAT succeeds.
        var error = Assert.Throws<ArgumentException>(() => Save("B", p => p.Vat = "0101"));

        Assert.Equal(IResPartnerService.Message_VatExists, error.Message);
        Assert.Null(Run(s => s.FindByCodeAsync(App, "B")));
        Assert.Equal(a.Id, Save("A", p => p.Vat = "0101").Id);
    }

    [Fact]
    public void PartnersOfAnotherApplicationAreCopiedInWithNewIdsAndParentLinks()
    {
        var otherApp = Guid.NewGuid();
        var existing = Save("PARENT", p => p.Vat = "0101");
        // Builds partners owned by otherApp, each with its own new id.
        ResPartnerEntity Copy(string code, Guid? parentId = null) => new() { Id = Guid.NewGuid(), ApplicationId = otherApp, Code = code, ParentId = parentId };
        var (parent, newParent) = (Copy("PARENT"), Copy("NEWPARENT"));
        // This incoming PARENT shares a VAT with the existing partner, so it maps onto that
        // partner.
        parent.Vat = "0101";
        var (child, newChild) = (Copy("CHILD", parent.Id), Copy("NEWCHILD", newParent.Id));
        var originalIds = new[] { newParent.Id, child.Id, newChild.Id };

        // Children come before their parents in the batch, so linking does not depend on input
        // order.
        Run(s => s.SaveAsync(App, [child, newChild, parent, newParent], TestHost.Actor));

        var copied = Page(new ResPartnerQueryModel { Sort = "Code" }).Content.ToDictionary(x => x.Code!);
        Assert.Equal(["CHILD", "NEWCHILD", "NEWPARENT", "PARENT"], copied.Keys);
        Assert.Equal(existing.Id, copied["PARENT"].Id);
        // None of the incoming ids are kept; every copied partner gets an id in App.
        Assert.Empty(copied.Values.Select(x => x.Id).Intersect(originalIds));
        // CHILD's parent link is rewritten from the incoming parent id to the existing partner's
        // id.
        Assert.Equal(existing.Id, copied["CHILD"].ParentId);
        Assert.Equal(copied["NEWPARENT"].Id, copied["NEWCHILD"].ParentId);
        Assert.All(copied.Values, x => Assert.Equal(App, x.ApplicationId));
    }

    [Fact]
    public void PatchChangesOnlyTheCarriedFieldsAndChecksTheCode()
    {
        var a = Save("A", p => { p.Name = "Alpha"; p.Street = "Main"; p.Customer = true; });
        Save("B");

        // Code "A" is allowed as a's own code; the empty Name leaves "Alpha", and Street and
        // Customer are left untouched.
        Run(s => s.PatchUpdateAsync(App, a.Id, new ResPartnerPatchRequestModel { Code = "A", Title = "Ltd", Supplier = true, Name = "" }, TestHost.Actor));
        // Code B belongs to another partner, so the patch throws the code-exists message.
        var codeTaken = Assert.Throws<ArgumentException>(() => Run(s => s.PatchUpdateAsync(App, a.Id, new ResPartnerPatchRequestModel { Code = "B" }, TestHost.Actor)));
        // Patching an unknown id throws the not-found message.
        var unknown = Assert.Throws<ArgumentException>(() => Run(s => s.PatchUpdateAsync(App, Guid.NewGuid(), new ResPartnerPatchRequestModel { Name = "X" }, TestHost.Actor)));

        var stored = Stored(a.Id);
        Assert.Equal(("A", "Alpha", "Ltd", "Main", true, true), (stored.Code, stored.Name, stored.Title, stored.Street, stored.Customer, stored.Supplier));
        Assert.Equal(IResPartnerService.Message_CodeExists, codeTaken.Message);
        Assert.Equal(IResPartnerService.Message_ResPartnerNotFound, unknown.Message);
    }

    [Fact]
    public void UpdateUserIdSetsAndClearsTheUser()
    {
        var a = Save("A");
        var user = new UserBaseModel { Id = Guid.NewGuid(), UserName = "alice" };

        Run(s => s.UpdateUserIdAsync(App, a.Id, new ResPartnerPatchUserIdRequest { UserId = user.Id, UserInfo = user }, TestHost.Actor));
        Assert.Equal((user.Id, "alice"), (Stored(a.Id).UserId, Stored(a.Id).UserInfo!.UserName));

        // An empty request clears both UserId and the stored user JSON.
        Run(s => s.UpdateUserIdAsync(App, a.Id, new ResPartnerPatchUserIdRequest(), TestHost.Actor));
        Assert.Equal((null, null), (Stored(a.Id).UserId, Stored(a.Id).UserInfoJson));
    }

    [Fact]
    public void SaveWithContactsDerivesTheDisplayNameAndLinksTheContacts()
    {
        var givenId = Guid.NewGuid();
        var acme = Run(s => s.SaveWithResContactAsync(App, new ResPartnerEntity { Code = "A", Name = "Acme", Vat = "0101" },
            [new ResContactEntity { Id = givenId, Name = "Ann" }, new ResContactEntity { Name = "Ben" }], TestHost.Actor.UserId));
        var beta = Run(s => s.SaveWithResContactAsync(App, new ResPartnerEntity { Code = "B", Name = "Beta" }, null, TestHost.Actor.UserId));

        // DisplayName becomes "VAT - Name" when a VAT is present, otherwise just the name.
        Assert.Equal(("0101 - Acme", "Beta"), (Stored(acme.Id).DisplayName, Stored(beta.Id).DisplayName));
        var contacts = _host.Run<IResContactService, IEnumerable<ResContactEntity>>(s => s.GetContactsByRefAsync(App, acme.Id.ToString())).ToList();
        Assert.Equal(["Ann", "Ben"], contacts.Select(x => x.Name).Order());
        // The supplied contact id is not kept, and every contact refers back to the partner
        // through its id string.
        Assert.DoesNotContain(contacts, x => x.Id == givenId);
        Assert.All(contacts, x => Assert.Equal([acme.Id.ToString()], x.RefsObject!));

        // The VAT conflict aborts the whole save: the total of 2 means only the two partners exist
        // and no "Cid" contact was written.
        var error = Assert.Throws<ArgumentException>(() => Run(s => s.SaveWithResContactAsync(App,
            new ResPartnerEntity { Code = "C", Vat = "0101" }, [new ResContactEntity { Name = "Cid" }], TestHost.Actor.UserId)));
        Assert.Equal(IResPartnerService.Message_VatExists, error.Message);
        Assert.Equal(2, _host.Run<BaseServiceDbContext, int>(db => Task.FromResult(db.ResPartners.Count() + db.Contacts.Count(x => x.Name == "Cid"))));
    }

    [Fact]
    public void DeleteIsSoftAndPublishesDeleted()
    {
        var a = Save("A", p => p.Vat = "0101");
        var b = Save("B");
        var c = Save("C");

        Run(s => s.DeleteAsync(App, a.Id, TestHost.Actor));
        // The unknown id in the list is skipped without error.
        Run(s => s.DeleteAsync(App, [b.Id, Guid.NewGuid()], TestHost.Actor));

        Assert.Null(Run(s => s.FindAsync(App, a.Id)));
        Assert.Null(Run(s => s.FindByVatAsync(App, "0101")));
        Assert.Null(Run(s => s.FindByCodeAsync(App, "B")));
        Assert.Equal(["C"], Codes(new ResPartnerQueryModel()));
        // Delete is soft: the row remains with IsDeleted set while lookups and lists skip it.
        Assert.True(Stored(b.Id).IsDeleted);
        // One DELETED event is published per partner, naming it.
        Assert.Equal(["DeleteResPartner[Partner A]", "DeleteResPartner[Partner B]"],
            Events.Where(x => x.Action == ActionEvent.DELETED).Select(x => x.Description));
    }

    [Fact]
    public void CodesAndVatsAreAvailableWhenFreeOrHeldByThePartnerItself()
    {
        var a = Save("A", p => { p.Type = "company"; p.Vat = "0101"; });
        var other = Guid.NewGuid();
        var empty = Guid.Empty;

        // A code is available when free or held by the same id; Guid.Empty and null count as no
        // partner, so "A" is taken for them.
        Assert.True(Run(s => s.IsCodeAvailable(App, other, "FREE")));
        Assert.True(Run(s => s.IsCodeAvailable(App, a.Id, "A")));
        Assert.False(Run(s => s.IsCodeAvailable(App, other, "A")));
        Assert.False(Run(s => s.IsCodeAvailable(App, empty, "A")));
        Assert.False(Run(s => s.IsCodeAvailable(App, null, "A")));
        // The overloads without an application behave the same: a's own code is free to it and
        // taken for any other id.
        Assert.True(Run(s => s.IsCodeAvailable(a.Id, "A")));
        Assert.False(Run(s => s.IsCodeAvailable((Guid?)other, "A")));
        Assert.True(Run(s => s.IsVatAvailable(App, a.Id, "0101")));
        Assert.False(Run(s => s.IsVatAvailable(App, empty, "0101")));
        // Typed availability only compares partners of that type, so "A" is free as "person" but
        // taken as "company" for anyone but a.
        Assert.True(Run(s => s.IsCodeByTypeAvailable(App, "person", other, "A")));
        Assert.False(Run(s => s.IsCodeByTypeAvailable(App, "company", other, "A")));
        Assert.True(Run(s => s.IsCodeByTypeAvailable(App, "company", a.Id, "A")));
    }
}
