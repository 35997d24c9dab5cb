/*
 * Receives CAP messages on topics named from the application name, the entity name Orders and an
 * event suffix, and hands each one to IOrdersService through the ExecuteAsync helper inherited
 * from BaseCapSubscribe. That helper works with the IServiceScopeFactory given to the constructor.
 * There are two groups of handlers. The notification handlers check their payload first and return
 * a completed task when it fails the check, so the service is never called. The Set, Sync and
 * Delete handlers pass the request on with no checks.
 */
using DotNetCore.CAP;
using Furion.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.Request;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.Enums;
namespace RenneVik.CBP.Service;

/// <summary>
///     需求表Order订阅服务类
/// </summary>
[Description("需求表Order订阅服务类")]
[DisplayName("需求表Order订阅服务类")]
public class OrdersSubscriberService : BaseCapSubscribe<IOrdersService>, IOrdersSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    /// WMS发起的提料通知 通知生产经理发起提料
    /// </summary>
    /// <param name="id">订单ID</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [DisplayName("发起提料->发送给生产经理消息")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:SendPickUpMessage")]
    public virtual Task SendPickUpMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // An id of zero or less cannot name a stored order. The handler returns a completed task,
        // so the message ends without any work and the service is not called.
        if (id <=  0) return Task.CompletedTask;
        // The cancellation token is captured by the lambda and passed to the service call, so
        // cancelling the subscriber also cancels the service work.
        return ExecuteAsync(service => service.SendPickUpMessageAsync(id, cancellationToken));
    }


    /// <summary>
    /// 搅拌站收到新的混凝土需求
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("搅拌站收到新的混凝土需求")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:SendToSchedulingMessage")]
    public virtual Task SendToSchedulingMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // This is the same guard as in the other id-based handlers: a non-positive id returns at
        // once and no scheduling notification is sent.
        if (id <= 0) return Task.CompletedTask;
        // A valid id is forwarded unchanged, and the service does all the loading and notifying
        // for the order.
        return ExecuteAsync(service => service.SendToSchedulingMessageAsync(id, cancellationToken));
    }

    /// <summary>
    /// 混凝土订单已排产
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("混凝土订单已排产")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:SendScheduledMessage")]
    public virtual Task SendScheduledMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // A non-positive id is dropped here before any scope or service is touched.
        if (id <= 0) return Task.CompletedTask;
        // The returned task comes from ExecuteAsync, so a failure in the service call surfaces
        // from this handler.
        return ExecuteAsync(service => service.SendScheduledMessageAsync(id, cancellationToken));
    }

    /// <summary>
    /// 混凝土发车配送
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("混凝土发车配送")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:SendDeliveryMessage")]
    [Produces(typeof(ValueText<long>))]
    public virtual Task SendDeliveryMessageAsync(ValueText<long> request, CancellationToken cancellationToken = default)
    {
        // The request goes on only when HasVal passes, Value is positive and Text is empty by
        // IsEmpty. For example, {Value = 5, Text = ""} is forwarded, while {Value = 5, Text = "x"}
        // or {Value = 0} ends silently.
        if (!request.HasVal() || request.Value <= 0 || !request.Text.IsEmpty()) return Task.CompletedTask;
        // The whole ValueText is forwarded rather than just the id, so the service receives the
        // same request object that passed the check above.
        return ExecuteAsync(service => service.SendDeliveryMessageAsync(request, cancellationToken));
    }

    /// <summary>
    /// 混凝土超量补单提醒
    /// </summary>
    /// <param name="id">订单id</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("混凝土超量补单提醒")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:SendOverageMessage")]
    public virtual Task SendOverageMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // Overage reminders for a non-positive order id are ignored, just as in the other id-based
        // handlers.
        if (id <=0) return Task.CompletedTask;
        // Only ids that passed the check reach the overage notification in the service.
        return ExecuteAsync(service => service.SendOverageMessageAsync(id, cancellationToken));
    }


    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public OrdersSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    ///     设置需求表Order
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置需求表Order")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:Set")]
    [Produces(typeof(SetOrdersRequest))]
    public virtual Task SetAsync(SetOrdersRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SetAsync(request, cancellationToken));

    /// <summary>
    ///    同步需求表Order
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("同步需求表Order")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:Sync")]
    [Produces(typeof(SyncRequest<SetOrdersRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetOrdersRequest> request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

    /// <summary>
    ///     删除需求表Order
    /// </summary>
    /// <param name="request">主键查询对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("删除需求表Order")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(Orders)}:Delete")]
    [Produces(typeof(KeyOrdersRequest))]
    public virtual Task DeleteAsync(KeyOrdersRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
}
