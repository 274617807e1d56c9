/*
 * Hosts the API in-process for tests on a SQLite file of its own, which is deleted when the
 * factory is disposed. WithDb opens a fresh scope so a test can query that database directly.
 */
using KickEventsApi.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests.Support;

/// <summary>
/// The stand-in API hosted in-process, on a database of its own.
/// </summary>
public class ApiFactory : WebApplicationFactory<global::Program>
{
    /// <summary>
    /// A new GUID for each factory gives every instance a file name no other instance uses.
    /// </summary>
    private readonly string databasePath = Path.Combine(Path.GetTempPath(), $"kickevents-test-{Guid.NewGuid():N}.db");

    public const string AdminEmail = "admin@kickevents.local";
    public const string AdminPassword = "Admin123!";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Pooling is off so that no pooled connection keeps the file open when Dispose deletes it.
        builder.UseSetting("ConnectionStrings:KickEvents", $"Data Source={databasePath};Pooling=False");
    }

    /// <summary>Runs work on the stand-in's own database.</summary>
    public T WithDb<T>(Func<ApiDbContext, T> work)
    {
        // The context lives only as long as this scope, so work must finish its query (with ToList
        // or Single, for example) before it returns.
        using var scope = Services.CreateScope();
        return work(scope.ServiceProvider.GetRequiredService<ApiDbContext>());
    }

    protected override void Dispose(bool disposing)
    {
        // The host is disposed first so its connections are closed before the file is removed.
        base.Dispose(disposing);
        File.Delete(databasePath);
    }
}
