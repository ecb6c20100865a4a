/*
 * Presents the wire client's shared Store as named collections of JSON strings, each carrying a
 * set of registered index field names. Every operation reaches a collection through Find, so
 * changes made here are seen by anything else holding the same Store. A collection must be created
 * with EnsureCollection before documents can be written to it. An unknown collection, id or index
 * gives a not-found failure instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;

namespace Lorrovex.Nexus.Client.View;

/// <summary>
/// Collections of JSON documents with index fields.
/// </summary>
public sealed class NexusDocumentViewBackend(
    NexusConnectionUri.Parsed connection,
    NexusDocumentEngineWireClient transport) : INexusDocumentViewBackend
{
    public string DatabaseName => connection.DatabaseName;

    public NexusConnectionUri.Parsed Connection => connection;

    public bool IsStarted => transport.IsConnected;

    public string WireEngineVersion => transport.EngineVersion;

    /// <summary>
    /// Names come back in the Store's own key order.
    /// </summary>
    public Result<DocumentDatabaseCollectionsSnapshot> ListCollections() =>
        Result.Success(new DocumentDatabaseCollectionsSnapshot(transport.Store.Keys.ToList()));

    /// <summary>
    /// With no index field, only the substring filter applies, and an empty filter matches every
    /// document because Contains("") is true.
    /// </summary>
    public Result<DocumentCollectionDocumentsSnapshot> ListDocuments(string collectionName, int skip, int limit, string filter) =>
        QueryDocuments(collectionName, skip, limit, filter, null, null);

    /// <summary>
    /// Fails when indexFieldName is not registered, even if documents carry that field. The raw
    /// substring test runs first, and only documents that pass it are parsed. A document whose root
    /// is not an object, or that lacks the field, matches only a null indexValue. For example,
    /// {"author":"Ann"} matches author and Ann. Skip and limit page the filtered matches, not the
    /// whole collection.
    /// </summary>
    public Result<DocumentCollectionDocumentsSnapshot> QueryDocuments(
        string collectionName, int skip, int limit, string filter, string? indexFieldName, string? indexValue) =>
        Find(collectionName) is not { } collection || indexFieldName is not null && !collection.IndexFields.Contains(indexFieldName)
            ? NexusResult.NotFound<DocumentCollectionDocumentsSnapshot>($"{collectionName} index {indexFieldName}")
            : Result.Success(new DocumentCollectionDocumentsSnapshot(collection.Documents
                .Where(document => document.Value.Contains(filter) && (indexFieldName is null
                    || (JsonNode.Parse(document.Value) as JsonObject)?[indexFieldName]?.ToString() == indexValue))
                .Skip(skip).Take(limit).ToDictionary()));

    /// <summary>
    /// A missing collection and a missing id give the same not-found failure.
    /// </summary>
    public Result<string> GetDocumentJson(string collectionName, string documentId) =>
        Find(collectionName)?.Documents.GetValueOrDefault(documentId) is { } json
            ? Result.Success(json)
            : NexusResult.NotFound<string>($"{collectionName}/{documentId}");

    /// <summary>
    /// The assignment expression yields jsonBody, so the success carries the stored text. The body
    /// is stored unchecked and replaces any document with the same id.
    /// </summary>
    public Result UpsertDocument(string collectionName, string documentId, string jsonBody) =>
        Find(collectionName) is { } collection
            ? Result.Success(collection.Documents[documentId] = jsonBody)
            : NexusResult.NotFound<string>(collectionName);

    /// <summary>
    /// Remove gives false for an absent id and the null-conditional gives null for an absent
    /// collection, so both end in not-found.
    /// </summary>
    public Result DeleteDocument(string collectionName, string documentId) =>
        Find(collectionName)?.Documents.Remove(documentId) == true
            ? Result.Success()
            : NexusResult.NotFound<string>($"{collectionName}/{documentId}");

    public Result EnsureCollection(string collectionName, IReadOnlyList<string> indexFields)
    {
        // TryAdd leaves an existing collection and its documents untouched, so repeated calls only
        // merge in new index fields.
        transport.Store.TryAdd(collectionName, new DocumentCollection([], []));
        transport.Store[collectionName].IndexFields.UnionWith(indexFields);
        return Result.Success();
    }

    /// <summary>
    /// Add returns a bool, which is non-null whenever the collection exists, so re-registering a
    /// field still succeeds.
    /// </summary>
    public Result RegisterSecondaryIndex(string collectionName, string fieldName) =>
        Find(collectionName)?.IndexFields.Add(fieldName) is not null
            ? Result.Success()
            : NexusResult.NotFound<string>(collectionName);

    private DocumentCollection? Find(string collectionName) => transport.Store.GetValueOrDefault(collectionName);
}
