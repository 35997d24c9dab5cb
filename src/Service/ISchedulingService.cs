using RenneVik.CBP.Response;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 排产服务接口
/// </summary>
public interface ISchedulingService : IService
{
    /// <summary>
    /// 获取订单的排产明细（含配送批次）
    /// </summary>
    public Task<IEnumerable<SchedulingResponse>> GetSclhehulingDetailAsync(long orderId, CancellationToken cancellationToken = default);
}
