using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>
    /// 状态变更StatusChangeLogs数据模型实体类
    /// </summary>
    [Serializable]
    [Table("StatusChangeLogs")]
    [SysTable]
    [SugarTable("StatusChangeLogs", "StatusChangeLogs")]
    [Description("状态变更StatusChangeLogs数据模型实体类")]
    [DisplayName("状态变更StatusChangeLogs数据模型实体类")]
    public partial class StatusChangeLogs : IDataEntity, IBaseId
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
        /// 需求表ID
        /// </summary>
        [DisplayName("需求表Id"), Display(Name = "需求表Id")]
        [SugarColumn(ColumnDescription = "需求表Id", DefaultValue = "0")]
        public virtual long OrderId { get; set; }

        /// <summary>
        /// 修改前的数
        /// </summary>
        [DisplayName("修改前的数"), Display(Name = "修改前的数")]
        [SugarColumn(ColumnDescription = "修改前的数", DefaultValue = "0")]
        public virtual int Status { get; set; }

        /// <summary>
        /// 状态名称
        /// </summary>
        [DisplayName("状态名称"), Display(Name = "状态名称")]
        [SugarColumn(ColumnDescription = "状态名称", DefaultValue = "0")]
        public virtual string StatusName { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        [DisplayName("内容"), Display(Name = "内容")]
        [SugarColumn(ColumnDescription = "内容", DefaultValue = "" , Length =4000)]
        [MaxLength(4000)]
        public virtual string MessageStr { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        [DisplayName("创建人"), Display(Name = "创建人")]
        [SugarColumn(ColumnDescription = "创建人", DefaultValue = "" , Length =4000)]
        [MaxLength(4000)]
        public virtual string CreateName { get; set; }

        /// <summary>
        /// 来源
        /// </summary>
        [DisplayName("来源（1、订单状态变更，）"), Display(Name = "来源（1、订单状态变更，）")]
        [SugarColumn(ColumnDescription = "来源（1、订单状态变更，）", DefaultValue = "0")]
        public virtual int SourceType { get; set; }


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
        [SugarColumn(ColumnDescription = "修改时间")]
        public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

    }
}
