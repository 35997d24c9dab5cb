/*
 * Declares the order contract: reading one order by key, bool-returning set, sync and delete,
 * targeted updates for the standby flag, the ratio-plan link and ending an order, a monthly status
 * summary from Run with a nullable month, and five sends from SendPickUpMessageAsync to
 * SendOverageMessageAsync. UpdateEndOrder is the only method here without a default cancellation
 * token, so callers must pass one. IOrdersSubscriberService repeats the five sends and the three
 * writes with identical parameters, but returns plain Task and leaves out the reads and targeted
 * updates.
 */
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 需求表Order服务接口
/// </summary>
public interface IOrdersService : IService
{
    /// <summary>
    /// 获取单条需求表Order
    /// </summary>
    public Task<OrdersResponse> GetAsync(KeyOrdersRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设置需求表Order
    /// </summary>
    public Task<bool> SetAsync(SetOrdersRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步需求表Order
    /// </summary>
    public Task<bool> SyncAsync(SyncRequest<SetOrdersRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除需求表Order
    /// </summary>
    public Task<bool> DeleteAsync(KeyOrdersRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 修改补单状态
    /// </summary>
    public Task<bool> UpdateStandbyAsync(long orderid, CancellationToken cancellationToken = default);

    /// <summary>
    /// 更新订单表关联的配合比关系
    /// </summary>
    public Task<bool> SetRatioPlanIdAsync(long ratioPlanId, long concreteLabelId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 结束订单
    /// </summary>
    public Task<bool> UpdateEndOrder(long orderId, CancellationToken cancellationToken);

    /// <summary>
    /// 订单月度统计
    /// </summary>
    public Task<OrdersStatusResponse> Run(DateTime? orderMonth, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发起提料->发送给生产经理消息
    /// </summary>
    public Task<bool> SendPickUpMessageAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 排产发送消息
    /// </summary>
    public Task<bool> SendToSchedulingMessageAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 混凝土订单已排产
    /// </summary>
    public Task<bool> SendScheduledMessageAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 混凝土发车配送
    /// </summary>
    public Task<bool> SendDeliveryMessageAsync(ValueText<long> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 混凝土超量补单提醒
    /// </summary>
    public Task<bool> SendOverageMessageAsync(long id, CancellationToken cancellationToken = default);
}

/// <summary>
/// 需求表Order订阅服务接口
/// </summary>
public interface IOrdersSubscriberService
{
    /// <summary>
    /// Each method here matches an IOrdersService member by name and parameters; only the return
    /// type differs.
    /// </summary>
    public Task SendPickUpMessageAsync(long id, CancellationToken cancellationToken = default);
    public Task SendToSchedulingMessageAsync(long id, CancellationToken cancellationToken = default);
    public Task SendScheduledMessageAsync(long id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a ValueText&lt;long&gt; pair rather than an id, as the matching IOrdersService
    /// delivery send does.
    /// </summary>
    public Task SendDeliveryMessageAsync(ValueText<long> request, CancellationToken cancellationToken = default);
    public Task SendOverageMessageAsync(long id, CancellationToken cancellationToken = default);
    public Task SetAsync(SetOrdersRequest request, CancellationToken cancellationToken = default);
    public Task SyncAsync(SyncRequest<SetOrdersRequest> request, CancellationToken cancellationToken = default);
    public Task DeleteAsync(KeyOrdersRequest request, CancellationToken cancellationToken = default);
}
