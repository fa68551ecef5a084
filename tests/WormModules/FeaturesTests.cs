/*
 * Tests per-object features. FeatureDef rows declare a named, typed value for a DbObject type, and
 * an object's FeatureSet reads and writes those values and saves them separately from the object.
 * A script feature computes its value from compiled code rather than from stored values. A
 * Dictionary of values drops duplicates when saved and read back.
 */
using System.Linq;
using Worm;
using Worm.Features;
using Worm.Scripting;
using Xunit;

namespace Tests.WormModules
{
    [DbTable("ModItem")]
    public sealed class Item : DbObject<Item>, IFeaturable
    {
        private FeatureSet _features;

        [DbField(50)] public string Name { get; set; }

        /// <summary>
        /// Built on first access and then reused, so values set through the indexer stay pending on
        /// this instance until Features.Save.
        /// </summary>
        public FeatureSet Features => _features ?? (_features = new FeatureSet(this));
    }

    [Collection("Worm")]
    public sealed class FeaturesTests
    {
        [Fact]
        public void FeatureValuesScriptFeatureAndDictionary()
        {
            // Compilate's table is created as well, because the Score feature is defined by a
            // script.
            ModuleDatabase.Create("worm_test_mod_features", new FeaturesModule().RegisteredAdapters
                .Concat(new TableAdapter[] { DbObject<Item>.Adapter, DbObject<Compilate>.Adapter }).ToArray());

            Assert.True(FeatureDef.Create<Item, string>("Color").Save().Succeed);
            Assert.True(FeatureDef.Create<Item, int>("Weight").Save().Succeed);
            // Script with HasGet makes Score computed by the script's static GetValue, which
            // receives the item. An item with id 1 yields 10.
            var score = FeatureDef.Create(FeatureDefKind.Script | FeatureDefKind.HasGet, typeof(Item), typeof(int), "Score");
            score.Script = "public static class ScoreScript { public static object GetValue(Worm.Features.IFeaturable item) { return item.Id * 10; } }";
            Assert.True(score.Save().Succeed);
            // The shortcut here equals the name given at creation.
            Assert.Equal("Color", FeatureDef.Get(typeof(Item), "Color").Shortcut);
            Assert.True(FeatureDef.Create<Item, string>("Color").Save().Fail);   // shortcut taken

            var item = new Item { Name = "Rama" };
            Assert.True(item.Save().Succeed);
            item.Features["Color"].Value = "czerwony";
            item.Features["Weight"].Value = 12;
            var saved = item.Features.Save();
            Assert.True(saved.Succeed, saved.ToString());
            var other = new Item { Name = "Drzwi" };
            Assert.True(other.Save().Succeed);

            var again = DbObject<Item>.Get(item.Id);
            Assert.Equal("czerwony", again.Features["Color"].Value);
            Assert.Equal(12, again.Features["Weight"].Value);
            // An item with no saved feature values reads null rather than failing.
            Assert.Null(DbObject<Item>.Get(other.Id).Features["Color"].Value);
            Assert.Equal(item.Id * 10, again.Features["Score"].Value);
            // Definitions counts all three feature definitions for Item, the script one included.
            Assert.Equal(3, again.Features.Definitions.Count);

            var colors = Dictionary.GetOrCreate("Kolory");
            colors.ValueType = typeof(string);
            // The repeated 'czerwony' is dropped, so two items remain after save and reload.
            colors.AddItems(new[] { "czerwony", "zielony", "czerwony" });
            Assert.True(colors.Save().Succeed);
            var reread = Dictionary.Get("Kolory");
            Assert.Equal(new object[] { "czerwony", "zielony" }, reread.Items.Select(i => i.Value).OrderBy(v => v).ToArray());
        }
    }
}
