/*
 * Reads an enum value's validation message, else its ToString text, optionally formatting it with
 * arguments.
 */
using System;
using System.Reflection;

namespace DrabeTia.Validation.Contracts
{
    public static class Extensions
    {
        public static string GetValidationMessage(this Enum value)
        {
            // Undefined or combined values match no field, so the raw ToString text is returned.
            var fis = value.GetType().GetField(value.ToString());
            var attribute = fis?.GetCustomAttribute<DrabeTiaValidationMessageAttribute>();

            return attribute?.Description ?? value.ToString();
        }
        public static string GetValidationMessage(this Enum value, params object[] args)
            =>  string.Format(GetValidationMessage(value), args);
       
    }
}
