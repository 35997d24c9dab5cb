using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Furion.DatabaseAccessor;
using SqlSugar;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Furion;
using RenneVik.Attributes;
using RenneVik.Localization;

namespace RenneVik.CBP.DataEntity
{
	/// <summary>
	/// 原材料配比明细 实体类
	/// </summary>
    [Description("原材料配比明细数据模型实体类")]
    [DisplayName("原材料配比明细数据模型实体类")]
    [Serializable]
    [SugarTable("MaterialRatioDetail", "原材料配比明细表")]
	[Table("MaterialRatioDetail")]
	[SysTable]
	[SugarIndex("IX_{table}_HT", nameof(HostId), OrderByType.Asc, nameof(TableItemId), OrderByType.Asc)]
    public class MaterialRatioDetail:IDataEntity, IBaseId, ICreateBy, ICreateTime, IModifyBy, IModifyTime
    {
		#region 基类字段
        /// <summary>
        /// 表ID
        /// </summary> 
        [Display(Name = "表ID")]
        [Required, Key]
        [DisplayName("表ID")]
        [SugarColumn(ColumnDescription = "表ID", IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        #endregion

        /// <summary>
        /// 主表Id
        /// </summary> 
        [Display(Name = "主表Id")]
        [DisplayName("主表Id")]
        [SugarColumn(ColumnDescription = "主表Id", DefaultValue = "0")]
        public virtual long HostId { get; set; }


        /// <summary>
        /// 物料分类
        /// </summary> 
        [Display(Name = "物料分类")]
        [DisplayName("物料分类")]
        [SugarColumn(ColumnDescription = "物料分类", DefaultValue = "", Length = 256)]
        [MaxLength(256)]
        public virtual string MaterialTypeIds { get; set; }


        /// <summary>
        /// 物料Id
        /// </summary> 
        [Display(Name = "物料Id")]
        [DisplayName("物料Id")]
        [SugarColumn(ColumnDescription = "物料Id", DefaultValue = "0")]
        public virtual long TableItemId { get; set; } 
        
        
            /// <summary>
            /// 物料编码
            /// </summary> 
            [Display(Name = "物料编码")]
            [DisplayName("物料编码")]
            [SugarColumn(ColumnDescription = "物料编码", DefaultValue = "0", Length = 1200)]
            [MaxLength(1200)] 
            public virtual string TableItemCode { get; set; } 
        
        
            /// <summary>
            /// 物料名称
            /// </summary> 
            [Display(Name = "物料名称")]
            [DisplayName("物料名称")]
            [SugarColumn(ColumnDescription = "物料名称", DefaultValue = "", Length = 2000)]
            [MaxLength(2000)] 
            public virtual string TableItemName { get; set; } 
        
        
            /// <summary>
            /// 单位
            /// </summary> 
            [Display(Name = "单位")]
            [DisplayName("单位")]
            [SugarColumn(ColumnDescription = "单位", DefaultValue = "", Length = 200)]
            [MaxLength(200)] 
            public virtual string Unit { get; set; } 
        
        
            /// <summary>
            /// 计算标准量
            /// </summary> 
            [Display(Name = "计算标准量")]
            [DisplayName("计算标准量")]
            [SugarColumn(ColumnDescription = "计算标准量", DefaultValue = "0.00", DecimalDigits = 2)]
            public virtual decimal Number { get; set; }
            /// <summary>
            /// 物料类型（0：全部；1：人工；2：自动站）
            /// </summary> 
            [Display(Name = "物料类型（0：全部；1：人工；2：自动站）")]
            [DisplayName("物料类型（0：全部；1：人工；2：自动站）")]
            [SugarColumn(ColumnDescription = "物料类型（0：全部；1：人工；2：自动站）", DefaultValue = "1")]
            public Int32 Type { get; set; } 

            /// <summary>
            /// 色卡ID
            /// </summary>
            [SugarColumn(ColumnDescription = "色卡ID")]
            public virtual long ColorCardId { get; set; }

            /// <summary>
            /// 标准数量
            /// </summary>
            [SugarColumn(ColumnDescription = "标准数量")]
            public virtual decimal StandardQuantitiy { get; set; }
            #region 基类字段
        /// <summary>
        /// 创建人(插入和修改时自动赋值 为了避免第三方接入系统,注释掉 IF_NOT_EXIST 替换 OnlyIgnoreUpdate)
        /// </summary> 
        [Display(Name = "创建人")]
        [DisplayName("创建人")]
        [SugarColumn(ColumnDescription = "创建人",DefaultValue = "0", IsOnlyIgnoreUpdate = true)] 
        public virtual long CreateBy { get; set; }

   

        /// <summary>
        /// 修改人(修改时自动赋值)
        /// </summary> 
        [Display(Name = "修改人")]
        [DisplayName("修改人")]
        [SugarColumn(ColumnDescription = "修改人",DefaultValue = "0")] 
        public virtual long ModifyBy { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary> 
        [Display(Name = "创建日期")]
        [DisplayName("创建日期")]
        [SugarColumn(ColumnDescription = "创建日期",DefaultValue = "1753-01-01 00:00:00",IsOnlyIgnoreUpdate = true)] 
        public virtual DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改日期
        /// </summary> 
        [Display(Name = "修改日期")]
        [DisplayName("修改日期")]
        [SugarColumn(ColumnDescription = "修改日期",DefaultValue = "1753-01-01 00:00:00")] 
        public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

        #endregion
	}
}
