using DotNetCore.CAP;
using Furion;

namespace RenneVik.CAP;

/// <summary>Publishes messages of the product through CAP.</summary>
public static class MessageCenter
{
    /// <summary>Publishes a sync's result on the topic its sender named.</summary>
    public static Task PublishSyncResultAsync(string resultEventId, SyncResult result, CancellationToken cancellationToken = default) =>
        App.GetRequiredService<ICapPublisher>().PublishAsync(resultEventId, result, cancellationToken: cancellationToken);
}

/// <summary>Base of the CAP subscribers: runs each message on the service in a scope of its own.</summary>
public abstract class BaseCapSubscribe<TService>(IServiceScopeFactory scopeFactory)
{
    protected async Task ExecuteAsync(Func<TService, Task> action)
    {
        using var scope = scopeFactory.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}

/// <summary>Topics of other services of the product.</summary>
public static class CAPConfig
{
    /// <summary>The warehouse's topic for material use applications (a list of AddApplyRequest).</summary>
    public const string Topic_Warehouse_UseApply = "RenneVik.Warehouse.UseApply:Add";
}
