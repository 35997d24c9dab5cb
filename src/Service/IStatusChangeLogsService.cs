using RenneVik.CBP.Request;

namespace RenneVik.CBP.Service;

/// <summary>
/// 订单状态变更记录接口
/// </summary>
public interface IStatusChangeLogsService
{
    /// <summary>
    /// 插入数据（ischange为false时，已有同一订单同一状态的记录只修改其内容）
    /// </summary>
    public Task<bool> AddStatusChangeLogs(SetStatusChangeRequest request, bool ischange = false, CancellationToken cancellationToken = default);
}
