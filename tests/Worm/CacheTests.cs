/*
 * Checks how three cache modes behave on one table. Color, Shade and PlainColor all map
 * CacheColor, so a row written through one type is visible to the others. The test writes rows
 * through Color and then changes them in several ways: raw SQL, saves, deletes and a simulated
 * change notice. After each change it asserts what GetCached, Get and Reload return for each mode.
 * The blocks run in order and each starts from the cache state the previous one left, so moving or
 * dropping an assertion can change what later ones see.
 */
using Worm;
using Xunit;

namespace Tests.Worm
{
    /// <summary>
    /// Total mode: the assertions expect this cache to take in saved values. Raw SQL writes stay
    /// hidden until ClearCaches, a bypassing reload or a change notice.
    /// </summary>
    [DbTable("CacheColor"), DbCache(CacheMode.Total)]
    public sealed class Color : DbObject<Color>
    {
        [DbField(30)] public string Name { get; set; }
        [DbField] public int Rank { get; set; }
    }

    /// <summary>
    /// Same columns as Color but UntilModified, so the test expects a save through Shade to empty
    /// this cache and the next read to fill it from the table.
    /// </summary>
    [DbTable("CacheColor"), DbCache(CacheMode.UntilModified)]
    public sealed class Shade : DbObject<Shade>
    {
        [DbField(30)] public string Name { get; set; }
        [DbField] public int Rank { get; set; }
    }

    /// <summary>
    /// No DbCache attribute, so GetCached on this type gives null and Get reads the table.
    /// </summary>
    [DbTable("CacheColor")]
    public sealed class PlainColor : DbObject<PlainColor>
    {
        [DbField(30)] public string Name { get; set; }
        [DbField] public int Rank { get; set; }
    }

    [Collection("Worm")]
    public sealed class CacheTests
    {
        [Fact]
        public void CachedObjectsFollowTheirCacheMode()
        {
            var provider = WormFixture.CreateDatabase("worm_test_cache");
            Assert.True(DbObject<Color>.Adapter.CreateTable().Succeed);
            var red = new Color { Name = "red", Rank = 1 };
            var green = new Color { Name = "green", Rank = 2 };
            Assert.True(red.Save().Succeed && green.Save().Succeed);

            // Both rows must be saved first so that the cached red carries the same Id.
            var cached = DbObject<Color>.GetCached(c => c.Name == "red");
            Assert.Equal(red.Id, cached.Id);
            cached.Rank = 99;   // a copy: the cache keeps its own
            Assert.Equal(1, DbObject<Color>.GetCached(c => c.Name == "red").Rank);
            // Shade keeps a separate cache from Color even though both map the same table.
            Assert.Equal(1, DbObject<Shade>.GetCached(red.Id).Rank);
            Assert.Null(DbObject<PlainColor>.GetCached(c => c.Name == "red"));

            // a change behind the cache's back is seen after ClearCaches, or when loaded around the cache
            provider.ExecuteNonQuery("UPDATE `CacheColor` SET `Rank` = 5 WHERE `Name` = 'red'");
            // After the SQL update to 5, Color's GetCached and even Get still return 1, because
            // Get on a cached type is served from the cache; PlainColor reads 5 from the row.
            Assert.Equal(1, DbObject<Color>.GetCached(c => c.Name == "red").Rank);
            Assert.Equal(1, DbObject<Color>.Get(red.Id).Rank);
            Assert.Equal(5, DbObject<PlainColor>.Get(red.Id).Rank);
            // Dropping the Total cache makes the next GetCached reload and see 5.
            Factory.ClearCaches();
            Assert.Equal(5, DbObject<Color>.GetCached(c => c.Name == "red").Rank);
            provider.ExecuteNonQuery("UPDATE `CacheColor` SET `Rank` = 4 WHERE `Name` = 'red'");
            // Plain Reload takes the cached 5, while bypassCache reads the 4 just written by SQL.
            Assert.True(red.Reload().Succeed);
            Assert.Equal(5, red.Rank);
            Assert.True(red.Reload(bypassCache: true).Succeed);
            Assert.Equal(4, red.Rank);

            // a saved change goes into the Total cache; it empties the UntilModified one
            Assert.Equal(2, DbObject<Shade>.GetCached(s => s.Name == "green").Rank);
            // The SQL value 8 is overwritten by the save of 7, and the Total cache takes 7 from
            // the saved object.
            provider.ExecuteNonQuery("UPDATE `CacheColor` SET `Rank` = 8 WHERE `Name` = 'green'");
            green.Rank = 7;
            Assert.True(green.Save().Succeed);
            Assert.Equal(7, DbObject<Color>.GetCached(c => c.Name == "green").Rank);
            // Still the cached 2, because the green save went through Color and left Shade's cache
            // alone.
            Assert.Equal(2, DbObject<Shade>.GetCached(s => s.Name == "green").Rank);
            var shade = DbObject<Shade>.Get(red.Id);
            shade.Rank = 6;
            // A save through Shade, even of another row, empties Shade's cache, so green is read
            // again from the table as 7.
            Assert.True(shade.Save().Succeed);
            Assert.Equal(7, DbObject<Shade>.GetCached(s => s.Name == "green").Rank);

            Assert.True(green.Delete().Succeed);
            // The delete also removes green from the Total cache, leaving only red for LoadCached.
            Assert.Null(DbObject<Color>.GetCached(c => c.Name == "green"));
            Assert.Single(DbObject<Color>.All().LoadCached());

            // a change announced by another workstation makes the cache read the table again
            provider.ExecuteNonQuery("UPDATE `CacheColor` SET `Rank` = 3 WHERE `Name` = 'red'");
            ObjectChangedEventArgs remote = null;
            DbObject<Color>.Adapter.ObjectChanged += (s, e) => remote = e;
            // The fresh Guid is passed as the change's origin. The assertions expect the notice to
            // count as remote, and expect the event object and the cache both to carry the table's
            // 3.
            DbObject<Color>.Adapter.OnObjectChanged(OperationType.Update, red.Id, System.Guid.NewGuid());
            Assert.True(remote.IsRemote);
            Assert.Equal(red.Id, remote.DbObjectId);
            Assert.Equal(3, ((Color)remote.DbObject).Rank);
            Assert.Equal(3, DbObject<Color>.GetCached(c => c.Name == "red").Rank);
        }
    }
}
