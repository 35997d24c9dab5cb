/*
 * Totals the production capacity of the workshops each order is scheduled in. The database join
 * and filter run first, and the grouping is done in memory on the fetched pairs.
 */
using RenneVik.CBP.DataEntity;
using RenneVik.DataAccess.SqlSugar;

namespace RenneVik.CBP.Service;

/// <summary>
/// 订单产能汇总接口
/// </summary>
public interface ISumCapacityService
{
    /// <summary>
    /// 每个订单排产车间的产能合计（Key 订单ID）
    /// </summary>
    public Task<IEnumerable<KeyValue<long, decimal>>> GetCapacityAsync(List<long> orderIds);
}

/// <summary>
/// 订单产能汇总
/// </summary>
public class SumCapacityService(ISqlSugarRepository<Scheduling> repository) : ISumCapacityService, ITransient
{
    /// <summary>
    /// The inner join drops schedulings whose workshop row is missing. Each scheduling counts once,
    /// so a workshop used twice counts twice. Orders with no scheduling are left out rather than
    /// given 0. Example: order 7 scheduled in workshops of capacity 30 and 50 yields {Key 7, Value
    /// 80}.
    /// </summary>
    public async Task<IEnumerable<KeyValue<long, decimal>>> GetCapacityAsync(List<long> orderIds) =>
        (await repository.AsQueryable().InnerJoin<ShopFloorInformation>((s, shop) => shop.Id == s.ProductionWorkShopId)
            .Where(s => orderIds.Contains(s.OrderId)).Select((s, shop) => new { s.OrderId, shop.ProductionCapacity }).ToListAsync())
        .GroupBy(c => c.OrderId).Select(g => new KeyValue<long, decimal> { Key = g.Key, Value = g.Sum(c => c.ProductionCapacity) }).ToList();
}
