// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
namespace SqlSugar.Extensions;

/// <summary>Keeps the namespace SqlSugar.Extensions in existence: one file imports it and uses nothing from it.</summary>
internal static class NamespaceAnchor { }
