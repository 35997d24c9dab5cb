/*
 * Maps four SqlSugar tables used by production. A scheduling row points to its production task
 * through TaskId. A task points to its sales order through SoId and to a product through Goodid. A
 * sales order points to a project through ProjectId. Each table has a long Id key, which IBaseId
 * exposes to the generic repository.
 */
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity;

/// <summary>
/// 调度单（生产执行）
/// </summary>
[SugarTable("ProductionScheduling", "调度单")]
[SysTable]
public class ProductionScheduling : IDataEntity, IBaseId
{
    /// <summary>
    /// The column is a primary key but not an identity, so nothing generates the value and it must
    /// be set before insert.
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    /// <summary>
    /// Holds the Id of a ProductionTask row; the attribute declares no relation, so the link exists
    /// only as a stored number.
    /// </summary>
    [SugarColumn(ColumnDescription = "生产任务ID")]
    public virtual long TaskId { get; set; }

    /// <summary>
    /// No length is given, so SqlSugar's default string length applies when it creates the table.
    /// </summary>
    [SugarColumn(ColumnDescription = "调度单号")]
    public virtual string SchedulingNo { get; set; }

    [SugarColumn(ColumnDescription = "产线ID")]
    public virtual long WorkcenterId { get; set; }
}

/// <summary>
/// 生产任务
/// </summary>
[SugarTable("ProductionTask", "生产任务")]
[SysTable]
public class ProductionTask : IDataEntity, IBaseId
{
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    /// <summary>
    /// Holds the Id of a SalesOrder row.
    /// </summary>
    [SugarColumn(ColumnDescription = "销售订单ID")]
    public virtual long SoId { get; set; }

    [SugarColumn(ColumnDescription = "产品（物料）ID")]
    public virtual long Goodid { get; set; }
}

/// <summary>
/// 销售订单
/// </summary>
[SugarTable("SalesOrder", "销售订单")]
[SysTable]
public class SalesOrder : IDataEntity, IBaseId
{
    /// <summary>
    /// The column is a primary key but not an identity, like the other keys here.
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    [SugarColumn(ColumnDescription = "项目ID")]
    public virtual long ProjectId { get; set; }

    [SugarColumn(ColumnDescription = "销售订单号")]
    public virtual string SoCode { get; set; }
}

/// <summary>
/// 物料基础信息
/// </summary>
[SugarTable("MaterialBasic", "物料基础信息")]
[SysTable]
public class MaterialBasic : IDataEntity, IBaseId
{
    /// <summary>
    /// The column is a primary key but not an identity; the code and name columns below carry no
    /// uniqueness constraint.
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    [SugarColumn(ColumnDescription = "物料编码")]
    public virtual string MaterialCode { get; set; }

    [SugarColumn(ColumnDescription = "物料名称")]
    public virtual string MaterialName { get; set; }

    [SugarColumn(ColumnDescription = "规格")]
    public virtual string Specification { get; set; }
}
