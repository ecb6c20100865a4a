/*
 * Wraps a document view backend together with the wire client it was opened over, so that callers
 * can release the connection through one IDisposable. Every query and write member passes its
 * arguments to the backend and returns the backend's Result unchanged. The session adds only a
 * disposed flag, which IsStarted reads, and the transport disposal done in Dispose.
 * NexusGrpcViewFactory.OpenDocument creates a session after both the transport and the view have
 * opened.
 */
using System;
using System.Collections.Generic;
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Client.View.Grpc;

/// <summary>
/// Disposable view session that owns the wire client used to open it.
/// </summary>
public sealed class NexusDocumentViewSession : INexusDocumentViewBackend, IDisposable
{
    /// <summary>
    /// Owned by this session: Dispose disposes it, and no member exposes it.
    /// </summary>
    private readonly NexusDocumentEngineWireClient _transport;
    /// <summary>
    /// Serves every read and write; Dispose does not dispose it, only the transport.
    /// </summary>
    private readonly NexusDocumentViewBackend _view;
    /// <summary>
    /// Set by Dispose so that a second call returns without disposing the transport again.
    /// </summary>
    private bool _disposed;

    internal NexusDocumentViewSession(
        NexusDocumentEngineWireClient transport,
        NexusDocumentViewBackend view)
    {
        // Both null checks run before assignment, so a constructed session always holds both
        // references.
        ArgumentNullException.ThrowIfNull(transport);
        ArgumentNullException.ThrowIfNull(view);

        _transport = transport;
        _view = view;
    }

    public string DatabaseName => _view.DatabaseName;

    public NexusConnectionUri.Parsed Connection => _view.Connection;

    /// <summary>
    /// Reports false once the session is disposed, even if the backend still reports that it is
    /// started.
    /// </summary>
    public bool IsStarted => !_disposed && _view.IsStarted;

    public string WireEngineVersion => _view.WireEngineVersion;

    public Result<DocumentDatabaseCollectionsSnapshot> ListCollections() => _view.ListCollections();

    public Result<DocumentCollectionDocumentsSnapshot> ListDocuments(
        string collectionName,
        int skip,
        int limit,
        string filter) =>
        _view.ListDocuments(collectionName, skip, limit, filter);

    public Result<DocumentCollectionDocumentsSnapshot> QueryDocuments(
        string collectionName,
        int skip,
        int limit,
        string filter,
        string indexFieldName,
        string indexValue) =>
        _view.QueryDocuments(collectionName, skip, limit, filter, indexFieldName, indexValue);

    public Result<string> GetDocumentJson(string collectionName, string documentId) =>
        _view.GetDocumentJson(collectionName, documentId);

    public Result UpsertDocument(string collectionName, string documentId, string jsonBody) =>
        _view.UpsertDocument(collectionName, documentId, jsonBody);

    public Result DeleteDocument(string collectionName, string documentId) =>
        _view.DeleteDocument(collectionName, documentId);

    public Result EnsureCollection(string collectionName, IReadOnlyList<string> indexFields) =>
        _view.EnsureCollection(collectionName, indexFields);

    public Result RegisterSecondaryIndex(string collectionName, string fieldName) =>
        _view.RegisterSecondaryIndex(collectionName, fieldName);

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set before the transport is disposed, so a later call returns early even if
        // this disposal throws.
        _disposed = true;
        _transport.Dispose();
    }
}
