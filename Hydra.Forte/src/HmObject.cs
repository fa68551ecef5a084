/*
 * Common base for records keyed by a shortcut code, adding lookup by that code, lazily created
 * feature and attachment sets, and the shortcut as the string form.
 */
using System.Linq.Expressions;
using Worm;
using Worm.Features;
using Worm.Attachments;

namespace Hydra.Forte
{
	public abstract class HmObject<T> : DbObject<T>, IFeaturable, IAttachable
		where T : HmObject<T>, new()
	{
		#region Fields
		[DbField("kod")]
		public string Shortcut { get; set; }

		private FeatureSet _features;
		private DbSet<Attachment> _attachments;
		#endregion


		#region Static access members

		public static T Get(string shortcut)
		{
			return Get(a => a.Shortcut == shortcut);
		}

		// Creates an object with a given shortcut if it does not exist
		public static T GetOrCreate(string shortcut)
		{
			// Returns the existing match, or else a new object with only the shortcut set; this
			// method does not save it.
			var obj = Get(a => a.Shortcut == shortcut);

			if (obj != null)
			{
				return obj;
			}

			// Create a new object and give it the requested shortcut
			obj = new T();
			obj.Shortcut = shortcut;

			return obj;
		}
		#endregion

		#region Properties
		public FeatureSet Features
		{
			get
			{
				if (_features == null)
				{
					_features = new FeatureSet(this);
				}

				// The context is reset on every read, not only when the set is created, so the set
				// always refers to this instance.
				_features.SetContext(this);

				return _features;
			}
		}

		public DbSet<Attachment> Attachments
		{
			get { return _attachments ?? (_attachments = Attachment.Load(this)); }
		}
		#endregion

		#region Methods
		public override void Clear()
		{
			base.Clear();
			_features = null;
		}

		public override string ToString()
		{
			return Shortcut;
		}
		#endregion
	}
}
