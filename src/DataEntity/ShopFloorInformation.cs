using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>
    /// 车间基础信息维护数据模型实体类
    /// </summary>
    [Serializable]
    [Table("ShopFloorInformation")]
    [SysTable]
    [SugarTable("ShopFloorInformation", "车间基础信息维护表")]
    [SugarIndex("IX_{table}_OWNER", nameof(OwnerId), OrderByType.Asc, nameof(ProjectId), OrderByType.Asc)]
    [Description("车间基础信息维护数据模型实体类")]
    [DisplayName("车间基础信息维护数据模型实体类")]
    public partial class ShopFloorInformation : IProjectId, IEntity, IOwnerId, IDataEntity, IBaseId, IName, INotes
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
        /// 企业Id
        /// </summary>
        [DisplayName("企业ID"), Display(Name = "企业ID")]
        [SugarColumn(ColumnDescription = "企业ID", DefaultValue = "0")]
        public virtual long OwnerId { get; set; }

        /// <summary>
        /// 项目Id
        /// </summary>
        [DisplayName("项目ID"), Display(Name = "项目ID")]
        [SugarColumn(ColumnDescription = "项目ID", DefaultValue = "0")]
        public virtual long ProjectId { get; set; }

        /// <summary>
        /// 车间名
        /// </summary>
        [DisplayName("车间名称"), Display(Name = "车间名称")]
        [SugarColumn(ColumnDescription = "车间名称", DefaultValue = "",Length =800)]
        [MaxLength(800)]
        public virtual string Name { get; set; }

        /// <summary>
        /// 车间产能/日m³
        /// </summary>
        [DisplayName("车间产能/日m³"), Display(Name = "车间产能/日m³")]
        [SugarColumn(ColumnDescription = "车间产能", DefaultValue = "0.00",DecimalDigits = 2)]
        public virtual decimal ProductionCapacity { get; set; }

        /// <summary>
        /// 车间代码
        /// </summary>
        [DisplayName("车间代码"), Display(Name = "车间代码")]
        [SugarColumn(ColumnDescription = "车间代码", DefaultValue = "",Length = 800)]
        [MaxLength(800)]
        public virtual string Code { get; set; }

        /// <summary>
        /// 车间类型（1：人工站；2：自动站）
        /// </summary>
        [DisplayName("车间类型（1：人工站；2：自动站）"), Display(Name = "车间类型（1：人工站；2：自动站）")]
        [SugarColumn(ColumnDescription = "车间类型（1：人工站；2：自动站）", DefaultValue = "1")]
        public virtual int Type { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        [DisplayName("图片路径"), Display(Name = "图片路径")]
        [SugarColumn(ColumnDescription = "图片路径(多个路劲用逗号隔开)", DefaultValue = "", Length = 4000)]
        [MaxLength(4000)]
        public virtual string ImgUrl { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [DisplayName("备注"), Display(Name = "备注")]
        [SugarColumn(ColumnDescription = "备注", DefaultValue = "" , Length =12000)]
        [MaxLength(12000)]
        public virtual string Notes { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        [DisplayName("负责人"), Display(Name = "负责人")]
        [SugarColumn(ColumnDescription = "负责人", DefaultValue = "0" , Length =800)]
        [MaxLength(800)]
        public virtual string Leader { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [DisplayName("是否有效"), Display(Name = "是否有效")]
        [SugarColumn(ColumnDescription = "是否有效", DefaultValue = "0")]
        public virtual bool IsDisabled { get; set; }

        /// <summary>
        /// 材料类别
        /// </summary>
        [DisplayName("材料类别"), Display(Name = "材料类别")]
        [SugarColumn(ColumnDescription = "材料类别", DefaultValue = "0")]
        public virtual int MaterialCategory { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        [DisplayName("显示名称"), Display(Name = "显示名称")]
        [SugarColumn(ColumnDescription = "显示名称", DefaultValue = "", Length = 800)]
        [MaxLength(800)]
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        [DisplayName("创建人"), Display(Name = "创建人")]
        [SugarColumn(ColumnDescription = "创建人", IsOnlyIgnoreUpdate = true, DefaultValue = "0")]
        public virtual long CreateBy { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        [DisplayName("修改人"), Display(Name = "修改人")]
        [SugarColumn(ColumnDescription = "修改人", DefaultValue = "0")]
        public virtual long ModifyBy { get; set; }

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
