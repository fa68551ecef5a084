/*
 * Checks that Revision keeps snapshots of a DbObject along with their author and operation. A new
 * snapshot is saved only when the object differs from its last one, and field-level differences
 * are derived between consecutive revisions.
 */
using System.Linq;
using Worm;
using Worm.Revisions;
using Xunit;

namespace Tests.WormModules
{
    [DbTable("ModDoc")]
    public sealed class Doc : DbObject<Doc>
    {
        [DbField(50)] public string Title { get; set; }
        [DbField] public int Qty { get; set; }
    }

    [Collection("Worm")]
    public sealed class RevisionTests
    {
        [Fact]
        public void RevisionsSavedIfChangedWithChangeLog()
        {
            ModuleDatabase.Create("worm_test_mod_revision", DbObject<Revision>.Adapter, DbObject<Doc>.Adapter);
            var doc = new Doc { Title = "WZ 1", Qty = 1 };
            Assert.True(doc.Save().Succeed);
            var other = new Doc { Title = "WZ 2", Qty = 1 };
            Assert.True(other.Save().Succeed);

            Assert.True(Revision.Save(doc, "jan").Succeed);
            // The other document's revision, saved without an author, is kept apart from doc's.
            // The count of two for doc and Last(other) later show this.
            Assert.True(Revision.Save(other).Succeed);
            // Nothing has changed since doc's last revision, so SaveIfChanged returns null instead
            // of a result.
            Assert.Null(Revision.SaveIfChanged(doc));
            doc.Qty = 5;
            Assert.True(doc.Save().Succeed);
            Assert.True(Revision.SaveIfChanged(doc, "ewa").Succeed);

            var revisions = Revision.Load(doc);
            Assert.Equal(2, revisions.Count);
            Assert.Equal(new[] { "jan", "ewa" }, revisions.Select(r => r.CreatedBy).ToArray());
            Assert.Equal(5, ((Doc)revisions[1].DbObject).Qty);
            // Two revisions give one change-log entry, and its only difference is Qty going from 1
            // to 5.
            var diff = Assert.Single(Revision.ChangeLog(revisions).Single().Differences);
            Assert.Equal("Qty", diff.Field.ClrName);
            Assert.Equal(1, diff.Prev);
            Assert.Equal(5, diff.Next);
            var text = Assert.Single(Revision.ChangeLogText(revisions));
            Assert.Contains("ewa", text);
            Assert.Contains("1 → 5", text);

            Assert.True(doc.Delete().Succeed);
            // Saved after the delete, this revision records the Deleted operation and holds no
            // object snapshot.
            Assert.True(Revision.SaveOnDelete(doc, "jan").Succeed);
            var last = Revision.Last(doc);
            Assert.Equal(OperationType.Deleted, last.Operation);
            Assert.Null(last.DbObject);
            Assert.Equal(OperationType.Added, Revision.Last(other).Operation);
        }
    }
}
