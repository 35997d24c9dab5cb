// Stand-in for the Furion framework (not served here): only the types and members this
// project calls. The glue that makes them work on plain ASP.NET Core is in FurionSetup.cs.
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Mvc
{
    /// <summary>Groups a dynamic API class or names one of its actions.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public sealed class ApiDescriptionSettingsAttribute : Attribute
    {
        public ApiDescriptionSettingsAttribute(params string[] groups) => Groups = groups;
        public string[] Groups { get; }
        /// <summary>The action's route name (default: the method name without "Async").</summary>
        public string Name { get; set; }
        /// <summary>The route segment after "api/".</summary>
        public string Module { get; set; }
    }
}

namespace Furion.DynamicApiController
{
    /// <summary>A class whose public methods are served as HTTP actions.</summary>
    public interface IDynamicApiController { }
}

namespace Furion.DependencyInjection
{
    /// <summary>Registered under its interfaces as transient.</summary>
    public interface ITransient { }
    /// <summary>Registered under its interfaces as scoped.</summary>
    public interface IScoped { }
    /// <summary>Registered under its interfaces as singleton.</summary>
    public interface ISingleton { }
}

namespace Furion.DatabaseAccessor
{
    public interface IDbContextLocator { }
    public sealed class MasterDbContextLocator : IDbContextLocator { }
    public interface IPrivateEntity { }
    public interface IEntity<TDbContextLocator> : IPrivateEntity where TDbContextLocator : class, IDbContextLocator { }
    public interface IEntity : IEntity<MasterDbContextLocator> { }

    /// <summary>Runs the action in one database transaction (see FurionSetup).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UnitOfWorkAttribute : Attribute { }
}

namespace Furion
{
    /// <summary>Static access to the application's services.</summary>
    public static class App
    {
        internal static IServiceProvider RootServices { get; set; }

        private static IServiceProvider Services =>
            RootServices?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? RootServices;

        public static T GetService<T>() where T : class => Services?.GetService<T>();

        public static T GetRequiredService<T>() where T : class => Services.GetRequiredService<T>();
    }
}

namespace Furion.FriendlyException
{
    /// <summary>A business error: answered as 400 with its code and message.</summary>
    public class AppFriendlyException : Exception
    {
        public AppFriendlyException(string message, object errorCode) : base(message) => ErrorCode = errorCode;
        public object ErrorCode { get; }
    }

    /// <summary>Gives the message of an error code thrown from the method it decorates.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class IfExceptionAttribute : Attribute
    {
        public IfExceptionAttribute(object errorCode, params object[] args) => ErrorCode = errorCode;
        public object ErrorCode { get; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>Makes business exceptions.</summary>
    public static class Oops
    {
        public static AppFriendlyException Oh(string errorMessage, params object[] args) => new(Format(errorMessage, args), null);

        public static AppFriendlyException Oh(object errorCode, params object[] args) => new(Format(MessageOf(errorCode), args), errorCode);

        public static AppFriendlyException Bah(string errorMessage, params object[] args) => Oh(errorMessage, args);

        public static AppFriendlyException Bah(object errorCode, params object[] args) => Oh(errorCode, args);

        private static string Format(string message, object[] args) =>
            args == null || args.Length == 0 ? message : string.Format(message, args);

        // The [IfException] of a method on the throwing stack wins; else the code's [Description]; else its name.
        private static string MessageOf(object errorCode)
        {
            foreach (var frame in new StackTrace().GetFrames())
            {
                foreach (var method in SourceMethods(frame.GetMethod()))
                {
                    var attribute = method.GetCustomAttributes<IfExceptionAttribute>().FirstOrDefault(a => Equals(a.ErrorCode, errorCode));
                    if (attribute?.ErrorMessage != null) return attribute.ErrorMessage;
                }
            }
            var field = errorCode?.GetType().GetField(errorCode.ToString() ?? "");
            return field?.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>()?.Description ?? errorCode?.ToString();
        }

        // An async method runs in the MoveNext of a generated state machine named "<Method>d__N".
        private static IEnumerable<MethodBase> SourceMethods(MethodBase method)
        {
            var type = method?.DeclaringType;
            if (type == null) return [];
            if (!typeof(IAsyncStateMachine).IsAssignableFrom(type) || type.DeclaringType == null) return [method];
            var name = type.Name[1..type.Name.IndexOf('>')];
            return type.DeclaringType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == name);
        }
    }
}
