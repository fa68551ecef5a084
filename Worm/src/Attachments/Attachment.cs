/*
 * A file attached to any object: the record points at its owner through the stored type name and
 * object id (ReferenceObject), and holds the file name; the files lie in the folder StoragePath.
 */
namespace Worm.Attachments
{
    public sealed class Attachment : ReferenceObject<Attachment>
    {
        /// <summary>
        /// Katalog załączników (ustawienie System.AttachmentStoragePath)
        /// </summary>
        public static string StoragePath;

        private IDbObject _dbObject;

        public Attachment()
        {
        }

        public Attachment(IDbObject owner, string name)
        {
            DbObject = owner;
            Name = name;
        }

        [DbField("Name", 260)]
        public string Name { get; set; }

        public override IDbObject DbObject
        {
            get => _dbObject ?? (_dbObject = Worm.DbObject.GetOrCreate(Type, ObjectId));
            protected set
            {
                _dbObject = value;
                Type = value.GetType();
                ObjectId = value.Id;
            }
        }

        public static DbSet<Attachment> Load(IDbObject owner)
        {
            string typeName = TypeResolver.ResolveName(owner.GetType());
            int objectId = owner.Id;
            return Where(a => a.TypeName == typeName && a.ObjectId == objectId).Load();
        }
    }

    public interface IAttachable
    {
        DbSet<Attachment> Attachments { get; }
    }
}
