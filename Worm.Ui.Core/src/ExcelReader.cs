/*
 * Imports objects of one type from clipboard text in which the first line holds the column
 * headers. The cells are split by tab or semicolon. ValidateData maps each header to a property,
 * converts every cell to that property's type and finds or creates an object per row. It then
 * assigns the values, validates each object and sorts it into NewObjects or ModifiedObjects. Save
 * writes both sets, but only after ValidateData last succeeded. ClearData drops all cached state
 * so the next validation reads the clipboard again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Worm.Authentication;
using Worm.Features;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Wczytuje  dane z pliku xls.
    /// </summary>
    public class ExcelReader : DbXmlSerializer
    {
        private readonly Dictionary<string, string> _columnsHeaders;
        private bool _isValid;
        private BindingProperty[] _bindingProperties;
        private object[][] _dataLines;
        private string[] _clipboardLines;
        private IDbSet _addedObject;
        private IDbSet _modifiedObjects;

        public ExcelReader(Type type, Dictionary<string, string> columnsHeaders = null)
        {
            _objectType = type;
            // A null map becomes empty, so header lookups need no null check.
            _columnsHeaders = columnsHeaders ?? new Dictionary<string, string>();
        }

        protected Type ObjectType
        {
            get { return _objectType; }
        }

        protected BindingProperty[] BindingProperties
        {
            // Built lazily without collecting errors; ValidateData replaces it with a version that
            // records mapping errors.
            get { return _bindingProperties ?? (_bindingProperties = GetProperties()); }
            set { _bindingProperties = value; }
        }

        private object[][] DataLines
        {
            // ValidateData fills _dataLines itself so conversion errors reach its result; this
            // lazy path discards them.
            get { return _dataLines ?? (_dataLines = CreateDataLines().ToArray()); }
        }

        private string[] Headers
        {
            get
            {
                var firstOrDefault = ClipboardLines.FirstOrDefault();
                if (firstOrDefault == null) return null;
                // Splits the first line on tabs or semicolons, dropping empty entries; null when
                // there is no clipboard text.
                return firstOrDefault.Split(new [] {'\t', ';'}, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private string[] ClipboardLines
        {
            get
            {
                // The text is read and split once. An empty clipboard returns null without
                // caching, so a later access reads the clipboard again.
                if (_clipboardLines == null)
                {
                    var clipboard = "";
                    var iData = System.Windows.Forms.Clipboard.GetDataObject();
                    if (iData != null && iData.GetDataPresent(System.Windows.Forms.DataFormats.Text))
                    {
                        clipboard = (string)iData.GetData(System.Windows.Forms.DataFormats.Text);
                    }

                    if (string.IsNullOrEmpty(clipboard))
                        return null;

                    // Splits on CRLF, CR or LF and drops blank lines, so empty rows are not
                    // imported.
                    _clipboardLines = clipboard.Split(new[] {"\r\n", "\r", "\n"},
                        StringSplitOptions.RemoveEmptyEntries);
                }

                return _clipboardLines;
            }
        }

        public IDbSet NewObjects
        {
            // Created on first use from the table adapter of the object type, so the sets match
            // the imported type.
            get { return _addedObject ?? (_addedObject = GetTableAdapter(_objectType).CreateSet()); }
        }

        public IDbSet ModifiedObjects
        {
            get { return _modifiedObjects ?? (_modifiedObjects = GetTableAdapter(_objectType).CreateSet()); }
        }

        private int IndexOfId
        {
            get
            {
                // Position of the column bound to the object's own Id (not an Id on a related
                // type), or -1 when there is none.
                return Array.IndexOf(BindingProperties,
                    BindingProperties.FirstOrDefault(pr => pr.Name == "Id" && pr.ParentType == _objectType));
            }
        }

        protected PropertyInfo GetPropertyInfo(Result result, string propertyName, string header)
        {
            // Feature columns bind to the Features property, and the feature index is checked to
            // exist on the type. Other names may be member paths resolved by GetMemberByPath.
            var isFeature = UiHelper.IsFeatureBinding(propertyName);
            var propInfo = isFeature
                ? ObjectType.GetProperty("Features")
                : ObjectType.GetMemberByPath(propertyName) as PropertyInfo;

            if (isFeature)
            {
                var index = UiHelper.GetFeatureBindingIndex(propertyName);
                if (FeatureDef.Get(ObjectType, index) == null)
                    result.AddError("Obiekt nie zawiera cechy " + index);
            }

            if (propInfo == null)
            {
                result.AddError("Obiekt nie zawiera pola " + header);
            }
            else if (!IsIdentity(propInfo) && propInfo.GetSetMethod() == null && !isFeature)
            {
                result.AddError("Pole " + header + " tylko do odczytu");
            }
            return propInfo;
        }

        private static bool IsIdentity(PropertyInfo propertyInfo)
        {
            // Compares the name as returned by CamelCase with Id and Shortcut.
            var identity = propertyInfo.Name.CamelCase();
            return identity == "Id" || identity == "Shortcut";
        }

        public Result ValidateData()
        {
            var result = new Result();
            _isValid = false;
            // A header line alone gives fewer than two lines, so there is nothing to import.
            if (ClipboardLines == null || ClipboardLines.Count() < 2)
            {
                result.AddError("Brak danych do wklejenia");
                return result;
            }

            BindingProperties = GetProperties(result);
            // Header mapping errors stop validation before any row is converted.
            if (result.Fail) return result;

            // ToArray runs the iterator now, so all conversion errors land in this result.
            _dataLines = CreateDataLines(result).ToArray();

            result.Append(LoadObjects());
            if (result.Fail)
                return result;

            // Set only when header mapping, conversion, lookup and object validation all passed;
            // Save depends on it.
            _isValid = true;
            return result;
        }

        private Result LoadObjects()
        {
            var result = new Result();
            var index = 0;
            foreach (var dataLine in DataLines)
            {
                index ++;

                var obj = GetObject(dataLine, result, index);
                // A null object means the row's Id was not found; that error is already recorded,
                // so the row is skipped.
                if (obj == null) continue;

                var res = obj.Validate();
                if (res.Fail)
                    result.AddError($"Linia {index}: {res}");

                // Objects are sorted into the sets even when invalid; the recorded failure keeps
                // _isValid false and so blocks Save.
                if (obj.IsNew)
                    NewObjects.Add(obj);
                else
                    ModifiedObjects.Add(obj);
            }
            return result;
        }

        private IDbObject GetObject(IList<object> dataLine, Result result, int currentLine)
        {
            var idIndex = IndexOfId;
            var shorcutIndex = Array.IndexOf(BindingProperties,
                BindingProperties.FirstOrDefault(pr => pr.Name == "Shortcut" && pr.ParentType == _objectType));

            IDbObject dbObject = null;

            //Sprawdzenie, czy można edytować (przypisać dane do istniejącego sloika)
            if (idIndex != -1)
            {
                var id = dataLine[idIndex];

                var expr = CreateLambdaExpression(_objectType, "Id", id);
                dbObject = GetObject(_objectType, expr);

                if (dbObject == null)
                {
                    result.AddError($"Brak rekordu o Id = '{id}' w linii {currentLine}");
                }

            }
            else
            {
                // Without an Id column, a Shortcut match updates that record. Otherwise a new
                // instance is created, so rows with unmatched shortcuts become inserts.
                if (shorcutIndex != -1)
                {
                    var shorcut = dataLine[shorcutIndex];

                    var expr = CreateLambdaExpression(_objectType, "Shortcut", shorcut);
                    dbObject = GetObject(_objectType, expr);
                }

                if (dbObject == null)
                    dbObject = Activator.CreateInstance(_objectType) as IDbObject;
            }
        

            if (dbObject != null)
            {
                var res = SetProperties(dbObject, dataLine);
                if (res.Fail)
                {
                    // The failure text is used as a format string with the line number as argument
                    // {0}.
                    var message = string.Format(res.ToString(), currentLine);

                    result.AddError(message);
                }
            }
            return dbObject;
        }

        private Result SetProperties(IDbObject iDbObject, IList<object> dataLine)
        {
            var result = new Result();

            // Values are matched to bindings by column position. Id is never assigned, while
            // Shortcut and every other column are.
            for (var i = 0; i < BindingProperties.Count(); i++)
            {
                var property = BindingProperties[i];
                if (property.Name != "Id")
                    result.Append(property.SetValue(iDbObject, dataLine[i]));
            }
            return result;
        }

        private IEnumerable<object[]> CreateDataLines(Result result = null)
        {
            result = result ?? new Result();
            var lines = ClipboardLines.Skip(1);
            foreach (var clipboardLine in lines)
            {
                // One slot per header column; missing trailing cells are treated as empty strings
                // before conversion.
                var dataLine = new object[BindingProperties.Count()];

                // Dane są sparsowane tabulatorem, jednak czasami zdarza się wczytanie ciągu oddzielonego średnikiem.
                // Jeżeli tabulator nie podziali wiersza na wiersz wypełniony danymi z xlm, to wczytujemy dzielimy po średniku.
                var strings = clipboardLine.ToString().Split('\t');
                // Semicolons are tried only when tabs produced a single cell while more than one
                // column is expected; "A;B" under two headers becomes A and B.
                if (strings.Length == 1 && BindingProperties.Count() > 1)
                    strings = clipboardLine.Split(';');
                for (var i = 0; i < BindingProperties.Count(); i++)
                {
                    var str = i < strings.Length ? strings[i] : string.Empty;
                    try
                    {
                        // A failed conversion leaves the slot null and records the header, raw
                        // text and the line's position in the clipboard lines.
                        dataLine[i] = TypeHelper.ChangeType(str, BindingProperties[i].Type);
                    }
                    catch (Exception)
                    {
                        result.AddError(
                            $"Błędna wartość pola '{Headers[i]}' = '{str}' w linii {IndexOfLine(clipboardLine)}");
                    }
                }
                yield return dataLine;
            }
        }

        private int IndexOfLine(string clipboardLine)
        {
            return Array.IndexOf(ClipboardLines, clipboardLine);
        }

        protected BindingProperty[] GetProperties(Result result = null)
        {
            return GetBindingProperties(result).ToArray();
        }

        private IEnumerable<BindingProperty> GetBindingProperties(Result result)
        {
            result = result ?? new Result();
            if (Headers == null)
                yield break;

            foreach (var header in Headers)
            {
                // A header such as "Name:Label" binds to Name. An entry in the header map keyed by
                // the full header text takes priority over this.
                var propertyName = header.Contains(":") ? header.Split(':').First() : header;
                if (_columnsHeaders.TryGetValue(header, out var s))
                    propertyName = s;

                var propInfo = GetPropertyInfo(result, propertyName, header);
                // The binding is produced even when no property was found; that error is already
                // in the result.
                yield return new BindingProperty(header, propInfo);
            }
        }

        public void ClearData()
        {
            // Resetting the clipboard lines makes the next ValidateData read the current
            // clipboard.
            _clipboardLines = null;
            BindingProperties = null;
            _dataLines = null;
            _addedObject = null;
            _modifiedObjects = null;
            _isValid = false;
        }

        public override Result Save()
        {
            if (!_isValid)
                return new Result().AddError("Wystąpiły błędne dane, nie można zapisać");

            // Modified objects are saved before new ones, and both results are merged.
            return ModifiedObjects.Save().Append(NewObjects.Save());
        }
    }
}
