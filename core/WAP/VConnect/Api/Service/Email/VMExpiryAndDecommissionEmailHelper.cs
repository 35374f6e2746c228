/*
 * Each public sender pairs one private generator with one template constant and a fixed subject:
 * the generator builds a ListDictionary of placeholder keys, MailBodyGenerator renders the
 * template with it, and EmailHelper.SendEmail receives the repository context, user id, subject
 * and body. The class holds no fields, so calls share no state and may run in any order. The four
 * expiry and decommission generators add the VM's tags after their fixed tokens and before the
 * ObjectParser step, and only when the tag list is non-empty. If building the tokens throws (a
 * duplicate tag key, say), rendering and sending never happen.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Collections.Specialized;

namespace SelbeLix.WAP.VConnect.Api.Service.Email
{
    /// <summary>
    /// Builds template replacement tokens for each VM lifecycle notice and queues the rendered mail
    /// to the user.
    /// </summary>
    public class VMExpiryAndDecommissionEmailHelper
    {
        /// <summary>
        /// The six senders differ only in generator, template constant and subject, so a new notice
        /// type needs all three to be added together.
        /// </summary>
        public static void SendVMNoExpirationMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            // The tokens are built before rendering, so an exception here reaches the caller and
            // no mail is sent.
            ListDictionary addrs = GenerateNoExpirationMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_NoExpirationTemplateName, addrs);
            // The user id is used directly as the recipient address.
            EmailHelper.SendEmail(context, userId, "No Vm Expiry", content);
        }

        public static void SendVMRenewalMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            ListDictionary addrs = GenerateRenewedVmMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_RenewedTemplateName, addrs);
            // Subjects are fixed literals chosen here, not taken from the template.
            EmailHelper.SendEmail(context, userId, "Expiry Date Extended", content);
        }

        public static void SendVMExpiryWarningMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            ListDictionary addrs = GenerateVmExpiryWarningMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_ExpiryWarningTemplateName, addrs);
            // The expiry warning goes out under the same template and subject no matter how many
            // days remain; the count only reaches the body through the tokens.
            EmailHelper.SendEmail(context, userId, "VM Expiry Warning", content);
        }

        public static void SendVMExpiryMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            ListDictionary addrs = GenerateExpiredVmMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_ExpiredTemplateName, addrs);
            EmailHelper.SendEmail(context, userId, "VM Expired", content);
        }

        public static void SendVMDecommissionWarningMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            // A warning generator differs from its final-notice generator by one countdown token:
            // RemainingVmDecommissionDays here and RemainingVmExpiryDays for expiry.
            ListDictionary addrs = GenerateVmDecomWarningMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_DecomWarningTemplateName, addrs);
            EmailHelper.SendEmail(context, userId, "VM Decommission Warning", content);
        }

        public static void SendVMDecommissionMail(
            IVConnectRepository context, VMReplacementTokens replacementTokens,
            string userId)
        {
            ListDictionary addrs = GenerateVmDecomMailReplacements(replacementTokens);
            string content = MailBodyGenerator.GetMailBody(MailTemplates.VM_DecomTemplateName, addrs);
            EmailHelper.SendEmail(context, userId, "VM Decommissioned", content);
        }

        /// <summary>
        /// Each generator fills the fixed tokens first, then lets ObjectParser add the token
        /// object's properties to the same dictionary.
        /// </summary>
        private static ListDictionary GenerateNoExpirationMailReplacements(VMReplacementTokens tokens)
        {
            // These three base keys (ResourceName from VMName, SubscriptionId, and ResourceId from
            // VMId) open every generator in this class.
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId }
            };

            // The result is reassigned because ObjectParser returns the dictionary to use from
            // here on.
            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        private static ListDictionary GenerateRenewedVmMailReplacements(VMReplacementTokens tokens)
        {
            // Renewal adds ExtendedExpirationMonth and NewVmExpiryDate; the values go into the
            // dictionary as the token object holds them, with no formatting here.
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId },
                { "$(ExtendedExpirationMonth)", tokens.ExtendedExpirationMonth },
                { "$(NewVmExpiryDate)", tokens.NewVmExpiryDate }
            };

            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        /// <summary>
        /// Decommission, expiry and their warnings also carry the business unit and the VM tags;
        /// renewal and no-expiration mails do not.
        /// </summary>
        private static ListDictionary GenerateVmDecomMailReplacements(VMReplacementTokens tokens)
        {
            // The final decommission mail has no countdown token, unlike its warning.
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId },
                { "$(BusinessUnit)", tokens.BusinessUnit}
            };
            // Tags is read without a null check, so a null list throws here.
            if (tokens.Tags.Count > 0)
                AddTagsToListDictionary(tokens, addrs);

            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        private static ListDictionary GenerateVmDecomWarningMailReplacements(VMReplacementTokens tokens)
        {
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId },
                { "$(RemainingVmDecommissionDays)", tokens.RemainingVmDecommissionDays },
                { "$(BusinessUnit)", tokens.BusinessUnit}
            };
            // With zero tags the ForEach is skipped, and the mail carries only the fixed tokens
            // and whatever ObjectParser adds.
            if (tokens.Tags.Count > 0)
                AddTagsToListDictionary(tokens, addrs);

            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        private static ListDictionary GenerateExpiredVmMailReplacements(VMReplacementTokens tokens)
        {
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId },
                { "$(BusinessUnit)", tokens.BusinessUnit}
            };
            // The expired-VM token set matches the decommission set key for key, so the two mails
            // differ only in template and subject.
            if (tokens.Tags.Count > 0)
                AddTagsToListDictionary(tokens, addrs);

            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        private static ListDictionary GenerateVmExpiryWarningMailReplacements(VMReplacementTokens tokens)
        {
            var addrs = new ListDictionary
            {
                { "$(ResourceName)", tokens.VMName },
                { "$(SubscriptionId)", tokens.SubscriptionId },
                { "$(ResourceId)", tokens.VMId },
                { "$(RemainingVmExpiryDays)", tokens.RemainingVmExpiryDays },
                { "$(BusinessUnit)", tokens.BusinessUnit}
            };
            // Tags go in after the countdown and business unit keys, so a tag whose name equals
            // one of those keys throws here rather than replacing it.
            if (tokens.Tags.Count > 0)
                AddTagsToListDictionary(tokens, addrs);

            addrs = ObjectParser.AddPropertiesToListDictionary(tokens, addrs);
            return addrs;
        }

        /// <summary>
        /// Tag names become placeholder keys verbatim. ListDictionary.Add throws ArgumentException
        /// on a duplicate key, so a tag whose name matches an existing token, or two tags with the
        /// same name, stop the mail.
        /// </summary>
        private static ListDictionary AddTagsToListDictionary(VMReplacementTokens tokens, ListDictionary addrs)
        {
            // GetTag() is called twice per tag, once for the name and once for the value. A tag
            // named Env with value Prod adds the key Env, not $(Env), unlike the fixed tokens
            // above.
            tokens.Tags.ForEach(t => addrs.Add(t.GetTag().TagName, t.GetTag().TagValue));
            // The same dictionary that was passed in is returned, and the callers ignore the
            // result because the tags are added to addrs in place.
            return addrs;
        }               

    }
}
