/*
 * Builds document or relational view sessions from a connection URI in three steps. First the URI
 * is bound for the requested engine kind, then a wire client is connected, and then the view
 * backend is opened over that client. Each step returns a failed Result instead of throwing, and
 * the first error stops the sequence. Once the transport exists, it is either disposed on a later
 * failure or handed to the returned session, which then owns it.
 */
using Lorrovex.Nexus.Abstractions;
using Lorrovex.Nexus.Wire.Clients;
using Robotico.Result;
using Robotico.Result.Errors;

namespace Lorrovex.Nexus.Client.View.Grpc;

/// <summary>
/// Opens document and relational views from a Lorrovex connection URI.
/// </summary>
public static class NexusGrpcViewFactory
{
    public static Result<NexusDocumentViewSession> OpenDocument(
        string connectionUri,
        WireTlsMaterial? material = null)
    {
        // Binding checks the URI for a document view before any connection is attempted; the
        // parsed value is discarded and the raw string goes to the later steps.
        Result<NexusConnectionUri.Parsed> bindResult = NexusViewBackendFactory.BindDocument(connectionUri);
        if (!bindResult.IsSuccess(out _, out IError? bindError))
        {
            // The null-forgiving operator relies on IsSuccess setting the error whenever it
            // returns false.
            return NexusResult.Fail<NexusDocumentViewSession>(bindError!);
        }

        // If this fails no transport exists yet, so there is nothing to dispose.
        Result<NexusDocumentEngineWireClient> connectResult = NexusDocumentEngineWireClient.Connect(connectionUri, material);
        if (!connectResult.IsSuccess(out NexusDocumentEngineWireClient? transport, out IError? connectError))
        {
            return NexusResult.Fail<NexusDocumentViewSession>(connectError!);
        }

        Result<NexusDocumentViewBackend> viewResult = NexusViewBackendFactory.OpenDocument(
            connectionUri,
            transport!);
        if (!viewResult.IsSuccess(out NexusDocumentViewBackend? view, out IError? viewError))
        {
            // The transport was opened here and no session has taken it over, so it is released
            // before the error is returned.
            transport!.Dispose();
            return NexusResult.Fail<NexusDocumentViewSession>(viewError!);
        }

        // From here the session owns the transport and releases it in its Dispose.
        return Result.Success(new NexusDocumentViewSession(transport!, view!));
    }

    public static Result<NexusRelationalViewSession> OpenRelational(
        string connectionUri,
        WireTlsMaterial? material = null)
    {
        // Same sequence as OpenDocument, using the relational bind, client and backend types.
        Result<NexusConnectionUri.Parsed> bindResult = NexusViewBackendFactory.BindRelational(connectionUri);
        if (!bindResult.IsSuccess(out _, out IError? bindError))
        {
            return NexusResult.Fail<NexusRelationalViewSession>(bindError!);
        }

        Result<NexusRelationalEngineWireClient> connectResult = NexusRelationalEngineWireClient.Connect(connectionUri, material);
        if (!connectResult.IsSuccess(out NexusRelationalEngineWireClient? transport, out IError? connectError))
        {
            return NexusResult.Fail<NexusRelationalViewSession>(connectError!);
        }

        Result<NexusRelationalViewBackend> viewResult = NexusViewBackendFactory.OpenRelational(
            connectionUri,
            transport!);
        if (!viewResult.IsSuccess(out NexusRelationalViewBackend? view, out IError? viewError))
        {
            transport!.Dispose();
            return NexusResult.Fail<NexusRelationalViewSession>(viewError!);
        }

        return Result.Success(new NexusRelationalViewSession(transport!, view!));
    }
}
