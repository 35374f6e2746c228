/*
 * Builds email bodies from template files kept in an EmailTemplates folder under the application
 * base directory. ReadMailTemplate loads a template's text, DoReplacements swaps each placeholder
 * key for its value with line breaks turned into HTML breaks, and GetMailBody chains the two.
 */
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class MailBodyGenerator
    {
        public static readonly String EmailTemplatesFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                                              "EmailTemplates");

        public static String ReadMailTemplate(string bodyFileName)
        {
            string readText = string.Empty;
            // The reader is opened outside the try, so a missing file or bad path throws to the
            // caller instead of being logged.
            TextReader textReader = new StreamReader(Path.Combine(EmailTemplatesFolderPath, bodyFileName));
            try
            {
                readText = textReader.ReadToEnd();
            }
            catch (Exception e)
            {
                // Exceptions that IsFatal reports are rethrown; any other read error is logged and
                // the method returns an empty string, which DoReplacements then passes back
                // unchanged.
                if (e.IsFatal())
                    throw;

                //log error
                EventLogLogger.LogError(String.Format("Failed to read the file due to error: {0} ", e.Message));
            }
            finally
            {
                textReader.Close();
            }
            return readText;
        }

        public static string GetMailBody(string bodyFileName, IDictionary replacements)
        {
            var result = DoReplacements(ReadMailTemplate(bodyFileName), replacements);
            return result;
        }

        public static string DoReplacements(string body, IDictionary replacements)
        {
            // A null dictionary or an empty body leaves the body as it is.
            if (replacements != null && !String.IsNullOrEmpty(body))
            {
                foreach (object key in replacements.Keys)
                {
                    //carrige return are not handled in html unless converted to <br /> 
                    var keyString = key as string;
                    // Values that are not strings become null here and are then treated as empty,
                    // which removes the placeholder from the body.
                    var replacement = replacements[key] as string;
                    if (keyString == null)
                        throw new ArgumentException("Key should be string");

                    if (replacement == null)
                        replacement = string.Empty;

                    //easiest to just replace \r\n with <br />
                    string replacementHtml = replacement.Replace("\r\n", "<br />");

                    //blank replacement is removing the tag
                    body = Regex.Replace(body, Regex.Escape(keyString), replacementHtml, RegexOptions.IgnoreCase);
                }
            }

            return body;
        }
    }
}
