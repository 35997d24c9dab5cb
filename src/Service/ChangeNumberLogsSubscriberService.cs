using DotNetCore.CAP;
using Furion.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.Request;

namespace RenneVik.CBP.Service;

/// <summary>
///     ChangeNumberLogs订阅服务类
/// </summary>
[Description("ChangeNumberLogs订阅服务类")]
[DisplayName("ChangeNumberLogs订阅服务类")]
public class ChangeNumberLogsSubscriberService : BaseCapSubscribe<IChangeNumberLogsService>, IChangeNumberLogsSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public ChangeNumberLogsSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    ///     设置ChangeNumberLogs
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置ChangeNumberLogs")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ChangeNumberLogs)}:Set")]
    [Produces(typeof(SetChangeNumberLogsRequest))]
    public virtual Task SetAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SetAsync(request, cancellationToken));

    /// <summary>
    ///    同步ChangeNumberLogs
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("同步ChangeNumberLogs")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ChangeNumberLogs)}:Sync")]
    [Produces(typeof(SyncRequest<SetChangeNumberLogsRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetChangeNumberLogsRequest> request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

    /// <summary>
    ///     删除ChangeNumberLogs
    /// </summary>
    /// <param name="request">主键查询对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("删除ChangeNumberLogs")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ChangeNumberLogs)}:Delete")]
    [Produces(typeof(KeyChangeNumberLogsRequest))]
    public virtual Task DeleteAsync(KeyChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
}
