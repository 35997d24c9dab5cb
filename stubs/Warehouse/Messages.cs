// The warehouse service's message contracts (another server of the product, not reachable here):
// what this program publishes to it over CAP.
namespace RenneVik.Warehouse.Request;

/// <summary>A change of a material's stock by a delivery.</summary>
public class BaseSyncMaterialRequest
{
    public long ProjectId { get; set; }
    public long BMMId { get; set; }
    public long MaterialId { get; set; }
    public decimal Quantity { get; set; }
    public DateTime StatDate { get; set; }
}

/// <summary>An application to use a material; the warehouse answers with its audit, carrying OuterId.</summary>
public class AddApplyRequest
{
    public long MaterialNameListId { get; set; }
    public bool AutoPass { get; set; }
    public bool IsCollect { get; set; }
    public decimal ApplyNum { get; set; }
    public DateTime HopeArriveTime { get; set; }
    public string TakeUserTeamId { get; set; }
    public string TakeUserTeamName { get; set; }
    public string OuterId { get; set; }
    public string UseById { get; set; }
    public string Usage { get; set; }
}
