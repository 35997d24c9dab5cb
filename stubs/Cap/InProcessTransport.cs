// Stand-in for a CAP message broker (none is reachable here): an in-process transport implementing CAP's ITransport,
// IConsumerClientFactory and IConsumerClient, so publish and subscribe work inside one process.
//
// Usage: services.AddCap(x => { x.UsePostgreSql(connStr); x.UseInProcessTransport(); });
// Each consumer group gets one unbounded channel; a published message is copied (with its cap-msg-group header set)
// into the channel of every group subscribed to its name. Consumers of one
// group compete for its messages, as on a broker queue. The hub is a singleton per service provider, nothing is static.
#nullable enable
using System.Collections.Concurrent;
using System.Threading.Channels;
using DotNetCore.CAP.Internal;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace DotNetCore.CAP;

public static class InProcessTransportCapOptionsExtensions
{
    /// <summary>Uses the in-process transport: messages published by this process go to this process's subscribers.</summary>
    public static CapOptions UseInProcessTransport(this CapOptions options)
    {
        options.RegisterExtension(new InProcessTransportOptionsExtension());
        return options;
    }
}

internal sealed class InProcessTransportOptionsExtension : ICapOptionsExtension
{
    public void AddServices(IServiceCollection services)
    {
        services.AddSingleton(new CapMessageQueueMakerService("InProcess"));
        services.TryAddSingleton<InProcessMessageHub>();
        services.TryAddSingleton<ITransport, InProcessTransport>();
        services.TryAddSingleton<IConsumerClientFactory, InProcessConsumerClientFactory>();
        services.AddHostedService<InProcessCapStarter>(); // registered before CAP's own Bootstrapper, so it starts first
    }
}

// On .NET 10 a BackgroundService's ExecuteAsync no longer holds up host start, so CAP's Bootstrapper would still be
// creating its tables while the app (or a test) already publishes. Starting CAP here, awaited, makes host start wait
// for it; CAP's Bootstrapper then finds it started and returns, and still stops it when the host stops.
internal sealed class InProcessCapStarter(IBootstrapper bootstrapper) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => bootstrapper.BootstrapAsync(cancellationToken);
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}

/// <summary>The in-memory "broker": one channel per consumer group, and the topics each group subscribed to.</summary>
public sealed class InProcessMessageHub(IServiceProvider services) : IDisposable
{
    internal static readonly BrokerAddress Address = new("InProcess", "in-process");

    private sealed class Group
    {
        public readonly Channel<TransportMessage> Channel = System.Threading.Channels.Channel.CreateUnbounded<TransportMessage>();
        public readonly ConcurrentDictionary<string, bool> Topics = new(StringComparer.Ordinal);
    }

    private readonly ConcurrentDictionary<string, Group> _groups = new(StringComparer.Ordinal);
    private readonly object _seedLock = new();
    private volatile bool _seeded;

    /// <summary>Declares that <paramref name="group"/> receives the given topics (idempotent, like declaring a queue binding).</summary>
    public void Subscribe(string group, IEnumerable<string> topics)
    {
        var g = _groups.GetOrAdd(group, _ => new Group());
        foreach (var topic in topics)
            g.Topics.TryAdd(topic, true);
    }

    public ChannelReader<TransportMessage> Reader(string group) => _groups.GetOrAdd(group, _ => new Group()).Channel.Reader;

    /// <summary>Copies the message to every group subscribed to its name; returns how many groups got it (0 is fine).</summary>
    public int Publish(TransportMessage message)
    {
        SeedFromSubscribers();
        var name = message.GetName();
        var body = message.Body.ToArray();
        var delivered = 0;
        foreach (var (groupName, g) in _groups)
        {
            if (!g.Topics.ContainsKey(name)) continue;
            var headers = new Dictionary<string, string?>(message.Headers) { [Headers.Group] = groupName };
            if (g.Channel.Writer.TryWrite(new TransportMessage(headers, body))) delivered++;
        }
        return delivered;
    }

    // CAP's consumers subscribe asynchronously after its dispatcher has started, so a message published right at startup
    // could find no group yet. Declare every group's bindings from CAP's subscriber cache first, as a durable broker
    // queue would already exist: such messages then wait in the group's channel until its consumer reads them.
    private void SeedFromSubscribers()
    {
        if (_seeded) return;
        lock (_seedLock)
        {
            if (_seeded) return;
            foreach (var (group, descriptors) in services.GetRequiredService<MethodMatcherCache>().GetCandidatesMethodsOfGroupNameGrouped())
                Subscribe(group, descriptors.Select(d => d.TopicName));
            _seeded = true;
        }
    }

    public void Dispose()
    {
        foreach (var g in _groups.Values) g.Channel.Writer.TryComplete();
    }
}

internal sealed class InProcessTransport(InProcessMessageHub hub) : ITransport
{
    public BrokerAddress BrokerAddress => InProcessMessageHub.Address;

    public Task<OperateResult> SendAsync(TransportMessage message)
    {
        try
        {
            hub.Publish(message);
            return Task.FromResult(OperateResult.Success);
        }
        catch (Exception ex)
        {
            return Task.FromResult(OperateResult.Failed(ex));
        }
    }
}

internal sealed class InProcessConsumerClientFactory(InProcessMessageHub hub) : IConsumerClientFactory
{
    public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent) =>
        Task.FromResult<IConsumerClient>(new InProcessConsumerClient(hub, groupName, groupConcurrent));
}

internal sealed class InProcessConsumerClient(InProcessMessageHub hub, string groupName, byte groupConcurrent) : IConsumerClient
{
    public BrokerAddress BrokerAddress => InProcessMessageHub.Address;
    public Func<TransportMessage, object?, Task>? OnMessageCallback { get; set; }
    public Action<LogMessageEventArgs>? OnLogCallback { get; set; }

    public Task SubscribeAsync(IEnumerable<string> topics)
    {
        hub.Subscribe(groupName, topics);
        return Task.CompletedTask;
    }

    // Reads the group's channel until CAP cancels. groupConcurrent > 1 (CapSubscribe GroupConcurrent) lets that many
    // messages be handled at once; otherwise one at a time, in order.
    public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        var gate = new SemaphoreSlim(Math.Max(1, (int)groupConcurrent));
        await foreach (var message in hub.Reader(groupName).ReadAllAsync(cancellationToken))
        {
            await gate.WaitAsync(cancellationToken);
            var handling = Task.Run(async () =>
            {
                try { await OnMessageCallback!(message, message); }
                catch (Exception ex) { OnLogCallback?.Invoke(new LogMessageEventArgs { LogType = MqLogType.ConsumeError, Reason = ex.ToString() }); }
                finally { gate.Release(); }
            }, CancellationToken.None);
            if (groupConcurrent <= 1) await handling;
        }
    }

    // CAP stores a received message before it commits, and retries failed executions from that storage itself, so there
    // is nothing to acknowledge; a rejected message (it could not even be stored) is dropped, not redelivered.
    public Task CommitAsync(object? sender) => Task.CompletedTask;
    public Task RejectAsync(object? sender) => Task.CompletedTask;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
