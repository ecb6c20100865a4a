// Stand-in for the Nexus engines behind the wire clients: in-memory data shared per URI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Robotico.Result;

namespace Lorrovex.Nexus.Wire.Clients;

public sealed class WireTlsMaterial;

public sealed record DocumentCollection(HashSet<string> IndexFields, SortedDictionary<string, string> Documents);

public sealed class RelationalTable : SortedDictionary<string, IReadOnlyList<string>>;

public sealed class NexusDocumentEngineWireClient : EngineWireClient<NexusDocumentEngineWireClient, DocumentCollection>;

public sealed class NexusRelationalEngineWireClient : EngineWireClient<NexusRelationalEngineWireClient, RelationalTable>;

public abstract class EngineWireClient<TClient, TItem> : IDisposable
    where TClient : EngineWireClient<TClient, TItem>, new()
{
    private static readonly ConcurrentDictionary<string, SortedDictionary<string, TItem>> Stores = new();

    public SortedDictionary<string, TItem> Store { get; private init; } = [];

    public bool IsConnected { get; private set; } = true;

    public string EngineVersion => "in-memory stand-in";

    public static Result<TClient> Connect(string connectionUri, WireTlsMaterial? material) =>
        Result.Success(new TClient { Store = Stores.GetOrAdd(connectionUri, _ => []) });

    public void Dispose() => IsConnected = false;
}
