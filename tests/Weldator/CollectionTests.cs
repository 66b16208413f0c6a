/*
 * Exercises the thread-safe Collection: parallel adds and removes with the count and contents
 * checked afterwards, removing an absent item, and CopyTo placement, including the collection
 * staying usable after CopyTo throws.
 */
using Weldator.Core.Collection.ThreadSafe;
using Xunit;

namespace Tests.Weldator;

public class CollectionTests
{
    [Fact]
    public void Add_remove_contains_and_enumerate_from_several_threads()
    {
        var collection = new Collection<int>();
        Parallel.For(0, 400, i => collection.Add(i));
        Assert.Equal(400, collection.Count);
        // Removes every even number from 0 to 398, each once, so each call must succeed and the
        // 200 odd values 1 to 399 remain.
        Parallel.For(0, 200, i => Assert.True(collection.Remove(i * 2)));
        Assert.Equal(200, collection.Count);
        Assert.Equal(Enumerable.Range(0, 200).Select(i => i * 2 + 1), collection.OrderBy(n => n));
        Assert.True(collection.Contains(399));
        Assert.False(collection.Contains(398));
        collection.Clear();
        Assert.Empty(collection);
    }

    [Fact]
    public void Remove_of_a_missing_item_changes_nothing()
    {
        var collection = new Collection<string> { "a", "b" };
        Assert.False(collection.Remove("c"));
        Assert.Equal(new[] { "a", "b" }, collection);
    }

    [Fact]
    public void CopyTo_copies_from_the_start_to_the_array_index_and_a_failed_copy_releases_the_collection()
    {
        var collection = new Collection<int> { 1, 2, 3 };
        var array = new int[6];
        collection.CopyTo(array, 2);
        Assert.Equal(new[] { 0, 0, 1, 2, 3, 0 }, array);

        Assert.ThrowsAny<ArgumentException>(() => collection.CopyTo(array, 7));
        // Clear runs on another thread. If it doesn't finish within five seconds, the failed copy
        // has left the collection held.
        Assert.True(Task.Run(collection.Clear).Wait(TimeSpan.FromSeconds(5)));
        Assert.Empty(collection);
    }
}
