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

    /// <summary>
    /// 写入月度呈报的订单记录
    /// </summary>
    public Task<bool> CreateAsync(CreateStatusChangeLogs request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取订单的指定标题（逗号分隔）的变更记录
    /// </summary>
    public Task<IEnumerable<StatusChangeLogsResponse>> GetChangeRecord(List<long> orderIds, string titles, CancellationToken cancellationToken = default);

    /// <summary>
    /// 记录订单状态由旧值变为新值
    /// </summary>
    public Task<bool> AddAsync(long orderId, StatusCategoryEnum category, int oldState, int? newState, string text, CancellationToken cancellationToken = default);
}
