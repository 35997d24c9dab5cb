// Stand-in for the warehouse service's IShopFloorRatioService (another server of the product, not
// reachable here): it answers from the data in the "Warehouse" section of the configuration.
//   Warehouse:ShopFloorDosages    [{ RatioPlanId, ShopFloorId, Type, Dosage, ConsumedQuantity }]
//   Warehouse:MaterialCategories  [{ Category, Value, AggregateFactor }]
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace RenneVik.Warehouse.Abstraction.Service;

/// <summary>The materials of the workshops for a ratio plan, and the material categories.</summary>
public interface IShopFloorRatioService
{
    /// <summary>Per workshop (Key), the dosages of the ratio plan's materials (Value).</summary>
    Task<IEnumerable<ShopFloorUselessInfo>> GetShopFloorUselessInfoAsync(ShopFloorUselessInfoRequest request);

    /// <summary>The materials of a category.</summary>
    Task<IEnumerable<MaterialCategoryItem>> GetMaterialCategoryAsync(int category, int parentId, int status);
}

public record ShopFloorUselessInfoRequest(long RatioPlanId);

public class ShopFloorUselessInfo
{
    public long Key { get; set; }
    public IEnumerable<ShopFloorDosage> Value { get; set; }
}

public class ShopFloorDosage
{
    public long RatioPlanId { get; set; }
    public long ShopFloorId { get; set; }
    public int Type { get; set; }
    public decimal Dosage { get; set; }
    public decimal ConsumedQuantity { get; set; }
}

public class MaterialCategoryItem
{
    public int Category { get; set; }
    public int Value { get; set; }
    /// <summary>A percentage.</summary>
    public decimal AggregateFactor { get; set; }
}

public class ShopFloorRatioService(IConfiguration configuration) : IShopFloorRatioService, ITransient
{
    public Task<IEnumerable<ShopFloorUselessInfo>> GetShopFloorUselessInfoAsync(ShopFloorUselessInfoRequest request) =>
        Task.FromResult<IEnumerable<ShopFloorUselessInfo>>(Data<ShopFloorDosage>("ShopFloorDosages")
            .Where(d => d.RatioPlanId == request.RatioPlanId)
            .GroupBy(d => d.ShopFloorId)
            .Select(g => new ShopFloorUselessInfo { Key = g.Key, Value = g.ToList() })
            .ToList());

    // The parent and status filters are the warehouse's own; its categories here are all top-level and enabled.
    public Task<IEnumerable<MaterialCategoryItem>> GetMaterialCategoryAsync(int category, int parentId, int status) =>
        Task.FromResult<IEnumerable<MaterialCategoryItem>>(Data<MaterialCategoryItem>("MaterialCategories").Where(m => m.Category == category).ToList());

    private List<T> Data<T>(string name) => configuration.GetSection($"Warehouse:{name}").Get<List<T>>() ?? [];
}
