using RenneVik.Enums;

namespace RenneVik.Models
{
    /// <summary>One page of a list.</summary>
    public interface IPagedList<T>
    {
        List<T> Items { get; }
        int Page { get; }
        int PageSize { get; }
        int Total { get; }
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
    }
}
