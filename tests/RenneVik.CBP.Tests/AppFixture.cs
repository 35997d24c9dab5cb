/*
 * Runs the web program in-process against a PostgreSQL database created under a random name, with
 * an HttpClient signed in through a locally signed JWT, and drops that database afterwards. xUnit
 * builds one fixture per AppCollection and calls InitializeAsync, which reads the admin connection
 * from appsettings.json and creates the database before CreateClient starts the host;
 * ConfigureWebHost needs that connection set by then. The host also gets a CAP subscriber that
 * copies certain published messages into static queues, and a logger provider that keeps the lines
 * of NotificationClient loggers. Tests poll both with EventuallyAsync, since CAP delivers in the
 * background.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using DotNetCore.CAP;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Npgsql;

namespace RenneVik.CBP.Tests;

/// <summary>The program on a fresh database of its own, with a signed-in client.</summary>
public sealed class AppFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string ResultTopic = "RenneVik.CBP.Tests:SyncResult";
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so every fixture gets its own database
    /// name and never shares tables with another run.
    /// </summary>
    private readonly string _database = $"cbp_test_{Guid.NewGuid():N}";
    private string _adminConnection;

    public HttpClient Client { get; private set; }
    public NotificationLog Notifications { get; } = new();
    public static JsonSerializerOptions Json { get; } = new(JsonSerializerDefaults.Web);

    public async Task InitializeAsync()
    {
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        _adminConnection = configuration.GetConnectionString("Default");
        // Runs on the admin connection, because CreateClient below builds the host, and
        // ConfigureWebHost points it at this new database.
        await ExecuteAsync($"CREATE DATABASE \"{_database}\"");
        Client = CreateClient();
        // Read from the started host's configuration, so the token is signed with whatever the
        // host holds under Jwt:Key.
        var key = Services.GetRequiredService<IConfiguration>()["Jwt:Key"];
        // Every claim is a string; the token expires one hour after it is made (see Token).
        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token(key, ("UserId", "7"), ("RealName", "Tester"), ("ProjectId", "100"), ("OwnerId", "10")));
    }

    /// <summary>
    /// Hides the base method because IAsyncLifetime wants a Task. The host is disposed first, then
    /// the pools are cleared so no idle pooled connection to the test database is left, and FORCE
    /// ends any connection that remains, because PostgreSQL will not drop a database that is still
    /// in use.
    /// </summary>
    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await ExecuteAsync($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        // Keeps the host, user and password of the admin connection and swaps only the database.
        builder.UseSetting("ConnectionStrings:Default", new NpgsqlConnectionStringBuilder(_adminConnection) { Database = _database }.ConnectionString);
        // Adding the log as an ILoggerProvider lets the host's own logging feed Notifications.
        builder.ConfigureTestServices(services => services.AddSingleton<ISyncResultProbe, SyncResultProbe>().AddSingleton<ILoggerProvider>(Notifications));
    }

    public static string Token(string key, params (string Type, string Value)[] claims) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity(claims.Select(c => new Claim(c.Type, c.Value))),
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256),
    });

    /// <summary>
    /// Publishes through the host's CAP publisher, so the message takes the same transport the
    /// program's subscribers listen on.
    /// </summary>
    public Task PublishAsync<T>(string topic, T message) => Services.GetRequiredService<ICapPublisher>().PublishAsync(topic, message);

    public async Task<T> PostAsync<T>(string url, object body)
    {
        // Web defaults write and read camelCase names; EnsureSuccessStatusCode throws on any
        // non-2xx status, which fails the test.
        var response = await Client.PostAsJsonAsync(url, body, Json);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(Json);
    }

    public async Task<T> GetAsync<T>(string url)
    {
        var response = await Client.GetAsync(url);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(Json);
    }

    /// <summary>Polls until the condition holds, for what CAP delivers in the background.</summary>
    public static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        // Reads at most 101 times, 100 ms apart, so it gives up after about 10 seconds plus the
        // time the reads take.
        var value = await read();
        for (var i = 0; i < 100 && !done(value); i++)
        {
            await Task.Delay(100);
            value = await read();
        }
        // Checks the last value read, so a condition that first holds on the final read still
        // passes.
        Assert.True(done(value), "not reached in time");
        return value;
    }

    private async Task ExecuteAsync(string sql)
    {
        // Uses the admin connection's own database, because PostgreSQL cannot create or drop the
        // database a session is connected to.
        await using var connection = new NpgsqlConnection(_adminConnection);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}

/// <summary>
/// Test classes in this collection share one AppFixture, and with it one host and one database.
/// </summary>
[CollectionDefinition(nameof(AppCollection))]
public class AppCollection : ICollectionFixture<AppFixture> { }

public interface ISyncResultProbe { }

/// <summary>Receives the sync results published on the test's result topic.</summary>
public class SyncResultProbe : ISyncResultProbe, ICapSubscribe
{
    /// <summary>
    /// Static and never cleared here, so it keeps the results of earlier tests and of every probe
    /// instance.
    /// </summary>
    public static ConcurrentQueue<SyncResult> Received { get; } = new();

    [CapSubscribe(AppFixture.ResultTopic)]
    public void OnResult(SyncResult result) => Received.Enqueue(result);

    /// <summary>The material use applications published to the warehouse.</summary>
    public static ConcurrentQueue<List<RenneVik.Warehouse.Request.AddApplyRequest>> UseApplies { get; } = new();

    /// <summary>
    /// Listens on the program's own use-apply topic, so the tests see what the program sends to the
    /// warehouse.
    /// </summary>
    [CapSubscribe(RenneVik.CAP.CAPConfig.Topic_Warehouse_UseApply)]
    public void OnUseApply(List<RenneVik.Warehouse.Request.AddApplyRequest> applies) => UseApplies.Enqueue(applies);
}

/// <summary>The notifications the notification stand-in writes to the log.</summary>
public sealed class NotificationLog : ILoggerProvider
{
    public ConcurrentQueue<string> Lines { get; } = new();

    /// <summary>
    /// Only categories ending in NotificationClient are captured; every other logger is discarded.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => categoryName.EndsWith("NotificationClient") ? new Logger(Lines) : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

    public void Dispose() { }

    /// <summary>Waits until a notification of the type reaches the user.</summary>
    public Task<bool> SentAsync(int type, long userId) =>
        AppFixture.EventuallyAsync(() => Task.FromResult(Lines.Any(l => l.StartsWith($"Notification {type} to user {userId} "))), sent => sent);

    private sealed class Logger(ConcurrentQueue<string> lines) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        /// <summary>
        /// Records every level, since IsEnabled is always true, as the formatter's text.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => lines.Enqueue(formatter(state, exception));
    }
}
