using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>订单的排产列表查询</summary>
public class ListSchedulingRequest
{
    /// <summary>订单ID</summary>
    public long Id { get; set; }
}

/// <summary>排产主键</summary>
public class KeySchedulingRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置排产</summary>
public class SetSchedulingRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public long OrderId { get; set; }
    public string SclNumber { get; set; }
    public long ProductionWorkShopId { get; set; }
    public decimal Number { get; set; }
    public long SourceId { get; set; }
    public decimal ConvertingNumber { get; set; }
    public int Status { get; set; }
    public decimal DeliveredNumber { get; set; }
    /// <summary>配比ID</summary>
    public long RatioPlan { get; set; }
}

/// <summary>一个车间的排产</summary>
public class SetSchedulingPCRequest : SetSchedulingRequest { }

/// <summary>一车配送</summary>
public class ShipLotsTableRequest
{
    public long Id { get; set; }
    /// <summary>排产ID</summary>
    public long SchedulingId { get; set; }
    /// <summary>配送车次</summary>
    public string DeliveryTrains { get; set; }
    /// <summary>搅拌批次号</summary>
    public string ProductionBatches { get; set; }
    /// <summary>配送方量</summary>
    public decimal DistributeNumber { get; set; }
    /// <summary>场外配送（需要车辆与发车时间）</summary>
    public bool IsOffSite { get; set; }
    /// <summary>本车后结束排产的配送</summary>
    public bool IsChangeStatus { get; set; }
    public long CarMessageId { get; set; }
    /// <summary>车辆信息（车牌号）</summary>
    public string CarMessage { get; set; }
    public DateTime? RunTime { get; set; }
    public string DriverName { get; set; }
    /// <summary>坍落度</summary>
    public string Slump { get; set; }
    /// <summary>浇筑方式</summary>
    public string PouringMethod { get; set; }
}

/// <summary>配送批次分页查询</summary>
public class PageShipLotsTableRequest : PageRequest { }

/// <summary>配送批次主键</summary>
public class KeyShipLotsTableRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置配送批次</summary>
public class SetShipLotsTableRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public string DeliveryTrains { get; set; }
    public long SchedulingId { get; set; }
    public long CarMessageId { get; set; }
    public string CarMessage { get; set; }
    public string DriverName { get; set; }
    public long DistributeItem { get; set; }
    public decimal DistributeNumber { get; set; }
    public string Slump { get; set; }
    public int Status { get; set; }
    public string PouringMethod { get; set; }
    public DateTime RunTime { get; set; } = DateTime.Now;
}

/// <summary>生产物料配送流水查询</summary>
public class PageDeliveryReceiptRequest : PageRequest
{
    /// <summary>配送批次ID</summary>
    public long Id { get; set; }
    public long OrderId { get; set; }
    public long SchedulingId { get; set; }
    /// <summary>排程单号</summary>
    public string SclNumber { get; set; }
    /// <summary>搅拌时间起</summary>
    public DateTime? StartDate { get; set; }
    /// <summary>搅拌时间止</summary>
    public DateTime? EndDate { get; set; }
}

/// <summary>生产批次分页查询</summary>
public class PageProductionBatchRequest : PageRequest { }

/// <summary>生产批次列表查询</summary>
public class ProductionBatchRequest { }

/// <summary>生产批次主键</summary>
public class KeyProductionBatchRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置生产批次</summary>
public class SetProductionBatchRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long SchedulingId { get; set; }
    public string BatchNum { get; set; }
    public decimal Number { get; set; }
}

/// <summary>排产打印查询</summary>
public class PageSchedulPrintLogRequest : PageRequest
{
    /// <summary>排产日期（默认今天）</summary>
    public DateTime? CreateDate { get; set; }
    /// <summary>车间ID（0为全部）</summary>
    public long sfId { get; set; }
}

/// <summary>排产打印记录列表查询</summary>
public class ListSchedulPrintLogRequest { }

/// <summary>排产打印记录主键</summary>
public class KeySchedulPrintLogRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置排产打印记录</summary>
public class SetSchedulPrintLogRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public long SFId { get; set; }
    public string Version { get; set; }
    public string md5 { get; set; }
    public string SourceVal { get; set; }
    public string CreateUserName { get; set; }
}

/// <summary>转产记录分页查询</summary>
public class PageTransferLogRequest : PageRequest { }

/// <summary>转产记录列表查询</summary>
public class ListTransferLogRequest { }

/// <summary>转产记录主键</summary>
public class KeyTransferLogRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>转产：把来源排产的数量转给另一车间</summary>
public class SetTransferLogRequest
{
    /// <summary>来源排产ID</summary>
    public long Id { get; set; }
    /// <summary>转入车间的排产ID（新排产按它复制）</summary>
    public long SchedulingId { get; set; }
    /// <summary>转入车间ID</summary>
    public long TransferIn { get; set; }
    /// <summary>转出车间ID</summary>
    public long TransferOut { get; set; }
    /// <summary>转产数量</summary>
    public decimal Number { get; set; }
}
