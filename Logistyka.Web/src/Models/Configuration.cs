/*
 * Base for stored configuration records identified by a name, holding a start view and a flag set
 * of allowed modules; Create builds the concrete type through its parameterless constructor.
 */
using System.ComponentModel.DataAnnotations;
using Worm;

namespace Logistyka.Web.Models
{
    public abstract class Configuration<T> : DbObject<T> where T : Configuration<T>, new()
    {
        protected Configuration()
        {
        }

        protected Configuration(string name)
        {
            Name = name;
        }

        [DbField(FieldFlags.AllowNull)]
        public string Name { get; set; }

        [Display(Name = "Widok startowy")]
        [DbField(FieldFlags.Empty)]
        public string StartView { get; set; }

        [DbField()]
        public Modules AllowedModules { get; set; }

        /// <summary>
        /// True only when every flag in module is set, so asking for two combined modules fails if
        /// just one of them is allowed.
        /// </summary>
        public virtual bool IsAllowedModule(Modules module)
        {
            return (AllowedModules & module) == module;
        }

        public static T Create(string name)
        {
            T configuration = new T();
            configuration.Name = name;
            return configuration;
        }
    }
}
