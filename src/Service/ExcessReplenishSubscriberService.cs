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
///     超量补单订阅服务类
/// </summary>
[Description("超量补单订阅服务类")]
[DisplayName("超量补单订阅服务类")]
public class ExcessReplenishSubscriberService : BaseCapSubscribe<IExcessReplenishService>, IExcessReplenishSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public ExcessReplenishSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    ///     设置超量补单
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置超量补单")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ExcessReplenish)}:Set")]
    [Produces(typeof(SetExcessReplenishRequest))]
    public virtual Task SetAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SetAsync(request, cancellationToken));

    /// <summary>
    ///    同步超量补单
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("同步超量补单")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ExcessReplenish)}:Sync")]
    [Produces(typeof(SyncRequest<SetExcessReplenishRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetExcessReplenishRequest> request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

    /// <summary>
    ///     删除超量补单
    /// </summary>
    /// <param name="request">主键查询对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("删除超量补单")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(ExcessReplenish)}:Delete")]
    [Produces(typeof(KeyExcessReplenishRequest))]
    public virtual Task DeleteAsync(KeyExcessReplenishRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
}
