/*
 * Wraps a dynamic record object, turning each value into text before passing the field on.
 */
using System;
using Forte.Api;

namespace Hydra.Forte;

[HmType("BIORec", HmBase.None)]
public class CIoRec : CHmObject
{
    /// <summary>
    /// A cached en-US clone with the group separator removed, so 1234.5 with "N4" gives "1234.5000"
    /// and 1234 with "N0" gives "1234".
    /// </summary>
    private static System.Globalization.CultureInfo _cultureInfo;

    private static System.Globalization.CultureInfo CultureInfo
    {
        get
        {
            if (_cultureInfo == null)
            {
                _cultureInfo = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.GetCultureInfo("en-US").Clone();
                _cultureInfo.NumberFormat.NumberGroupSeparator = "";
            }

            return _cultureInfo;
        }
    }

    public void BeginSection(string name) => _instance.BeginSection(name);

    public void EndSection() => _instance.EndSection();

    public void SetField(string field, object value)
    {
        var text = value switch
        {
            string s => s,
            DateTime date => date.ToString("yyyy-MM-dd"),
            int number => number.ToString("N0", CultureInfo),
            double d => d.ToString("N4", CultureInfo),
            decimal m => m.ToString("N4", CultureInfo),
            _ => ""
        };

        _instance.SetField(field, text);
    }
}
