using System.Reflection;
using RenneVik.Enums;
using RenneVik.Models;

namespace RenneVik.Models
{
    /// <summary>One page of a list.</summary>
    public interface IPagedList<T>
    {
        List<T> Items { get; }
        int Page { get; }
        int PageSize { get; }
        int Total { get; }
        /// <summary>The same rows as Items.</summary>
        List<T> Rows => Items;
    }

    /// <inheritdoc/>
    public class PagedList<T> : IPagedList<T>
    {
        public List<T> Items { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
    }
}

namespace RenneVik.Request
{
    /// <summary>Base of every paged request: the page (1-based), its size and an optional sort.</summary>
    public class PageRequest
    {
        public int Page { get; set; } = 1;
        public int Size { get; set; } = 10;
        /// <summary>The same value as Size.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int PageSize { get => Size; set => Size = value; }
        /// <summary>The property to sort by; the service's default order when empty.</summary>
        public string Sort { get; set; }
        public bool IsDesc { get; set; }
    }

    /// <summary>A row synchronised from another system.</summary>
    public class SyncRequest<T>
    {
        public string TableName { get; set; }
        /// <summary>The row's id in the source system.</summary>
        public long Id { get; set; }
        /// <summary>The row's id here (0 when not yet mapped).</summary>
        public long BusinessId { get; set; }
        public bool IsDeleted { get; set; }
        public T Data { get; set; }
        /// <summary>The topic the SyncResult is published on.</summary>
        public string ResultEventId { get; set; }
    }
}

namespace RenneVik
{
    /// <summary>A key and its value.</summary>
    public class KeyValue<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    /// <summary>A value and its text.</summary>
    public class ValueText<TValue, TText>
    {
        public TValue Value { get; set; }
        public TText Text { get; set; }
    }

    /// <summary>A value and its text.</summary>
    public class ValueText<TValue> : ValueText<TValue, string> { }

    /// <summary>The result of a sync, published back to its sender.</summary>
    public class SyncResult
    {
        public string TableName { get; set; }
        public long Id { get; set; }
        public long BusinessId { get; set; }
        public SyncStatus SyncStatus { get; set; }

        public static SyncResult Success(string tableName, long id, long businessId) => new() { TableName = tableName, Id = id, BusinessId = businessId, SyncStatus = SyncStatus.Success };

        public static SyncResult Fail(string tableName, long id, long businessId) => new() { TableName = tableName, Id = id, BusinessId = businessId, SyncStatus = SyncStatus.Failed };
    }
}

namespace RenneVik.Response
{
    /// <summary>Marks a response DTO.</summary>
    public interface IResponse { }
}

namespace RenneVik.CBP
{
    public static class AppInfo
    {
        /// <summary>Prefix of this module's CAP topics.</summary>
        public const string AppName = "RenneVik.CBP";
    }
}

namespace RenneVik.Localization
{
    /// <summary>Localised texts; without a resource the default text is the text.</summary>
    public static class L
    {
        public static string Get(string key, string defaultValue) => defaultValue ?? key;
    }
}

namespace RenneVik.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>True when the object is not null.</summary>
        public static bool HasVal(this object value) => value != null;
        /// <summary>True for an id above 0.</summary>
        public static bool HasVal(this long value) => value > 0;
        public static bool HasVal(this int value) => value > 0;
        public static bool HasVal(this string value) => !string.IsNullOrWhiteSpace(value);
        public static bool HasVal(this DateTime? value) => value.HasValue && value.Value != default;
        /// <summary>True when the sequence has an element.</summary>
        public static bool HasVal<T>(this IEnumerable<T> value) => value != null && value.Any();
        /// <summary>True when the entity is not null.</summary>
        public static bool HasVal<T>(this T value) where T : class, RenneVik.Attributes.IDataEntity => value != null;
        /// <summary>True when the page has a row.</summary>
        public static bool HasVal<T>(this IPagedList<T> value) => value?.Items != null && value.Items.Count > 0;
        public static bool IsEmpty(this string value) => !value.HasVal();
        public static bool IsEmpty(this DateTime? value) => !value.HasValue;
        public static bool IsNotEmptySpace(this string value) => value.HasVal();
        /// <summary>The time to whole seconds.</summary>
        public static DateTime ToDateTime(this DateTime value) => new(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        public static DateTime? ToDateTime(this DateTime? value) => value?.ToDateTime();
        /// <summary>The first day of the month, 00:00:00.</summary>
        public static DateTime FirstDayOfMonth(this DateTime value) => new(value.Year, value.Month, 1);
        /// <summary>The last moment of the month's last day.</summary>
        public static DateTime LastDayOfMonth(this DateTime value) => value.FirstDayOfMonth().AddMonths(1).AddTicks(-1);
        /// <summary>The enum's number, or the string's number (0 when it is none).</summary>
        public static int ToInt(this Enum value) => Convert.ToInt32(value);
        public static int ToInt(this string value) => int.TryParse(value, out var i) ? i : 0;
        public static long ToLong(this int value) => value;
        /// <summary>The characters from begin up to (not including) end.</summary>
        public static string substring(this string value, int begin, int end) => value.Substring(begin, end - begin);
        public static int length(this string value) => value.Length;
        /// <summary>The MD5 digest of the text, as lowercase hex.</summary>
        public static string ToMD5(this string value) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(value ?? "")));
        /// <summary>The message an error answers with.</summary>
        public static string SetErrorMessage(this ErrorCode code, string message) => message;
    }

    public static class EnumExtension
    {
        /// <summary>The [Description] of the enum's member, else its name.</summary>
        public static string GetDescription(this Enum value) => Field(value)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        /// <summary>The [Display] name of the enum's member, else its name.</summary>
        public static string GetDisplayName(this Enum value) => Field(value)?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();

        /// <summary>The first member of the enum with the value that carries a description, else the first with the value.</summary>
        private static FieldInfo Field(Enum value)
        {
            var fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => Equals(f.GetValue(null), value)).ToList();
            return fields.FirstOrDefault(f => f.IsDefined(typeof(DescriptionAttribute)) || f.IsDefined(typeof(DisplayAttribute))) ?? fields.FirstOrDefault();
        }
    }
}

namespace RenneVik.Utilities
{
    public static class FastHelper
    {
        /// <summary>True when the sequence has an element.</summary>
        public static bool IsNotEmpty<T>(IEnumerable<T> value) => value.HasVal();
    }
}

namespace RenneVik.Caching
{
    /// <summary>A cache of values by key.</summary>
    public interface ICache
    {
        Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default);
        Task StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default);
        Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default);
    }

    /// <summary>The cache in this process's memory.</summary>
    public class MemoryCache : ICache, Furion.DependencyInjection.ISingleton
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> _values = new();

        public Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default) =>
            Task.FromResult(_values.TryGetValue(key, out var value) && value is T t ? t : default);

        public Task StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default)
        {
            _values[key] = value;
            return Task.CompletedTask;
        }

        public Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default) => Task.FromResult(_values.TryRemove(key, out _));
    }
}
