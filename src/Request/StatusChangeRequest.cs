namespace RenneVik.CBP.Request;

/// <summary>订单状态变更记录</summary>
public class SetStatusChangeRequest
{
    /// <summary>订单Id</summary>
    public long Id { get; set; }
    /// <summary>状态</summary>
    public int Status { get; set; }
    /// <summary>状态名称</summary>
    public string StatusName { get; set; }
    /// <summary>内容</summary>
    public string MessageStr { get; set; }
    /// <summary>来源类型 1移动端 2PC</summary>
    public int SourceType { get; set; }
    /// <summary>操作人</summary>
    public string CreateName { get; set; }
}

/// <summary>月度呈报的订单记录</summary>
public class CreateStatusChangeLogs
{
    public long OrderId { get; set; }
    public string OrderCode { get; set; }
    /// <summary>订单状态</summary>
    public int OrderTableState { get; set; }
    public string Title { get; set; }
    /// <summary>内容</summary>
    public string Remake { get; set; }
    public long UserId { get; set; }
    public string UserName { get; set; }
    public long OrgId { get; set; }
    public string OrgName { get; set; }
}
