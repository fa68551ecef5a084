/*
 * Holds one usable-scrap entry, made of two dimensions and a piece count, stored as serialized
 * text in a UserData row under the ValsazaLaborData session owner. Save stamps Date on the first
 * save, and the row key's id is derived from that timestamp. Date must therefore be set before Id
 * names a stable row. Load, Delete and Clear select rows by owner and key prefix, and PrintLabel
 * prints one label per piece.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Hydra.Enova;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.Models
{
    [Serializable]
    public class UsableScrapData
    {
        public double Dim1 = 0;
        public double Dim2 = 0;
        public int Quantity = 0;
        public DateTime? Date = null;

        public UsableScrapData() { }
        public UsableScrapData(double? dim1, double? dim2, int? quantity)
        {
            Dim1 = dim1 ?? 0;
            Dim2 = dim2 ?? 0;
            Quantity = quantity ?? 0;
        }

        /// <summary>
        /// The id comes from GetUniqueId over the millisecond timestamp text, made non-negative;
        /// before Date is set, LotShortcut is empty.
        /// </summary>
        public int Id => Math.Abs(UiHelper.GetUniqueId(LotShortcut));
        [XmlIgnore]
        public string LotShortcut => Date?.ToString("yyyyMMddHHmmssfff") ?? string.Empty;

        public static string KeyPrefix { get { return "ValsazaLabor.UsableScrap."; } }

        /// <summary>
        /// Returns the message for the first value that is not positive, or an empty string when
        /// all three are filled.
        /// </summary>
        [XmlIgnore] public string IsValid
        {
            get
            {
                if (Dim1 <= 0)
                    return "Nie wypełnony wymiar 1";

                if (Dim2 <= 0)
                    return "Nie wypełnony wymiar 2";

                if (Quantity <= 0)
                    return "Ilość musi być większa od zera";

                return string.Empty;
            }
        }
        /// <summary>
        /// The product of the dimensions is divided by 1,000,000, so 2000 by 500 gives 1.0.
        /// </summary>
        [XmlIgnore] public double Area => Dim1 * Dim2 / 1000000;

        public void Save()
        {
            if (Date.HasValue == false)
                Date = Factory.DbNow;

            var key = $"{KeyPrefix}{Id}";
            // The serialized bytes are stored as UTF-8 text, and Load reverses this with GetBytes.
            UserData.SetValue(ValsazaLaborData.SessionKey, key, Encoding.UTF8.GetString(UiHelper.Serialize(this)));
        }

        public static void Delete(int valueId)
        {
            var owner = ValsazaLaborData.SessionKey;
            var key = $"{KeyPrefix}{valueId}";
            UserData.Where(ud => ud.Owner == owner && ud.Key == key).Delete();
        }

        public static void Clear()
        {
            UserData.ClearData(KeyPrefix, ValsazaLaborData.SessionKey);
        }

        public static List<UsableScrapData> Load()
        {
            var owner = ValsazaLaborData.SessionKey;
            // Rows with empty text are skipped before deserializing.
            return UserData.Where(ud => ud.Owner == owner && ud.Key.StartsWith(KeyPrefix)).Load().Where(userData => string.IsNullOrEmpty(userData.ValueText) == false).Select(userData => UiHelper.Deserialize<UsableScrapData>(Encoding.UTF8.GetBytes(userData.ValueText))).ToList();
        }

        public Result PrintLabel(Article material, string printer = null)
        {
            // The scrap article comes from the material's KartotekaOdpad feature. The label prints
            // it next to the lot barcode, the dimensions and a footer for the source material.
            Article scrapMaterial = material.NativeFeatures["KartotekaOdpad"].Value as Article;

            var printDocument = LotPrint.CreatePrintDocument(printer);
            printDocument.PrintPage += (sender, e) =>
            {
                using (var context = new LotPrint())
                {
                    context.Init(e, 14f);
                    context.PrintBarcodes(LotShortcut);
                    context.PrintScrapMaterial(scrapMaterial);
                    context.PrintDims(Dim1, Dim2);
                    context.PrintFooter(material, Date);
                }
            };

            var result = new Result();
            try
            {
                var printed = 0;
                // The post-increment runs the body Quantity times with printed going from 1 to
                // Quantity, so each document name ends with the label number and the total. A zero
                // or negative Quantity prints nothing.
                while (printed++ < Quantity)
                {
                    printDocument.DocumentName = "etykieta" + Factory.DbNow.ToString("yyyyMMddHHmmss") + printed.ToString() + Quantity.ToString();
                    printDocument.Print();
                }
            }
            catch (Exception ex)
            {
                // A print failure ends the loop and is recorded in the returned Result instead of
                // being thrown.
                LotPrint.AddStackTrace(ex, result);
            }

            return result;
        }
    }
}
