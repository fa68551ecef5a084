using System;
using System.Collections.Generic;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Przypisanie atrybutu klasyfikacji dla obiektu programu HM.
    /// </summary>
    [DbTable("SSCommon.STClasifications", null)]
    public sealed class HmClasification : DbObject<HmClasification>
    {
        /// <summary>
        /// Typ klasyfikacji dla relacji towarów.
        /// </summary>
        public const string ArticleTypeTable = "Elements";

        /// <summary>
        /// Typ klasyfikacji dla relacji kontrahentów.
        /// </summary>
        public const string ContractorTypeTable = "Contractors";

        /// <summary>
        /// Pobiera lub ustawia identyfikator definicji klasyfikacji.
        /// </summary>
        [DbField("ClasificationsDefId")]
        public int DefId { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę przypisanego typu.
        /// </summary>
        [DbField]
        public string TypeName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę tabeli przypisanej do klasyfikacji.
        /// </summary>
        [DbField]
        public string TypeTable { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę tabeli klasyfikacji.
        /// </summary>
        [DbField]
        public string TableName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę programu, który klasyfikację utworzył.
        /// </summary>
        [DbField]
        public string Owner { get; set; }

        /// <summary>
        /// Pobiera lub ustawia nazwę kolumny w tablicie wartości klasyfikacji.
        /// </summary>
        [DbField("FKColumnName")]
        public string FkColumnName { get; set; }

        /// <summary>
        /// Pobiera lub ustawia wartość określającą czy w klasyfikacji występuje liczba globalna.
        /// </summary>
        [DbField("UseIntFK")]
        public bool UseIntFK { get; set; }

        private HmClasificationDef _clasificationDef;

        /// <summary>
        /// Pobiera definicję klasyfikacji.
        /// </summary>
        public HmClasificationDef ClasificationDef => _clasificationDef ?? (_clasificationDef = HmClasificationDef.Get(DefId));

        /// <summary>
        /// Pobiera identyfikator definicji dla określonego typu.
        /// </summary>
        /// <param name="typeName">Nazwa typu dla którego pobiera definicje klasyfikacji.</param>
        public static int GetDefinitionId(string typeName)
        {
            return _cache.Get(typeName);
        }

        /// <summary>
        /// Pobiera identyfikator definicji dla określonego typu.
        /// </summary>
        /// <param name="objectType">Typ dla którego pobiera definicje klasyfikacji.</param>
        public static int GetDefinitionId(Type objectType)
        {
            return GetDefinitionId(_typeNames[objectType]);
        }

        /// <summary>
        /// Dodaje nazwę typu do pamięci podręcznej.
        /// </summary>
        /// <param name="type">Typ klasy.</param>
        /// <param name="typeName">Nazwa typu w klasyfikacji Forte.</param>
        public static void AddTypeName(Type type, string typeName)
        {
            _typeNames[type] = typeName;
        }

        private static readonly Dictionary<Type, string> _typeNames = new Dictionary<Type, string>
        {
            {typeof (Contractor), "kontrahenci"},
            {typeof (Article), "towary"},
            {typeof (PurchaseDocument), "dokumenty zakupu"},
            {typeof (PurchaseOrderDocument), "zamówienia własne"},
            {typeof (SalesDocument), "dokumenty sprzedaży"},
            {typeof (SalesOrderDocument), "zamówienia obce"},
            {typeof (StoreDocument), "dokumenty magazynowe"},
            {typeof (PurchaseDocumentLine), "pozycje dokumentów zakupu"},
            {typeof (PurchaseOrderDocumentLine), "pozycje zamówień własnych"},
            {typeof (SalesDocumentLine), "pozycje dokumentów sprzedaży"},
            {typeof (SalesOrderDocumentLine), "pozycje zamówień obcych"},
            {typeof (StoreDocumentLine), "pozycje dokumentów magazynowych"},
            {typeof (Lot), "dostawy magazynowe"},
        };

        private static readonly ICacheLoad<string, int> _cache = new Cache<string, int>().LoadItem(
            typeName => Get(cl => cl.Owner == "HMF" && cl.TypeName == typeName).DefId);
    }
}
