/*
 * Holds a work script and splits it into using lines and the rest. GetUsings concatenates every
 * line that the regex recognises as a using directive, and GetScriptWithoutUsings removes those
 * same texts. Usings gives a default set of namespaces.
 */
using System;
using System.Text.RegularExpressions;

namespace Worm.Ui.Core
{
    public abstract class UiEventBase
    {
        public abstract string FullScript { get; }

        public string WorkScript { get; set; }

        /// <summary>
        /// Matches optional whitespace, "using" and the rest of the line up to its last semicolon,
        /// then whitespace and a line break.
        /// </summary>
        private readonly Regex _regexObj =
            new Regex("\\s*using.*;\\s*(\\n|\\r|\\r\\n)", RegexOptions.Multiline | RegexOptions.Compiled);

        public string Usings =
            string.Format(
                "using System.Linq;{0}using Worm;{0}using Worm.Authentication;{0}using Worm.Ui.Core;",
                Environment.NewLine);

        public string GetUsings()
        {
            var usingsString = "";
            for (var match = _regexObj.Match(WorkScript); match.Success; match = match.NextMatch())
            {
                usingsString += match.Value;
            }
            return usingsString;
        }

        public string GetScriptWithoutUsings()
        {
            var result = WorkScript;
            for (var match = _regexObj.Match(WorkScript); match.Success; match = match.NextMatch())
            {
                // Replace removes every occurrence of the matched text, including identical text
                // elsewhere in the script.
                result = result.Replace(match.Value, null);
            }
            return result;
        }
    }
}
