/*
 * Runs a document session and a relational session end to end through OpenDocument and
 * OpenRelational. Where an operation should fail, the tests assert a null or zero Value.
 */
using Xunit;
using static Lorrovex.Nexus.Client.View.Grpc.NexusGrpcViewFactory;

public class NexusGrpcViewFactoryTests
{
    [Fact]
    public void DocumentSession()
    {
        // A relational scheme is expected to be refused when opening a document database.
        Assert.Null(OpenDocument("nexus+relational://h/lib").Value);
        var lib = OpenDocument("nexus+document://h/lib").Value;
        lib.EnsureCollection("books", ["author"]);
        lib.UpsertDocument("books", "b1", """{"author":"Ann","title":"Emma"}""");
        lib.UpsertDocument("books", "b2", """{"author":"Ann"}""");
        lib.UpsertDocument("books", "b3", "{}");
        Assert.Equal(["books"], lib.ListCollections().Value.CollectionNames);
        // b1 and b2 contain "Ann". Skipping one leaves b2.
        Assert.Equal(["b2"], lib.ListDocuments("books", 1, 9, "Ann").Value.Documents.Keys);
        // Both Ann documents match the author index. A limit of 1 keeps only b1.
        Assert.Equal(["b1"], lib.QueryDocuments("books", 0, 1, "", "author", "Ann").Value.Documents.Keys);
        // The title field is not registered yet, so the query is expected to fail.
        Assert.Null(lib.QueryDocuments("books", 0, 9, "", "title", "Emma").Value);
        lib.RegisterSecondaryIndex("books", "title");
        // Once title is registered, the same kind of query succeeds with no matches.
        Assert.Empty(lib.QueryDocuments("books", 0, 9, "", "title", "Dune").Value.Documents);
        lib.DeleteDocument("books", "b1");
        Assert.Null(lib.GetDocumentJson("books", "b1").Value);
        Assert.Equal("{}", lib.GetDocumentJson("books", "b3").Value);
        lib.Dispose();
        // Disposing the session is expected to report it as no longer started.
        Assert.False(lib.IsStarted);
    }

    [Fact]
    public void RelationalSession()
    {
        var shop = OpenRelational("nexus+relational://h/shop").Value;
        Assert.Equal(4, shop.InsertUtf8StringRows("sales.orders", [["o2", "tea"], ["o1", "rice"], ["o3", "green tea"], ["o4", "tea"]]).Value);
        // A name without a schema part is expected to fail, reading 0 as the Value.
        Assert.Equal(0, shop.InsertUtf8StringRows("orders", [["o5"]]).Value);
        Assert.Equal(["sales.orders"], shop.ListSchemas().Value.TableNames);
        // In key order, the tea filter matches o2, o3 and o4. Skipping one and taking one leaves
        // o3.
        Assert.Equal([["o3", "green tea"]], shop.ListRows("sales", "orders", 1, 1, "tea").Value.Rows);
        shop.DeleteRowByPrimaryKey("sales", "orders", "o3");
        Assert.Null(shop.GetRowByPrimaryKey("sales", "orders", "o3").Value);
        Assert.Equal(["o2", "tea"], shop.GetRowByPrimaryKey("sales", "orders", "o2").Value.Values);
    }
}
