/*
 * Checks that attachments are kept apart by both the owner's type and its id. A Doc and a Note
 * that share an id each get back only their own files from Attachment.Load, and each attachment
 * also carries its owner object.
 */
using System.Linq;
using Worm;
using Worm.Attachments;
using Xunit;

namespace Tests.WormModules
{
    [Collection("Worm")]
    public sealed class AttachmentTests
    {
        [Fact]
        public void LoadGivesOnlyThatObjectsAttachments()
        {
            // The attachment module's own adapters and the two owner types get tables in a fresh
            // database. The first Doc and the first Note saved there can then share an id, which
            // the assertion below relies on.
            ModuleDatabase.Create("worm_test_mod_attach", new AttachmentModule().RegisteredAdapters
                .Concat(new TableAdapter[] { DbObject<Doc>.Adapter, DbObject<Note>.Adapter }).ToArray());
            var doc = new Doc { Title = "WZ 1" };
            Assert.True(doc.Save().Succeed);
            var otherDoc = new Doc { Title = "WZ 2" };
            Assert.True(otherDoc.Save().Succeed);
            var note = new Note { Text = "n" };
            Assert.True(note.Save().Succeed);
            Assert.Equal(doc.Id, note.Id);   // same id, other type

            Assert.True(new Attachment(doc, "skan.pdf").Save().Succeed);
            Assert.True(new Attachment(doc, "zdjecie.jpg").Save().Succeed);
            Assert.True(new Attachment(otherDoc, "inny.pdf").Save().Succeed);
            Assert.True(new Attachment(note, "notatka.txt").Save().Succeed);

            var attachments = Attachment.Load(doc);
            Assert.Equal(new[] { "skan.pdf", "zdjecie.jpg" }, attachments.Select(a => a.Name).OrderBy(n => n).ToArray());
            // Each loaded attachment carries its owner object, here cast back to Doc and compared
            // by title.
            Assert.All(attachments, a => Assert.Equal(doc.Title, ((Doc)a.DbObject).Title));
            Assert.Equal("notatka.txt", Attachment.Load(note).Single().Name);
        }
    }
}
