/*
 * Custom DataAnnotations validation method for nullable longs: null and non-negative values pass,
 * and a negative value fails with an error message and member list naming the validated member.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api
{
    public class FieldValidator
    {
        public static ValidationResult ValidateGreaterOrEqualToZero(
            long? value,
            ValidationContext context)
        {
            if (!value.HasValue || value.Value >= 0)
                return ValidationResult.Success;

            List<string> memberNames = new List<string>
                {
                    context.MemberName
                };

            return new ValidationResult(
                $"The field {context.MemberName} must be greater than or equal to 0.",
                memberNames);
        }
    }
}
