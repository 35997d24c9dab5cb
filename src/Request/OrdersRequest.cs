using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>订单的查询条件</summary>
public class OrdersFilterRequest : PageRequest
{
    /// <summary>下单时间起</summary>
    public DateTime? StartDate { get; set; }
    /// <summary>下单时间止</summary>
    public DateTime? EndDate { get; set; }
    /// <summary>项目ID</summary>
    public long ProjectId { get; set; }
    /// <summary>订单编号</summary>
    public string OrderCode { get; set; }
    /// <summary>物料名称</summary>
    public string TableItemName { get; set; }
    /// <summary>申请人</summary>
    public string Applicant { get; set; }
    /// <summary>下单人账号</summary>
    public string Account { get; set; }
    /// <summary>工程名称</summary>
    public string TableUsersName { get; set; }
}

/// <summary>需求表Order分页查询</summary>
public class PageOrdersRequest : PageInitiateReviewRequest
{
    /// <summary>订单状态（列表按此状态筛选）</summary>
    public int State { get; set; }
    /// <summary>要求到货时间起</summary>
    public DateTime? RequiredStartDate { get; set; }
    /// <summary>要求到货时间止</summary>
    public DateTime? RequiredEndDate { get; set; }
    /// <summary>订单类型（项目ID，0为全部）</summary>
    public long? OrderType { get; set; } = 0;
    /// <summary>申请人ID（0为全部）</summary>
    public long? ApplicantId { get; set; } = 0;
    /// <summary>订单状态（小于-1为全部）</summary>
    public int TableState { get; set; } = -2;
    /// <summary>需求月份</summary>
    public DateTime? OrderMonth { get; set; }
    /// <summary>审核状态</summary>
    public int? Status { get; set; }
}

/// <summary>审核列表分页查询</summary>
public class PageInitiateReviewRequest : OrdersFilterRequest
{
    /// <summary>订单来源</summary>
    public int OrderSource { get; set; }
    /// <summary>送货人姓名</summary>
    public string ConsignorName { get; set; }
    /// <summary>送货人电话</summary>
    public string ConsignorPhone { get; set; }
    /// <summary>下单日期</summary>
    public DateTime? CreateTime { get; set; }
}

/// <summary>外部订单报表导出条件</summary>
public class OutSideOrdersRequest : OrdersFilterRequest
{
    /// <summary>搅拌站项目ID</summary>
    public long StirPlantId { get; set; }
    /// <summary>订单状态（0为全部）</summary>
    public int TableState { get; set; }
}

/// <summary>外部订单报表分页查询</summary>
public class PageOutSideOrdersRequest : OutSideOrdersRequest { }

/// <summary>已排班/已配送订单分页查询</summary>
public class OrderItemsParamRequest : OrdersFilterRequest
{
    /// <summary>订单ID</summary>
    public long OrderId { get; set; }
    /// <summary>班组ID</summary>
    public long TeamId { get; set; }
    /// <summary>混凝土标号</summary>
    public long ConcreteLabel { get; set; }
    /// <summary>卸料方式</summary>
    public string UnLoadingMethod { get; set; }
    /// <summary>项目ID集合</summary>
    public List<long> Projects { get; set; }
    /// <summary>提货状态</summary>
    public int PickUpState { get; set; }
    /// <summary>订单类型（项目ID）</summary>
    public long OrderType { get; set; }
    public long ConcreteLabelId { get; set; }
    /// <summary>下单日期</summary>
    public DateTime? ApplyDate { get; set; }
    /// <summary>申请人</summary>
    public string ApplyUserName { get; set; }
}

/// <summary>生产物料申领流水查询</summary>
public class PageClaimReceiptRequest : OrdersFilterRequest
{
    /// <summary>订单ID</summary>
    public long SchedulingId { get; set; }
    /// <summary>订单类型（项目ID）</summary>
    public long OrderTypeId { get; set; }
    /// <summary>销售订单号</summary>
    public string SoCode { get; set; }
    /// <summary>调度单号</summary>
    public string SchedulingNo { get; set; }
    /// <summary>批次号</summary>
    public string BatchNum { get; set; }
}

/// <summary>需求表Order主键</summary>
public class KeyOrdersRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
    /// <summary>部位（配送单文件用）</summary>
    public string Section { get; set; }
    /// <summary>配送单文件格式：docx，否则pdf</summary>
    public string Format { get; set; }
    /// <summary>解锁后的订单状态（空为不变）</summary>
    public int? TableState { get; set; }
}

/// <summary>按订单字段筛选（非空的字段需相等）</summary>
public class ListOrdersRequest
{
    public long? ProjectId { get; set; }
    public long? StirPlantId { get; set; }
    public int? TableState { get; set; }
    public long? ApplicantId { get; set; }
    public string OrderCode { get; set; }
}

/// <summary>仓库物料的订单查询</summary>
public class PageInventoryDataRequest
{
    public long WarehouseId { get; set; }
    public string MaterialCode { get; set; }
}

/// <summary>设置订单外掺/施工属性和订单状态（取第一项的值）</summary>
public class SetOrdersCbpandStatusRequest
{
    /// <summary>订单ID</summary>
    public long Id { get; set; }
    /// <summary>订单状态（-1为撤单，空为不变）</summary>
    public int? TableState { get; set; }
    public int? IsFactory { get; set; }
    public int? IsConstruction { get; set; }
}

/// <summary>设置需求表Order</summary>
public class SetOrdersRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long ProjectId { get; set; }
    public string ProjectName { get; set; }
    public long StirPlantId { get; set; }
    public long TableItemId { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public decimal TableNumber { get; set; }
    public string TableItemUnit { get; set; }
    public long TableUseLocationId { get; set; }
    public string TableUseLocation { get; set; }
    public string Notes { get; set; }
    public DateTime TableDeliveryTime { get; set; }
    public DateTime RequiredTime { get; set; }
    public long TableUsersId { get; set; }
    public string TableUsersName { get; set; }
    public long TeamId { get; set; }
    public string TeamName { get; set; }
    public long RatioPlan { get; set; }
    public long ConcreteLabelId { get; set; }
    public long ConcreteLabel { get; set; }
    public decimal OverloadNumber { get; set; }
    public decimal DeliveredNumber { get; set; }
    public int OrderSource { get; set; }
    public string Account { get; set; }
    public string ConsignorName { get; set; }
    public string ConsignorPhone { get; set; }
    public string UnLoadingMethod { get; set; }
    /// <summary>色号ID（对应配比明细的色卡）</summary>
    public long ColorNumberId { get; set; }
    /// <summary>生产数量</summary>
    public decimal Number { get; set; }
    /// <summary>已出数量</summary>
    public decimal OutNumber { get; set; }
}

/// <summary>提料</summary>
public class SetPickUpOrdersRequest : SetOrdersRequest
{
    /// <summary>免审核（直接进入排产）</summary>
    public bool IsNotAudit { get; set; }
    /// <summary>生产搅拌站项目ID</summary>
    public long ProductionStirPlantId { get; set; }
    /// <summary>生产搅拌站项目名称</summary>
    public string ProductionProjectName { get; set; }
}

/// <summary>修改生产数量</summary>
public class SetProductionChangeNumberRequest
{
    /// <summary>订单ID</summary>
    public long Id { get; set; }
    /// <summary>原数量（-1为未修改）</summary>
    public decimal OldTableNumber { get; set; }
    /// <summary>新数量</summary>
    public decimal TableNumber { get; set; }
    /// <summary>转换数量</summary>
    public decimal DilutionLoad { get; set; }
}

/// <summary>一条要发送的通知</summary>
public class SendMessageVoRequest
{
    /// <summary>接收人</summary>
    public long UserId { get; set; }
    /// <summary>模板参数</summary>
    public Dictionary<string, string> Params { get; set; }
    /// <summary>跳转参数</summary>
    public Dictionary<string, string> Query { get; set; }
}
