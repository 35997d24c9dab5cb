/*
 * Maps one raw-material requisition row for SqlSugar and Furion. Each row links a production batch
 * (ProductionBatchId), a demand order (OrderId) and a raw material (RawMaterialId), and carries
 * quantity, unit, purpose, applicant and requested delivery time. The composite index leads with
 * ProductionBatchId and then RawMaterialId, so queries filtering by batch, or by batch and
 * material together, can use it; a query filtering only by material cannot use its leading column.
 * ApplicationStatus is stored as the ApplyStatus enum with a column default of 0. The last four
 * columns hold creator and modifier ids and times, through the ICreateBy, ICreateTime, IModifyBy
 * and IModifyTime interfaces.
 */
using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.Attributes;
using RenneVik.Enums;


namespace RenneVik.CBP.DataEntity;


/// <summary>
/// RawMaterialRrequisition原材料申领表 数据模型实体类
/// </summary>
[Serializable]
[SugarTable("RawMaterialRrequisition", "RawMaterialRrequisition表")]
[Table("RawMaterialRrequisition")]
[SysTable]
[SugarIndex("IX_{table}_Batch", nameof(ProductionBatchId), OrderByType.Asc, nameof(RawMaterialId), OrderByType.Asc)]
[Description("RawMaterialRrequisition原材料申领表数据模型实体类")]
[DisplayName("RawMaterialRrequisition原材料申领表数据模型实体类")]
public class RawMaterialRrequisition:IDataEntity, IBaseId, IEntity, Furion.DatabaseAccessor.IEntity, Furion.DatabaseAccessor.IEntity<Furion.DatabaseAccessor.MasterDbContextLocator>,IPrivateEntity, ICreateBy,ICreateTime,IModifyBy,IModifyTime
{
	#region Properties

	/// <summary>
	/// 主键
	/// </summary>
	[SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
	[Display(Name = "主键")]
	[DisplayName("主键")]
	[Key]
	[Required]
	public virtual long Id { get; set; }

	/// <summary>
	/// 生产表批次主键
	/// </summary>
	[SugarColumn(ColumnDescription = "生产表批次主键", DefaultValue ="0")]
	[Display(Name = "生产表批次主键")]
	[DisplayName("生产表批次主键")]
	public virtual long ProductionBatchId { get; set; }

	/// <summary>
	/// 需求表主键
	/// </summary>
	[SugarColumn(ColumnDescription = "需求表主键", DefaultValue ="0")]
	[Display(Name = "需求表主键")]
	[DisplayName("需求表主键")]
	public virtual long OrderId { get; set; }

	/// <summary>
	/// 原材料Id
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料Id", DefaultValue ="0")]
	[Display(Name = "原材料Id")]
	[DisplayName("原材料Id")]
	public virtual long RawMaterialId { get; set; }

	/// <summary>
	/// 原材料编码
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料编码", DefaultValue ="", Length=400)]
	[Display(Name = "原材料编码")]
	[DisplayName("原材料编码")]
	[MaxLength(400)]
	public virtual string RawMaterialCode { get; set; } = null!;

	/// <summary>
	/// 原材料名称
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料名称", DefaultValue ="", Length=800)]
	[Display(Name = "原材料名称")]
	[DisplayName("原材料名称")]
	[MaxLength(800)]
	public virtual string RawMaterialName { get; set; } = null!;

	/// <summary>
	/// 原材料数量
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料数量", DecimalDigits = 2, DefaultValue = "0")]
	[Display(Name = "原材料数量")]
	[DisplayName("原材料数量")]
	public virtual decimal RawMaterialNumber { get; set; }

	/// <summary>
	/// 原材料单位
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料单位", DefaultValue ="", Length=1020)]
	[Display(Name = "原材料单位")]
	[DisplayName("原材料单位")]
	[MaxLength(1020)]
	public virtual string RawMaterialUnit { get; set; }

	/// <summary>
	/// 使用用途
	/// </summary>
	[SugarColumn(ColumnDescription = "使用用途", DefaultValue ="", Length=1020)]
	[Display(Name = "使用用途")]
	[DisplayName("使用用途")]
	[MaxLength(1020)]
	public virtual string Notes { get; set; }

	/// <summary>
	/// 原材料申请状态
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料申请状态", DefaultValue ="0")]
	[Display(Name = "原材料申请状态")]
	[DisplayName("原材料申请状态")]
	public virtual ApplyStatus ApplicationStatus { get; set; }

	/// <summary>
	/// 原材料申请人
	/// </summary>
	[SugarColumn(ColumnDescription = "原材料申请人", DefaultValue ="", Length=1020)]
	[Display(Name = "原材料申请人")]
	[DisplayName("原材料申请人")]
	[MaxLength(1020)]
	public virtual string Applicant { get; set; }

	/// <summary>
	/// 希望送达时间
	/// </summary>
	[SugarColumn(ColumnDescription = "希望送达时间", DefaultValue ="1753-01-01 00:00:00")]
	[Display(Name = "希望送达时间")]
	[DisplayName("希望送达时间")]
	public virtual DateTime TableDeliveryTime { get; set; }

	/// <summary>
	/// 搅拌站项目ID
	/// </summary>
	[SugarColumn(ColumnDescription = "搅拌站项目ID")]
	public virtual long StirPlantId { get; set; }

	/// <summary>
	/// 物料分类ID
	/// </summary>
	[SugarColumn(ColumnDescription = "物料分类ID", IsNullable = true)]
	public virtual long? TableItemTypeId { get; set; }

	/// <summary>
	/// 物料ID
	/// </summary>
	[SugarColumn(ColumnDescription = "物料ID", IsNullable = true)]
	public virtual long? TableItemId { get; set; }

	/// <summary>
	/// 物料名称
	/// </summary>
	[SugarColumn(ColumnDescription = "物料名称")]
	public virtual string TableItemName { get; set; }

	/// <summary>
	/// 状态
	/// </summary>
	[SugarColumn(ColumnDescription = "状态", IsNullable = true)]
	public virtual int? Status { get; set; }

	/// <summary>
	/// 数量
	/// </summary>
	[SugarColumn(ColumnDescription = "数量")]
	public virtual decimal TableNumber { get; set; }

	/// <summary>
	/// IsOnlyIgnoreUpdate makes SqlSugar write this column on insert but leave it out of update
	/// statements, so the creator id stored at insert survives later updates even if the loaded
	/// entity's value is changed or left at 0.
	/// </summary>
	[SugarColumn(ColumnDescription = "", DefaultValue ="0", IsOnlyIgnoreUpdate = true)]
	[Display(Name = "")]
	[DisplayName("")]
	public virtual long CreateBy { get; set; }

	/// <summary>
	/// Unlike CreateBy, this column is part of updates, so whatever id the instance holds at update
	/// time overwrites the stored one; the database default of 0 applies only when an insert omits
	/// it.
	/// </summary>
	[SugarColumn(ColumnDescription = "", DefaultValue ="0")]
	[Display(Name = "")]
	[DisplayName("")]
	public virtual long ModifyBy { get; set; }

	/// <summary>
	/// The initializer stamps local time when the object is constructed, not when it is saved, so
	/// an entity built long before insert records that earlier moment. Because updates skip this
	/// column, the insert-time value is kept afterwards.
	/// </summary>
	[SugarColumn(ColumnDescription = "", DefaultValue ="1753-01-01 00:00:00", IsOnlyIgnoreUpdate = true)]
	[Display(Name = "")]
	[DisplayName("")]
	public virtual DateTime CreateTime { get; set; } = DateTime.Now;

	/// <summary>
	/// The class itself sets this only at construction, through the same DateTime.Now initializer;
	/// an update writes whatever the instance holds, so a reloaded entity sends back its stored
	/// time unless the value is reassigned first.
	/// </summary>
	[SugarColumn(ColumnDescription = "", DefaultValue ="1753-01-01 00:00:00")]
	[Display(Name = "")]
	[DisplayName("")]
	public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

	#endregion

}
