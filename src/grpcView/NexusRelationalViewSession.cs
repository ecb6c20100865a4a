/*
 * Pairs a relational view backend with the wire client it was opened over, so that disposing the
 * session closes that client. Schema listing, row paging, primary-key lookup, insert and delete
 * all pass straight to the backend and return its Result unchanged. Only IsStarted and Dispose
 * read or change the session's own state.
 */
using System;
using System.Collections.Generic;
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Client.View.Grpc;

/// <summary>
/// Disposable relational view session that owns its wire client.
/// </summary>
public sealed class NexusRelationalViewSession : INexusRelationalViewBackend, IDisposable
{
    /// <summary>
    /// Owned by this session and disposed only through Dispose.
    /// </summary>
    private readonly NexusRelationalEngineWireClient _transport;
    private readonly NexusRelationalViewBackend _view;
    /// <summary>
    /// Guards Dispose so that the transport is disposed at most once, and makes IsStarted report
    /// false afterwards.
    /// </summary>
    private bool _disposed;

    internal NexusRelationalViewSession(
        NexusRelationalEngineWireClient transport,
        NexusRelationalViewBackend view)
    {
        ArgumentNullException.ThrowIfNull(transport);
        ArgumentNullException.ThrowIfNull(view);

        _transport = transport;
        _view = view;
    }

    public string DatabaseName => _view.DatabaseName;

    public NexusConnectionUri.Parsed Connection => _view.Connection;

    /// <summary>
    /// False after Dispose, even if the backend still reports that it is started.
    /// </summary>
    public bool IsStarted => !_disposed && _view.IsStarted;

    public string WireEngineVersion => _view.WireEngineVersion;

    public Result<RelationalDatabaseSchemasSnapshot> ListSchemas() => _view.ListSchemas();

    public Result<RelationalTableRowsSnapshot> ListRows(
        string schemaName,
        string tableName,
        int skip,
        int limit,
        string filter) =>
        _view.ListRows(schemaName, tableName, skip, limit, filter);

    public Result<RelationalTableRowMetadata> GetRowByPrimaryKey(
        string schemaName,
        string tableName,
        string primaryKey) =>
        _view.GetRowByPrimaryKey(schemaName, tableName, primaryKey);

    /// <summary>
    /// Takes a logical type name instead of schema and table names and passes the rows through
    /// unchanged; the integer in the Result comes from the backend.
    /// </summary>
    public Result<int> InsertUtf8StringRows(
        string logicalTypeName,
        IReadOnlyList<IReadOnlyList<string>> rows) =>
        _view.InsertUtf8StringRows(logicalTypeName, rows);

    public Result DeleteRowByPrimaryKey(string schemaName, string tableName, string primaryKey) =>
        _view.DeleteRowByPrimaryKey(schemaName, tableName, primaryKey);

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Setting the flag first means a transport disposal that throws is not retried on a later
        // call.
        _disposed = true;
        _transport.Dispose();
    }
}
