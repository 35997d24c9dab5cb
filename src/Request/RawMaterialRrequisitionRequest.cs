using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>生产物料使用报表查询</summary>
public class PageUseRawMaterialRequest : PageRequest
{
    /// <summary>原材料名称</summary>
    public string Name { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}

/// <summary>变更一个生产批次的申领审批结果</summary>
public class ChangeStatusRequest
{
    public long productionBatchId { get; set; }
    /// <summary>0待审核 1同意 2不同意</summary>
    public long ApplicationStatus { get; set; }
}

/// <summary>仓库对申领的审核结果</summary>
public class ApplyAuditRequest
{
    /// <summary>申领ID</summary>
    public string OuterId { get; set; }
    public bool IsApproved { get; set; }
}

/// <summary>原材料申领分页查询</summary>
public class PageRawMaterialRrequisitionRequest : PageRequest { }

/// <summary>原材料申领列表查询</summary>
public class RawMaterialRrequisitionRequest { }

/// <summary>原材料申领主键</summary>
public class KeyRawMaterialRrequisitionRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置原材料申领</summary>
public class SetRawMaterialRrequisitionRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long ProductionBatchId { get; set; }
    public long OrderId { get; set; }
    public long RawMaterialId { get; set; }
    public string RawMaterialCode { get; set; }
    public string RawMaterialName { get; set; }
    public decimal RawMaterialNumber { get; set; }
    public string RawMaterialUnit { get; set; }
    public string Notes { get; set; }
    public ApplyStatus ApplicationStatus { get; set; }
    public string Applicant { get; set; }
    public DateTime TableDeliveryTime { get; set; }
}
