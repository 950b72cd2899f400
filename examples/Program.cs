// The host's part, in short: registers the database (SQLite in memory), the bus publisher, the
// user service and logging, calls RegisterBaseContactComponents, and runs a few jobs, one DI scope
// per step as a web request would have.
using Convey.MessageBrokers;
using GALREVAN.BaseContact.Business;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Models.IntegrationEvents;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.ResContacts.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// Every step passes this same applicationId. The partner repository scopes its reads to
// ApplicationId, so data saved under this id is found only with it.
var applicationId = Guid.NewGuid();
var actor = new RequestUser { UserId = Guid.NewGuid() };
// Alice and Bob are the only users the in-memory user service knows. Alice is later linked to
// Acme, and her UserName is expected in the view model's UserBases.
var alice = new IdmUser { Id = Guid.NewGuid(), UserName = "alice" };
var bob = new IdmUser { Id = Guid.NewGuid(), UserName = "bob" };
// The publisher is kept in a variable as well as registered as a singleton, so every scope
// publishes into one instance and its Messages can be read after the last step.
var publisher = new InMemoryBusPublisher();

// An SQLite ":memory:" database lives only while its connection is open. It is opened once here
// and handed to AddDbContext, so the DbContext of every scope sees the same tables.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();
var services = new ServiceCollection();
services.AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Warning));
services.AddDbContext<BaseServiceDbContext>(o => o.UseSqlite(connection));
services.AddSingleton<IBusPublisher>(publisher);
services.AddSingleton<IUserService>(new InMemoryUserService([alice, bob]));
// The configuration is built with no sources, so any key read from it has no value.
services.RegisterBaseContactComponents(new ConfigurationBuilder().Build());
// The using declarations are disposed in reverse order, so the provider is disposed before the
// connection closes and the database goes away.
using var provider = services.BuildServiceProvider();

// Each call creates a new scope, so scoped services such as the DbContext last for one step only.
// The await inside the using keeps the scope alive until the task finishes; returning the task
// unawaited would dispose the scope too early.
async Task<T> Step<TService, T>(Func<TService, Task<T>> step) where TService : notnull
{
    using var scope = provider.CreateScope();
    return await step(scope.ServiceProvider.GetRequiredService<TService>());
}

// This step must run first, because it creates the schema from the model. It returns true when the
// database was created.
await Step<BaseServiceDbContext, bool>(db => db.Database.EnsureCreatedAsync());

// Ann's TelephonesObject setter stores the list as JSON text in Telephones. The patch step later
// reads it back.
var acme = await Step<IResPartnerService, ResPartnerEntity>(s => s.SaveWithResContactAsync(applicationId,
    new ResPartnerEntity { Code = "ACME", Name = "Acme Trading", Vat = "0101" },
    [new ResContactEntity { Name = "Ann", TelephonesObject = ["0901 000 001"] }, new ResContactEntity { Name = "Ben" }],
    actor.UserId));
Console.WriteLine($"Created partner {acme.DisplayName} ({acme.Id}) with two contacts");

// This overload takes the whole RequestUser, while SaveWithResContactAsync takes only
// actor.UserId.
var beta = await Step<IResPartnerService, ResPartnerEntity>(s => s.SaveAsync(applicationId,
    new ResPartnerEntity { Code = "BETA", Name = "Beta Supplies", Supplier = true }, actor));
Console.WriteLine($"Saved partner {beta.Name} ({beta.Id})");

// PageSize and CurrentPage are left null. TotalRecords counts every match, while Content holds
// only one page.
var listed = await Step<IResPartnerService, GALREVAN.Framework.Common.Pagination<ResPartnerEntity>>(s =>
    s.GetAllAsync(applicationId, new ResPartnerQueryModel { Name = "acme" }));
Console.WriteLine($"Partners named like 'acme': {string.Join(", ", listed.Content.Select(x => x.Name))} ({listed.TotalRecords} in all)");

// The step returns the linked ids, and Count() enumerates them.
var linked = await Step<IResPartnerMapUserService, IEnumerable<Guid>>(s => s.AddUsersByResPartnerAsync(applicationId, acme.Id, [alice.Id]));
Console.WriteLine($"Linked {linked.Count()} user to {acme.Name}");

var viewModel = await Step<IResPartnerFactory, ResPartnerViewModel>(f => f.Create(applicationId, acme, true));
// The ! operators assume that the factory filled both UserBases and Contacts.
Console.WriteLine($"View model of {viewModel.Name}: users [{string.Join(", ", viewModel.UserBases!.Select(x => x.UserName))}], "
                  + $"contacts [{string.Join(", ", viewModel.Contacts!.Select(x => x.Name))}]");

// First throws if no contact is named Ann.
var ann = viewModel.Contacts!.First(x => x.Name == "Ann");
// Only Title is set. The null fields of a patch leave the stored values alone, so the telephones
// from creation should come back. The ?? [] covers a null list.
var patched = await Step<IResContactService, ResContactResponseModel>(s => s.PatchUpdateAsync(applicationId,
    new ResContactPatchUpdateResquestModel { Id = ann.Id, Title = "Buyer" }, actor));
Console.WriteLine($"Patched contact {patched.Name}: title {patched.Title}, telephones [{string.Join(", ", patched.TelephonesObject ?? [])}]");

// The repository's delete only sets IsDeleted, and its list query keeps only rows where IsDeleted
// is false.
var deleted = await Step<IResPartnerService, ResPartnerEntity>(s => s.DeleteAsync(applicationId, beta.Id, actor));
var remaining = await Step<IResPartnerService, GALREVAN.Framework.Common.Pagination<ResPartnerEntity>>(s =>
    s.GetAllAsync(applicationId, new ResPartnerQueryModel()));
Console.WriteLine($"Deleted partner {deleted.Name}; partners left: {string.Join(", ", remaining.Content.Select(x => x.Name))}");

Console.WriteLine("Audit events published:");
// OfType skips any published message that is not a LogTrackingCreateEvent.
foreach (var message in publisher.Messages.OfType<LogTrackingCreateEvent>())
{
    Console.WriteLine($"  {message.Action} {message.ServiceName}: {message.Description}");
}
