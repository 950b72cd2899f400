/*
 * Tests the service that links users to partners, along with how those links affect partner
 * deletion and view-model building. Every call goes through a TestHost, each in its own DI scope.
 * The helpers wrap the link service so each call returns its user-id sequence synchronously. The
 * tests cover adding and removing links per partner and rejecting a user already linked elsewhere.
 * They also check the factory's user and contact output and link cleanup when partners are
 * deleted.
 */
using GALREVAN.BaseContact.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Tests;

public class ResPartnerMapUserTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own host and in-memory
    /// database, and links from one test never reach another.
    /// </summary>
    private readonly TestHost _host = new();
    /// <summary>
    /// AppId is static and shared by every test; isolation comes from the per-instance database,
    /// not from distinct applications.
    /// </summary>
    private static readonly Guid App = TestHost.AppId;

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Runs one link-service call in a fresh scope and blocks on it; add and delete calls return
    /// the ids they affected, which the tests compare directly.
    /// </summary>
    private IEnumerable<Guid> Links(Func<IResPartnerMapUserService, Task<IEnumerable<Guid>>> step) => _host.Run(step);

    private IEnumerable<Guid> UsersOf(Guid partnerId) => Links(s => s.GetUserIdsByResPartnerAsync(App, partnerId));

    private ResPartnerEntity SavePartner(string code) =>
        _host.Run<IResPartnerService, ResPartnerEntity>(s => s.SaveAsync(App, new ResPartnerEntity { Code = code, Name = code }, TestHost.Actor));

    [Fact]
    public void UsersAreAddedListedAndDeletedPerPartner()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();

        // The add call returns the added ids in input order, Alice then Bob.
        Assert.Equal([_host.Alice.Id, _host.Bob.Id], Links(s => s.AddUsersByResPartnerAsync(App, first, [_host.Alice.Id, _host.Bob.Id])));
        Assert.Equal([_host.Bob.Id], Links(s => s.DeleteUsersByResPartnerAsync(App, first, [_host.Bob.Id])));
        Assert.Equal([_host.Alice.Id], UsersOf(first));

        Links(s => s.AddUsersByResPartnerAsync(App, second, [_host.Bob.Id]));
        // Deleting across both partners returns one id per removed link: Alice from first plus Bob
        // from second gives 2.
        Assert.Equal(2, Links(s => s.DeleteUsersByResPartnerAsync(App, [first, second])).Count());
        Assert.Empty(UsersOf(first));
        Assert.Empty(UsersOf(second));
    }

    [Fact]
    public void AddingAUserLinkedToAnotherPartnerThrowsAndLinksNoneOfTheBatch()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid(), unknownUser = Guid.NewGuid();
        // The second id belongs to no host user, yet it can still be linked; its error message
        // below shows how such users are reported.
        Links(s => s.AddUsersByResPartnerAsync(App, first, [_host.Alice.Id, unknownUser]));

        // Bob is free but Alice is already on first, so this batch throws, and the empty list for
        // second shows Bob was not linked either.
        var known = Assert.Throws<ArgumentException>(() => Links(s => s.AddUsersByResPartnerAsync(App, second, [_host.Bob.Id, _host.Alice.Id])));
        var unknown = Assert.Throws<ArgumentException>(() => Links(s => s.AddUsersByResPartnerAsync(App, second, [unknownUser])));

        // A known user is named by user name, so the message is the prefix followed by "alice"; an
        // unknown user falls back to its Guid.
        Assert.Equal("UserUsedalice", known.Message);
        Assert.Equal("UserUsed" + unknownUser, unknown.Message);
        Assert.Empty(UsersOf(second));
        // Bob stayed free after the failed batch, so he can still join first.
        Assert.Equal([_host.Bob.Id], Links(s => s.AddUsersByResPartnerAsync(App, first, [_host.Bob.Id])));
    }

    [Fact]
    public void FactoryBuildsViewModelsWithUsersAndOnRequestContacts()
    {
        var partner = _host.Run<IResPartnerService, ResPartnerEntity>(s => s.SaveWithResContactAsync(App,
            new ResPartnerEntity { Code = "ACME", Name = "Acme" }, [new ResContactEntity { Name = "Ann" }], TestHost.Actor.UserId));
        // The random id matches no host user, and the assertions below show only alice in
        // UserBases.
        Links(s => s.AddUsersByResPartnerAsync(App, partner.Id, [_host.Alice.Id, Guid.NewGuid()]));

        // Passing true fills Contacts; the default call leaves Contacts null but still fills
        // UserBases.
        var full = _host.Run<IResPartnerFactory, ResPartnerViewModel>(f => f.Create(App, partner, true));
        var plain = _host.Run<IResPartnerFactory, ResPartnerViewModel>(f => f.Create(App, partner));
        // The mapped page keeps the source paging: 7 records at page size 1 give 7 pages, and
        // NumberOfRecords counts the single item on page 2.
        var paged = _host.Run<IResPartnerFactory, Pagination<ResPartnerViewModel>>(f => f.Create(App, new Pagination<ResPartnerEntity>([partner], 7, 2, 1)));

        Assert.Equal(("Acme", partner.Id), (full.Name, full.Id));
        Assert.Equal(["alice"], full.UserBases!.Select(x => x.UserName));
        Assert.Equal(["Ann"], full.Contacts!.Select(x => x.Name));
        Assert.Null(plain.Contacts);
        Assert.Equal(["alice"], plain.UserBases!.Select(x => x.UserName));
        Assert.Equal((2, 1, 7, 7, 1), (paged.CurrentPage, paged.PageSize, paged.TotalPages, paged.TotalRecords, paged.NumberOfRecords));
        Assert.Equal(["alice"], paged.Content.Single().UserBases!.Select(x => x.UserName));
    }

    [Fact]
    public void DeletingPartnersRemovesTheirUserLinks()
    {
        var first = SavePartner("P1");
        var second = SavePartner("P2");
        var kept = SavePartner("P3");
        Links(s => s.AddUsersByResPartnerAsync(App, first.Id, [_host.Alice.Id]));
        Links(s => s.AddUsersByResPartnerAsync(App, second.Id, [_host.Bob.Id]));
        // kept's link uses an unknown user id; it must survive both deletes below.
        Links(s => s.AddUsersByResPartnerAsync(App, kept.Id, [Guid.NewGuid()]));

        // The single-id delete clears only that partner's links; second's link stays.
        _host.Run<IResPartnerService, ResPartnerEntity>(s => s.DeleteAsync(App, first.Id, TestHost.Actor));
        Assert.Empty(UsersOf(first.Id));
        Assert.Single(UsersOf(second.Id));

        _host.Run<IResPartnerService, IEnumerable<ResPartnerEntity>>(s => s.DeleteAsync(App, [second.Id], TestHost.Actor));
        Assert.Empty(UsersOf(second.Id));
        Assert.Single(UsersOf(kept.Id));
    }
}
