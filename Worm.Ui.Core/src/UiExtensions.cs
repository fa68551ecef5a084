using System;

namespace Worm.Ui.Core
{
    public static class UiExtensions
    {
        /// <summary>
        /// Typ jest T albo po nim dziedziczy / go implementuje
        /// </summary>
        public static bool IsTypeOrDerivedFromType<T>(this Type type)
        {
            return type != null && typeof(T).IsAssignableFrom(type);
        }
    }
}
