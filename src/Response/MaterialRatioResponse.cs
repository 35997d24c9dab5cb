using RenneVik.HardCost.Response;
using RenneVik.Response;

namespace RenneVik.CBP.Response;

/// <summary>原材料配比列表项</summary>
public class MaterialRatioItemResponse : IResponse
{
    public long Id { get; set; }
    public long OwnerId { get; set; }
    public long ProjectId { get; set; }
    public string Name { get; set; }
    public decimal StandardQuantitiy { get; set; }
    public long ConcreteLabelId { get; set; }
    public string ConcreteLabel { get; set; }
    public string ConcreteName { get; set; }
    public string Notes { get; set; }
    public bool IsDisabled { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime ModifyTime { get; set; }
}

/// <summary>单条原材料配比</summary>
public class MaterialRatioResponse : MaterialRatioItemResponse { }

/// <summary>原材料配比（含明细）</summary>
public class PageMaterialRatioResponse : MaterialRatioItemResponse
{
    /// <summary>配比明细</summary>
    public IEnumerable<MaterialRatioDetailItemResponse> detail { get; set; }
}

/// <summary>原材料配比明细列表项</summary>
public class MaterialRatioDetailItemResponse : IResponse
{
    public long Id { get; set; }
    public long HostId { get; set; }
    public string MaterialTypeIds { get; set; }
    public long TableItemId { get; set; }
    public string TableItemCode { get; set; }
    public string TableItemName { get; set; }
    public string Unit { get; set; }
    public decimal Number { get; set; }
    public int Type { get; set; }
    /// <summary>配比的标准数量</summary>
    public decimal StandardQuantitiy { get; set; }
}

/// <summary>单条原材料配比明细</summary>
public class MaterialRatioDetailResponse : MaterialRatioDetailItemResponse { }

/// <summary>配比用到的物料</summary>
public class ConcretesItemResponse : IResponse
{
    public long? MaterialId { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    /// <summary>配比ID</summary>
    public long ObjId { get; set; }
    public string PhotoUrl { get; set; }
    /// <summary>库存</summary>
    public decimal StockNum { get; set; }
    /// <summary>预警（1：库存不足）</summary>
    public int WarnLevel { get; set; }
    public string UnitName { get; set; }
    /// <summary>预算用量</summary>
    public IEnumerable<BudgetMaterial> BudgetMaterials { get; set; }
    /// <summary>订单ID</summary>
    public long Id { get; set; }
    public decimal? TableNumber { get; set; }
    public decimal? ApplyNumber { get; set; }
    /// <summary>剩余可生成数量</summary>
    public decimal? SurplusGenerationNumber { get; set; }
    /// <summary>退库数量</summary>
    public decimal BackNumber { get; set; }
    /// <summary>领用指标ID</summary>
    public long PartsOfUseId { get; set; }
}
