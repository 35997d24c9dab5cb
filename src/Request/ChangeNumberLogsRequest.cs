using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>ChangeNumberLogs分页查询</summary>
public class PageChangeNumberLogsRequest : PageRequest { }

/// <summary>ChangeNumberLogs列表查询</summary>
public class ListChangeNumberLogsRequest { }

/// <summary>ChangeNumberLogs主键</summary>
public class KeyChangeNumberLogsRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置ChangeNumberLogs</summary>
public class SetChangeNumberLogsRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    /// <summary>订单Id</summary>
    public long OrderId { get; set; }
    /// <summary>修改前的数</summary>
    public decimal OldNumber { get; set; }
    /// <summary>内容</summary>
    public string MessageStr { get; set; }
    /// <summary>来源（0、生产经理修改申请数量,1、订单状态变更）</summary>
    public int SourceType { get; set; }
}
