/*
 * Holds the running application's version and the version stored in the database, and classifies
 * them as newer, older, equal or unknown. All three comparison flags are false when either side is
 * null.
 */
using System;

namespace Worm.Ui.Core.Product
{
    public sealed class CheckVersionResult
    {
        public readonly Version AppVersion;
        public readonly Version DbVersion;

        public CheckVersionResult(Version appVersion, Version dbVersion)
        {
            AppVersion = appVersion;
            DbVersion = dbVersion;
        }

        public bool IsAppNewerThanDb
        {
            get
            {
                return !IsAppOrDbUnknown  && Compare(AppVersion, DbVersion) == 1;
            }
        }

        public bool IsAppOlderThanDb
        {
            get
            {
                return !IsAppOrDbUnknown && Compare(AppVersion, DbVersion) == -1; 
            }
        }

        public bool AreVersionsEquals
        {
            get
            {
                return !IsAppOrDbUnknown && Compare(AppVersion, DbVersion) == 0; 
            } 
        }

        public bool IsAppOrDbUnknown
        {
            get
            {
                return DbVersion == null || AppVersion == null;
            } 
        }

        private static int Compare(Version a, Version b)
        {
            if (b == null) 
                return a == null ? 0 : 1;
            if (a.Major != b.Major)
                return a.Major > b.Major ? 1 :-1;
            if (a.Minor != b.Minor)
                return a.Minor > b.Minor ? 1 : -1;
            if (a.Build != b.Build)
                return a.Build > b.Build ? 1 : -1;
            return 0;
        }
    }
}
