// Stand-in for the product's authorisation service client (another server of the product, not
// reachable here): the users, with their menus and permissions per project, come from the "Auth"
// section of the configuration:
//   Auth:Users  [{ Id, Name, ProjectId, Menus: [menu id], Permissions: [permission code] }]
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace RenneVik.Authentification;

/// <summary>Users by the menus and permissions they hold in a project.</summary>
public interface IAuthClient
{
    /// <summary>The project's users holding any of the menus.</summary>
    Task<IEnumerable<AuthUser>> GetUsersWithMenusAsync(IEnumerable<long> menuIds, long projectId, CancellationToken cancellationToken = default);

    /// <summary>The ids of the project's users holding any of the permissions.</summary>
    Task<IEnumerable<long>> GetUserIdsWithPermissionsAsync(IEnumerable<string> permissionCodes, long projectId, CancellationToken cancellationToken = default);
}

public class AuthUser
{
    public long Id { get; set; }
    public string Name { get; set; }
    public long ProjectId { get; set; }
    public List<long> Menus { get; set; } = new();
    public List<string> Permissions { get; set; } = new();
}

/// <inheritdoc/>
public class AuthClient(IConfiguration configuration) : IAuthClient, ITransient
{
    private List<AuthUser> Users(long projectId) =>
        (configuration.GetSection("Auth:Users").Get<List<AuthUser>>() ?? new()).Where(u => u.ProjectId == projectId).ToList();

    public Task<IEnumerable<AuthUser>> GetUsersWithMenusAsync(IEnumerable<long> menuIds, long projectId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<AuthUser>>(Users(projectId).Where(u => u.Menus.Intersect(menuIds).Any()).ToList());

    public Task<IEnumerable<long>> GetUserIdsWithPermissionsAsync(IEnumerable<string> permissionCodes, long projectId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<long>>(Users(projectId).Where(u => u.Permissions.Intersect(permissionCodes).Any()).Select(u => u.Id).ToList());
}
