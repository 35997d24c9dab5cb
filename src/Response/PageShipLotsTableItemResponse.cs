/*
 * Holds one row of a paged ship-lot view as plain settable properties with no behaviour of its
 * own, and implements IResponse. The properties fall into a few groups: order and scheduling
 * identity, material details for records created offline (rail number, cement bin, admixtures),
 * delivery amounts and status, and the list of uploaded mixing batches. It also pairs each
 * additive's planned amount with the amount actually delivered, such as Water with WaterQuantity.
 * Nullable numbers and times keep an unset value apart from zero.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenneVik.CBP.DataEntity;
using RenneVik.Response;

namespace RenneVik.CBP.Response
{
    /// <summary>分页视图实体(配送批次)</summary>
    [Description("配送批次")]
    public class PageShipLotsTableItemResponse : IResponse
    {
        /// <inheritdoc />
        public long Id { get; set; }


        /// <summary>
        /// 订单Id
        /// </summary>
        public long OrderId { get; set; }

        /// <summary>
        /// 产线Id
        /// </summary>
        public long ProductionWorkShopId { get; set; }
        /// <summary>
        /// Scheduling number held as text, separate from the numeric identifiers above.
        /// </summary>
        public string SclNumber { get; set; }

        /// <summary>
        /// 料单号
        /// 用于线下信息创建
        /// </summary>
        [DisplayName("料单号")]
        public string RailNum { get; set; }

        /// <summary>
        /// 水泥仓
        /// 用于线下信息创建
        /// </summary>
        [DisplayName("水泥仓")]
        public string CementBinName { get; set; }
        /// <summary>
        /// Numeric key of the cement bin whose display name sits in CementBinName.
        /// </summary>
        public long CementBinId { get; set; }

        /// <summary>
        /// 水泥量
        /// 用于线下信息创建
        /// </summary>
        [DisplayName("水泥厂商")]
        public string CementNum { get; set; }

        /// <summary>
        /// 外加剂1
        /// </summary>
        [DisplayName("外加剂1")]
        public string Admixture1 { get; set; }
        /// <summary>
        /// 外加剂2
        /// </summary>
        [DisplayName("外加剂2")]
        public string Admixture2 { get; set; }

        /// <summary>
        /// 配送物料名称
        /// </summary>
        public string DistributeItem { get; set; }


        /// <summary>
        /// Unit of the delivered material, kept as free text.
        /// </summary>
        public string Unit { get; set; }


        /// <summary>
        /// Planned, ordered and produced amounts are nullable, so a missing figure reads as null
        /// rather than zero and totals over these fields must handle null.
        /// </summary>
        public decimal? PlanDosage { get; set; }
        public decimal? OrderNumber { get; set; }
        public decimal? ProductionNumber { get; set; }

        /// <summary>
        /// Start time of the run, or null when no time was set.
        /// </summary>
        public DateTime? RunTime { get; set; }

        /// <summary>
        /// Status code held as an unsigned short; it is nullable so that rows with no status still
        /// bind.
        /// </summary>
        public ushort? Status { get; set; }

        /// <summary>
        /// 配送单位
        /// </summary>
        public string TableUserName { get; set; }

        /// <summary>
        /// ConcreteLabel and PcNumber share their names with the mix-ratio label and scheduling
        /// number that the service projects into delivery-receipt rows.
        /// </summary>
        public string ConcreteLabel { get; set; }
        public string PcNumber { get; set; }


        /// <summary>
        /// Cumulative delivered amount, as opposed to the amount of a single trip.
        /// </summary>
        public decimal? DistributeCount { get; set; }

        /// <summary>
        /// Place where the material is used, as display text.
        /// </summary>
        public string TableUseLocation { get; set; }


        /// <summary>
        /// Free text that may be empty, because on-site dispatches clear the driver and vehicle
        /// details.
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// DeliveryTrains is an int here, while the other ship-lot responses carry it as a string,
        /// so values cannot be copied across without conversion.
        /// </summary>
        public int DeliveryTrains { get; set; }

        /// <summary>
        /// 已上传搅拌批次
        /// </summary>
        public List<ProductionBatch> UpLoadBatchs { get; set; }

        /// <summary>
        /// Pouring method as free text; on-site dispatches store it empty.
        /// </summary>
        public string PouringMethod { get; set; }


        /// <summary>
        /// TableUsersName sits beside TableUserName above, and each property holds its own value.
        /// </summary>
        public string TableUsersName { get; set; }

        /// <summary>
        /// Name of the person who opened the order, as text.
        /// </summary>
        public string Applicant { get; set; }


        public decimal? DateOfCasting { get; set; }

        /// <summary>
        /// Project and workshop names are display text, not keys.
        /// </summary>
        public string ProjectName { get; set; }

        public string ShopFloorName { get; set; }

        /// <summary>
        /// 别名Id
        /// </summary>
        public long ProportionOrderId { get; set; }

        /// <summary>
        /// 下达配方数量
        /// </summary>
        public decimal? PlanNumber { get; set; }

        /// <summary>
        /// 水胶比
        /// </summary>
        public decimal? WaterCement { get; set; }

        /// <summary>
        /// 大布泵F2
        /// </summary>
        public decimal? BigPuddingFlux { get; set; }

        /// <summary>
        /// 微布泵SG10
        /// </summary>
        public decimal? MicroPuddingFlux { get; set; }

        /// <summary>
        /// 清水
        /// </summary>
        public decimal? Water { get; set; }

        /// <summary>
        /// 膨胀剂ZK
        /// </summary>
        public decimal? Areageexpansionagent { get; set; }

        /// <summary>
        /// 减水剂SX
        /// </summary>
        public decimal? Cementreducingagent { get; set; }

        /// <summary>
        /// 减水剂SX实际配送量
        /// </summary>
        public decimal? CementreducingagentQuantity { get; set; }

        /// <summary>
        /// 膨胀剂ZK实际配送量
        /// </summary>
        public decimal? AreageexpansionagentQuantity { get; set; }

        /// <summary>
        /// 清水实际配送
        /// </summary>
        public decimal? WaterQuantity { get; set; }

        /// <summary>
        /// 微布泵SG10实际配送量
        /// </summary>
        public decimal? MicroPuddingFluxQuantity { get; set; }

        /// <summary>
        /// 大布泵F2实际配送量
        /// </summary>
        public decimal? BigPuddingFluxQuantity { get; set; }

        /// <summary>
        /// 水胶比SJB实际配送量
        /// </summary>
        public decimal? WaterCementQuantity { get; set; }
    }
}
