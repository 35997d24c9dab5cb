/*
 * Declares the excess-replenish contract: a bulk read of replenish rows for a set of order ids,
 * and bool-returning set, sync and delete calls. A subscriber interface mirrors the three writes
 * with the same request types but returns plain Task.
 */
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 超量补单服务接口
/// </summary>
public interface IExcessReplenishService : IService
{
    /// <summary>
    /// 获取订单的超量补单
    /// </summary>
    public Task<IEnumerable<ExcessReplenishItemResponse>> GetListByOrderIdSAsync(IEnumerable<long> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设置超量补单
    /// </summary>
    public Task<bool> SetAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步超量补单
    /// </summary>
    public Task<bool> SyncAsync(SyncRequest<SetExcessReplenishRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除超量补单
    /// </summary>
    public Task<bool> DeleteAsync(KeyExcessReplenishRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 超量补单订阅服务接口
/// </summary>
public interface IExcessReplenishSubscriberService
{
    /// <summary>
    /// Does not extend IService and yields no success flag, unlike IExcessReplenishService.SetAsync
    /// with the same parameters.
    /// </summary>
    public Task SetAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default);
    public Task SyncAsync(SyncRequest<SetExcessReplenishRequest> request, CancellationToken cancellationToken = default);
    public Task DeleteAsync(KeyExcessReplenishRequest request, CancellationToken cancellationToken = default);
}
