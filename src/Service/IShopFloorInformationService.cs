using System.Threading;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.CBP.Response.Information;
using RenneVik.Request;

namespace RenneVik.CBP.Service;

/// <summary>
/// 车间基础信息接口
/// </summary>
public interface IShopFloorInformationService : IService
{
    /// <summary>
    /// 设置车间基础信息状态
    /// </summary>
    /// <param name="request">传入车间ID集合</param>
    /// <param name="cancellationToken">消息线程</param>
    /// <returns></returns>
    public Task<bool> SetDisabledAsync(KeyValue<IEnumerable<long>, bool> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取有效车间的可生产数据
    /// </summary>
    /// <param name="ratioPlanId">配比批次Id</param>
    /// <param name="cancellationToken">消息线程</param>
    /// <returns></returns>
    public Task<IEnumerable<CanApplyVolumeResponse>> GetShopFloorItemsAsync(long ratioPlanId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取车间基础信息分页列表
    /// </summary>
    /// <param name="request">传入车间基础信息 分页查询条件</param>
    /// <returns></returns>
    public Task<IPagedList<ShopFloorInformationItemResponse>> PageAsync(PageShopFloorInformationRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取车间基础信息列表
    /// </summary>
    /// <param name="request">传入车间基础信息 列表查询条件</param>
    /// <returns></returns>
    public Task<IEnumerable<ShopFloorInformationItemResponse>> GetListAsync(ListShopFloorInformationRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取单条车间基础信息实体对象
    /// </summary>
    /// <param name="request">传入 键请求实体</param>
    /// <returns></returns>
    public Task<ShopFloorInformationResponse> GetAsync(KeyShopFloorInformationRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设置车间基础信息
    /// </summary>
    /// <param name="request">传入设置车间基础信息 请求实体</param>
    /// <returns></returns>
    public Task<bool> SetAsync(SetShopFloorInformationRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 同步车间基础信息
    /// </summary>
    /// <param name="request">同步车间基础信息请求实体</param>
    /// <returns></returns>
    public Task<bool> SyncAsync(SyncRequest<SetShopFloorInformationRequest> request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除车间基础信息
    /// </summary>
    /// <param name="request">传入 键请求实体</param>
    /// <returns></returns>
    public Task<bool> DeleteAsync(KeyShopFloorInformationRequest request, CancellationToken cancellationToken = default);
}
