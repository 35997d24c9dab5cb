using RenneVik.Response;

namespace RenneVik.CBP.Response;

/// <summary>ChangeNumberLogs列表项</summary>
public class ChangeNumberLogsItemResponse : IResponse
{
    public long Id { get; set; }
    public long OrderId { get; set; }
    public decimal OldNumber { get; set; }
    public string MessageStr { get; set; }
    public int SourceType { get; set; }
    public long CreateBy { get; set; }
    public DateTime CreateTime { get; set; }
    public long ModifyBy { get; set; }
    public DateTime ModifyTime { get; set; }
}

/// <summary>单条ChangeNumberLogs</summary>
public class ChangeNumberLogsResponse : ChangeNumberLogsItemResponse { }
