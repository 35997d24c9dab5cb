/*
 * Carries one ship-lot row for list and page results. The service fills it by mapping properties
 * of the same name from ShipLotsTable in PageAsync, GetListAsync and the scheduling- and
 * order-based lookups. It holds the scheduling and vehicle keys, the trip label, run time, driver,
 * delivered amount, vehicle text, slump and pouring method, plus audit and soft-delete fields.
 * Unlike ShipLotsTableResponse it has no CreateTime or ModifyTime, so list results do not return
 * those columns even though GetListAsync sorts by ModifyTime.
 */
using System;
using System.ComponentModel;
using RenneVik.CBP.DataEntity;
using RenneVik.Response;

namespace RenneVik.CBP.Response
{
    /// <summary>分页视图实体(配送批次)</summary>
    [Description("配送批次")]
    public class ShipLotsTableItemResponse : IResponse
    {
        /// <inheritdoc />
        public long Id { get; set; }

        /// <summary>
        ///     排程单ID
        /// </summary>
        [DisplayName("排程单ID")]
        public long SchedulingId { get; set; }

        /// <summary>
        ///     车辆信息ID
        /// </summary>
        [DisplayName("车辆信息ID")]
        public long CarMessageId { get; set; }

        /// <summary>
        ///     配送车次
        /// </summary>
        [DisplayName("配送车次")]
        public string DeliveryTrains { get; set; }

        /// <summary>
        ///     运送开始时间
        /// </summary>
        [DisplayName("运送开始时间")]
        public DateTime RunTime { get; set; }

        /// <summary>
        ///     司机姓名
        /// </summary>
        [DisplayName("司机姓名")]
        public string DriverName { get; set; }

        /// <summary>
        ///     配送量
        /// </summary>
        [DisplayName("配送量")]
        public decimal DistributeNumber { get; set; }

        /// <summary>
        ///     车辆信息
        /// </summary>
        [DisplayName("车辆信息")]
        public string CarMessage { get; set; }

        /// <summary>
        /// Slump is free text; DispatchAsync stores an empty string here for on-site deliveries,
        /// where it clears all vehicle details.
        /// </summary>
        [DisplayName("")]
        public string Slump { get; set; }

        /// <summary>
        ///     浇筑方式
        /// </summary>
        [DisplayName("浇筑方式")]
        public string PouringMethod { get; set; }

        /// <inheritdoc />
        public long? CreateUserId { get; set; }

        /// <inheritdoc />
        public string CreateUserName { get; set; }


        /// <inheritdoc />
        public long? ModifyUserId { get; set; }

        /// <inheritdoc />
        public string ModifyUserName { get; set; }


        /// <inheritdoc />
        public string Remark { get; set; }

        /// <inheritdoc />
        public bool? IsDeleted { get; set; }

        /// <inheritdoc />
        public long? DeletedBy { get; set; }

        /// <inheritdoc />
        public string DeletedName { get; set; }

        /// <inheritdoc />
        public DateTime? DeletedTime { get; set; }
    }
}
