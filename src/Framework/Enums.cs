namespace RenneVik.Enums;

/// <summary>Business error codes; the description is the message answered.</summary>
public enum ErrorCode
{
    [Description("请求参数不能为空")] D0000,
    [Description("补单记录不存在")] D0005,
    [Description("变更记录不存在")] D0017,
    [Description("参数错误")] D1000,
    [Description("参数无效")] D1001,
    [Description("记录不存在")] D1002,
    [Description("原材料申领不存在")] D1011,
    [Description("打印记录参数不能为空")] D1029,
    [Description("订单ID无效")] D111,
    [Description("配送批次参数不能为空")] D1400,
    [Description("配送批次不存在")] D1500,
    [Description("审核状态无效或申领不存在")] D2004,
    [Description("配比名称或标号已存在")] D3014,
    [Description("订单不存在")] D5000,
    [Description("ID参数或生产数量异常")] D5001,
    [Description("转产数量超过剩余数量")] D5005,
    [Description("订单不可补单")] D5102,
    [Description("配比明细参数不能为空")] D9000,
    [Description("配比明细不存在")] D9005,
    [Description("数据不存在")] DataNotExist,
    [Description("参数无效")] InvalidParameters,
    [Description("派车参数无效或记录不存在")] P0000001,
    [Description("车间不存在")] S5004,
    [Description("车间名称已存在")] S5009,
    [Description("请求参数不能为空")] Warn001,
    [Description("转产记录不存在")] Warn005,
}

/// <summary>The outcome of a sync.</summary>
public enum SyncStatus
{
    Failed = 0,
    Success = 1,
    Succeed = Success,
    Completed = Success,
}

/// <summary>Approval state of a raw-material requisition (0 pending, 1 approved, 2 rejected).</summary>
public enum ApplyStatus
{
    Pending = 0,
    Completed = 1,
    Review_Failed = 2,
}

/// <summary>Material categories of the warehouse.</summary>
public enum MaterialCategory
{
    [Description("骨料")] AggregateCategory = 1,
}

/// <summary>The state of an order (Orders.TableState).</summary>
public enum CbpOrdersStatus
{
    [Description("已撤单")] CBP_SHUTDOWN = -1,
    [Description("待审核")] CBP_PENDING = 0,
    CBP_ORDER = CBP_PENDING,
    [Description("生产中")] CBP_LOADED_TABLE = 1,
    InProduction = CBP_LOADED_TABLE,
    [Description("配送中")] CBP_START = 2,
    [Description("已完成")] CBP_FINISHED = 3,
    Completed = CBP_FINISHED,
    [Description("已补单")] CBP_REFELLED = 7,
}

/// <summary>The state of a scheduling (Scheduling.Status): 1 producing, 2 delivering, 3 done.</summary>
public enum CbpSchedulingStatus
{
    Scheduled = 1,
    OverCompleted = 3,
    /// <summary>A source scheduling whose whole quantity went to other workshops.</summary>
    转产中 = 4,
    /// <summary>A scheduling a transfer creates: it is produced and delivered like a scheduled one.</summary>
    转产单 = Scheduled,
}

/// <summary>Delivery state of a scheduling.</summary>
public enum DeliveryStatus
{
    Produced = 1,
    Transportation = 2,
}

/// <summary>Completion state of a scheduling and its ship lots.</summary>
public enum SchedulingStatus
{
    Processing3 = 3,
}

/// <summary>Order states that deliveries log and set.</summary>
public enum OrderStatus
{
    Production = 1,
    Processing2 = 2,
    Ongoing = Processing2,
    Processing3 = 3,
}

/// <summary>The kind of a status log: 1 status (timeline), 2 operation.</summary>
public enum SourceType
{
    常规操作 = 1,
    自动生成 = 2,
    /// <summary>The log status of a transfer between workshops.</summary>
    OrderForm = 4,
}

/// <summary>Who a delivery log is for: 1 the order, 2 the plant.</summary>
public enum EnumSourceType
{
    Orders = 1,
    Factory = 2,
}

/// <summary>The review state of an order (Orders.VerifyStatus): 0 not reviewed, 1 reviewed, 6 revoked.</summary>
public enum CbpOrderVerifyStatus
{
    CBP_PENDING = 0,
    REVIEW = CBP_PENDING,
    CBP_EXPIRE = 6,
}

/// <summary>Where a log entry comes from.</summary>
public enum CbpOrderSourceType
{
    /// <summary>生产经理修改申请数量</summary>
    CBP_Directive = 0,
    /// <summary>PC</summary>
    CBP_WebSite = 2,
}

/// <summary>The kind of an order.</summary>
public enum CbpOrdersType
{
    [Display(Name = "内部订单")] InnerOrder = 0,
}

/// <summary>Notification types.</summary>
public enum NotifyType
{
    /// <summary>超量补单提醒</summary>
    CBP_Excessive_Distributor_Reminder = 7005,
}

/// <summary>Order states of the monthly demand report and of factory orders (compared with Orders.TableState).</summary>
public static class TableState
{
    /// <summary>呈报中</summary>
    public const int ReportDisplay = 2;
    /// <summary>已呈报</summary>
    public const int Presented = 4;
    /// <summary>继续呈报（呈报后的状态）</summary>
    public const int Submitted = Presented;
    /// <summary>撤单</summary>
    public const int OrderCancel = -1;
}

/// <summary>What a status log belongs to.</summary>
public enum StatusCategoryEnum
{
    Order = 1,
}
