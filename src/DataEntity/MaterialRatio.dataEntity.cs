/*
 * Maps one row of the material ratio table for both SqlSugar and data-annotation mappers, with the
 * same column names, defaults and lengths declared for each. Rows are scoped by OwnerId and
 * ProjectId, and the composite index on those two columns, in that order, supports lookups that
 * filter by owner first and then by project. CreateTime and ModifyTime take DateTime.Now when the
 * object is built, so a new row is stamped even if the caller sets neither. CreateBy and
 * CreateTime are marked IsOnlyIgnoreUpdate, so SqlSugar writes them on insert but leaves them out
 * of updates.
 */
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
	/// 原材料配比 实体类
	/// </summary>
    [Description("原材料配比 数据模型实体类")]
    [DisplayName("原材料配比 数据模型实体类")]
    [Serializable]
    [SugarTable("MaterialRatio", "原材料配比表")]
	[Table("MaterialRatio")]
	[SysTable]
    [SugarIndex("IX_{table}_OWNER", nameof(OwnerId), OrderByType.Asc, nameof(ProjectId), OrderByType.Asc)]
    public class MaterialRatio:IProjectId, IOwnerId, IDataEntity, IBaseId, IName, INotes, ICreateBy, ICreateTime, IModifyBy, IModifyTime
    {
		#region 基类字段
        /// <summary>
        /// Key and Required serve the data-annotation side, while IsPrimaryKey serves SqlSugar;
        /// because IsIdentity is not set, SqlSugar inserts whatever value this property holds
        /// rather than reading back a database-generated one, so the id has to be filled in before
        /// the insert.
        /// </summary>
        [Display(Name = "")]
        [Required, Key]
        [DisplayName("")]
        [SugarColumn(ColumnDescription = "", IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        #endregion
                    /// <summary>
            /// 企业ID
            /// </summary> 
            [Display(Name = "企业ID")]
            [DisplayName("企业ID")]
            [SugarColumn(ColumnDescription = "企业ID",DefaultValue = "0")]
            public virtual long OwnerId { get; set; } 
        
        
            /// <summary>
            /// 项目ID
            /// </summary> 
            [Display(Name = "项目ID")]
            [DisplayName("项目ID")]
            [SugarColumn(ColumnDescription = "项目ID",DefaultValue = "0")]
            public virtual long ProjectId { get; set; } 
        
        
            /// <summary>
            /// 配合比标号名称
            /// </summary> 
            [Display(Name = "配合比标号名称")]
            [DisplayName("配合比标号名称")]
            [SugarColumn(ColumnDescription = "配合比标号名称", DefaultValue = "", Length = 400)]
            [MaxLength(400)] 
            public virtual string Name { get; set; } 
        
        
            /// <summary>
            /// 计算标准量
            /// </summary> 
            [Display(Name = "计算标准量")]
            [DisplayName("计算标准量")]
            [SugarColumn(ColumnDescription = "计算标准量", DefaultValue = "0.00", DecimalDigits = 2)]
            public virtual decimal StandardQuantitiy { get; set; } 
        
        
            /// <summary>
            /// 混泥土标号Id
            /// </summary> 
            [Display(Name = "混泥土标号Id")]
            [DisplayName("混泥土标号Id")]
            [SugarColumn(ColumnDescription = "混泥土标号Id", DefaultValue = "0")]
            public virtual long ConcreteLabelId { get; set; } 
        
        
            /// <summary>
            /// 混泥土标号
            /// </summary> 
            [Display(Name = "混泥土标号")]
            [DisplayName("混泥土标号")]
            [SugarColumn(ColumnDescription = "混泥土标号", DefaultValue = "")]
            public virtual string ConcreteLabel { get; set; } 
        
        
            /// <summary>
            /// 混泥土名称
            /// </summary> 
            [Display(Name = "混泥土名称")]
            [DisplayName("混泥土名称")]
            [SugarColumn(ColumnDescription = "混泥土名称", DefaultValue = "")]
            public virtual string ConcreteName { get; set; } 
        
        
            /// <summary>
            /// 备注
            /// </summary> 
            [Display(Name = "备注")]
            [DisplayName("备注")]
            [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 12000)]
            [MaxLength(12000)] 
            public virtual string Notes { get; set; } 
        
        
            /// <summary>
            /// 是否有效
            /// </summary> 
            [Display(Name = "是否有效")]
            [DisplayName("是否有效")]
            [SugarColumn(ColumnDescription = "是否有效", DefaultValue = "0")]
            public virtual bool IsDisabled { get; set; }
            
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
        /// 创建时间
        /// </summary> 
        [Display(Name = "创建时间")]
        [DisplayName("创建时间")]
        [SugarColumn(ColumnDescription = "创建时间",DefaultValue = "1753-01-01 00:00:00",IsOnlyIgnoreUpdate = true)] 
        public virtual DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改时间
        /// </summary> 
        [Display(Name = "修改时间")]
        [DisplayName("修改时间")]
        [SugarColumn(ColumnDescription = "修改时间",DefaultValue = "1753-01-01 00:00:00")] 
        public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

        #endregion
	}
}
