/*
 * Checks three behaviours with xUnit facts, each on its own TestHost disposed at the end of the
 * method. Saving and deleting are expected to complete and persist even when the bus publisher
 * throws on every message. The older contact service, built by hand over a contact repository and
 * a MemoryCacheService, is expected to save, list, scope by application and soft-delete. The older
 * partner-user link repository is expected to refuse links that already exist and to report the
 * ids it actually removed.
 */
using Convey.MessageBrokers;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.ResContacts.Models;
using Microsoft.Extensions.DependencyInjection;
using ResContactRepository = GALREVAN.BaseService.Business.Implementations.ResContactRepository;
using ResContactService = GALREVAN.BaseService.Business.Implementations.ResContactService;

namespace GALREVAN.BaseContact.Tests;

public class AuditAndOlderClassesTests
{
    private static readonly Guid App = TestHost.AppId;

    /// <summary>
    /// Every PublishAsync of this publisher throws, so any audit publish made during a save or
    /// delete fails.
    /// </summary>
    private class UnreachableBus : IBusPublisher
    {
        public Task PublishAsync<T>(T message) where T : class => throw new InvalidOperationException("bus down");
    }

    [Fact]
    public void APublisherThatThrowsFailsNeitherSaveNorDelete()
    {
        // The callback adds UnreachableBus to the host's services. The asserts below only hold if
        // a failing publish does not abort or undo the database write.
        using var host = new TestHost(services => services.AddSingleton<IBusPublisher, UnreachableBus>());

        var contact = host.Run<IResContactService, ResContactEntity>(s => s.SaveAsync(App, new ResContactEntity { Name = "Ann" }, TestHost.Actor));
        var partner = host.Run<IResPartnerService, ResPartnerEntity>(s => s.SaveAsync(App, new ResPartnerEntity { Code = "P1" }, TestHost.Actor));
        host.Run<IResContactService, ResContactEntity>(s => s.DeleteAsync(App, contact.Id, TestHost.Actor));
        host.Run<IResPartnerService, ResPartnerEntity>(s => s.DeleteAsync(App, partner.Id, TestHost.Actor));

        // Single() also requires exactly one contact and one partner row. A save that inserted
        // twice, or a delete that removed the row instead of flagging it, would fail here as well.
        Assert.True(host.Run<BaseServiceDbContext, bool>(db => Task.FromResult(db.Contacts.Single().IsDeleted && db.ResPartners.Single().IsDeleted)));
    }

    [Fact]
    public void OlderContactServiceSavesListsAndDeletes()
    {
        using var host = new TestHost();
        var cache = new MemoryCacheService();
        // Each call builds a fresh service and repository over that Run's context, while the one
        // cache instance is shared across all the calls.
        ResContactService Service(BaseServiceDbContext db) => new(new ResContactRepository(db, cache));

        var saved = host.Run<BaseServiceDbContext, ResContactEntity>(db => Service(db).SaveAsync(App, new ResContactEntity { Name = "Ann" }, TestHost.Actor.UserId));
        var listed = host.Run<BaseServiceDbContext, GALREVAN.Framework.Common.Pagination<ResContactEntity>>(db => Service(db).GetAllAsync(App, new ResContactQueryModel { Name = "An" }));
        // The saved id under a random application id is expected to give null, so lookups are
        // keyed by application as well as by id.
        Assert.Null(host.Run<BaseServiceDbContext, ResContactEntity?>(db => Service(db).FindAsync(Guid.NewGuid(), saved.Id)));
        // This older service takes the acting user as a bare Guid, not as the RequestUser the
        // newer service takes.
        host.Run<BaseServiceDbContext, IEnumerable<ResContactEntity>>(db => Service(db).DeleteManyAsync(App, [saved.Id], TestHost.Actor.UserId));

        // "An" matched "Ann", so the Name filter is expected to match part of a name. The listing
        // was taken before the delete above.
        Assert.Equal([saved.Id], listed.Content.Select(x => x.Id));
        Assert.Null(host.Run<BaseServiceDbContext, ResContactEntity?>(db => Service(db).FindAsync(App, saved.Id)));
        // A second delete of an already deleted id throws ArgumentException, just as Find now
        // gives null for it.
        Assert.Throws<ArgumentException>(() => host.Run<BaseServiceDbContext, ResContactEntity>(db => Service(db).DeleteAsync(App, saved.Id, TestHost.Actor.UserId)));
    }

    [Fact]
    public void OlderLinkRepositoryRejectsALinkedUserAndReturnsTheRemovedIds()
    {
        using var host = new TestHost();
        Guid partnerId = Guid.NewGuid(), user = Guid.NewGuid(), other = Guid.NewGuid();
        // Links runs one step on a fresh older repository over that Run's context and returns the
        // ids the step yields.
        IEnumerable<Guid> Links(Func<GALREVAN.BaseContact.Business.ResPartnerMapUserRepository, Task<IEnumerable<Guid>>> step) =>
            host.Run<BaseServiceDbContext, IEnumerable<Guid>>(db => step(new GALREVAN.BaseContact.Business.ResPartnerMapUserRepository(db)));

        Links(r => r.AddUsersToResPartner(App, partnerId, [user, other]));
        // Linking user again throws. The message is a JSON array of the ids that were already
        // linked, here only user.
        var error = Assert.Throws<ArgumentException>(() => Links(r => r.AddUsersToResPartner(App, partnerId, [user])));

        Assert.Equal($"[\"{user}\"]", error.Message);
        // Of the two ids asked for, only user was linked, so only user comes back. The result
        // lists ids actually removed, not ids requested.
        Assert.Equal([user], Links(r => r.DeleteUsersToResPartner(App, partnerId, [user, Guid.NewGuid()])));
        // With no id list, every remaining link of the partner is removed. That leaves only other
        // to report, and the partner then has no user ids.
        Assert.Equal([other], Links(r => r.DeleteUsersToResPartner(App, partnerId)));
        Assert.Empty(Links(r => r.GetUserIdsByResPartner(App, partnerId)));
    }
}
