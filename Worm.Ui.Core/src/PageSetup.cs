/*
 * Holds print view settings as XML attributes. The constructor assigns the same constants used in
 * the DefaultValue attributes, so untouched values are left out when serialized, and IsDefault
 * reports whether all three settings still match those defaults.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Ustawienia widoku wydruku
    /// </summary>
    [Serializable]
	public class PageSetup
	{
        private const string DefaultPaperKind = "A4"; 
        private const string DefaultMargins = "100;100;100;100";
        public PageSetup()
        {
            // Without these assignments a new instance would hold nulls and IsDefault would return
            // false.
            PaperKind = DefaultPaperKind;
            Margins = DefaultMargins;
        }
        /// <summary>
        /// Rozmiar kartki
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DefaultPaperKind)]
        [Display(Name = "Rozmiar kartki")]
        public string PaperKind { get; set; }
        /// <summary>
        /// Orientacja poziomna
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        [Display(Name = "Orientacja pozioma")]
        public bool Landscape { get; set; }
        /// <summary>
        /// Marginesy(lewy;prawy;górny;dolny)
        /// </summary>
        [XmlAttribute("Margins")]
        [DefaultValue(DefaultMargins)]
        [Display(Name = "Marginesy")]
        public string Margins { get; set; }

        public bool IsDefault()
        {
            // Uses exact string equality, so "a4" or "100; 100;100;100" count as non-default.
            return PaperKind == DefaultPaperKind && Margins == DefaultMargins && !Landscape;
        }
    }
}
