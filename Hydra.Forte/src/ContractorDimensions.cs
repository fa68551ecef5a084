using System;
using Worm;

namespace Hydra.Forte
{
	/// <summary>
	/// Obiekt wymiaru ContractorDimensions.
	/// </summary>
	[DbTable("SSCommon.STContractorsClassification")]
	internal class ContractorDimensions : StGuidedObject<ContractorDimensions>
	{
		/// <summary>
		/// Identyfikator kontrahenta.
		/// </summary>
		[DbField("ElementId")]
		private Guid contractorGuid;

		/// <summary>
		/// Identyfikator elementu znacznika.
		/// </summary>
		[DbField("CDim_ZnacznikKh")]
		private Guid markerElementGuid;

		/// <summary>
		/// Identyfikator elementu rodzaju kontrahenta.
		/// </summary>
		[DbField("CDim_RodzajKh")]
		private Guid kindElementGuid;

		/// <summary>
		/// Identyfikator elementu katalogu.
		/// </summary>
		[DbField("CDim_KatalogKh")]
		private Guid catalogElementGuid;

		/// <summary>
		/// Element wymiaru z informacjami o znaczniku kontrahenta.
		/// </summary>
		private StElement _markerElement;

		/// <summary>
		/// Element wymiaru z informacjami o rodzaju.
		/// </summary>
		private StElement _kindElement;

		/// <summary>
		/// Element wymiaru z informacjami o katalogu.
		/// </summary>
		private StElement _catalogElement;

		/// <summary>
		/// Pobiera lub ustawia właściwość wymiaru określająca identyfikator kontrahenta.
		/// </summary>
		[DbField(FieldFlags.PrimaryKey, onInvalid: "-1")]
		public override int Id
		{
			get { return Guid.GetHashCode(); }
			set { }
		}

		/// <summary>
		/// Pobiera element wymiaru zawierający informacje o znaczniku kontrahenta.
		/// </summary>
		public StElement MarkerElement =>
			_markerElement ?? (_markerElement = StElement.Get(markerElementGuid));

		/// <summary>
		/// Pobiera element wymiaru zawierający informacje o rodzaju kontrahenta.
		/// </summary>
		public StElement KindElement =>
			_kindElement ?? (_kindElement = StElement.Get(kindElementGuid));

		/// <summary>
		/// Pobiera element wymiaru zawierający informacje o katalogu kontrahenta.
		/// </summary>
		public StElement CatalogElement =>
			_catalogElement ?? (_catalogElement = StElement.Get(catalogElementGuid));

		/// <summary>
		/// Pobiera obiekt wymiaru dla kontrahenta o określonym identyfikatorze.
		/// </summary>
		/// <param name="contractorGuid">Identyfikator GUID strefy SSCommon.</param>
		public static ContractorDimensions Get(Guid contractorGuid)
		{
			return Get(cd => cd.contractorGuid == contractorGuid);
		}
	}
}
