using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>超量补单分页查询</summary>
public class PageExcessReplenishRequest : PageRequest { }

/// <summary>超量补单列表查询</summary>
public class ListExcessReplenishRequest { }

/// <summary>超量补单主键（补单时为订单ID）</summary>
public class KeyExcessReplenishRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
    /// <summary>补单数量</summary>
    public decimal OrderNumber { get; set; }
    /// <summary>备注</summary>
    public string Notes { get; set; }
}

/// <summary>设置超量补单</summary>
public class SetExcessReplenishRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long OrderId { get; set; }
    public decimal OrderNumber { get; set; }
    public long ExamineStatus { get; set; }
    public long TableUsers { get; set; }
    public long ApplicantId { get; set; }
    public string ApplicantName { get; set; }
    public string Notes { get; set; }
}
