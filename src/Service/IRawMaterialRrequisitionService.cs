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
}
