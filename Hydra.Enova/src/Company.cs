using System;
using System.Linq;
using Hydra.Core;
using Worm;
using Worm.Provider;

namespace Hydra.Enova
{
    /// <summary>
    /// Reprezentuje firmę-licencjobiorcę.
    /// </summary>
    [DbTable("Licencje", TableFlags.Normal | TableFlags.Split)]
    public sealed class Company : EnovaObject<Company>, ICompany, IAddress, IFormattable
    {
        private static Company _company;

        static Company()
        {
            DbObject<Company>.Provider = CreateProvider();
            Factory.GetTableAdapter<Company>().ProviderChanging += OnProviderChanging;

            if (DbObject<Company>.Provider.GetType().Name == "MySqlProvider")
            {
                MySqlExtensions.CreateConvertFunction(DbObject<Company>.Provider);
                var idField = DbObject<Company>.Adapter.Fields.FirstOrDefault(f => f.DbName == "Id");
                if (idField != null)
                    idField.SelectText = "BigToInt(1)";
            }
        }

        /// <summary>
        /// Identyfikator.
        /// </summary>
        [DbField(FieldFlags.PrimaryKey, null, null, "1")]
        public override int Id { get; set; }
        /// <summary>
        /// Numer seryjny.
        /// </summary>
        [DbField("NumerSeryjny")]
        public string Shortcut { get; set; }
        /// <summary>
        /// Numer identyfikacji podatkowej.
        /// </summary>
        [DbField("NIP")]
        public string VatRegNo { get; set; }
        /// <summary>
        /// Nazwa firmy.
        /// </summary>
        [DbField("Nazwa")]
        public string Name { get; set; }
        /// <summary>
        /// Miejsacowość.
        /// </summary>
        [DbField("Miejscowosc")]
        public string Place { get; set; }
        /// <summary>
        /// Ulica.
        /// </summary>
        [DbField("Ulica")]
        public string Street { get; set; }
        /// <summary>
        /// Numer domu.
        /// </summary>
        [DbField("NrDomu")]
        public string HouseNo { get; set; }
        /// <summary>
        /// Numer lokalu.
        /// </summary>
        [DbField("NrLokalu")]
        public string ApartmentNo { get; set; }

        /// <summary>
        /// Kod pocztowy.
        /// </summary>
        public string PostCode
        {
            get { return Address.GetPostCode(_postCode); }
            set { _postCode = Address.GetPostCode(value); }
        }
        /// <summary>
        /// Nie jest używane.
        /// </summary>
        public string Country
        {
            get { return ""; }
            set { }
        }

        [DbField("KodPocztowy")]
        private int _postCode;

        private static DbProvider OnProviderChanging(object sender, ProviderChangingEventArgs e)
        {
            return e.NewProvider.ConnectParams.Database == "Enova_Licence" ? null : CreateProvider();
        }

        private static DbProvider CreateProvider()
        {
            var connectParams = Factory.Provider.CreateConnectParams();
            connectParams.Set(Factory.Provider.ConnectParams);
            connectParams.Database = "Enova_Licence";
            return Factory.Provider.CreateProvider(connectParams);
        }

        /// <summary>
        /// Pobiera jedyną instancję obiektu Company.
        /// </summary>
        /// <returns>Instancja obiektu Company.</returns>
        public static Company Get()
        {
            return _company ?? (_company = All().Get());
        }

        ICompany ICompany.Get()
        {
            return Get();
        }

        /// <summary>
        /// Pobiera tekst adresu firmy z domyślnym formatowaniem.
        /// </summary>
        /// <returns>Tekst adresu.</returns>
        public override string ToString()
        {
            return AddressFormatter.Format(this, null);
        }

        /// <summary>
        /// Pobiera tekst adresu firmy zgodny z żądanym formatem.
        /// </summary>
        /// <param name="format">Format wyświetlania adresu.
        /// Domyślnie używane jest DisplayFormat.</param>
        /// <returns>Tekst adresu.</returns>
        public string ToString(string format)
        {
            return AddressFormatter.Format(this, format);
        }

        /// <summary>
        /// Pobiera tekst adresu firmy zgodny z żądanym formatem.
        /// </summary>
        /// <param name="format">Format wyświetlania adresu.
        /// Domyślnie używane jest DisplayFormat.</param>
        /// <param name="formatProvider">Nie jest używany.</param>
        /// <returns>Tekst adresu.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString(format);
        }
    }
}
