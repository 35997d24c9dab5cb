using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>
    /// SchedulPrintLog数据模型实体类
    /// </summary>
    [Serializable]
    [Table("SchedulPrintLog")]
    [SysTable]
    [SugarTable("SchedulPrintLog", "SchedulPrintLog表")]
    [SugarIndex("IX_{table}_OWNER", nameof(OwnerId), OrderByType.Asc, nameof(ProjectId), OrderByType.Asc)]
    [Description("SchedulPrintLog数据模型实体类")]
    [DisplayName("SchedulPrintLog数据模型实体类")]
    public partial class SchedulPrintLog : IProjectId, IEntity, IOwnerId, IDataEntity, IBaseId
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
        [DisplayName("企业Id"), Display(Name = "企业Id")]
        [SugarColumn(ColumnDescription = "企业Id", DefaultValue = "00000000000000000000")]
        public virtual long OwnerId { get; set; }

        /// <summary>
        /// 项目Id
        /// </summary>
        [DisplayName("项目id"), Display(Name = "项目id")]
        [SugarColumn(ColumnDescription = "项目id", DefaultValue = "00000000000000000000")]
        public virtual long ProjectId { get; set; }

        /// <summary>
        /// 车间号
        /// </summary>
        [DisplayName("车间号"), Display(Name = "车间号")]
        [SugarColumn(ColumnDescription = "车间号", DefaultValue = "0")]
        public virtual long SFId { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [DisplayName("版本号"), Display(Name = "版本号")]
        [SugarColumn(ColumnDescription = "版本号", DefaultValue = "", Length = 128)]
        [MaxLength(128)]
        public virtual string Version { get; set; }

        /// <summary>
        /// 计量数据MD5取值
        /// </summary>
        [DisplayName("md5值"), Display(Name = "md5值")]
        [SugarColumn(ColumnDescription = "md5值", DefaultValue = "", Length = 128)]
        [MaxLength(128)]
        public virtual string md5 { get; set; }

        /// <summary>
        /// 配料没有算出真实重量之前的md5值
        /// </summary>
        [DisplayName("未生成的md5值"), Display(Name = "未生成的md5值")]
        [SugarColumn(ColumnDescription = "未生成的md5值", DefaultValue = "", Length = 65535)]
        [MaxLength(65535)]
        public virtual string SourceVal { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        [DisplayName("创建人"), Display(Name = "创建人")]
        [SugarColumn(ColumnDescription = "创建人", IsOnlyIgnoreUpdate = true, DefaultValue = "0")]
        public virtual long CreateBy { get; set; }

        /// <summary>
        /// 创建人姓名
        /// </summary>
        [DisplayName("创建人姓名"), Display(Name = "创建人姓名")]
        [SugarColumn(ColumnDescription = "创建人姓名", IsOnlyIgnoreUpdate = true, DefaultValue = "")]
        public virtual string CreateUserName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [DisplayName("创建时间"), Display(Name = "创建时间")]
        [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true, DefaultValue = "1753-01-01 00:00:00")]
        public virtual DateTime CreateTime { get; set; } = DateTime.Now;

    }
}
