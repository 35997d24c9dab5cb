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
	/// 超量补单实体类
	/// </summary>
    [Description("超量补单数据模型实体类")]
    [DisplayName("超量补单数据模型实体类")]
    [Serializable]
    [SugarTable("ExcessReplenish", "超量补单表")]
	[Table("ExcessReplenish")]
	[SysTable]
    [SugarIndex("IX_{table}_Order", nameof(OrderId), OrderByType.Asc, nameof(CreateTime), OrderByType.Asc)]
    public class ExcessReplenish:IDataEntity, IBaseId, ICreateBy, ICreateTime, IModifyBy, IModifyTime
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
            /// 父级订单id
            /// </summary> 
            [Display(Name = "父级订单id")]
            [DisplayName("父级订单id")]
            [SugarColumn(ColumnDescription = "父级订单id", DefaultValue = "0")]
            public virtual long OrderId { get; set; } 
        
        
            /// <summary>
            /// 订单量
            /// </summary> 
            [Display(Name = "订单量")]
            [DisplayName("订单量")]
            [SugarColumn(ColumnDescription = "订单量", DefaultValue = "0.00", DecimalDigits = 2)]
            public virtual decimal OrderNumber { get; set; } 
        
        
            /// <summary>
            /// 审核状态
            /// </summary> 
            [Display(Name = "审核状态")]
            [DisplayName("审核状态")]
            [SugarColumn(ColumnDescription = "审核状态", DefaultValue = "0")]
            public virtual long ExamineStatus { get; set; } 
        
        
            /// <summary>
            /// 使用人
            /// </summary> 
            [Display(Name = "使用人")]
            [DisplayName("使用人")]
            [SugarColumn(ColumnDescription = "使用人", DefaultValue = "0")]
            public virtual long TableUsers { get; set; } 
        
        
            /// <summary>
            /// 申请人ID
            /// </summary> 
            [Display(Name = "申请人ID")]
            [DisplayName("申请人ID")]
            [SugarColumn(ColumnDescription = "申请人ID", DefaultValue = "0")]
            public virtual long ApplicantId { get; set; } 
        
        
            /// <summary>
            /// 申请人姓名
            /// </summary> 
            [Display(Name = "申请人姓名")]
            [DisplayName("申请人姓名")]
            [SugarColumn(ColumnDescription = "申请人姓名", DefaultValue = "", Length = 2000)]
            [MaxLength(2000)] 
            public virtual string ApplicantName { get; set; } 
        
        
            /// <summary>
            /// 补单说明
            /// </summary> 
            [Display(Name = "补单说明")]
            [DisplayName("补单说明")]
            [SugarColumn(ColumnDescription = "补单说明", DefaultValue = "", Length = 512)]
            [MaxLength(512)] 
            public virtual string Notes { get; set; } 
            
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
