/*
 * Marks an enum member with a validation message, stored as its description text.
 */
using System.ComponentModel;

namespace DrabeTia.Validation.Contracts
{
    public class DrabeTiaValidationMessageAttribute : DescriptionAttribute
    {
         public DrabeTiaValidationMessageAttribute(string description) : base(description) { }

    } 
}
