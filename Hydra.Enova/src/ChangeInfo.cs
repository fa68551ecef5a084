/*
 * Maps rows of the ChangeInfos table, each recording one change to another record: who made it (an
 * operator id or a web user name), which table and row GUID it concerns, the kind of change, when
 * it happened, and a short or long description. GetChanges links a guided object to its history by
 * matching both the adapter's table name without schema and the object's GUID.
 */
using System;
using System.Linq;
using Soneta.Business.Db;
using Worm;

namespace Hydra.Enova
{
    [DbTable("ChangeInfos", Flags = TableFlags.Versioning)]
    public sealed class ChangeInfo : DbObject<ChangeInfo>
    {
        [DbField("Operator")]
        public int OperatorId { get; set; }

        /// <summary>
        /// Resolved from OperatorId on every access, since no field keeps the result; WebUser below
        /// is resolved from WebUserName in the same way.
        /// </summary>
        public Operator Operator => DbObject<Operator>.Get(OperatorId);

        [DbField("WebUser", FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public string WebUserName { get; set; }

        public WebUser WebUser => User<WebUser>.Get(WebUserName, false);

        [DbField]
        public string SourceTable { get; set; }

        [DbField(FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public Guid? SourceGuid { get; set; }

        /// <summary>
        /// Typ akcji.
        /// </summary>
        [DbField]
        public ChangeType Type { get; set; }

        /// <summary>
        /// Czas modyfikacji.
        /// </summary>     
        [DbField]
        public DateTime Time { get; set; }

        /// <summary>
        /// Informacja o zmianach. Wykorzystywane jeśli zmiana jest tylko prosta.
        /// </summary>        
        [DbField(80, FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public string Info { get; set; }

        /// <summary>
        /// Informacje o zmianach. Obsługuje duże ilości danych.
        /// </summary>     
        [DbField(Int32.MaxValue, FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public string Data { get; set; }

        /// <summary>
        /// The table name and GUID are read into locals first, so the expression captures plain
        /// values rather than calls on obj. The query is only composed here and runs when the
        /// caller enumerates it.
        /// </summary>
        public static IQueryable<ChangeInfo> GetChanges(IGuidedEnovaObject obj)
        {
            var table = obj.GetAdapter().TableNameWithoutSchema;
            var guid = obj.Guid;
            return Query().Where(ci => ci.SourceTable == table && ci.SourceGuid == guid);
        }
    }
}
