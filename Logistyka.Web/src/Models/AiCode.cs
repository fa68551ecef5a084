/*
 * Splits a barcode element string into identifier/value fields, and checks or rebuilds EAN/GTIN
 * check digits. Parse matches growing character prefixes against a fixed definition table and
 * yields one instance per field. Each instance's constructor links it to its definition and
 * reformats 310 values. The check-digit helpers share GetDigits and CalcCheckDigit, which weight
 * digits from the right, so 8, 13 and 14 digit codes use one routine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistyka.Web.Models
{
    public class AiCode
    {
        private const char Fnc1 = (char) 29;

        /// <summary>
        /// Each entry gives the prefix, whether the value has a fixed length, and that length;
        /// Parse reads the length only for fixed entries, and variable ones end at FNC1 or at the
        /// end of the text.
        /// </summary>
        private static readonly List<AiCode> __aiCodeDefs = new List<AiCode>() {
            new AiCode("00", true, 18),
            new AiCode("02", true, 14),
            new AiCode("10", false, 20),
            new AiCode("11", true, 6),
            new AiCode("15", true, 6),
            new AiCode("16", true, 6),
            new AiCode("17", true, 6),
            new AiCode("37", false, 8),
            new AiCode("400", false, 30),
            new AiCode("310", true, 7, true)
        };

        public string Ai;
        public AiCode Def;
        public string Value;
        public bool IsConst, VariableDot;
        public int Lenght;

        /// <summary>
        /// Only Ai and Def are set here, so IsConst, Lenght and VariableDot stay at their defaults
        /// on a parsed field and must be read through Def.
        /// </summary>
        private AiCode(AiCode ai, string value)
        {
            Def = ai;
            Ai = ai.Ai;
            SetValue(value);
        }

        private void SetValue(string value)
        {
            if (Def.VariableDot)
            {
                var dotPos = 0;
                try
                {
                    // The first character is the number of decimal places; a non-digit leaves
                    // dotPos at 0, so the value only loses its leading zeros.
                    dotPos = Int32.Parse(new String(value.Take(1).ToArray()));
                }
                catch
                {
                }

                var val = new String(value.Skip(1).ToArray());

                // Example: "2001250" gives dotPos 2 and val "001250"; the comma at index 4 gives
                // "0012,50", trimming gives "12,50", and the prepended zero gives "012,50".
                Value = dotPos > 0 ? val.Insert(6 - dotPos, ",").TrimStart('0').Insert(0, "0") : val.TrimStart('0');
            }
            else Value = value;
        }

        private AiCode(string ai, bool isConst, int lenght)
        {
            Ai = ai;
            IsConst = isConst;
            Lenght = lenght;
        }

        private AiCode(string ai, bool isConst, int lenght, bool variableDot)
        {
            VariableDot = variableDot;
            Ai = ai;
            IsConst = isConst;
            Lenght = lenght;
        }

        /// <summary>
        /// Parsed lazily; a field whose AI is absent from the table is skipped up to the next FNC1.
        /// </summary>
        public static IEnumerable<AiCode> Parse(string text)
        {
            String buf = "";
            AiCode parse = null;
            text = text.TrimStart(Fnc1);
            for (var i = 0; i < text.Count(); i++)
            {
                var c = text[i];
                buf += c;
                if (parse == null && c == Fnc1)
                    buf = "";

                // The lookup runs on every character, so a field starts at the shortest matching
                // prefix; no table entry is a prefix of another, so at most one can match.
                AiCode f = __aiCodeDefs.FirstOrDefault(a => a.Ai == buf.Trim(Fnc1));

                if (parse == null)
                {
                    if (f != null)
                    {
                        parse = f;
                        buf = "";
                    }
                }
                else
                {
                    if (parse.IsConst && buf.Length == parse.Lenght)
                    {
                        yield return new AiCode(parse, buf);
                        parse = f;
                        buf = "";
                    }
                    else if (!parse.IsConst && c == Fnc1)
                    {
                        yield return new AiCode(parse, buf.TrimEnd(Fnc1));
                        parse = f;
                        buf = "";
                    }
                    else if (text.Length - 1 == i)
                    {
                        // At the last character whatever is buffered becomes the field, so a final
                        // variable field needs no trailing FNC1.
                        yield return new AiCode(parse, buf);
                        parse = f;
                        buf = "";
                    }
                }
            }
        }

        public static bool CheckEna14(string code)
        {
            return CheckEan(code, 14);
        }

        public static bool CheckEna13(string code)
        {
            return CheckEan(code, 13);
        }

        static bool CheckEan(string code, int lenght)
        {
            var digits = GetDigits(code);
            if (digits.Length != lenght)
                return false;
            // calc and compare check digit 
            return CalcCheckDigit(digits) == digits.LastOrDefault();
        }

        private static int[] GetDigits(string code)
        {
            return code
                .Where(char.IsDigit)
                .Select(c => Convert.ToInt32(new string(new[] {c})))
                .ToArray();
        }

        private static int CalcCheckDigit(int[] digits)
        {
            var sum = 0;
            // check length determine multiplier (3,1) start
            var isOddLength = digits.Length % 2 == 1;
            // The loop skips the check digit; leftwards from it the weights run 3,1,3,..., which
            // the XOR with length parity produces from a left-based index. Example 96385074:
            // 9·3+6+3·3+8+5·3+0+7·3 = 86, remainder 6, check digit 4.
            for (var i = digits.Length - 2; i >= 0; i--)
            {
                var d = digits[i];
                sum += d * ((i % 2 == 1 ^ isOddLength) ? 1 : 3);
            }
            var r = sum % 10;
            return r != 0 ? 10 - r : 0;
        }

        public static bool CheckEna8(string code)
        {
            return CheckEan(code, 8);
        }

        public static string ConvertEan14to8(string code)
        {
            // Invalid 14-digit input yields null rather than an exception.
            if(!CheckEna14(code))
                return null;
            // get last 8 digits
            var code8 = code.Substring(code.Length - 8, 8);
            // The old eighth character is dropped and replaced by a check digit computed over the
            // first seven, since the 14-digit check digit does not apply to the shorter code.
            var code7 = code8.Remove(7,1);
            return code7 + CalcCheckDigit(GetDigits(code8)).ToString();
        }

        public static string RecalcCheckDigit(string code)
        {
            var num = code.Substring(0, code.Length - 1);
            var check = CalcCheckDigit(GetDigits(code));
            return num + check;
        }

        public static string CleanAndRecalcEan(string code)
        {
            // Drops the first character and the zeros after it, then replaces the last digit with
            // a check digit for the shorter length; the right-based weighting keeps it valid at
            // any length.
            var num = code.Remove(0,1).TrimStart('0');
            var noCheck = num.Substring(0, num.Length - 1);
            var check = CalcCheckDigit(GetDigits(num));
            return noCheck + check;
        }
    }
}
