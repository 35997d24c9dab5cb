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
	/// 状态变更实体类
	/// </summary>
    [Description("状态变更ChangeNumberLogs数据模型实体类")]
    [DisplayName("状态变更ChangeNumberLogs数据模型实体类")]
    [Serializable]
    [SugarTable("ChangeNumberLogs", "ChangeNumberLogs")]
	[Table("ChangeNumberLogs")]
	[SysTable]
    [SugarIndex("IX_{table}_Order", nameof(OrderId), OrderByType.Asc, nameof(CreateTime), OrderByType.Asc)]
    public class ChangeNumberLogs:IDataEntity, IBaseId, ICreateBy, ICreateTime, IModifyBy, IModifyTime
    {
		#region 基类字段
        /// <summary>
        /// 主键
        /// </summary> 
        [Display(Name = "主键")]
        [Required, Key]
        [DisplayName("主键")]
        [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        #endregion
        
                    /// <summary>
            /// 主键Id
            /// </summary> 
            [Display(Name = "主键Id")]
            [DisplayName("主键Id")]
            [SugarColumn(ColumnDescription = "主键Id", DefaultValue = "0")]
            public virtual long OrderId { get; set; } 
        
        
            /// <summary>
            /// 修改前的数
            /// </summary> 
            [Display(Name = "修改前的数")]
            [DisplayName("修改前的数")]
            [SugarColumn(ColumnDescription = "修改前的数", DefaultValue = "0")]
            public virtual decimal OldNumber { get; set; } 
        
        
            /// <summary>
            /// 内容
            /// </summary> 
            [Display(Name = "内容")]
            [DisplayName("内容")]
            [SugarColumn(ColumnDescription = "内容", DefaultValue = "", Length = 4000)]
            [MaxLength(4000)] 
            public virtual string MessageStr { get; set; } 
        
        
            /// <summary>
            /// 来源（0、生产经理修改申请数量,1、订单状态变更，）
            /// </summary> 
            [Display(Name = "来源（0、生产经理修改申请数量,1、订单状态变更，）")]
            [DisplayName("来源（0、生产经理修改申请数量,1、订单状态变更，）")]
            [SugarColumn(ColumnDescription = "来源（0、生产经理修改申请数量,1、订单状态变更，）", DefaultValue = "0")]
            public virtual int SourceType { get; set; }
            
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
        [SugarColumn(ColumnDescription = "修改时间")] 
        public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

        #endregion
	}
}
