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
///     原材料配比明细订阅服务类
/// </summary>
[Description("原材料配比明细订阅服务类")]
[DisplayName("原材料配比明细订阅服务类")]
public class MaterialRatioDetailSubscriberService : BaseCapSubscribe<IMaterialRatioDetailService>, IMaterialRatioDetailSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public MaterialRatioDetailSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    ///     设置原材料配比明细
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置原材料配比明细")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatioDetail)}:Set")]
    [Produces(typeof(SetMaterialRatioDetailRequest))]
    public virtual Task SetAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SetAsync(request, cancellationToken));

    /// <summary>
    ///    同步原材料配比明细
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("同步原材料配比明细")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatioDetail)}:Sync")]
    [Produces(typeof(SyncRequest<SetMaterialRatioDetailRequest>))]
    public virtual Task SyncAsync(SyncRequest<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

    /// <summary>
    ///     删除原材料配比明细
    /// </summary>
    /// <param name="request">主键查询对象</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("删除原材料配比明细")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(MaterialRatioDetail)}:Delete")]
    [Produces(typeof(KeyMaterialRatioDetailRequest))]
    public virtual Task DeleteAsync(KeyMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
}
