/*
 * Holds one in-memory SQLite connection open for the host's lifetime, so the DbContext in every
 * scope sees the same database. The constructor registers services, applies any extra test
 * registrations last, then creates the schema once. Disposal releases the provider before the
 * connection.
 */
using Convey.MessageBrokers;
using GALREVAN.BaseContact.Business;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Business;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.DB.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.BaseContact.Tests;

/// <summary>
/// Does the host's part: an in-memory SQLite database, the in-memory publisher and user service,
/// and RegisterBaseContactComponents. Each step runs in a fresh DI scope, as a request would.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// Static, so every host and test class shares the same application id and actor.
    /// </summary>
    public static readonly Guid AppId = Guid.NewGuid();
    public static readonly RequestUser Actor = new() { UserId = Guid.NewGuid() };
    public readonly IdmUser Alice = new() { Id = Guid.NewGuid(), UserName = "alice" };
    public readonly IdmUser Bob = new() { Id = Guid.NewGuid(), UserName = "bob" };
    public readonly InMemoryBusPublisher Publisher = new();
    /// <summary>
    /// A ":memory:" database lives only while a connection to it stays open.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _provider;

    public TestHost(Action<IServiceCollection>? configure = null)
    {
        // Opened here and kept open, because the in-memory database is discarded once its
        // connection closes.
        _connection.Open();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddDbContext<BaseServiceDbContext>(o => o.UseSqlite(_connection));
        services.AddSingleton<IBusPublisher>(Publisher);
        services.AddSingleton<IUserService>(new InMemoryUserService([Alice, Bob]));
        services.RegisterBaseContactComponents(new ConfigurationBuilder().Build());
        // Runs after the standard registrations, so tests can add interceptors on top of them.
        configure?.Invoke(services);
        _provider = services.BuildServiceProvider();
        // Builds the schema from the model once, before any test step runs.
        Run<BaseServiceDbContext, bool>(db => Task.FromResult(db.Database.EnsureCreated()));
    }

    public T Run<TService, T>(Func<TService, Task<T>> step) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        // Blocks on the task, and disposes the scope only after the result is read.
        return step(scope.ServiceProvider.GetRequiredService<TService>()).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        // The provider goes first so scoped contexts are released before the connection closes.
        _provider.Dispose();
        _connection.Dispose();
    }
}
