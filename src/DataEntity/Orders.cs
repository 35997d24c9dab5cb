using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using RenneVik.Attributes;


namespace RenneVik.CBP.DataEntity;


/// <summary>
/// 需求表Order 数据模型实体类
/// </summary>
[Serializable]
[SugarTable("Orders", "需求表Order表")]
[Table("Orders")]
[SysTable]
[SugarIndex("IX_{table}_OWNER", nameof(OwnerId), OrderByType.Asc, nameof(ProjectId), OrderByType.Asc)]
[Description("需求表Order数据模型实体类")]
[DisplayName("需求表Order数据模型实体类")]
public class Orders : IProjectId, IEntity, IOwnerId, IDataEntity, IBaseId, Furion.DatabaseAccessor.IEntity, Furion.DatabaseAccessor.IEntity<Furion.DatabaseAccessor.MasterDbContextLocator>, IPrivateEntity, ICreateBy,ICreateTime,IModifyBy,IModifyTime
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
    /// 已生产数量
    /// </summary>
    [SugarColumn(ColumnDescription = "已生产数量", DecimalDigits = 2, DefaultValue = "00000000.00")]
    [Display(Name = "已生产数量")]
    [DisplayName("已生产数量")]
    public virtual decimal TableProduced { get; set; }


    /// <summary>
    /// 生产订单编号
    /// </summary>
    [SugarColumn(ColumnDescription = "生产订单编号", DefaultValue = "", Length = 800)]
    [Display(Name = "生产订单编号")]
    [DisplayName("生产订单编号")]
    [MaxLength(800)]
    public virtual string OrderCode { get; set; } = null!;

    /// <summary>
    /// 物料Id
    /// </summary>
    [SugarColumn(ColumnDescription = "物料名Id", DefaultValue = "0")]
    [Display(Name = "物料Id")]
    [DisplayName("物料Id")]
    public virtual long TableItemId { get; set; }

    /// <summary>
    /// 物料编码
    /// </summary>
    [SugarColumn(ColumnDescription = "物料编码", DefaultValue = "", Length = 400)]
    [Display(Name = "物料编码")]
    [DisplayName("物料编码")]
    [MaxLength(400)]
    public virtual string TableItemCode { get; set; } = null!;

    /// <summary>
    /// 物料名称
    /// </summary>
    [SugarColumn(ColumnDescription = "物料名称", DefaultValue = "", Length = 400)]
    [Display(Name = "物料名称")]
    [DisplayName("物料名称")]
    [MaxLength(400)]
    public virtual string TableItemName { get; set; }

    /// <summary>
    /// 数量
    /// </summary>
    [SugarColumn(ColumnDescription = "数量", DecimalDigits = 2, DefaultValue = "0.00")]
    [Display(Name = "数量")]
    [DisplayName("数量")]
    public virtual decimal TableNumber { get; set; }

    /// <summary>
    /// 物料单位
    /// </summary>
    [SugarColumn(ColumnDescription = "物料单位", DefaultValue = "", Length = 400)]
    [Display(Name = "物料单位")]
    [DisplayName("物料单位")]
    [MaxLength(400)]
    public virtual string TableItemUnit { get; set; } = null!;

    /// <summary>
    /// 使用部位id
    /// </summary>
    [SugarColumn(ColumnDescription = "使用部位id", DefaultValue = "0")]
    [Display(Name = "使用部位id")]
    [DisplayName("使用部位id")]
    public virtual long TableUseLocationId { get; set; }

    /// <summary>
    /// 使用部位
    /// </summary>
    [SugarColumn(ColumnDescription = "使用部位", DefaultValue = "", Length = 800)]
    [Display(Name = "使用部位")]
    [DisplayName("使用部位")]
    [MaxLength(800)]
    public virtual string TableUseLocation { get; set; } = null!;

    /// <summary>
    /// 用途备注
    /// </summary>
    [SugarColumn(ColumnDescription = "用途备注", DefaultValue = "", Length = 300)]
    [Display(Name = "用途备注")]
    [DisplayName("用途备注")]
    [MaxLength(300)]
    public virtual string Notes { get; set; }

    /// <summary>
    /// 希望送达时间
    /// </summary>
    [SugarColumn(ColumnDescription = "希望送达时间", DefaultValue = "1753-01-01 00:00:00")]
    [Display(Name = "希望送达时间")]
    [DisplayName("希望送达时间")]
    public virtual DateTime TableDeliveryTime { get; set; }

    /// <summary>
    /// 使用人
    /// </summary>
    [SugarColumn(ColumnDescription = "使用人", DefaultValue = "0")]
    [Display(Name = "使用人")]
    [DisplayName("使用人")]
    public virtual long TableUsersId { get; set; }

    /// <summary>
    /// 使用人姓名
    /// </summary>
    [SugarColumn(ColumnDescription = "使用人姓名", DefaultValue = "", Length = 200)]
    [Display(Name = "使用人姓名")]
    [DisplayName("使用人姓名")]
    [MaxLength(200)]
    public virtual string TableUsersName { get; set; }

    /// <summary>
    /// 使用班组名称
    /// </summary>
    [SugarColumn(ColumnDescription = "使用班组名称", DefaultValue = "", Length = 1200)]
    [Display(Name = "使用班组名称")]
    [DisplayName("使用班组名称")]
    [MaxLength(1200)]
    public virtual string TeamName { get; set; }

    /// <summary>
    /// 使用班组
    /// </summary>
    [SugarColumn(ColumnDescription = "使用班组", DefaultValue = "0")]
    [Display(Name = "使用班组")]
    [DisplayName("使用班组")]
    public virtual long TeamId { get; set; }

    /// <summary>
    /// 超量数量
    /// </summary>
    [SugarColumn(ColumnDescription = "超量数量", DecimalDigits = 2, DefaultValue = "0")]
    [Display(Name = "超量数量")]
    [DisplayName("超量数量")]
    public virtual decimal OverloadNumber { get; set; }

    /// <summary>
    /// 超量日期
    /// </summary>
    [SugarColumn(ColumnDescription = "超量日期", DefaultValue = "1753-01-01 00:00:00")]
    [Display(Name = "超量日期")]
    [DisplayName("超量日期")]
    public virtual DateTime OverloadTime { get; set; }

    /// <summary>
    /// 原材料配比
    /// </summary> 
    [SugarColumn(ColumnDescription = "原材料配比", DefaultValue = "0")]
    [Display(Name = "原材料配比")]
    [DisplayName("原材料配比")]
    public virtual long RatioPlan { get; set; }

    /// <summary>
    /// 混凝土定义ID
    /// </summary>
    [SugarColumn(ColumnDescription = "混凝土定义ID", DefaultValue = "0")]
    [Display(Name = "混凝土定义ID")]
    [DisplayName("混凝土定义ID")]
    public virtual long ConcreteLabelId { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
    [Display(Name = "状态")]
    [DisplayName("状态")]
    public virtual int TableState { get; set; }

    /// <summary>
    /// 是否已补单
    /// </summary>
    [SugarColumn(ColumnDescription = "是否为补单", DefaultValue = "0")]
    [Display(Name = "是否已补单")]
    [DisplayName("是否已补单")]
    public virtual bool IsStandby { get; set; }

    /// <summary>
    /// 申请人ID
    /// </summary>
    [SugarColumn(ColumnDescription = "申请人ID", DefaultValue = "0")]
    [Display(Name = "申请人ID")]
    [DisplayName("申请人ID")]
    public virtual long ApplicantId { get; set; }

    /// <summary>
    /// 申请人姓名
    /// </summary>
    [SugarColumn(ColumnDescription = "申请人姓名", DefaultValue = "", Length = 400)]
    [Display(Name = "申请人姓名")]
    [DisplayName("申请人姓名")]
    [MaxLength(400)]
    public virtual string Applicant { get; set; } = null!;

    /// <summary>
    /// 创建人
    /// </summary>
    [SugarColumn(ColumnDescription = "创建人", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    [Display(Name = "创建人")]
    [DisplayName("创建人")]
    public virtual long CreateBy { get; set; }

    /// <summary>
    /// 创建日期
    /// </summary>
    [SugarColumn(ColumnDescription = "创建日期", DefaultValue = "1753-01-01 00:00:00", IsOnlyIgnoreUpdate = true)]
    [Display(Name = "创建日期")]
    [DisplayName("创建日期")]
    public virtual DateTime CreateTime { get; set; }

    /// <summary>
    /// 修改人
    /// </summary>
    [SugarColumn(ColumnDescription = "修改人", DefaultValue = "0")]
    [Display(Name = "修改人")]
    [DisplayName("修改人")]
    public virtual long ModifyBy { get; set; }

    /// <summary>
    /// 修改日期
    /// </summary>
    [SugarColumn(ColumnDescription = "修改日期", DefaultValue = "1753-01-01 00:00:00")]
    [Display(Name = "修改日期")]
    [DisplayName("修改日期")]
    public virtual DateTime ModifyTime { get; set; }

    /// <summary>
    /// 生产审批状态（0未审核，1已审核,6、撤单后把这个状态设置的完成状态）
    /// </summary>
    [Display(Name = "生产审批状态0未审核，1已审核,6、撤单后把这个状态设置的完成状态）")]
    [DisplayName("生产审批状态0未审核，1已审核,6、撤单后把这个状态设置的完成状态）")]
    [SugarColumn(ColumnDescription = "审批状态0未审核，1已审核,6、撤单后把这个状态设置的完成状态）", DefaultValue = "0")]
    public virtual int VerifyStatus { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [Display(Name = "状态")]
    [DisplayName("状态")]
    [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
    public virtual int Status { get; set; }

    /// <summary>
    /// 任务状态
    /// </summary>
    [Display(Name = "任务状态")]
    [DisplayName("任务状态")]
    [SugarColumn(ColumnDescription = "任务状态", DefaultValue = "0")]
    public virtual int TaskStatus { get; set; }

    /// <summary>
    /// 生产经理Id
    /// </summary>
    [Display(Name = "生产经理Id")]
    [DisplayName("生产经理Id")]
    [SugarColumn(ColumnDescription = "生产经理审批Id", DefaultValue = "0")]
    public virtual long ReceiverId { get; set; }

    /// <summary>
    /// 生产经理审批名称
    /// </summary>
    [Display(Name = "生产经理审批名称")]
    [DisplayName("生产经理审批名称")]
    [SugarColumn(ColumnDescription = "生产经理审批名称", DefaultValue = "", Length = 100)]
    public virtual string ReceiverName { get; set; }

    /// <summary>
    /// 项目名称
    /// </summary>
    [Display(Name = "项目名称")]
    [DisplayName("项目名称")]
    [SugarColumn(ColumnDescription = "项目名称", DefaultValue = "", Length = 800)]
    [MaxLength(800)]
    public virtual string ProjectName { get; set; }

    /// <summary>
    /// 排产时间
    /// </summary>
    [Display(Name = "排产时间")]
    [DisplayName("排产时间")]
    [SugarColumn(ColumnDescription = "排产时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime SchedulingTime { get; set; }

    /// <summary>
    /// 搅拌站所属项目id
    /// </summary>
    [SugarColumn(ColumnDescription = "搅拌站所属项目id", DefaultValue = "0")]
    [Display(Name = "搅拌站所属项目id")]
    [DisplayName("搅拌站所属项目id")]
    public virtual long StirPlantId { get; set; }

    /// <summary>
    /// 项目经理审核状态
    /// </summary>
    [Display(Name = "项目经理审核状态")]
    [DisplayName("项目经理审核状态")]
    [SugarColumn(ColumnDescription = "项目经理审核状态", DefaultValue = "0")]
    public virtual bool PmReviewStatus { get; set; }

    /// <summary>
    /// 项目经理Id
    /// </summary>
    [Display(Name = "项目经理Id")]
    [DisplayName("项目经理Id")]
    public virtual long PmId { get; set; }

    /// <summary>
    /// 项目经理工号
    /// </summary>
    [Display(Name = "项目经理工号")]
    [DisplayName("项目经理工号")]
    [SugarColumn(ColumnDescription = "项目经理工号", DefaultValue = "", Length = 800)]
    [MaxLength(800)]
    public virtual string PmAccount { get; set; }

    /// <summary>
    /// 项目经理姓名
    /// </summary>
    [Display(Name = "项目经理姓名")]
    [DisplayName("项目经理姓名")]
    [SugarColumn(ColumnDescription = "项目经理姓名", DefaultValue = "", Length = 1020)]
    [MaxLength(1020)]
    public virtual string PmRealName { get; set; }

    /// <summary>
    /// 项目经理审核日期
    /// </summary>
    [Display(Name = "项目经理审核日期")]
    [DisplayName("项目经理审核日期")]
    [SugarColumn(ColumnDescription = "项目经理审核日期", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime PmReviewData { get; set; }

    /// <summary>
    /// 已配送数量
    /// </summary>
    [SugarColumn(ColumnDescription = "已配送数量", DecimalDigits = 2, DefaultValue = "0")]
    [Display(Name = "已配送数量")]
    [DisplayName("已配送数量")]
    public virtual decimal DeliveredNumber { get; set; }

    /// <summary>
    /// 要求到货时间
    /// </summary>
    [SugarColumn(ColumnDescription = "要求到货时间")]
    public virtual DateTime RequiredTime { get; set; }

    /// <summary>
    /// 订单来源
    /// </summary>
    [SugarColumn(ColumnDescription = "订单来源")]
    public virtual int OrderSource { get; set; }

    /// <summary>
    /// 下单人账号
    /// </summary>
    [SugarColumn(ColumnDescription = "下单人账号")]
    public virtual string Account { get; set; }

    /// <summary>
    /// 送货人姓名
    /// </summary>
    [SugarColumn(ColumnDescription = "送货人姓名")]
    public virtual string ConsignorName { get; set; }

    /// <summary>
    /// 送货人电话
    /// </summary>
    [SugarColumn(ColumnDescription = "送货人电话")]
    public virtual string ConsignorPhone { get; set; }

    /// <summary>
    /// 是否超量
    /// </summary>
    [SugarColumn(ColumnDescription = "是否超量")]
    public virtual bool IsIncrease { get; set; }

    /// <summary>
    /// 发车状态
    /// </summary>
    [SugarColumn(ColumnDescription = "发车状态")]
    public virtual int SendCarState { get; set; }

    /// <summary>
    /// 发起审核（0未发起 1已发起 2已完成）
    /// </summary>
    [SugarColumn(ColumnDescription = "发起审核（0未发起 1已发起 2已完成）")]
    public virtual int InitiateState { get; set; }

    /// <summary>
    /// 班组审批状态（2已审核）
    /// </summary>
    [SugarColumn(ColumnDescription = "班组审批状态（2已审核）")]
    public virtual int TeamState { get; set; }

    /// <summary>
    /// 混凝土标号
    /// </summary>
    [SugarColumn(ColumnDescription = "混凝土标号")]
    public virtual long ConcreteLabel { get; set; }

    /// <summary>
    /// 卸料方式
    /// </summary>
    [SugarColumn(ColumnDescription = "卸料方式")]
    public virtual string UnLoadingMethod { get; set; }

    /// <summary>
    /// 提货状态
    /// </summary>
    [SugarColumn(ColumnDescription = "提货状态")]
    public virtual int PickUpState { get; set; }

    /// <summary>
    /// 提货时间
    /// </summary>
    [SugarColumn(ColumnDescription = "提货时间", IsNullable = true)]
    public virtual DateTime? PickUpTime { get; set; }

    /// <summary>
    /// 订单数量
    /// </summary>
    [SugarColumn(ColumnDescription = "订单数量", IsNullable = true)]
    public virtual decimal? OrdersQuantity { get; set; }

    /// <summary>
    /// 色号ID
    /// </summary>
    [SugarColumn(ColumnDescription = "色号ID")]
    public virtual long ColorNumberId { get; set; }

    /// <summary>
    /// 生产数量
    /// </summary>
    [SugarColumn(ColumnDescription = "生产数量")]
    public virtual decimal Number { get; set; }

    /// <summary>
    /// 已出数量
    /// </summary>
    [SugarColumn(ColumnDescription = "已出数量")]
    public virtual decimal OutNumber { get; set; }

    /// <summary>
    /// 呈报时间
    /// </summary>
    [SugarColumn(ColumnDescription = "呈报时间", IsNullable = true)]
    public virtual DateTime? RaisedTime { get; set; }

    /// <summary>
    /// 用途
    /// </summary>
    [SugarColumn(ColumnDescription = "用途")]
    public virtual string TableUseReason { get; set; }

    /// <summary>
    /// 生产计划说明
    /// </summary>
    [SugarColumn(ColumnDescription = "生产计划说明")]
    public virtual string ProducePlanInfo { get; set; }

    /// <summary>
    /// 其他未送货原因
    /// </summary>
    [SugarColumn(ColumnDescription = "其他未送货原因")]
    public virtual string OtherNoDeliveryReasons { get; set; }

    /// <summary>
    /// 申请人工号
    /// </summary>
    [SugarColumn(ColumnDescription = "申请人工号")]
    public virtual string ApplicantNumber { get; set; }

    /// <summary>
    /// 申请日期
    /// </summary>
    [SugarColumn(ColumnDescription = "申请日期", IsNullable = true)]
    public virtual DateTime? ApplicantDate { get; set; }

    /// <summary>
    /// 联系电话
    /// </summary>
    [SugarColumn(ColumnDescription = "联系电话")]
    public virtual string ContactNumber { get; set; }

    /// <summary>
    /// 计划数量
    /// </summary>
    [SugarColumn(ColumnDescription = "计划数量")]
    public virtual decimal PlanNumber { get; set; }

    /// <summary>
    /// 已计划数量
    /// </summary>
    [SugarColumn(ColumnDescription = "已计划数量")]
    public virtual decimal PlanedNumber { get; set; }

    /// <summary>
    /// 未退数量
    /// </summary>
    [SugarColumn(ColumnDescription = "未退数量")]
    public virtual decimal NotbackNumber { get; set; }

    /// <summary>
    /// 已退数量
    /// </summary>
    [SugarColumn(ColumnDescription = "已退数量")]
    public virtual decimal AlreadyBackNumer { get; set; }

    /// <summary>
    /// 仓库ID
    /// </summary>
    [SugarColumn(ColumnDescription = "仓库ID")]
    public virtual long WarehouseId { get; set; }

    /// <summary>
    /// 仓库名称
    /// </summary>
    [SugarColumn(ColumnDescription = "仓库名称")]
    public virtual string WarehouseName { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [SugarColumn(ColumnDescription = "备注")]
    public virtual string Remark { get; set; }

    /// <summary>
    /// 是否一级
    /// </summary>
    [SugarColumn(ColumnDescription = "是否一级")]
    public virtual bool IsFirstClass { get; set; }

    /// <summary>
    /// 质检ID
    /// </summary>
    [SugarColumn(ColumnDescription = "质检ID")]
    public virtual long QualityId { get; set; }

    /// <summary>
    /// 导出表ID
    /// </summary>
    [SugarColumn(ColumnDescription = "导出表ID")]
    public virtual long ExportTableId { get; set; }

    /// <summary>
    /// 导出表编码
    /// </summary>
    [SugarColumn(ColumnDescription = "导出表编码")]
    public virtual string ExportTableCode { get; set; }

    /// <summary>
    /// 导出表名称
    /// </summary>
    [SugarColumn(ColumnDescription = "导出表名称")]
    public virtual string ExportTableName { get; set; }

    /// <summary>
    /// 领用指标ID
    /// </summary>
    [SugarColumn(ColumnDescription = "领用指标ID")]
    public virtual long PartsOfUseId { get; set; }

    /// <summary>
    /// 领用指标
    /// </summary>
    [SugarColumn(ColumnDescription = "领用指标")]
    public virtual string PartsOfUse_name { get; set; }

    /// <summary>
    /// 物料名称
    /// </summary>
    [SugarColumn(ColumnDescription = "物料名称")]
    public virtual string MaterialName { get; set; }

    /// <summary>
    /// 物料规格
    /// </summary>
    [SugarColumn(ColumnDescription = "物料规格")]
    public virtual string MaterialSpec { get; set; }

    /// <summary>
    /// 物料编码
    /// </summary>
    [SugarColumn(ColumnDescription = "物料编码")]
    public virtual string MaterialCode { get; set; }

    /// <summary>
    /// 申领数量
    /// </summary>
    [SugarColumn(ColumnDescription = "申领数量")]
    public virtual decimal ApplyNumber { get; set; }

    /// <summary>
    /// 暂存数量
    /// </summary>
    [SugarColumn(ColumnDescription = "暂存数量")]
    public virtual decimal ZanStorageNumber { get; set; }

    /// <summary>
    /// 工厂库存
    /// </summary>
    [SugarColumn(ColumnDescription = "工厂库存")]
    public virtual decimal FactoryInventory { get; set; }

    /// <summary>
    /// 生产属性（1提前生产）
    /// </summary>
    [SugarColumn(ColumnDescription = "生产属性（1提前生产）")]
    public virtual int Productive { get; set; }

    /// <summary>
    /// 转换数量
    /// </summary>
    [SugarColumn(ColumnDescription = "转换数量")]
    public virtual decimal DilutionLoad { get; set; }

    /// <summary>
    /// 外掺
    /// </summary>
    [SugarColumn(ColumnDescription = "外掺")]
    public virtual int IsFactory { get; set; }

    /// <summary>
    /// 施工
    /// </summary>
    [SugarColumn(ColumnDescription = "施工")]
    public virtual int IsConstruction { get; set; }

    /// <summary>
    /// 锁定
    /// </summary>
    [SugarColumn(ColumnDescription = "锁定")]
    public virtual int IsKey { get; set; }

    /// <summary>
    /// 来源订单ID
    /// </summary>
    [SugarColumn(ColumnDescription = "来源订单ID")]
    public virtual long OrderId { get; set; }

    /// <summary>
    /// 工艺ID
    /// </summary>
    [SugarColumn(ColumnDescription = "工艺ID")]
    public virtual long ArtId { get; set; }

    /// <summary>
    /// 工艺编码
    /// </summary>
    [SugarColumn(ColumnDescription = "工艺编码")]
    public virtual string ArtCode { get; set; }

    /// <summary>
    /// 工艺名称
    /// </summary>
    [SugarColumn(ColumnDescription = "工艺名称")]
    public virtual string ArtName { get; set; }

    /// <summary>
    /// 距要求到货时间的小时数（查询时计算，不存储）
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public virtual int Date { get; set; }

    #endregion


}
