using RenneVik.CBP.Request;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// ChangeNumberLogs服务接口
/// </summary>
public interface IChangeNumberLogsService : IService
{
    /// <summary>
    /// 设置ChangeNumberLogs
    /// </summary>
    public Task<bool> SetAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步ChangeNumberLogs
    /// </summary>
    public Task<bool> SyncAsync(SyncRequest<SetChangeNumberLogsRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除ChangeNumberLogs
    /// </summary>
    public Task<bool> DeleteAsync(KeyChangeNumberLogsRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// ChangeNumberLogs订阅服务接口
/// </summary>
public interface IChangeNumberLogsSubscriberService
{
    /// <summary>
    /// 设置ChangeNumberLogs
    /// </summary>
    public Task SetAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步ChangeNumberLogs
    /// </summary>
    public Task SyncAsync(SyncRequest<SetChangeNumberLogsRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除ChangeNumberLogs
    /// </summary>
    public Task DeleteAsync(KeyChangeNumberLogsRequest request, CancellationToken cancellationToken = default);
}
