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
///     RawMaterialRrequisition订阅服务类
/// </summary>
[Description("RawMaterialRrequisition订阅服务类")]
[DisplayName("RawMaterialRrequisition订阅服务类")]
public class RawMaterialRrequisitionSubscriberService : BaseCapSubscribe<IRawMaterialRrequisitionService>, IRawMaterialRrequisitionSubscriberService, ICapSubscribe, ISingleton
{
    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="scopeFactory">服务范围工厂</param>
    public RawMaterialRrequisitionSubscriberService(IServiceScopeFactory scopeFactory)
        : base(scopeFactory)
    {
    }

    /// <summary>
    /// 变更审批结果状态
    /// </summary>
    /// <param name="request">审批结果</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("变更审批结果状态")]
    [CapSubscribe($"{AppInfo.AppName}.{nameof(RawMaterialRrequisition)}:ChangeStatus")]
    [Produces(typeof(ChangeStatusRequest))]
    public virtual Task ChangeStatusAsync(ChangeStatusRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.ChangeStatusAsync(request, cancellationToken));

    /// <summary>
    /// 推送审批结果
    /// </summary>
    /// <param name="request">审批结果</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [Description("设置审批结果")]
    [CapSubscribe("RenneVik.Cbp.RawMaterialRrequisition:OuterAudit")]
    [Produces(typeof(ApplyAuditRequest))]
    public virtual Task SyncOuterAudltAsync(ApplyAuditRequest request, CancellationToken cancellationToken = default)
        => ExecuteAsync(service => service.UpdateApply(request, cancellationToken));
}
