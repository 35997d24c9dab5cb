// Stand-in for the warehouse service's IConcretesClient (another server of the product, not reachable
// here): the materials of the ratios it is sent, looked up in the material list of the configuration.
//   Warehouse:Materials  [{ Id, Code, Name, UnitName, PhotoUrl, StockNum }]
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;
using RenneVik.Warehouse.Request;
using RenneVik.Warehouse.Response;

namespace RenneVik.Warehouse.Request
{
    /// <summary>The ratios of a concrete label.</summary>
    public class ConcreteLabelRequest
    {
        public string Label { get; set; }
        public List<MaterialRatioRequeust> MaterialRatioItems { get; set; }
    }

    public class MaterialRatioRequeust
    {
        public long Id { get; set; }
        public long ConcreteLabelId { get; set; }
        public decimal StandardQuantitiy { get; set; }
        public IEnumerable<MaterialRatioDetailRequest> MaterialRatioDetails { get; set; }
    }

    public class MaterialRatioDetailRequest
    {
        public long MaterialId { get; set; }
        public decimal Number { get; set; }
        public bool IsSummaryCalc { get; set; }
    }
}

namespace RenneVik.Warehouse.Response
{
    /// <summary>A material of the warehouse.</summary>
    public class WarehouseMaterial
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string UnitName { get; set; }
        public string PhotoUrl { get; set; }
        public decimal StockNum { get; set; }
    }

    /// <summary>A material a ratio uses, with its stock.</summary>
    public class ConcreteItem
    {
        public long? MaterialId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public long ObjId { get; set; }
        public string PhotoUrl { get; set; }
        public decimal StockNum { get; set; }
        public int WarnLevel { get; set; }
        public string UnitName { get; set; }
    }
}

namespace RenneVik.Warehouse.Client
{
    /// <summary>The warehouse's materials of concrete ratios.</summary>
    public interface IConcretesClient
    {
        Task<IEnumerable<ConcreteItem>> GetConcreteItemsAsync(ConcreteLabelRequest request, CancellationToken cancellationToken = default);
    }

    /// <inheritdoc/>
    public class ConcretesClient(IConfiguration configuration) : IConcretesClient, ITransient
    {
        /// <summary>Per ratio (ObjId) and detail line, the material; WarnLevel 1 when its stock is below the line's quantity.</summary>
        public Task<IEnumerable<ConcreteItem>> GetConcreteItemsAsync(ConcreteLabelRequest request, CancellationToken cancellationToken = default)
        {
            var materials = configuration.GetSection("Warehouse:Materials").Get<List<WarehouseMaterial>>() ?? new();
            var items = from ratio in request.MaterialRatioItems ?? new()
                        from line in ratio.MaterialRatioDetails ?? []
                        join m in materials on line.MaterialId equals m.Id
                        select new ConcreteItem
                        {
                            MaterialId = m.Id, Code = m.Code, Name = m.Name, Label = request.Label, ObjId = ratio.Id, PhotoUrl = m.PhotoUrl,
                            StockNum = m.StockNum, WarnLevel = m.StockNum < line.Number ? 1 : 0, UnitName = m.UnitName,
                        };
            return Task.FromResult<IEnumerable<ConcreteItem>>(items.ToList());
        }
    }
}
