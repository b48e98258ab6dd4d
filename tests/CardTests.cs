/*
 * Tests Card.Copy and Card.GetList on SQLite files built from Cards.sql. xUnit makes a new
 * instance for each test and disposes it afterwards, so every test gets its own temporary folder,
 * deleted with all its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using PRL0HA216V1;
using Xunit;

public class CardTests : IDisposable
{
    private readonly string Folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    private string NewDatabase(string Name) => NewDatabase(Folder, Name);

    // An empty card database made from src/Cards.sql, as the README says.
    internal static string NewDatabase(string Folder, string Name)
    {
        // The static overload is internal so that SDKTests can build a card file in its own
        // folder.
        string FileName = Path.Combine(Folder, Name);

        using (var Connection = new SqliteConnection("Data Source=" + FileName))
        {
            Connection.Open();
            using var Command = Connection.CreateCommand();
            // The whole Cards.sql script runs in one ExecuteNonQuery. SQLite's default mode
            // creates the file if it does not exist.
            Command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Cards.sql"));
            Command.ExecuteNonQuery();
        }

        return FileName;
    }

    [Fact]
    public void CopyOfAListIsReadBackByGetList()
    {
        string Database = NewDatabase("cards.db");

        Assert.True(Card.Copy(Database, new List<string> { "0012345678", "0087654321" }));

        Assert.Equal(new[] { "0012345678", "0087654321" }, Card.GetList(Database));
    }

    [Fact]
    public void CopyOfASourceMakesAMissingDatabaseAndMergesIntoAnExistingOne()
    {
        string Source = NewDatabase("source.db");
        Card.Copy(Source, new List<string> { "0000000001", "0000000002" });

        string Missing = Path.Combine(Folder, "missing.db");
        // A missing destination is created and filled from the source.
        Assert.True(Card.Copy(Missing, Source));
        Assert.Equal(new[] { "0000000001", "0000000002" }, Card.GetList(Missing));

        string Existing = NewDatabase("existing.db");
        Card.Copy(Existing, new List<string> { "0000000002" });
        // The existing file keeps its card and gains the source's, and 0000000002, which is in
        // both, appears once.
        Assert.True(Card.Copy(Existing, Source));
        List<string> Merged = Card.GetList(Existing);
        // Only membership is asserted, so the list is sorted before the comparison.
        Merged.Sort();
        Assert.Equal(new[] { "0000000001", "0000000002" }, Merged);
    }

    [Fact]
    public void GetListGivesNullForAnEmptyOrMissingDatabase()
    {
        // An empty database gives null rather than an empty list. GetList on a missing path
        // neither creates the file nor throws.
        Assert.Null(Card.GetList(NewDatabase("empty.db")));
        Assert.Null(Card.GetList(Path.Combine(Folder, "missing.db")));
        Assert.False(File.Exists(Path.Combine(Folder, "missing.db")));
    }
}
