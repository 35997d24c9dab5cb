/*
 * Shapes the data that order queries, lists, reports and notices return: a base order, a list item
 * built on it, a wide paged order row with nested scheduling, excess-replenish, approval and
 * status-log data, monthly and outside-order totals, and raw-material requisition rows. The types
 * mostly just carry values. The computed members are the two DispatchNumber getters, which echo
 * Number or OrderNumber, and OrderMessageDataResponse.Users, which builds notice recipients from
 * the applicant and the order user. Derived types reuse their parent's fields, so a field added to
 * a base type appears in every subtype.
 */
using RenneVik.Response;
using RenneVik.Workflow;

namespace RenneVik.CBP.Response;

/// <summary>单条需求表Order</summary>
public class OrdersResponse : IResponse
{
    /// <summary>
    /// A non-nullable long, so an order row built without a key reads Id as 0; every other long id
    /// on this type defaults the same way.
    /// </summary>
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public string ProjectName { get; set; }
    public long StirPlantId { get; set; }
    public string OrderCode { get; set; }
    public long TableItemId { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    /// <summary>
    /// Decimal rather than double, like DeliveredNumber and OverloadNumber, so a quantity such as
    /// 12.5 keeps its exact base-10 value.
    /// </summary>
    public decimal TableNumber { get; set; }
    public string TableItemUnit { get; set; }
    public string TableUseLocation { get; set; }
    /// <summary>
    /// A plain DateTime, so an unset value reads as DateTime.MinValue instead of null; RequiredTime
    /// and CreateTime behave the same way.
    /// </summary>
    public DateTime TableDeliveryTime { get; set; }
    public DateTime RequiredTime { get; set; }
    public long TableUsersId { get; set; }
    public string TableUsersName { get; set; }
    public long TeamId { get; set; }
    public string TeamName { get; set; }
    /// <summary>
    /// Holds the numeric state only; OrdersItemResponse adds TableStateName for its text, and
    /// nothing here maps one to the other.
    /// </summary>
    public int TableState { get; set; }
    public int VerifyStatus { get; set; }
    public bool IsStandby { get; set; }
    public long ApplicantId { get; set; }
    public string Applicant { get; set; }
    /// <summary>
    /// A long on this type, whereas PageOrdersItemResponse has RatioPlanId and RatioPlanName
    /// instead of RatioPlan.
    /// </summary>
    public long RatioPlan { get; set; }
    public long ConcreteLabelId { get; set; }
    /// <summary>
    /// Stored independently of TableNumber and OverloadNumber; no member derives one from the
    /// others or checks them against each other.
    /// </summary>
    public decimal DeliveredNumber { get; set; }
    public decimal OverloadNumber { get; set; }
    public long ReceiverId { get; set; }
    public string ReceiverName { get; set; }
    public long PmId { get; set; }
    public string PmRealName { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>需求表Order列表项</summary>
public class OrdersItemResponse : OrdersResponse
{
    /// <summary>订单类型</summary>
    public string OrderType { get; set; }
    /// <summary>状态名称</summary>
    public string TableStateName { get; set; }
    /// <summary>排产明细</summary>
    public IEnumerable<SchedulingResponse> schedulings { get; set; }
}

/// <summary>需求表Order分页列表项</summary>
public class PageOrdersItemResponse : IResponse
{
    /// <summary>
    /// This row does not inherit from OrdersResponse, so same-named fields such as OrderCode,
    /// TableState and DeliveredNumber are separate declarations; changing a type in OrdersResponse
    /// leaves this one unchanged.
    /// </summary>
    public long Id { get; set; }
    public DateTime CreateTime { get; set; }
    public string OrderCode { get; set; }
    public long TableItemId { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public string TableItemUnit { get; set; }
    /// <summary>订单数量</summary>
    public decimal OrderNumber { get; set; }
    public string TableUseLocation { get; set; }
    public DateTime TableDeliveryTime { get; set; }
    public bool IsStandby { get; set; }
    public long TableUsersId { get; set; }
    public string TableUsersName { get; set; }
    public string TeamName { get; set; }
    public long ApplicantId { get; set; }
    public string Applicant { get; set; }
    public int TableState { get; set; }
    public long ProjectId { get; set; }
    public string ProjectName { get; set; }
    public long StirPlantId { get; set; }
    public decimal DeliveredNumber { get; set; }
    public int VerifyStatus { get; set; }
    public decimal OverloadNumber { get; set; }
    /// <summary>
    /// A decimal kept alongside DeliveredNumber and PlanNumber; the row computes none of them.
    /// </summary>
    public decimal TableProduced { get; set; }
    public long RatioPlanId { get; set; }
    public string RatioPlanName { get; set; }
    public long ReceiverId { get; set; }
    public string ReceiverName { get; set; }
    public string Notes { get; set; }
    public bool PmReviewStatus { get; set; }
    public DateTime RequiredTime { get; set; }
    public int OrderSource { get; set; }
    public string Account { get; set; }
    public string ConsignorName { get; set; }
    public string ConsignorPhone { get; set; }
    /// <summary>订单类型</summary>
    public string OrderType { get; set; }
    /// <summary>生产车间</summary>
    public string WorkShopName { get; set; }
    /// <summary>排产明细</summary>
    public List<PageSchedulingItemResponse> SchedulingDetals { get; set; }
    /// <summary>补单明细</summary>
    public List<ExcessReplenishItemResponse> ExcessReplenishDetals { get; set; }
    /// <summary>
    /// Nullable, like ApplicantDate, so null is possible here, while OverloadTime, RequiredTime and
    /// the other plain DateTime fields fall back to DateTime.MinValue.
    /// </summary>
    public DateTime? RaisedTime { get; set; }
    public string TableUseReason { get; set; }
    public string ProducePlanInfo { get; set; }
    public string OtherNoDeliveryReasons { get; set; }
    public string ApplicantNumber { get; set; }
    public DateTime? ApplicantDate { get; set; }
    public string ContactNumber { get; set; }
    public DateTime OverloadTime { get; set; }
    public decimal PlanNumber { get; set; }
    public decimal PlanedNumber { get; set; }
    public decimal NotbackNumber { get; set; }
    public decimal AlreadyBackNumer { get; set; }
    public long WarehouseId { get; set; }
    public string WarehouseName { get; set; }
    public string Remark { get; set; }
    public bool IsFirstClass { get; set; }
    public long QualityId { get; set; }
    public long ExportTableId { get; set; }
    public string ExportTableCode { get; set; }
    public string ExportTableName { get; set; }
    /// <summary>领用指标</summary>
    public string PartsOfUse { get; set; }
    /// <summary>各审批的首个实例</summary>
    public ApprovalInstance BIL001 { get; set; }
    /// <summary>
    /// Counting BIL001 above and the members down to WMS011, there are eight ApprovalInstance
    /// fields, each named by its code as it stands.
    /// </summary>
    public ApprovalInstance BIL002 { get; set; }
    public ApprovalInstance BIL005 { get; set; }
    public ApprovalInstance WMS001 { get; set; }
    public ApprovalInstance WMS002 { get; set; }
    public ApprovalInstance WMS003 { get; set; }
    public ApprovalInstance WMS010 { get; set; }
    public ApprovalInstance WMS011 { get; set; }
    /// <summary>
    /// Its element type is SchedulingItemResponse, unlike SchedulingDetals, which holds
    /// PageSchedulingItemResponse rows; the two collections are set separately and nothing here
    /// keeps them consistent.
    /// </summary>
    public IEnumerable<SchedulingItemResponse> Schedulings { get; set; }
    /// <summary>
    /// Same element type as ExcessReplenishDetals, but exposed as IEnumerable instead of List, so
    /// it has no Add without a cast.
    /// </summary>
    public IEnumerable<ExcessReplenishItemResponse> ExcessReplenish { get; set; }
    /// <summary>
    /// Status history rows of type StatusChangeLogsResponse, each carrying its own Status and
    /// StatusName.
    /// </summary>
    public IEnumerable<StatusChangeLogsResponse> StatusChangeLogs { get; set; }
    /// <summary>排产合计</summary>
    public decimal Total { get; set; }
    /// <summary>补单合计</summary>
    public decimal ExcessNumber { get; set; }
}

/// <summary>排产列表项</summary>
public class PageSchedulingItemResponse : IResponse
{
    /// <summary>
    /// A flat scheduling row that repeats order-level fields such as item, project, location, user
    /// and team beside the scheduling's own quantities.
    /// </summary>
    public long Id { get; set; }
    public long OrderId { get; set; }
    public long ProductionWorkShopId { get; set; }
    public string ProductionWorkShop { get; set; }
    public decimal OrderNumber { get; set; }
    public string SclNumber { get; set; }
    /// <summary>调拨数量</summary>
    public decimal TransferNumber { get; set; }
    /// <summary>
    /// Stored, not computed: DeliveredNumber, TransferNumber and Remainingumber are set
    /// independently, so a row with OrderNumber 10 and DeliveredNumber 4 shows whatever
    /// Remainingumber was assigned, not 6.
    /// </summary>
    public decimal DeliveredNumber { get; set; }
    /// <summary>待发数量</summary>
    public decimal Remainingumber { get; set; }
    public DateTime CreateTime { get; set; }
    /// <summary>搅拌批次（订单编号）</summary>
    public string BatchNum { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public string ProjectName { get; set; }
    public string TableItemUnit { get; set; }
    public string TableUseLocation { get; set; }
    public DateTime TableDeliveryTime { get; set; }
    public string TableUsersName { get; set; }
    public string TeamName { get; set; }
    /// <summary>订单已配送数量</summary>
    public decimal OrderSgipLotsNumber { get; set; }
    public string Applicant { get; set; }
    public int Status { get; set; }
    public long RatioPlan { get; set; }
    public string RatioPlanName { get; set; }
    public string ConcreteLabel { get; set; }
    /// <summary>车次</summary>
    public int Trainnumber { get; set; }
    public int TableState { get; set; }
    public string TableStateName { get; set; }
    /// <summary>排产数量</summary>
    public decimal PcNumber { get; set; }
    /// <summary>转产来源排产ID</summary>
    public long TransferId { get; set; }
    /// <summary>
    /// A workshop name held as text, next to the numeric TransferId of the source scheduling.
    /// </summary>
    public string TransferInWorkShop { get; set; }
    public long ProjectId { get; set; }
    public long StirPlantId { get; set; }
    public string OrderType { get; set; }
}

/// <summary>排产列表项</summary>
public class SchedulingItemResponse : IResponse
{
    /// <summary>
    /// Base scheduling record; SchedulingResponse derives from it and adds the workshop name, order
    /// code, ship lots, and expected, produced and arrived quantities.
    /// </summary>
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public long OrderId { get; set; }
    public string SclNumber { get; set; }
    public long ProductionWorkShopId { get; set; }
    /// <summary>
    /// DispatchNumber has no storage of its own and returns this value: with Number = 12.5,
    /// DispatchNumber reads 12.5, and a later change to Number shows in both.
    /// </summary>
    public decimal Number { get; set; }
    public long SourceId { get; set; }
    public decimal ConvertingNumber { get; set; }
    public int Status { get; set; }
    public decimal DeliveredNumber { get; set; }
    public long CreateBy { get; set; }
    public long ModifyBy { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime ModifyTime { get; set; }
    /// <summary>调度数量（同 Number）</summary>
    public decimal DispatchNumber => Number;
}

/// <summary>排产明细</summary>
public class SchedulingResponse : SchedulingItemResponse
{
    public string ProductionWorkShop { get; set; }
    public string OrderCode { get; set; }
    /// <summary>
    /// Ship lot rows of type ShipLotsTableItemResponse; SchedulingList carries the same element
    /// type under the name ShipLotsTables.
    /// </summary>
    public IEnumerable<ShipLotsTableItemResponse> ShipLotsTable { get; set; }
    /// <summary>预计数量</summary>
    public decimal ExpectedNumber { get; set; }
    /// <summary>生产数量</summary>
    public decimal ProductionQunatity { get; set; }
    /// <summary>到货数量</summary>
    public decimal ArrivalQuantity { get; set; }
}

/// <summary>超量补单列表项</summary>
public class ExcessReplenishItemResponse : IResponse
{
    public long Id { get; set; }
    public long OrderId { get; set; }
    /// <summary>
    /// Read back through DispatchNumber, so a row with OrderNumber 3 reports DispatchNumber 3; as a
    /// result both this type and SchedulingItemResponse offer a DispatchNumber.
    /// </summary>
    public decimal OrderNumber { get; set; }
    /// <summary>
    /// A long, not an int like the Status, TableState and VerifyStatus fields elsewhere in this
    /// file.
    /// </summary>
    public long ExamineStatus { get; set; }
    public long TableUsers { get; set; }
    public long ApplicantId { get; set; }
    public string ApplicantName { get; set; }
    public string Notes { get; set; }
    public DateTime CreateTime { get; set; }
    /// <summary>补单数量（同 OrderNumber）</summary>
    public decimal DispatchNumber => OrderNumber;
}

/// <summary>订单月度统计</summary>
public class OrdersStatusResponse : IResponse
{
    public int TableState { get; set; }
    /// <summary>未开始数量</summary>
    public decimal NotOrder { get; set; }
    /// <summary>
    /// An int count paired with the decimal NotOrder quantity; RunOrder and EndOrder repeat this
    /// pairing, and neither half of a pair is derived from the other here.
    /// </summary>
    public int NotOrderCount { get; set; }
    /// <summary>进行中数量</summary>
    public decimal RunOrder { get; set; }
    public int RunOrderCount { get; set; }
    /// <summary>已结束（已配送）数量</summary>
    public decimal EndOrder { get; set; }
    public int EndOrderCount { get; set; }
}

/// <summary>已排班/已配送订单列表项</summary>
public class OrderItemsPageResponse : IResponse
{
    public long Id { get; set; }
    public string OrderCode { get; set; }
    public long TableItemId { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public string TableItemUnit { get; set; }
    public decimal TableNumber { get; set; }
    public string TableUsersName { get; set; }
    public string Applicant { get; set; }
    public DateTime RequiredTime { get; set; }
    /// <summary>来源订单ID</summary>
    public long OrderId { get; set; }
    /// <summary>
    /// ArtId, ArtCode and ArtName form an id, code and name triple that is separate from the
    /// TableItem fields above.
    /// </summary>
    public long ArtId { get; set; }
    public string ArtCode { get; set; }
    public string ArtName { get; set; }
}

/// <summary>订单通知的数据</summary>
public class OrderMessageDataResponse : IResponse
{
    public long ProjectId { get; set; }
    public long StirPlantId { get; set; }
    public string OrderCode { get; set; }
    public decimal TableNumber { get; set; }
    /// <summary>
    /// The second candidate for Users; it is kept only when positive and different from
    /// ApplicantId.
    /// </summary>
    public long TableUsersId { get; set; }
    public string TableUsersName { get; set; }
    /// <summary>
    /// The first candidate for Users, which is rebuilt on each read. Ids above zero are kept and
    /// duplicates are dropped, keeping the first. So ApplicantId 7 with TableUsersId 7 yields one
    /// entry named by Applicant, and ApplicantId 0 with TableUsersId 5 yields only the order user.
    /// </summary>
    public long ApplicantId { get; set; }
    public string Applicant { get; set; }
    public decimal DeliveredNumber { get; set; }
    public DateTime CreateTime { get; set; }
    /// <summary>
    /// Held as text here, whereas PageOutSideOrdersItemItemResponse types ConcreteLabel as a long.
    /// </summary>
    public string ConcreteLabel { get; set; }
    /// <summary>接收人：申请人与订单用户（同一人只一次）</summary>
    public IEnumerable<ValueText<long>> Users => new[] { new ValueText<long> { Value = ApplicantId, Text = Applicant }, new ValueText<long> { Value = TableUsersId, Text = TableUsersName } }
        .Where(u => u.Value > 0).DistinctBy(u => u.Value);
}

/// <summary>外部订单报表列表项</summary>
public class PageOutSideOrdersItemItemResponse : IResponse
{
    public string ProjectName { get; set; }
    public string OrderCode { get; set; }
    public string TableUsersName { get; set; }
    /// <summary>送货人</summary>
    public string Consignee { get; set; }
    /// <summary>送货人电话</summary>
    public string ConsigneeTel { get; set; }
    public string TableItemName { get; set; }
    public decimal TableNumber { get; set; }
    /// <summary>
    /// A long on this row, unlike the string ConcreteLabel on the message and scheduling rows.
    /// </summary>
    public long ConcreteLabel { get; set; }
    public int TableState { get; set; }
    /// <summary>
    /// Nullable, unlike this row's other value-type fields, so a row without a pick-up time carries
    /// null.
    /// </summary>
    public DateTime? PickUpTime { get; set; }
}

/// <summary>外部订单报表导出行</summary>
public class ExportOutSideOrderResponse : PageOutSideOrdersItemItemResponse { }

/// <summary>外部订单报表导出（模板的 databases 行）</summary>
public class ExportOutSideOrderGroupResponse
{
    /// <summary>
    /// Stores the given sequence reference without copying or enumerating it, so a lazy query runs
    /// again on each read of databases; a null argument is kept as is.
    /// </summary>
    public ExportOutSideOrderGroupResponse(IEnumerable<ExportOutSideOrderResponse> rows) => databases = rows;

    /// <summary>
    /// Get-only and lowercase as it stands; ExportOutSideOrderGroupResponse does not implement
    /// IResponse, unlike the other types here.
    /// </summary>
    public IEnumerable<ExportOutSideOrderResponse> databases { get; }
}

/// <summary>外部订单报表汇总</summary>
public class OutSideOrdersReportResponse : IResponse
{
    /// <summary>
    /// The only nullable total here, so it can be null while the other totals default to 0.
    /// </summary>
    public decimal? OrdersQuantity { get; set; }
    /// <summary>
    /// Totals come in triples of Number, OutsideNumber and TableNumber for each of Excess,
    /// NotInitiate, InProcess, Submitted and Completed; this type computes no sum among them.
    /// </summary>
    public decimal TotalExcessNumber { get; set; }
    public decimal TotalExcessOutsideNumber { get; set; }
    public decimal TotalExcessTableNumber { get; set; }
    public decimal TotalNotInitiateNumber { get; set; }
    public decimal TotalNotInitiateOutsideNumber { get; set; }
    public decimal TotalNotInitiateTableNumber { get; set; }
    public decimal TotalInProcessNumber { get; set; }
    public decimal TotalInProcessOutsideNumber { get; set; }
    public decimal TotalInProcessTableNumber { get; set; }
    public decimal TotalSubmittedNumber { get; set; }
    public decimal TotalSubmittedOutsideNumber { get; set; }
    public decimal TotalSubmittedTableNumber { get; set; }
    public decimal TotalCompletedNumber { get; set; }
    public decimal TotalCompletedOutsideNumber { get; set; }
    public decimal TotalCompletedTableNumber { get; set; }
}

/// <summary>生产物料申领流水导出行</summary>
public class RawMaterialRrequisitionLevelExcelResponse : IResponse
{
    /// <summary>提料令编号</summary>
    public string ItemCode { get; set; }
    public string TableItemName { get; set; }
    public string Applicant { get; set; }
    public string TableUsersName { get; set; }
    public string Unit { get; set; }
    public decimal Number { get; set; }
    /// <summary>混凝土领数量</summary>
    public decimal QuisitionNumber { get; set; }
    public string RawMaterialCode { get; set; }
    public string RawMaterialName { get; set; }
    public decimal RawMaterialNumber { get; set; }
    /// <summary>
    /// Typed as ApplyStatus rather than int.
    /// </summary>
    public ApplyStatus ApplicationStatus { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>生产物料申领流水列表项</summary>
public class PageRawMaterialRrequisitionLevelResponse : RawMaterialRrequisitionLevelExcelResponse
{
    /// <summary>
    /// Inherits every export column and adds scheduling, product and material fields, so a page row
    /// can be passed wherever the export row type is expected.
    /// </summary>
    public string SchedulingNo { get; set; }
    public string BatchNum { get; set; }
    /// <summary>产线ID</summary>
    public long WorkcenterId { get; set; }
    public string SoCode { get; set; }
    public string ProductCode { get; set; }
    public string Productname { get; set; }
    public string ProductSpecification { get; set; }
    public string Materialname { get; set; }
    public string Specification { get; set; }
    public string Color { get; set; }
    public string MaterialNum { get; set; }
    public decimal BatchQuantity { get; set; }
    /// <summary>
    /// The Id lives only on this derived row; the export row it extends has none.
    /// </summary>
    public long Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string MaterialSpec { get; set; }
    public string MaterialCode { get; set; }
}

/// <summary>单条超量补单</summary>
public class ExcessReplenishResponse : ExcessReplenishItemResponse { }
