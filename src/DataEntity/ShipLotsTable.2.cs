using SqlSugar;

namespace RenneVik.CBP.DataEntity
{
    /// <summary>实体(配送批次)</summary>
    [SugarTable(null, "配送批次")]
    [Tenant("default")]
    public partial class ShipLotsTable : DEntityBase
    {
        /// <summary>
        ///     排程单ID
        /// </summary>
        [SugarColumn(ColumnDescription = "排程单ID", IsNullable = false)]
        public long SchedulingId { get; set; }

        /// <summary>
        ///     车辆信息ID
        /// </summary>
        [SugarColumn(ColumnDescription = "车辆信息ID", IsNullable = false)]
        public long CarMessageId { get; set; }

        /// <summary>
        ///     配送车次
        /// </summary>
        [SugarColumn(ColumnDescription = "配送车次", IsNullable = false)]
        public int DeliveryTrains { get; set; }

        /// <summary>
        ///     运送开始时间
        /// </summary>
        [SugarColumn(ColumnDescription = "运送开始时间", IsNullable = false)]
        public DateTime RunTime { get; set; }

        /// <summary>
        ///     司机姓名
        /// </summary>
        [SugarColumn(ColumnDescription = "司机姓名", Length = 200)]
        public string DriverName { get; set; }

        /// <summary>
        ///     配送量
        /// </summary>
        [SugarColumn(ColumnDescription = "配送量", DecimalDigits = 4, IsNullable = false)]
        public decimal DistributeNumber { get; set; }

        /// <summary>
        ///     车辆信息
        /// </summary>
        [SugarColumn(ColumnDescription = "车辆信息", Length = 200)]
        public string CarMessage { get; set; }

        [SugarColumn(ColumnDescription = "", Length = 200)]
        public string Slump { get; set; }

        /// <summary>
        ///     浇筑方式
        /// </summary>
        [SugarColumn(ColumnDescription = "浇筑方式", Length = 200)]
        public string PouringMethod { get; set; }
    }
}
