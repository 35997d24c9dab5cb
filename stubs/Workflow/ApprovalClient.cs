// Stand-in for the product's approval (workflow) service (another server of the product, not
// reachable here): it answers from the approval instances in the "Workflow:Instances" section of the
// configuration: [{ Code, BusinessType, OrderId, InstanceId, Status, CreateTime }].
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace RenneVik.Workflow;

/// <summary>An approval of an order under an approval code.</summary>
public class ApprovalInstance
{
    public string Code { get; set; }
    public int BusinessType { get; set; }
    public long OrderId { get; set; }
    public long InstanceId { get; set; }
    /// <summary>0 in review, 1 approved, 2 rejected.</summary>
    public int Status { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>The approval instances of orders.</summary>
public interface IApprovalClient
{
    /// <summary>The instances of the code and business type, of the given orders (all when null).</summary>
    Task<IEnumerable<ApprovalInstance>> GetApprovalResultAsync(string code, int businessType, IEnumerable<long> orderIds, CancellationToken cancellationToken = default);
}

/// <inheritdoc/>
public class ApprovalClient(IConfiguration configuration) : IApprovalClient, ITransient
{
    public Task<IEnumerable<ApprovalInstance>> GetApprovalResultAsync(string code, int businessType, IEnumerable<long> orderIds, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<ApprovalInstance>>((configuration.GetSection("Workflow:Instances").Get<List<ApprovalInstance>>() ?? new())
            .Where(i => i.Code == code && i.BusinessType == businessType && (orderIds == null || orderIds.Contains(i.OrderId))).ToList());
}
