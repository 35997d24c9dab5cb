/*
 * Interfaces for raw-material requisitions. The service side creates an order's requisition from
 * its ratio details, changes the approval status of production batches and records the warehouse's
 * audit result; each of these returns a success flag. The subscriber interface takes the same two
 * request types but returns a plain Task.
 */
using RenneVik.CBP.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 原材料申领服务接口
/// </summary>
public interface IRawMaterialRrequisitionService : IService
{
    /// <summary>
    /// 按订单的配比明细生成原材料申领并提交仓库
    /// </summary>
    public Task<bool> AddAsync(long orderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 变更生产批次的申领审批结果
    /// </summary>
    public Task<bool> ChangeStatusAsync(ChangeStatusRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 仓库的审核结果
    /// </summary>
    public Task<bool> UpdateApply(ApplyAuditRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// 原材料申领订阅服务接口
/// </summary>
public interface IRawMaterialRrequisitionSubscriberService
{
    /// <summary>
    /// Takes the same request as the service's ChangeStatusAsync, but the caller gets no success
    /// flag back.
    /// </summary>
    public Task ChangeStatusAsync(ChangeStatusRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the ApplyAuditRequest that UpdateApply also takes, but here the token is optional and
    /// nothing is returned.
    /// </summary>
    public Task SyncOuterAudltAsync(ApplyAuditRequest request, CancellationToken cancellationToken = default);
}
