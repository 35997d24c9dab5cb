/*
 * Exposes back-warehouse records as a composable query by passing the injected repository's
 * queryable straight through, so filtering, paging and execution are left to the caller.
 */
using RenneVik.CBP.DataEntity;
using RenneVik.DataAccess.SqlSugar;

namespace RenneVik.CBP.Service;

/// <summary>
/// 退库记录接口
/// </summary>
public interface IBackWarehouseService
{
    /// <summary>
    /// 退库记录查询
    /// </summary>
    public SugarQueryable<BackWarehouse> AsQueryable();
}

/// <summary>
/// 退库记录
/// </summary>
public class BackWarehouseService(ISqlSugarRepository<BackWarehouse> repository) : IBackWarehouseService, ITransient
{
    public SugarQueryable<BackWarehouse> AsQueryable() => repository.AsQueryable();
}
