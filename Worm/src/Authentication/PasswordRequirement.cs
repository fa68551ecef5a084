/*
 * Holds configurable password rules and checks a password against all of them, collecting every
 * failure under the Password key instead of stopping at the first. Length bounds fall back to 4
 * and 40 until set, and the character-class checks are off by default.
 */
using System;
using System.Linq;
using Worm.Resource;

namespace Worm.Authentication
{
    [Serializable]
    public class PasswordRequirement
    {
        private const int DefaultMinimumPasswordLength = 4;
        private const int DefaultMaximumPasswordLength = 40;

        /// <summary>
        /// Nullable so an unset bound reads as its default; the setter takes an int, so once a
        /// bound is set the default cannot be restored.
        /// </summary>
        private int? _minimumPasswordLength;
        private int? _maximumPasswordLength;

        public int MinimumPasswordLength
        {
            get { return _minimumPasswordLength ?? DefaultMinimumPasswordLength; }
            set { _minimumPasswordLength = value; }
        }

        public int MaximumPasswordLength
        {
            get { return _maximumPasswordLength ?? DefaultMaximumPasswordLength; }
            set { _maximumPasswordLength = value; }
        }

        public bool RequiredLetters { get; set; }
        public bool RequiredDigits { get; set; }
        public bool RequiredSpecial { get; set; }
        public bool RequiredMultiCaseLetters { get; set; }

        public Result Validate(string password)
        {
            var  result = new Result();

            // A null password gets only this length error, because all remaining checks are
            // skipped for null.
            if (password == null || password.Length < MinimumPasswordLength)
                result.AddError("Password", String.Format(Strings.PasswordLenghtMustBeAtLeast, MinimumPasswordLength));

            if (password != null)
            {
                if (password.Length > MaximumPasswordLength)
                    result.AddError("Password", String.Format(Strings.PasswordLenghtMustBeNoMoreThen, MaximumPasswordLength));

                if (RequiredLetters && !password.Any(Char.IsLetter))
                    result.AddError("Password", Strings.PasswordRequiredLetters);

                if (RequiredDigits && !password.Any(Char.IsDigit))
                    result.AddError("Password", Strings.PasswordRequiredDigits);

                // Special means any character that is neither a letter nor a digit, so a space
                // counts. An empty string passes All and therefore also gets this error.
                if (RequiredSpecial && password.All(Char.IsLetterOrDigit))
                    result.AddError("Password", Strings.PasswordRequiredSpecial);

                if (RequiredMultiCaseLetters)
                {
                    if (!(password.Any(Char.IsUpper) && password.Any(Char.IsLower)))
                        result.AddError("Password", Strings.PasswordRequiredMultiCaseLeters);
                }
            }

            return result;
        }
    }
}
