using System;
using System.Collections.Generic;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Abstractions;

/// <summary>
/// Parses nexus+ENGINE://host[:port]/database URIs.
/// </summary>
public static class NexusConnectionUri
{
    /// <summary>
    /// Port is -1 when the URI names none, because System.Uri has no default port for this scheme.
    /// </summary>
    public sealed record Parsed(string Host, int Port, string DatabaseName);

    /// <summary>
    /// System.Uri lowercases the scheme, so the engine must be lowercase to match. The database
    /// name is the path with its outer slashes trimmed: "/lib/" gives "lib", while "/a/b" keeps
    /// "a/b". An empty path fails.
    /// </summary>
    public static Result<Parsed> Parse(string connectionUri, string engine) =>
        Uri.TryCreate(connectionUri, UriKind.Absolute, out Uri? uri)
            && uri.Scheme == $"nexus+{engine}"
            && uri.AbsolutePath.Trim('/') is { Length: > 0 } databaseName
            ? Result.Success(new Parsed(uri.Host, uri.Port, databaseName))
            : NexusResult.Fail<Parsed>(new Error($"No nexus+{engine} database URI: {connectionUri}"));
}

/// <summary>
/// Makes failed results.
/// </summary>
public static class NexusResult
{
    /// <summary>
    /// Value is left as default(T), which is null for references and 0 for int. Callers reading
    /// only Value see that as the failure.
    /// </summary>
    public static Result<T> Fail<T>(IError error) => new(default, error);

    public static Result<T> NotFound<T>(string what) => Fail<T>(new Error($"Not found: {what}"));
}

/// <summary>
/// A view on a Nexus document database.
/// </summary>
public interface INexusDocumentViewBackend;

/// <summary>
/// A view on a Nexus relational database.
/// </summary>
public interface INexusRelationalViewBackend;

/// <summary>
/// Collection names, in order.
/// </summary>
public sealed record DocumentDatabaseCollectionsSnapshot(IReadOnlyList<string> CollectionNames);

/// <summary>
/// Documents by id, as JSON.
/// </summary>
public sealed record DocumentCollectionDocumentsSnapshot(IReadOnlyDictionary<string, string> Documents);

/// <summary>
/// Table names, as schema.table.
/// </summary>
public sealed record RelationalDatabaseSchemasSnapshot(IReadOnlyList<string> TableNames);

/// <summary>
/// Rows of a table.
/// </summary>
public sealed record RelationalTableRowsSnapshot(IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>
/// One row and its table.
/// </summary>
public sealed record RelationalTableRowMetadata(string SchemaName, string TableName, IReadOnlyList<string> Values);
