/*
 * Declares contracts for material ratios and their detail rows. The ratio service and the detail
 * service each offer bool-returning set, sync and delete calls. The detail service adds a read by
 * ids, a delete of every detail under one host id, and a batch insert that takes a List. Each
 * service has a subscriber counterpart that repeats its three write methods with the same
 * requests, but returns plain Task and does not extend IService.
 */
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 原材料配比服务接口
/// </summary>
public interface IMaterialRatioService : IService
{
    /// <summary>
    /// 设置原材料配比
    /// </summary>
    public Task<bool> SetAsync(SetMaterialRatioRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步原材料配比
    /// </summary>
    public Task<bool> SyncAsync(SyncRequest<SetMaterialRatioRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除原材料配比
    /// </summary>
    public Task<bool> DeleteAsync(KeyMaterialRatioRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 原材料配比订阅服务接口
/// </summary>
public interface IMaterialRatioSubscriberService
{
    /// <summary>
    /// Same parameters as IMaterialRatioService.SetAsync, but completion carries no bool result.
    /// </summary>
    public Task SetAsync(SetMaterialRatioRequest request, CancellationToken cancellationToken = default);
    public Task SyncAsync(SyncRequest<SetMaterialRatioRequest> request, CancellationToken cancellationToken = default);
    public Task DeleteAsync(KeyMaterialRatioRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 原材料配比明细服务接口
/// </summary>
public interface IMaterialRatioDetailService : IService
{
    /// <summary>
    /// 获取配比的明细
    /// </summary>
    public Task<IEnumerable<MaterialRatioDetailItemResponse>> GetListByIdsAsync(IEnumerable<long> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除配比的全部明细
    /// </summary>
    public Task<bool> DeleteByHostIdAsync(long hostId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 批量新增明细
    /// </summary>
    public Task<bool> SetBashAsync(List<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设置原材料配比明细
    /// </summary>
    public Task<bool> SetAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步原材料配比明细
    /// </summary>
    public Task<bool> SyncAsync(SyncRequest<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除原材料配比明细
    /// </summary>
    public Task<bool> DeleteAsync(KeyMaterialRatioDetailRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 原材料配比明细订阅服务接口
/// </summary>
public interface IMaterialRatioDetailSubscriberService
{
    /// <summary>
    /// Mirrors IMaterialRatioDetailService.SetAsync without a result; the detail subscriber has no
    /// counterpart for the batch insert, the read by ids or the delete by host id.
    /// </summary>
    public Task SetAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default);
    public Task SyncAsync(SyncRequest<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default);
    public Task DeleteAsync(KeyMaterialRatioDetailRequest request, CancellationToken cancellationToken = default);
}
