// Stand-in for the Furion framework (not served here): the glue that makes its types work on
// plain ASP.NET Core: dynamic API classes served as controllers, ITransient/IScoped/ISingleton
// registration, Oops exceptions answered as 400 JSON, and [UnitOfWork] transactions.
using System.Reflection;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Furion;

public static class FurionSetup
{
    /// <summary>Serves every IDynamicApiController class as a controller, with Oops and UnitOfWork filters.</summary>
    public static IMvcBuilder AddDynamicApiControllers(this IMvcBuilder mvc)
    {
        mvc.Services.AddHttpContextAccessor();
        mvc.ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new DynamicApiFeatureProvider()));
        return mvc.AddMvcOptions(o =>
        {
            o.Conventions.Add(new DynamicApiConvention());
            o.Filters.Add(new FriendlyExceptionFilter());
            o.Filters.Add(new UnitOfWorkFilter());
        });
    }

    /// <summary>Registers ITransient/IScoped/ISingleton classes under the interfaces of the scanned assemblies.</summary>
    public static IServiceCollection AddLifetimeServices(this IServiceCollection services, params Assembly[] assemblies)
    {
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
        {
            ServiceLifetime? lifetime = typeof(ISingleton).IsAssignableFrom(type) ? ServiceLifetime.Singleton
                : typeof(IScoped).IsAssignableFrom(type) ? ServiceLifetime.Scoped
                : typeof(ITransient).IsAssignableFrom(type) ? ServiceLifetime.Transient : null;
            if (lifetime == null) continue;
            foreach (var contract in type.GetInterfaces().Where(i => assemblies.Contains(i.Assembly) && !i.Namespace.StartsWith("Furion")))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        return services;
    }

    /// <summary>Gives App its root services.</summary>
    public static IApplicationBuilder UseFurionApp(this IApplicationBuilder app)
    {
        App.RootServices = app.ApplicationServices;
        return app;
    }

    private sealed class DynamicApiFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo type) =>
            type.IsClass && type.IsPublic && !type.IsAbstract && !type.ContainsGenericParameters
            && typeof(IDynamicApiController).IsAssignableFrom(type);
    }

    // Route: api/{Module}/{class name without "Service"}/{Name, else method name without "Async"}/{simple parameters}
    private sealed class DynamicApiConvention : IApplicationModelConvention
    {
        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
            {
                var type = controller.ControllerType;
                // Furion also removes other controller suffixes such as "AppService" and
                // "Controller"; this stub removes only "Service".
                controller.ControllerName = type.Name.EndsWith("Service") ? type.Name[..^"Service".Length] : type.Name;
                var module = type.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Module;
                foreach (var action in controller.Actions)
                {
                    var method = action.ActionMethod;
                    // Furion infers the verb from the method name's prefix, for example Get gives
                    // GET and Delete gives DELETE. This stub makes every action without an Http
                    // attribute a POST, so its complex parameters bind from the body.
                    var verb = method.GetCustomAttribute<HttpMethodAttribute>()?.HttpMethods.First() ?? "POST";
                    var name = method.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Name
                        ?? (method.Name.EndsWith("Async") ? method.Name[..^"Async".Length] : method.Name);
                    var segments = new List<string> { "api", module, controller.ControllerName, name };
                    foreach (var parameter in action.Parameters.Where(p => p.ParameterType != typeof(CancellationToken)))
                    {
                        if (IsSimple(parameter.ParameterType))
                        {
                            var optional = Nullable.GetUnderlyingType(parameter.ParameterType) != null || parameter.ParameterInfo.HasDefaultValue;
                            segments.Add($"{{{parameter.ParameterName}{(optional ? "?" : "")}}}");
                            parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Path };
                        }
                        else if (parameter.BindingInfo?.BindingSource == null)
                        {
                            parameter.BindingInfo = new BindingInfo { BindingSource = verb == "POST" ? BindingSource.Body : BindingSource.Query };
                        }
                    }
                    action.Selectors.Clear();
                    action.Selectors.Add(new SelectorModel
                    {
                        AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(string.Join('/', segments.Where(s => !string.IsNullOrEmpty(s))))),
                        ActionConstraints = { new HttpMethodActionConstraint([verb]) },
                    });
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }

    private sealed class FriendlyExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            if (context.Exception is not AppFriendlyException e) return;
            context.Result = new BadRequestObjectResult(new { code = e.ErrorCode?.ToString(), message = e.Message });
            context.ExceptionHandled = true;
        }
    }

    private sealed class UnitOfWorkFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if ((context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo.GetCustomAttribute<UnitOfWorkAttribute>() == null)
            {
                await next();
                return;
            }
            var db = context.HttpContext.RequestServices.GetRequiredService<SqlSugarClient>();
            db.BeginTran(context.HttpContext.RequestServices.GetRequiredService<DotNetCore.CAP.ICapPublisher>());
            var executed = await next();
            if (executed.Exception == null || executed.ExceptionHandled) db.CommitTran();
            else db.RollbackTran();
        }
    }
}
