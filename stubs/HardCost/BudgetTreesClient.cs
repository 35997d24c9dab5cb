// Stand-in for the budget service's IBudgetTreesClient (another server of the product, not reachable
// here): the budget usage of the materials of the ratios it is sent, with the materials looked up in
// the material list of the configuration.
//   HardCost:Materials  [{ Id, Code, Name, UnitName, PhotoUrl, StockNum }]
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;
using RenneVik.HardCost.Request;
using RenneVik.HardCost.Response;

namespace RenneVik.HardCost.Request
{
    public class BudgetMaterialRatioRequeust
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
    }
}

namespace RenneVik.HardCost.Response
{
    /// <summary>A material of the budget.</summary>
    public class BudgetMaterialInfo
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string UnitName { get; set; }
        public string PhotoUrl { get; set; }
        public decimal StockNum { get; set; }
    }

    /// <summary>The budget usage of a material by a ratio: its quantity for the ratio's standard quantity.</summary>
    public class BudgetMaterial
    {
        public long MaterialRatioId { get; set; }
        public decimal Number { get; set; }
    }

    public class BudgetConcreteItem
    {
        public long? Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public long ObjId { get; set; }
        public string PhotoUrl { get; set; }
        public decimal StockNum { get; set; }
        public int WarnLevel { get; set; }
        public string UnitName { get; set; }
        public IEnumerable<BudgetMaterial> BudgetMaterials { get; set; }
    }
}

namespace RenneVik.HardCost.Client
{
    /// <summary>The budget's materials of concrete ratios.</summary>
    public interface IBudgetTreesClient
    {
        Task<IEnumerable<BudgetConcreteItem>> GetBudgetConcreteItems(List<BudgetMaterialRatioRequeust> request, CancellationToken cancellationToken = default);
    }

    /// <inheritdoc/>
    public class BudgetTreesClient(IConfiguration configuration) : IBudgetTreesClient, ITransient
    {
        /// <summary>Per ratio (ObjId) and detail line, the material with its budget (line quantity times standard quantity); WarnLevel 1 when the stock is below it.</summary>
        public Task<IEnumerable<BudgetConcreteItem>> GetBudgetConcreteItems(List<BudgetMaterialRatioRequeust> request, CancellationToken cancellationToken = default)
        {
            var materials = configuration.GetSection("HardCost:Materials").Get<List<BudgetMaterialInfo>>() ?? new();
            var items = from ratio in request ?? new()
                        from line in ratio.MaterialRatioDetails ?? []
                        join m in materials on line.MaterialId equals m.Id
                        let budget = line.Number * ratio.StandardQuantitiy
                        select new BudgetConcreteItem
                        {
                            Id = m.Id, Code = m.Code, Name = m.Name, Label = ratio.ConcreteLabelId.ToString(), ObjId = ratio.Id, PhotoUrl = m.PhotoUrl,
                            StockNum = m.StockNum, WarnLevel = m.StockNum < budget ? 1 : 0, UnitName = m.UnitName,
                            BudgetMaterials = [new BudgetMaterial { MaterialRatioId = ratio.Id, Number = budget }],
                        };
            return Task.FromResult<IEnumerable<BudgetConcreteItem>>(items.ToList());
        }
    }
}
