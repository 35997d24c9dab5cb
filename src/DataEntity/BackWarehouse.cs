/*
 * Maps a SqlSugar table of return-to-stock records, each linking a returned quantity to an order
 * by its id.
 */
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity;

/// <summary>
/// 退库记录
/// </summary>
[SugarTable("BackWarehouse", "退库记录")]
[SysTable]
public class BackWarehouse : IDataEntity, IBaseId
{
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    [SugarColumn(ColumnDescription = "订单ID")]
    public virtual long OrderId { get; set; }

    /// <summary>
    /// Holds the returned quantity, per its column description, not an order number.
    /// </summary>
    [SugarColumn(ColumnDescription = "退库数量")]
    public virtual decimal OrderNumber { get; set; }
}
