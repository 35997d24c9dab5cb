using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>
    /// 配送批次数据模型实体类
    /// </summary>
    [Serializable]
    [Table("ShipLotsTable")]
    [SysTable]
    [SugarTable("ShipLotsTable", "配送批次表")]
    [SugarIndex("IX_{table}_Scheduling", nameof(SchedulingId), OrderByType.Asc, nameof(CreateTime), OrderByType.Asc)]
    [Description("配送批次数据模型实体类")]
    [DisplayName("配送批次数据模型实体类")]
    public partial class ShipLotsTable : IDataEntity, IBaseId
    {
        /// <summary>
        /// 主键
        /// </summary>        
        [DisplayName("主键"), Display(Name = "主键")]
        [Key]
        [Required]
        [SugarColumn(ColumnDescription = "主键" , IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        /// <summary>
        /// 配送车次
        /// </summary>
        [DisplayName("配送车次信息"), Display(Name = "配送车次信息")]
        [SugarColumn(ColumnDescription = "配送车次信息", DefaultValue = "", Length =400)]
        [MaxLength(400)]
        public virtual string DeliveryTrains { get; set; }

        /// <summary>
        /// 生产表ID
        /// </summary>
        [DisplayName("生产表id"), Display(Name = "生产表id")]
        [SugarColumn(ColumnDescription = "生产表id", DefaultValue = "0")]
        public virtual long SchedulingId { get; set; }


        /// <summary>
        /// 车辆信息Id
        /// </summary>
        [DisplayName("车辆信息Id"), Display(Name = "车辆信息Id")]
        [SugarColumn(ColumnDescription = "车辆信息Id", DefaultValue = "0")]
        public virtual long CarMessageId { get; set; }
        /// <summary>
        /// 车辆信息
        /// </summary>
        [DisplayName("车辆信息"), Display(Name = "车辆信息")]
        [SugarColumn(ColumnDescription = "车辆信息", DefaultValue = "",Length= 800)]
        [MaxLength(800)]
        public virtual string CarMessage { get; set; }

        /// <summary>
        /// 司机姓名
        /// </summary>
        [DisplayName("司机姓名"), Display(Name = "司机姓名")]
        [SugarColumn(ColumnDescription = "司机姓名", DefaultValue = "", Length =800)]
        [MaxLength(800)]
        public virtual string DriverName { get; set; }

        /// <summary>
        /// 配送物料
        /// </summary>
        [DisplayName("配送物料"), Display(Name = "配送物料")]
        [SugarColumn(ColumnDescription = "配送物料", DefaultValue = "0")]
        public virtual long DistributeItem { get; set; }

        /// <summary>
        /// 配送数量
        /// </summary>
        [DisplayName("配送数量"), Display(Name = "配送数量")]
        [SugarColumn(ColumnDescription = "配送数量", DefaultValue = "0", DecimalDigits = 2)]
        public virtual decimal DistributeNumber { get; set; }
        /// <summary>
        /// 坍落度
        /// </summary>
        [DisplayName("坍落度"), Display(Name = "坍落度")]
        [SugarColumn(ColumnDescription = "坍落度", DefaultValue = "",Length = 800)]
        [MaxLength(800)]
        public virtual string Slump { get; set; }

        /// <summary>
        /// 配送状态
        /// </summary>
        [DisplayName("配送状态"), Display(Name = "配送状态")]
        [SugarColumn(ColumnDescription = "配送状态", DefaultValue = "0")]
        public virtual int Status { get; set; }

        /// <summary>
        /// 浇筑方式
        /// </summary>
        [DisplayName("浇筑方式"), Display(Name = "浇筑方式")]
        [SugarColumn(ColumnDescription = "浇筑方式", DefaultValue = "", Length = 400)]
        [MaxLength(400)]
        public virtual string PouringMethod { get; set; }
        
        /// <summary>
        /// 创建人
        /// </summary>
        [DisplayName("创建人Id"), Display(Name = "创建人Id")]
        [SugarColumn(ColumnDescription = "创建人Id", IsOnlyIgnoreUpdate = true, DefaultValue = "0")]
        public virtual long CreateBy { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        [DisplayName("修改人Id"), Display(Name = "修改人Id")]
        [SugarColumn(ColumnDescription = "修改人Id", DefaultValue = "0")]
        public virtual long ModifyBy { get; set; }
        /// <summary>
        /// 发车时间
        /// </summary>
        [DisplayName("发车时间"), Display(Name = "发车时间")]
        [SugarColumn(ColumnDescription = "发车时间" , DefaultValue = "1753-01-01 00:00:00")]
        public virtual DateTime RunTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 创建时间
        /// </summary>
        [DisplayName("创建时间"), Display(Name = "创建时间")]
        [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true, DefaultValue = "1753-01-01 00:00:00")]
        public virtual DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改时间
        /// </summary>
        [DisplayName("修改时间"), Display(Name = "修改时间")]
        [SugarColumn(ColumnDescription = "修改时间", DefaultValue = "1753-01-01 00:00:00")]
        public virtual DateTime ModifyTime { get; set; } = DateTime.Now;


    }
}
