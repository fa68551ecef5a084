using System;
using System.Collections.Generic;
using Soneta.Business.Db;
using Soneta.Tools;
using Worm;
#pragma warning disable 618

namespace Hydra.Enova
{
    /// <summary>
    /// Informacje o dodatkach.
    /// </summary>
    public sealed class ExtensionInfo
    {
        /// <summary>
        /// Czas ostatniej modyfikacji dodatku w formie <see cref="long"/>.
        /// </summary>
        public long Stamp { get; set; }

        /// <summary>
        /// Wewnętrzna suma kontrolna pliku dodatku.
        /// </summary>
        public int HashData { get; set; }

        /// <summary>
        /// Określa czy dodatek jest wykorzystywany w buforze {UseInCommon}.
        /// </summary>
        public bool UseInCommon { get; set; }

        /// <summary>
        /// Określa czy dodatek jest wykorzystywany w serwerze COM {UseInServer}.
        /// </summary>
        public bool UseInServer { get; set; }

        /// <summary>
        /// Identyfikator dodatku.
        /// </summary>
        public SysInfoIdentifier Ident { get; set; }

        /// <summary>
        /// Nazwa dodatku.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ładuje informacje o dodatkach z bazy.
        /// </summary>
        public static IEnumerable<ExtensionInfo> Load()
        {
            var request = DbObject<SystemInfo>.Where(si => (int)si.Key >= 700 && (int)si.Key <= 799);
            foreach (var si in request.Load())
                if (si.ValueText != "")
                {
                    var s = si.ValueText;
                    var pos = s.IndexOf('|');
                    if (pos >= 0)
                        s = s.Substring(0, pos);
                    var ei = new ExtensionInfo
                    {
                        Name = s,
                        Ident = si.Key,
                        UseInServer = !si.ValueText.Contains("|NOSRV"),
                        UseInCommon = si.ValueText.Contains("|COMMON"),
                        Stamp = StampToLong(si.Stamp),
                        HashData = 0,
                        _binary = CoreTools.StringToByteArray(si.Data),
                    };
                    var p = si.ValueText.IndexOf("|HASH:");
                    if (p >= 0)
                    {
                        var q = p + "|HASH:".Length;
                        var r = si.ValueText.IndexOf('|', q);
                        var t = r < 0 ? si.ValueText.Substring(q) : si.ValueText.Substring(q, r - q);
                        ei.HashData = int.Parse(t);
                    }
                    yield return ei;
                }
        }

        #region Support members

        byte[] _binary;

        /// <summary>
        /// Pobiera zawartość binarną dodatku.
        /// </summary>
        /// <returns>Zawartość binarną dodatku.</returns>
        /// <remarks>
        /// Zawartość binarna dodatku może nie być załadowana do pamięci.
        /// </remarks>
        public byte[] GetBinary()
        {
            return _binary;
        }

        #endregion
        private static long StampToLong(object obj)
        {
            var type = obj.GetType();
            if (type == typeof(DateTime))
            {
                return ((DateTime)obj).Ticks;
            }
            if (type == typeof(long) || type == typeof(decimal))
            {
                return Convert.ToInt64(obj);
            }
            var bytes = obj as byte[];
            var res = 0L;
            var mul = 1L;
            var cnt = bytes.Length;
            while (--cnt >= 0)
            {
                res += mul * bytes[cnt];
                mul *= 256;
            }
            return res;
        }
    }
}
