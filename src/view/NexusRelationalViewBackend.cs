/*
 * Presents the relational wire client's Store as tables keyed "schema.table", each mapping a row's
 * first value to the whole row. Reads join schemaName and tableName with a dot in Find, while
 * InsertUtf8StringRows takes the joined name directly and creates the table on first insert.
 * Missing tables or keys give not-found failures.
 */
using System.Collections.Generic;
using System.Linq;
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Client.View;

/// <summary>
/// Tables of string rows keyed by their first value.
/// </summary>
public sealed class NexusRelationalViewBackend(
    NexusConnectionUri.Parsed connection,
    NexusRelationalEngineWireClient transport) : INexusRelationalViewBackend
{
    public string DatabaseName => connection.DatabaseName;

    public NexusConnectionUri.Parsed Connection => connection;

    public bool IsStarted => transport.IsConnected;

    public string WireEngineVersion => transport.EngineVersion;

    public Result<RelationalDatabaseSchemasSnapshot> ListSchemas() =>
        Result.Success(new RelationalDatabaseSchemasSnapshot(transport.Store.Keys.ToList()));

    /// <summary>
    /// A row matches when any of its values contains filter. Skip and limit page the matches in the
    /// table's key order.
    /// </summary>
    public Result<RelationalTableRowsSnapshot> ListRows(string schemaName, string tableName, int skip, int limit, string filter) =>
        Find(schemaName, tableName) is { } table
            ? Result.Success(new RelationalTableRowsSnapshot(table.Values
                .Where(row => row.Any(value => value.Contains(filter)))
                .Skip(skip).Take(limit).ToList()))
            : NexusResult.NotFound<RelationalTableRowsSnapshot>($"{schemaName}.{tableName}");

    /// <summary>
    /// The primary key is the first value the row had when it was inserted.
    /// </summary>
    public Result<RelationalTableRowMetadata> GetRowByPrimaryKey(string schemaName, string tableName, string primaryKey) =>
        Find(schemaName, tableName)?.GetValueOrDefault(primaryKey) is { } row
            ? Result.Success(new RelationalTableRowMetadata(schemaName, tableName, row))
            : NexusResult.NotFound<RelationalTableRowMetadata>($"{schemaName}.{tableName}/{primaryKey}");

    public Result<int> InsertUtf8StringRows(string logicalTypeName, IReadOnlyList<IReadOnlyList<string>> rows)
    {
        // The name needs exactly one dot with text on both sides, so "sales.orders" passes while
        // "orders", ".x" and "a.b.c" fail. Every row needs a first value to serve as its key. All
        // rows are checked before any is written, so one bad row leaves the table unchanged.
        if (logicalTypeName.Split('.') is not [{ Length: > 0 }, { Length: > 0 }] || rows.Any(row => row.Count == 0))
        {
            return NexusResult.Fail<int>(new Error($"Bad table name or row: {logicalTypeName}"));
        }

        transport.Store.TryAdd(logicalTypeName, new RelationalTable());
        foreach (IReadOnlyList<string> row in rows)
        {
            // A row whose key already exists replaces the earlier row, and within one batch the
            // later row wins. The spread copies the caller's list.
            transport.Store[logicalTypeName][row[0]] = [.. row];
        }

        // This counts the rows supplied, not distinct keys: two rows keyed o1 report 2 but leave
        // one row.
        return Result.Success(rows.Count);
    }

    public Result DeleteRowByPrimaryKey(string schemaName, string tableName, string primaryKey) =>
        Find(schemaName, tableName)?.Remove(primaryKey) == true
            ? Result.Success()
            : NexusResult.NotFound<string>($"{schemaName}.{tableName}/{primaryKey}");

    private RelationalTable? Find(string schemaName, string tableName) =>
        transport.Store.GetValueOrDefault($"{schemaName}.{tableName}");
}
