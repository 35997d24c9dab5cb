/*
 * Describes one entry in an order's status history: the numeric Status with its StatusName text, a
 * message, the source type, the creator's id and name, and audit times; PageOrdersItemResponse
 * holds a sequence of these.
 */
using RenneVik.Response;

namespace RenneVik.CBP.Response;

/// <summary>订单状态变更记录</summary>
public class StatusChangeLogsResponse : IResponse
{
    public long Id { get; set; }
    public long OrderId { get; set; }
    public int Status { get; set; }
    public string StatusName { get; set; }
    public string MessageStr { get; set; }
    public string CreateName { get; set; }
    public int SourceType { get; set; }
    public long CreateBy { get; set; }
    public long ModifyBy { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime ModifyTime { get; set; }
}
