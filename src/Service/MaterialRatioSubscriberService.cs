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
///     原材料配比 订阅服务类
/// </summary>
[Description("原材料配比 订阅服务类")]
[DisplayName("原材料配比 订阅服务类")]
public class MaterialRatioSubscriberService : BaseCapSubscribe<IMaterialRatioService>, IMaterialRatioSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public MaterialRatioSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    ///     设置原材料配比 
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置原材料配比 ")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatio)}:Set")]
    [Produces(typeof(SetMaterialRatioRequest))]
    public virtual Task SetAsync(SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SetAsync(request, cancellationToken));

    /// <summary>
    ///    同步原材料配比 
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("同步原材料配比 ")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatio)}:Sync")]
    [Produces(typeof(SyncRequest<SetMaterialRatioRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetMaterialRatioRequest> request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

    /// <summary>
    ///     删除原材料配比 
    /// </summary>
    /// <param name="request">主键查询对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("删除原材料配比 ")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatio)}:Delete")]
    [Produces(typeof(KeyMaterialRatioRequest))]
    public virtual Task DeleteAsync(KeyMaterialRatioRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
}
