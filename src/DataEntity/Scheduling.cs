using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.Attributes;


namespace RenneVik.CBP.DataEntity;


/// <summary>
/// 生产 数据模型实体类
/// </summary>
[Serializable]
[SugarTable("Scheduling", "生产表")]
[Table("Scheduling")]
[SysTable]
[SugarIndex("IX_{table}_OWNER", nameof(OwnerId), OrderByType.Asc, nameof(ProjectId), OrderByType.Asc)]
[Description("生产数据模型实体类")]
[DisplayName("生产数据模型实体类")]
public class Scheduling : IProjectId, IEntity, IOwnerId, IDataEntity, IBaseId, Furion.DatabaseAccessor.IEntity, Furion.DatabaseAccessor.IEntity<Furion.DatabaseAccessor.MasterDbContextLocator>, IPrivateEntity, ICreateBy, ICreateTime, IModifyBy, IModifyTime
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
	/// 企业ID
	/// </summary>
	[Display(Name = "企业ID")]
	[DisplayName("企业ID")]
	[SugarColumn(ColumnDescription = "企业ID", DefaultValue = "0")]
	public virtual long OwnerId { get; set; }

	/// <summary>
	/// 项目ID
	/// </summary>
	[Display(Name = "项目ID")]
	[DisplayName("项目ID")]
	[SugarColumn(ColumnDescription = "项目ID", DefaultValue = "0")]
	public virtual long ProjectId { get; set; }

	/// <summary>
	/// 订单表主键
	/// </summary>
	[SugarColumn(ColumnDescription = "订单表主键", DefaultValue ="0")]
	[Display(Name = "订单表主键")]
	[DisplayName("订单表主键")]
	public virtual long OrderId { get; set; }

	/// <summary>
	/// 生产订单编号
	/// </summary>
	[SugarColumn(ColumnDescription = "生产订单编号", DefaultValue = "0")]
	[Display(Name = "生产订单编号")]
	[DisplayName("生产订单编号")]
	public virtual string SclNumber { get; set; }	

	/// <summary>
	/// 选择车间表ID
	/// </summary>
	[SugarColumn(ColumnDescription = "选择车间表ID", DefaultValue ="0")]
	[Display(Name = "选择车间表ID")]
	[DisplayName("选择车间表ID")]
	public virtual long ProductionWorkShopId { get; set; }

	/// <summary>
	/// 排产量
	/// </summary>
	[SugarColumn(ColumnDescription = "排产量", DecimalDigits = 2, DefaultValue = "0")]
	[Display(Name = "排产量")]
	[DisplayName("排产量")]
	public virtual decimal Number { get; set; }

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
	/// 来源id
	/// </summary>
	[SugarColumn(ColumnDescription = "来源id", DefaultValue ="0")]
	[Display(Name = "来源id")]
	[DisplayName("来源id")]
	public virtual long SourceId { get; set; }

	/// <summary>
	/// 转产量
	/// </summary>
	[SugarColumn(ColumnDescription = "转产量", DecimalDigits = 2, DefaultValue = "0.00")]
	[Display(Name = "转产量")]
	[DisplayName("转产量")]
	public virtual decimal ConvertingNumber { get; set; }

    /// <summary>
    /// 生产表状态(1、生产中，2、配送中,3完成)
    /// </summary>
    [Display(Name = "生产表状态(1、生产中，2、配送中,3完成)")]
    [DisplayName("生产表状态(1、生产中，2、配送中,3.完成)")]
    [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
    public virtual int Status { get; set; }

    /// <summary>
    /// 已配送
    /// </summary>
    [SugarColumn(ColumnDescription = "已配送", DecimalDigits = 2, DefaultValue = "0")]
    [Display(Name = "已配送")]
    [DisplayName("已配送")]
    public virtual decimal DeliveredNumber { get; set; }

    /// <summary>
    /// 仓库ID
    /// </summary>
    [SugarColumn(ColumnDescription = "仓库ID")]
    public virtual long WarehouseId { get; set; }

    /// <summary>
    /// 物料编码
    /// </summary>
    [SugarColumn(ColumnDescription = "物料编码")]
    public virtual string MaterialCode { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    [SugarColumn(ColumnDescription = "创建时间", DefaultValue = "1753-01-01 00:00:00", IsOnlyIgnoreUpdate = true)]
    [Display(Name = "创建时间")]
    [DisplayName("创建时间")]
    public virtual DateTime CreateTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 修改时间
    /// </summary>
    [SugarColumn(ColumnDescription = "修改时间", DefaultValue = "1753-01-01 00:00:00")]
    [Display(Name = "修改时间")]
    [DisplayName("修改时间")]
    public virtual DateTime ModifyTime { get; set; } = DateTime.Now;
    #endregion

}
