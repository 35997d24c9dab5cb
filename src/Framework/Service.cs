using System.Security.Claims;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RenneVik.Authentification;

namespace RenneVik.Service
{
    /// <summary>A service served as a dynamic API and resolved as a transient service under its interface.</summary>
    public interface IService : IDynamicApiController, ITransient { }

    /// <summary>Base of the API services: the signed-in user.</summary>
    public abstract class BaseService
    {
        private readonly IServiceProvider _provider;

        protected BaseService(IServiceProvider provider) => _provider = provider;

        /// <summary>The signed-in user.</summary>
        protected IUserManager User => _provider.GetRequiredService<IUserManager>();

        /// <summary>A file download of the stream.</summary>
        protected FileResult File(Stream stream, string contentType, string fileDownloadName) =>
            new FileStreamResult(stream, contentType) { FileDownloadName = fileDownloadName };

        /// <summary>The Word template filled with the model, as a .docx download.</summary>
        protected FileResult Word(object model, string templatePath, string fileName) =>
            File(DocumentTemplate.Fill(templatePath, model), "application/vnd.openxmlformats-officedocument.wordprocessingml.document", fileName);

        /// <summary>The Word template filled with the model, as a .pdf download (font: the setting Pdf:FontFile).</summary>
        protected FileResult Pdf(object model, string templatePath, string fileName) =>
            File(DocumentTemplate.ToPdf(DocumentTemplate.Fill(templatePath, model), _provider.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>()["Pdf:FontFile"]), "application/pdf", fileName);
    }
}

namespace RenneVik.Authentification
{
    /// <summary>The signed-in user, read from the token's claims.</summary>
    public interface IUserManager
    {
        long UserId { get; }
        string RealName { get; }
        long ProjectId { get; }
        long OwnerId { get; }
        long TeamId { get; }
        string Role { get; }
        string ProjectName { get; }
        long OrgId { get; }
        string OrgName { get; }
        Task<long> GetProjectIdAsync();
        T GetValue<T>(string claimType);
    }

    /// <inheritdoc/>
    public class UserManager(IHttpContextAccessor accessor) : IUserManager
    {
        public long UserId => GetValue<long>(nameof(UserId));
        public string RealName => GetValue<string>(nameof(RealName));
        public long ProjectId => GetValue<long>(nameof(ProjectId));
        public long OwnerId => GetValue<long>(nameof(OwnerId));
        public long TeamId => GetValue<long>(nameof(TeamId));
        public string Role => GetValue<string>(nameof(Role));
        public string ProjectName => GetValue<string>(nameof(ProjectName));
        public long OrgId => GetValue<long>(nameof(OrgId));
        public string OrgName => GetValue<string>(nameof(OrgName));
        public Task<long> GetProjectIdAsync() => Task.FromResult(ProjectId);

        /// <summary>The claim's value, or the type's default when the claim is missing.</summary>
        public T GetValue<T>(string claimType)
        {
            var value = accessor.HttpContext?.User.FindFirstValue(claimType);
            return string.IsNullOrEmpty(value) ? default : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
