using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>原材料配比列表查询</summary>
public class ListMaterialRatioRequest
{
    /// <summary>配比ID（0为全部）</summary>
    public long Id { get; set; }
}

/// <summary>原材料配比分页查询</summary>
public class PageMaterialRatioRequest : PageRequest { }

/// <summary>原材料配比主键</summary>
public class KeyMaterialRatioRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置原材料配比</summary>
public class SetMaterialRatioRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    /// <summary>拌合料使用名称</summary>
    public string Name { get; set; }
    /// <summary>标准数量（方量）</summary>
    public decimal StandardQuantitiy { get; set; }
    public long ConcreteLabelId { get; set; }
    public string ConcreteLabel { get; set; }
    public string ConcreteName { get; set; }
    public string Notes { get; set; }
    /// <summary>启用</summary>
    public bool IsDisabled { get; set; }
    /// <summary>配比明细</summary>
    public List<SetMaterialRatioDetailRequest> SetMaterialRatioDetailRequestList { get; set; } = new();
}

/// <summary>设置原材料配比启用状态</summary>
public class SetMaterialRatioStatusRequest
{
    /// <summary>配比ID</summary>
    public long Id { get; set; }
    /// <summary>启用</summary>
    public bool IsDisabled { get; set; }
}

/// <summary>原材料配比明细分页查询</summary>
public class PageMaterialRatioDetailRequest : PageRequest { }

/// <summary>原材料配比明细列表查询</summary>
public class ListMaterialRatioDetailRequest { }

/// <summary>原材料配比明细主键</summary>
public class KeyMaterialRatioDetailRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>设置原材料配比明细</summary>
public class SetMaterialRatioDetailRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    /// <summary>配比ID</summary>
    public long HostId { get; set; }
    public string MaterialTypeIds { get; set; }
    public long TableItemId { get; set; }
    /// <summary>物料编码（0为未选物料）</summary>
    public long TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public string Unit { get; set; }
    /// <summary>计算标准量</summary>
    public decimal Number { get; set; }
    /// <summary>物料类型（0：全部；1：人工；2：自动站）</summary>
    public int Type { get; set; }
    /// <summary>色卡ID（与订单的色号对应）</summary>
    public long ColorCardId { get; set; }
    /// <summary>标准数量</summary>
    public decimal StandardQuantitiy { get; set; }
}
