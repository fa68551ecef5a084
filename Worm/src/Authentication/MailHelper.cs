/*
 * Checks whether a string looks like an e-mail address. The text after the first @ is converted
 * from Unicode to its ASCII form with IdnMapping. The result is then matched, ignoring case,
 * against a pattern that accepts a quoted or dot-separated local part and either a bracketed IPv4
 * literal or a dotted domain name.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Worm.Authentication
{
    public static class MailHelper
    {
        public static bool IsValidEmail(string value)
        {
            // Set by the evaluator when IdnMapping rejects the domain; it must be checked after
            // Replace because the evaluator can only return replacement text.
            bool invalid = false;

            if (string.IsNullOrEmpty(value))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            MatchEvaluator domainMatchEvaluator = match =>
            {
                var idnMapping = new IdnMapping();
                string domainName = match.Groups[2].Value;

                try
                {
                    domainName = idnMapping.GetAscii(domainName);
                }
                catch (ArgumentException)
                {
                    invalid = true;
                }
                return match.Groups[1].Value + domainName;
            };

            value = Regex.Replace(value, @"(@)(.+)$", domainMatchEvaluator);

            if (invalid)
                return false;

            // Return true if value is in valid e-mail format.
            return Regex.IsMatch(value, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                        @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$", RegexOptions.IgnoreCase);
        }
    }
}
