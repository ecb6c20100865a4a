/*
 * Checks that a connection URI names the intended engine, then wraps an already created wire
 * client in the matching view backend. The Bind methods only parse. The Open methods never connect
 * the transport themselves.
 */
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Client.View;

/// <summary>
/// Binds connection URIs and opens view backends.
/// </summary>
public static class NexusViewBackendFactory
{
    public static Result<NexusConnectionUri.Parsed> BindDocument(string connectionUri) =>
        NexusConnectionUri.Parse(connectionUri, "document");

    public static Result<NexusConnectionUri.Parsed> BindRelational(string connectionUri) =>
        NexusConnectionUri.Parse(connectionUri, "relational");

    /// <summary>
    /// The parse error is passed on unchanged, so its message names the expected engine and the
    /// rejected URI.
    /// </summary>
    public static Result<NexusDocumentViewBackend> OpenDocument(string connectionUri, NexusDocumentEngineWireClient transport) =>
        BindDocument(connectionUri).IsSuccess(out NexusConnectionUri.Parsed? connection, out IError? error)
            ? Result.Success(new NexusDocumentViewBackend(connection!, transport))
            : NexusResult.Fail<NexusDocumentViewBackend>(error!);

    public static Result<NexusRelationalViewBackend> OpenRelational(string connectionUri, NexusRelationalEngineWireClient transport) =>
        BindRelational(connectionUri).IsSuccess(out NexusConnectionUri.Parsed? connection, out IError? error)
            ? Result.Success(new NexusRelationalViewBackend(connection!, transport))
            : NexusResult.Fail<NexusRelationalViewBackend>(error!);
}
