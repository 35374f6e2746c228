/*
 * Signs a set of field definitions in place. Every field except the signature field is collected
 * by name and current value. That set is signed with the secret key, and the result is written
 * into the signature field's DefaultValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.CyberSource.Interfaces;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class CybersourceSignatureHelper
    {
        internal static void SignFieldNames(List<FieldDefinition> fieldDefinitions, string secretKey)
        {
            IDictionary<string, string> fieldsUnderSignature = new Dictionary<string, string>();
            foreach (var fieldDefinition in fieldDefinitions)
            {
                if (!fieldDefinition.Name.Equals(
                        "signature",
                        StringComparison.OrdinalIgnoreCase))
                {
                    // Dictionary.Add throws on a repeated field name, and null values stay null
                    // rather than becoming empty strings.
                    fieldsUnderSignature.Add(fieldDefinition.Name,
                        fieldDefinition.DefaultValue == null ? null : fieldDefinition.DefaultValue.ToString());
                }
            }
            // First throws InvalidOperationException if no field is named signature, so the list
            // must contain one.
            fieldDefinitions.First(f => f.Name.Equals(
                    "signature",
                    StringComparison.OrdinalIgnoreCase)).DefaultValue = 
                    Security.sign(fieldsUnderSignature, secretKey);
        }
    }
}
