/*
 * Shapes the responses for scheduling and the work that follows it: an order's scheduling with its
 * transfer source and ship lots, production orders and batches, delivery receipt rows, print and
 * transfer logs, raw-material requisition and usage rows, and a single sum. All are plain property
 * bags that implement IResponse. Single-record types such as SchedulPrintLogResponse and
 * TransferLogResponse derive from their list-item types without adding members.
 */
using RenneVik.Response;

namespace RenneVik.CBP.Response;

/// <summary>订单的排产（含转产来源车间与配送批次）</summary>
public class SchedulingList : IResponse
{
    /// <summary>
    /// A scheduling row tied to an order by OrderId and to a workshop by ProductionWorkShopId, with
    /// the workshop's name repeated in ProductionWorkShop.
    /// </summary>
    public long Id { get; set; }
    public long OrderId { get; set; }
    /// <summary>转产来源排产ID</summary>
    public long SourceId { get; set; }
    public string OrderCode { get; set; }
    public long ProductionWorkShopId { get; set; }
    public string ProductionWorkShop { get; set; }
    /// <summary>
    /// A decimal alongside OrderNumber, DeliveredNumber, TransferNumber and Remainingumber; the
    /// type stores each of them and derives none.
    /// </summary>
    public decimal PcNumber { get; set; }
    public long ProjectId { get; set; }
    /// <summary>配比名称</summary>
    public string ratioPlan { get; set; }
    public string SclNumber { get; set; }
    public decimal OrderNumber { get; set; }
    /// <summary>
    /// An int status with no name field beside it on this type.
    /// </summary>
    public int Status { get; set; }
    public string TeamName { get; set; }
    public string Leader { get; set; }
    public decimal DeliveredNumber { get; set; }
    public decimal TransferNumber { get; set; }
    public decimal Remainingumber { get; set; }
    /// <summary>转产来源车间</summary>
    public string TransferShop { get; set; }
    /// <summary>
    /// Its element type is ShipLotsTableItemResponse, the same as SchedulingResponse.ShipLotsTable.
    /// </summary>
    public IEnumerable<ShipLotsTableItemResponse> ShipLotsTables { get; set; }
}

/// <summary>生产单</summary>
public class SearchProductionOrderResponse : IResponse
{
    /// <summary>
    /// Holds the ratio plan as a name only, with no id field.
    /// </summary>
    public long Id { get; set; }
    public decimal Number { get; set; }
    public string RatioPlanName { get; set; }
    public string Leader { get; set; }
    public string OrderCode { get; set; }
    public long ProjectId { get; set; }
    public string ShopName { get; set; }
}

/// <summary>配送流水</summary>
public class PageDeliveryReceiptItemResponse : IResponse
{
    /// <summary>
    /// Delivery rows are keyed by a long Id, while OrderId here is a string, unlike the long
    /// OrderId on other rows.
    /// </summary>
    public long Id { get; set; }
    /// <summary>订单号</summary>
    public string OrderId { get; set; }
    public string SclNumber { get; set; }
    public string BatchNum { get; set; }
    /// <summary>
    /// Stored as text, unlike the int Trainnumber on PageSchedulingItemResponse.
    /// </summary>
    public string DeliveryTrains { get; set; }
    public string CarMessage { get; set; }
    public string ConcreteLabel { get; set; }
    public decimal PcNumber { get; set; }
    public string DistributeItem { get; set; }
    public string Unit { get; set; }
    /// <summary>
    /// DistributeNumber and DistributeCount are both decimals, set independently of PcNumber and
    /// OrderNumber.
    /// </summary>
    public decimal DistributeNumber { get; set; }
    public decimal DistributeCount { get; set; }
    public decimal OrderNumber { get; set; }
    /// <summary>
    /// A plain DateTime like DateOfCasting, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public DateTime RunTime { get; set; }
    public string Slump { get; set; }
    public int Status { get; set; }
    public string DriverName { get; set; }
    public string TableUseLocation { get; set; }
    public string PouringMethod { get; set; }
    public string TableUsersName { get; set; }
    public string Applicant { get; set; }
    /// <summary>浇筑日期</summary>
    public DateTime DateOfCasting { get; set; }
    public string ProjectName { get; set; }
    public string ShopFloorName { get; set; }
}

/// <summary>配送单的一行（DeliveryBatches 模板的 items）</summary>
public class DeliveryReceiptItemResponse : PageDeliveryReceiptItemResponse
{
    /// <summary>部位</summary>
    public string Section { get; set; }
}

/// <summary>生产批次</summary>
public class ProductionBatchItemResponse : IResponse
{
    /// <summary>
    /// A batch row tied to a scheduling through SchedulingId; RawMaterialRrequisitionResponse
    /// repeats its SchedulingId, BatchNum and Number.
    /// </summary>
    public long Id { get; set; }
    public long SchedulingId { get; set; }
    public string BatchNum { get; set; }
    public decimal Number { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime ModifyTime { get; set; }
}

/// <summary>排产的车间</summary>
public class SchedulPrintResponse : IResponse
{
    public long Id { get; set; }
    /// <summary>
    /// SFId and SFCode are used as they stand; HistoryPrintLogResponse and
    /// SchedulPrintLogItemResponse carry an SFId of the same name and type.
    /// </summary>
    public long SFId { get; set; }
    public string SFCode { get; set; }
}

/// <summary>打印记录</summary>
public class HistoryPrintLogResponse : IResponse
{
    public long Id { get; set; }
    /// <summary>
    /// PrintVersion and Version are two separate strings on this record.
    /// </summary>
    public string PrintVersion { get; set; }
    public DateTime CreateTime { get; set; }
    public string PrintPersonal { get; set; }
    public long SFId { get; set; }
    public string Version { get; set; }
}

/// <summary>排产打印记录</summary>
public class SchedulPrintLogItemResponse : IResponse
{
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public long SFId { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// Held as text; nothing in this type computes it or compares it with SourceVal.
    /// </summary>
    public string md5 { get; set; }
    public string SourceVal { get; set; }
    public long CreateBy { get; set; }
    public string CreateUserName { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>单条排产打印记录</summary>
public class SchedulPrintLogResponse : SchedulPrintLogItemResponse { }

/// <summary>转产记录</summary>
public class TransferLogItemResponse : IResponse
{
    public long Id { get; set; }
    public long SchedulingId { get; set; }
    /// <summary>
    /// TransferIn and TransferOut are longs, paired with the decimal Number.
    /// </summary>
    public long TransferIn { get; set; }
    public long TransferOut { get; set; }
    public decimal Number { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>单条转产记录</summary>
public class TransferLogResponse : TransferLogItemResponse { }

/// <summary>原材料申领</summary>
public class RawMaterialRrequisitionResponse : IResponse
{
    public long Id { get; set; }
    /// <summary>
    /// Links the requisition to a production batch; SchedulingId, BatchNum and Number further down
    /// repeat fields of that batch.
    /// </summary>
    public long ProductionBatchId { get; set; }
    public long OrderId { get; set; }
    public long RawMaterialId { get; set; }
    public string RawMaterialCode { get; set; }
    public string RawMaterialName { get; set; }
    public decimal RawMaterialNumber { get; set; }
    public string RawMaterialUnit { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// Typed as ApplyStatus, like ApplicationStatus on the requisition-level and usage rows.
    /// </summary>
    public ApplyStatus ApplicationStatus { get; set; }
    public string Applicant { get; set; }
    public DateTime TableDeliveryTime { get; set; }
    public DateTime CreateTime { get; set; }
    /// <summary>生产批次的排产ID</summary>
    public long SchedulingId { get; set; }
    /// <summary>生产批次号</summary>
    public string BatchNum { get; set; }
    /// <summary>生产批次数量</summary>
    public decimal Number { get; set; }
}

/// <summary>原材料申领列表项</summary>
public class PageRawMaterialRrequisitionItemResponse : RawMaterialRrequisitionResponse { }

/// <summary>生产物料使用报表</summary>
public class PageUseRawMaterialResponse : IResponse
{
    /// <summary>
    /// A usage row that combines a material's code, name, number and unit with the order's item,
    /// location, delivery time and applicant.
    /// </summary>
    public long Id { get; set; }
    public string RawMaterialCode { get; set; }
    public string RawMaterialName { get; set; }
    public decimal RawMaterialNumber { get; set; }
    public string RawMaterialUnit { get; set; }
    public ApplyStatus ApplicationStatus { get; set; }
    /// <summary>领料人</summary>
    public string MaterialApplicant { get; set; }
    public DateTime CreateTime { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public decimal TableNumber { get; set; }
    public string TableItemUnit { get; set; }
    public string TableUseLocation { get; set; }
    public DateTime TableDeliveryTime { get; set; }
    /// <summary>
    /// The order applicant, kept apart from MaterialApplicant; ApplyTime and CreateTime are
    /// likewise separate times.
    /// </summary>
    public string Applicant { get; set; }
    /// <summary>下单时间</summary>
    public DateTime ApplyTime { get; set; }
}

/// <summary>数量合计</summary>
public class SumResponse : IResponse
{
    /// <summary>
    /// Lowercase as it stands; a decimal, so an unset sum reads 0.
    /// </summary>
    public decimal sum { get; set; }
}
