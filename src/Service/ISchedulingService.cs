using RenneVik.CBP.Request;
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

    /// <summary>
    /// 获取单条排产
    /// </summary>
    public Task<SchedulingResponse> GetAsync(KeySchedulingRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 结束订单的全部排产与订单
    /// </summary>
    public Task<bool> SetEndDispatchAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取订单的排产
    /// </summary>
    public Task<IEnumerable<SchedulingItemResponse>> GetSchedulingPlanned(List<long> orderIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// 排产查询
    /// </summary>
    public SugarQueryable<Scheduling> AsQueryable();
}

/// <summary>
/// 配送批次服务接口
/// </summary>
public interface IShipLotsTableService : IService
{
    /// <summary>
    /// 获取配送批次列表
    /// </summary>
    public Task<IEnumerable<ShipLotsTableItemResponse>> GetListAsync(ShipLotsTableRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取排产的配送批次
    /// </summary>
    public Task<IEnumerable<ShipLotsTableItemResponse>> GetListBySchId(IEnumerable<long> schedulingIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取订单的排产的配送批次
    /// </summary>
    public Task<IEnumerable<ShipLotsTableItemResponse>> GetShipLotsTableBashByOrderIdsAsync(IEnumerable<long> orderIds, CancellationToken cancellationToken = default);
}

/// <summary>
/// 生产批次服务接口
/// </summary>
public interface IProductionBatchService : IService
{
    /// <summary>
    /// 添加生产批次
    /// </summary>
    public Task<bool> AddAsync(long schedulingId, string batchNum, decimal number, CancellationToken cancellationToken = default);
}

/// <summary>
/// 排产打印记录服务接口
/// </summary>
public interface ISchedulPrintLogService : IService { }

/// <summary>
/// 转产记录服务接口
/// </summary>
public interface ITransferLogService : IService { }
