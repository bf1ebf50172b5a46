using System;

namespace DrabeTia.Validation.Contracts
{
    /// <summary>
    /// Pattern a string property's value must match.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DrabeTiaRegexValidatorAttribute : Attribute
    {
        public DrabeTiaRegexValidatorAttribute(string pattern) => Pattern = pattern;

        public string Pattern { get; }
    }
}
