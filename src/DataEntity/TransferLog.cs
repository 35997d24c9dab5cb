using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>
    /// TransferLog数据模型实体类
    /// </summary>
    [Serializable]
    [Table("TransferLog")]
    [SysTable]
    [SugarTable("TransferLog", "TransferLog表")]
    [Description("TransferLog数据模型实体类")]
    [DisplayName("TransferLog数据模型实体类")]
    public partial class TransferLog : IDataEntity, IBaseId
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
        /// 生产表ID
        /// </summary>
        [DisplayName("生产表ID"), Display(Name = "生产表ID")]
        [SugarColumn(ColumnDescription = "生产表ID", DefaultValue = "0")]
        public virtual long SchedulingId { get; set; }

        /// <summary>
        /// 转入车间
        /// </summary>
        [DisplayName("转入车间"), Display(Name = "转入车间")]
        [SugarColumn(ColumnDescription = "转入车间", DefaultValue = "0")]
        public virtual long TransferIn { get; set; }

        /// <summary>
        /// 转出车间
        /// </summary>
        [DisplayName("转出车间"), Display(Name = "转出车间")]
        [SugarColumn(ColumnDescription = "转出车间", DefaultValue = "0")]
        public virtual long TransferOut { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [DisplayName("数量"), Display(Name = "数量")]
        [SugarColumn(ColumnDescription = "数量", DefaultValue = "0")]
        public virtual decimal Number { get; set; }
        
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
