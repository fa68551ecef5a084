/*
 * Base for template rows owned by a user, role or parent. The content is stored as a UTF-8 string
 * column and exposed both as bytes and as text. LoadAll keeps a static cache for each derived
 * type, and that cache is reset after any save or delete. Saving is rejected when no content has
 * been set.
 */
using System;
using System.Linq;
using System.Text;
using Worm.Authentication;

namespace Worm.Ui.Core
{
    [InvisibleInBusinessObjectList]
    public abstract class UserTemplateBase<T> : TemplateBase<T> where T : UserTemplateBase<T>, new()
    {
        /// <summary>
        /// The field is stored under the column "Content". The Content property converts to and
        /// from bytes.
        /// </summary>
        [DbField("Content", int.MaxValue)]
        private string _content;

        /// <summary>
        /// Being static in a generic class, each derived T has its own cache.
        /// </summary>
        private static T[] _cache;

        /// <summary>
        /// GetUser reads this through UserTemplateBase&lt;UserView&gt;, so only the value set on
        /// that closed type is used.
        /// </summary>
        public static Type UserType { get; set; }

        [DbField(100, FieldFlags.Nullable)]
        public string ViewName { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? UserId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? RoleId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public int? ParentId { get; set; }

        public byte[] Content
        {
            // Each call encodes the string again and returns a new array.
            get => _content == null ? null : Encoding.UTF8.GetBytes(_content);
            set
            {
                // The value must be non-null. A leading UTF-8 byte-order mark is stripped before
                // decoding, so it does not end up as a character at the start of the text.
                _content = Encoding.UTF8.GetString(TrimBom(value));
                ContentChanged();
            }
        }

        public string ContentText
        {
            get => _content;
            set
            {
                _content = value;
                ContentChanged();
            }
        }

        private IUser _user;

        public Role Role => DbObject<Role>.Get(RoleId);

        public IUser User => _user ?? (_user = GetUser());

        /// <summary>
        /// This is called after either content setter changes the text.
        /// </summary>
        protected virtual void ContentChanged()
        {

        }

        public static void ClearCache()
        {
            _cache = null;
        }

        protected static System.Collections.Generic.IEnumerable<T> LoadAll(TemplateType type)
        {
            // The type argument only matters on the first call. Later calls return the cached
            // array, ordered by Priority, whatever type they pass.
            return _cache
	            ?? (_cache = LoadAll(uv => (int) uv.Type == (int) type, uv => uv.Priority));
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // Content is null only while the text field is null, so an empty string still passes
            // this check.
            if (Content == null)
                result.AddError("Content", "Błędny szablon '" + Name + "'");
        }

        protected override void OnAfterSave(Result result)
        {
            _cache = null;
        }

        protected override void OnAfterDelete(Result result)
        {
            _cache = null;
        }

        private static byte[] TrimBom(byte[] content)
        {
            // Arrays shorter than three bytes are returned unchanged.
            if (content.Length < 3)
                return content;
            return content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF ? content.Skip(3).ToArray() : content;
        }

        private IUser GetUser()
		{
			if (UserId.HasValue)
			{
				// The user object is created through the adapter for the configured type, then
				// loaded by id. If that object is not an IUser, the result is null. A null result
				// is not cached by User, so the lookup runs again on the next access.
				var user = Factory.GetTableAdapter(UserTemplateBase<UserView>.UserType).CreateObject() as IUser;
                (user as IDbObject)?.Load(UserId.Value);
				return user;
			}
			return null;
		}
	}
}
