using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.Attributes;


namespace RenneVik.CBP.DataEntity;


/// <summary>
/// ProductionBatch生产批次表 数据模型实体类
/// </summary>
[Serializable]
[SugarTable("ProductionBatch", "ProductionBatch生产批次表表")]
[Table("ProductionBatch")]
[SysTable]
[SugarIndex("IX_{table}_Scheduling", nameof(SchedulingId), OrderByType.Asc, nameof(CreateTime), OrderByType.Asc)]
[Description("ProductionBatch生产批次表数据模型实体类")]
[DisplayName("ProductionBatch生产批次表数据模型实体类")]
public class ProductionBatch:IDataEntity, IBaseId, IEntity, Furion.DatabaseAccessor.IEntity, Furion.DatabaseAccessor.IEntity<Furion.DatabaseAccessor.MasterDbContextLocator>,IPrivateEntity, ICreateBy,ICreateTime,IModifyBy,IModifyTime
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
	/// 生产表主键
	/// </summary>
	[SugarColumn(ColumnDescription = "生产表主键", DefaultValue ="0")]
	[Display(Name = "生产表主键")]
	[DisplayName("生产表主键")]
	public virtual long SchedulingId { get; set; }

	/// <summary>
	/// 生产批次
	/// </summary>
	[SugarColumn(ColumnDescription = "生产批次", DefaultValue ="", Length=1020)]
	[Display(Name = "生产批次")]
	[DisplayName("生产批次")]
	[MaxLength(1020)]
	public virtual string BatchNum { get; set; }

	/// <summary>
	/// 数量
	/// </summary>
	[SugarColumn(ColumnDescription = "数量", DecimalDigits = 2, DefaultValue = "0")]
	[Display(Name = "数量")]
	[DisplayName("数量")]
	public virtual decimal Number { get; set; }

	/// <summary>
	/// 物料名称
	/// </summary>
	[SugarColumn(ColumnDescription = "物料名称")]
	public virtual string Materialname { get; set; }

	/// <summary>
	/// 材料规格
	/// </summary>
	[SugarColumn(ColumnDescription = "材料规格")]
	public virtual string Specification { get; set; }

	/// <summary>
	/// 物料颜色
	/// </summary>
	[SugarColumn(ColumnDescription = "物料颜色")]
	public virtual string Color { get; set; }

	/// <summary>
	/// 物料编码
	/// </summary>
	[SugarColumn(ColumnDescription = "物料编码")]
	public virtual string MaterialNum { get; set; }

	/// <summary>
	/// 批次数量
	/// </summary>
	[SugarColumn(ColumnDescription = "批次数量")]
	public virtual decimal BatchQuantity { get; set; }

	/// <summary>
	/// 创建人
	/// </summary>
	[SugarColumn(ColumnDescription = "创建人", DefaultValue ="0", IsOnlyIgnoreUpdate = true)]
	[Display(Name = "创建人")]
	[DisplayName("创建人")]
	public virtual long CreateBy { get; set; }

	/// <summary>
	/// 修改人
	/// </summary>
	[SugarColumn(ColumnDescription = "修改人", DefaultValue ="0")]
	[Display(Name = "修改人")]
	[DisplayName("修改人")]
	public virtual long ModifyBy { get; set; }

	/// <summary>
	/// 创建时间
	/// </summary>
	[SugarColumn(ColumnDescription = "创建时间", DefaultValue ="1753-01-01 00:00:00", IsOnlyIgnoreUpdate = true)]
	[Display(Name = "创建时间")]
	[DisplayName("创建时间")]
	public virtual DateTime CreateTime { get; set; } = DateTime.Now;

	/// <summary>
	/// 修改时间
	/// </summary>
	[SugarColumn(ColumnDescription = "修改时间", DefaultValue ="1753-01-01 00:00:00")]
	[Display(Name = "修改时间")]
	[DisplayName("修改时间")]
	public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

	#endregion

}
