/*
 * Static checks that guard billing resource requests. Each method inspects one input and returns
 * silently when it is acceptable; otherwise it throws a ResourceProviderException carrying a
 * localized message, a numeric code string and an HTTP status. Most failures report BadRequest
 * with code 40645, subscription IDs report NotFound, and password length and complexity use codes
 * of their own. ValidatePassword chains three private password checks in a fixed order. The
 * remaining private checks cover hosting servers, collations, editions, friendly names, sizes and
 * connection strings. No state is kept.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    using System;
    using System.Linq;
    using System.Globalization;
    using System.Net;
    using System.Text.RegularExpressions;
    using Microsoft.Azure.ResourceProvider.Common.Exceptions;
    using Microsoft.Azure.ResourceProvider.Routing.Validators;
    using BillingResources = SelbeLix.AzureStack.Billing.Resources.Service;
    using System.Data.SqlClient;

    /// <summary>
    /// Billing resource validation.
    /// </summary>
    public static class BillingValidator
    {
        /// <summary>
        /// Validate password.
        /// </summary>
        /// <param name="password">Input string.</param>
        public static void ValidatePassword(string password)
        {
            // Characters are checked first because that check also rejects null or empty input, so
            // the IndexOfAny and Length calls that follow never see null. An empty password
            // therefore fails with the too-short message and code 40630.
            ValidatePasswordCharacters(password);
            // Only a password of 8 to 128 characters reaches the complexity check.
            ValidatePasswordLength(password);
            ValidatePasswordComplexity(password);
        }

        /// <summary>
        /// Validate database size.
        /// </summary>
        /// <param name="size">Input database size</param>
        public static void ValidateDatabaseSize(int size)
        {
            // Sizes below 10 fail and 10 itself passes; the message is formatted with the rejected
            // size.
            if (size < 10)
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidMaxSize, size),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Validate base size and maxsize.
        /// </summary>
        /// <param name="baseSize">Input base size</param>
        /// <param name="maxSize">Input max size</param>
        public static void ValidateBaseSizeAndMaxSize(int baseSize, int maxSize)
        {
            // Any difference fails, so baseSize 10 with maxSize 20 is rejected; only equal values
            // pass.
            if (maxSize != baseSize)
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidMaxSizeForBaseSize, maxSize, baseSize),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Validates subscription Id.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        public static void ValidateSubscriptionId(string subscriptionId)
        {
            Guid guid;
            // Format "D" demands 32 hex digits in 8-4-4-4-12 groups with hyphens and no braces, so
            // a braced or hyphen-free GUID fails, as do null, empty and whitespace input. Unlike
            // the other checks, this one reports NotFound with code 40638.
            if (string.IsNullOrWhiteSpace(subscriptionId) ||
                !Guid.TryParseExact(subscriptionId, "D", out guid))
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidSubscriptionFormat, subscriptionId),
                    "40638",
                    HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Validates resource group name.
        /// </summary>
        /// <param name="resourceGroupName">Resource group name</param>
        public static void ValidateResourceGroupName(string resourceGroupName)
        {
            ResourceRequestValidator.ValidatePropertyValueNotEmpty(
                "resourceGroupName",
                resourceGroupName);

            // Failures are collected in one flag, so length and pattern problems both produce a
            // single exception with the same message.
            var isValidInput = !string.IsNullOrWhiteSpace(resourceGroupName);
            if (resourceGroupName.Length > 128)
            {
                isValidInput = false;
            }

            // Allows ASCII letters, digits, underscore, hyphen and any character from U+007F
            // upward. A period or space fails, so "rg.1" is rejected, and the + quantifier also
            // rejects an empty name.
            var regex = new Regex(@"^[a-zA-Z0-9_\-\u007F-\uFFFF]+$");
            if (!regex.IsMatch(resourceGroupName))
            {
                isValidInput = false;
            }

            if (!isValidInput)
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidResourceGroupFormat, resourceGroupName),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Validates no empty parameters
        /// </summary>
        /// <param name="parameterName">Name of the parameter</param>
        /// <param name="parameterValue">Value of the parameter</param>
        public static void ValidateRequiredStringParameter(string parameterName, string parameterValue)
        {
            // Whitespace-only values count as empty. The message names the parameter, not its
            // value.
            if (string.IsNullOrWhiteSpace(parameterValue))
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.ParameterCannotBeEmpty, parameterName),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateHostingServerName(string resourceName, string hostingServerName)
        {
            // Characters that may not appear in the host part of the name; the port after a comma
            // is checked separately as a number.
            char[] hostingServerCharactersIllegal = new char[]
                                                        {
                                                            '`', '*', '[', ']', '{', '}', '|', '/', ';', '\"', '\'', '<', '>', '?', '&', '?', '+', '=', ';'
                                                        };

            // resourceName must equal hostingServerName ignoring case, so "Host1" matches "host1".
            if (!resourceName.Equals(hostingServerName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidHostingServerRequest, hostingServerName),
                    "40645",
                    HttpStatusCode.BadRequest);
            }

            if (string.IsNullOrEmpty(hostingServerName))
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.NullOrEmptyHostingServerName, hostingServerName),
                    "40645",
                    HttpStatusCode.BadRequest);
            }

            int offset;
            if (hostingServerName.Contains(','))
            {
                var parts = hostingServerName.Split(',');

                int port;
                // A comma means host,port: there must be exactly two parts, and the port must
                // parse as an integer from 1024 to 65535. For example, "sqlhost,1433" passes this
                // step, while "sqlhost,80", "sqlhost,abc" and "a,b,c" fail.
                if (parts.Length != 2 || !int.TryParse(parts[1], out port) || port < 1024 || port > 65535)
                {
                    throw new ResourceProviderException(
                        string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidPortInHostingServerName, hostingServerName),
                        "40645",
                        HttpStatusCode.BadRequest);
                }

                // Only the host part is scanned, so the port text is never tested against the
                // illegal set. Because parts[0] is a prefix of hostingServerName, the offset found
                // here also indexes the full name when the message reports the offending
                // character.
                offset = parts[0].IndexOfAny(hostingServerCharactersIllegal);
            }
            else
            {
                offset = hostingServerName.IndexOfAny(hostingServerCharactersIllegal);
            }

            if (offset != -1)
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidCharactersHostingServerName, hostingServerName, hostingServerName[offset]),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateCollation(string collation)
        {
            // Only ASCII letters, digits and underscore are allowed, so "Latin1_General_CI_AS"
            // passes while a hyphen or a space fails; an empty string fails too.
            var regex = new Regex("^[a-zA-Z0-9_]+$");
            if (!regex.IsMatch(collation))
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidCollation, collation),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateEdition(string editionName)
        {
            char[] editionNameCharactersIllegal = new char[] { '\\', '/' };

            // Blank names, and any name containing a slash or backslash, are rejected.
            if (string.IsNullOrWhiteSpace(editionName) || editionName.IndexOfAny(editionNameCharactersIllegal) != -1)
            {
                throw new ResourceProviderException(
                    string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidEdition, editionName),
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateFriendlyName(string friendlyName)
        {
            // Whitespace-only names count as empty.
            if (string.IsNullOrWhiteSpace(friendlyName))
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.EmptyFriendlyName,
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidatePasswordLength(string password)
        {
            // Empty input reports too-short with code 40630, the same as the 8-character floor
            // below; only input over 128 characters uses code 40631.
            if (string.IsNullOrEmpty(password))
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordShort,
                    "40630",
                    HttpStatusCode.BadRequest);
            }

            if (password.Length > 128)
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordLong,
                    "40631",
                    HttpStatusCode.BadRequest);
            }

            // Lengths from 8 to 128 inclusive pass.
            if (password.Length < 8)
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordShort,
                    "40630",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidatePasswordCharacters(string password)
        {
            // Characters that are rejected outright in passwords, whatever the password's length
            // or complexity.
            char[] passwordCharactersIllegal = new char[] { '`', '*', '"', '\'', '-', '%', ';' };

            if (string.IsNullOrEmpty(password))
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordShort,
                    "40630",
                    HttpStatusCode.BadRequest);
            }

            // Any one of these characters fails with code 40645 before length or complexity are
            // looked at.
            if (password.IndexOfAny(passwordCharactersIllegal) != -1)
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordCharacters,
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidatePasswordComplexity(string s)
        {
            // Counts how many of five character classes appear. Each class counts once, however
            // many matching characters it has.
            var requiredFactors = 0;

            // Has uppercase
            if (Regex.IsMatch(s, @"^(?=.*[A-Z]).*$"))
            {
                requiredFactors++;
            }

            // Has lowercase
            if (Regex.IsMatch(s, @"^(?=.*[a-z]).*$"))
            {
                requiredFactors++;
            }

            // Has number
            if (Regex.IsMatch(s, @"^(?=.*[0-9]).*$"))
            {
                requiredFactors++;
            }

            // Has special character
            if (Regex.IsMatch(s, @"^(?=.*[\u0020-\u002f\u003a-\u0040\u005b-\u0060\u007b-\u007e]).*$"))
            {
                // The special class is the printable ASCII punctuation ranges: space through '/',
                // ':' through '@', '[' through '`' and '{' through '~'. Characters already refused
                // by ValidatePasswordCharacters can never count here, because that check runs
                // first.
                requiredFactors++;
            }

            // Has unicode character
            if (Regex.IsMatch(s, @"^(?=.*[\u007F-\uFFFF]).*$"))
            {
                // Any character from U+007F upward counts as a fifth class; [a-z] and [A-Z] are
                // ASCII only, so "é" counts here and not as lowercase.
                requiredFactors++;
            }

            // Need to satisfy atleast 3 factors
            if (requiredFactors < 3 )
            {
                // Example: "Passw0rd" has uppercase, lowercase and a digit, giving 3 and passing,
                // while "password1" has only lowercase and a digit, giving 2 and failing with code
                // 40632.
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidPasswordComplexity,
                    "40632",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateHostingServerSize(int size)
        {
            // Zero and negative sizes fail; any positive size passes.
            if (size <= 0)
            {
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.InvalidHostingServerSize,
                    "40645",
                    HttpStatusCode.BadRequest);
            }
        }

        private static void ValidateConnectionString(string connectionString)
        {
            //Ensure the string is not null or empty
            if (string.IsNullOrEmpty(connectionString))
            {
                // Null or empty strings fail before parsing; a whitespace-only string is left for
                // the builder to judge.
                throw new ResourceProviderException(
                    BillingResources.ErrorMessages.NullOrEmptyHostingServerConnectionString,
                    "40645",
                    HttpStatusCode.BadRequest);
            }

            // SqlConnectionStringBuilder throws ArgumentException for malformed text or unknown
            // keywords. That exception is caught below and reported with the invalid-format
            // message, which embeds the whole connection string.
            try
            {
                // Use the SQLConnectionStringBuilder class to validate the string
                var builder = new SqlConnectionStringBuilder(connectionString);

                // At a minimum invalid characters are removed in the constructor, so as long as we have items, it should be valid
                if (builder.Count <= 0)
                {
                    // A string that parses to no keywords at all is treated the same as an empty
                    // one.
                    throw new ResourceProviderException(
                        BillingResources.ErrorMessages.NullOrEmptyHostingServerConnectionString,
                        "40645",
                        HttpStatusCode.BadRequest);
                }
            }
            catch (ArgumentException)
            {
                throw new ResourceProviderException(
                        string.Format(CultureInfo.CurrentCulture, BillingResources.ErrorMessages.InvalidConnectionStringFormat, connectionString),
                        "40645",
                        HttpStatusCode.BadRequest);
            }
        }
    }
}
