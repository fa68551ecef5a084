/*
 * Maps the Urzadzenia table as a named object with an optional linked Article. Save writes back
 * only the IsActive flag, through an enova session and the Zadania module rather than through this
 * mapping. Any exception is reported in the returned Result instead of being thrown.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Zadania;
using Worm;

namespace Hydra.Enova
{
    [DbTable("Urzadzenia", Flags = TableFlags.Versioning)]
    public sealed class Device : NamedEnovaObject<Device>
    {
        [DbField("Identyfikator", 80)]
        public override string Shortcut { get; set; }

        [DbField("Opis")]
        public string Description { get; set; }

        [DbField("Towar", FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public int? ArticleId { get; set; }

        [DbField("Aktywne")]
        public bool IsActive { get; set; }


        private Article _article;
        public Article Article => _article ?? (_article = DbObject<Article>.Get(ArticleId));

        public override Result Save()
        {
            var rv = new Result();

            try
            {
                // The transaction is committed before session.Save. A device whose Id is not found
                // is skipped silently, and the save still runs.
                using (var session = EnovaLoader.CreateSession())
                {
                    using (var tr = session.Logout(true))
                    {
                        var dev = ZadaniaModule.GetInstance(session).Urzadzenia[Id];
                        if (dev != null) dev.Aktywne = IsActive;

                        tr.Commit();
                    }

                    session.Save();
                }
            }
            catch (Exception ex)
            {
                // Errors from session creation, lookup and saving all land here, so callers must
                // check the Result.
                rv.AddError(ex);
            }

            return rv;
        }
    }
}
