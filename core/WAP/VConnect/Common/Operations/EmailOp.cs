/*
 * Sends a notification email about one VM configuration to its subscription's administrator and
 * records the outcome on that configuration's status. Execute opens a repository context and loads
 * the configuration by SubscriptionId and VMConfigDataId, so both must be set first. DoExecute
 * then marks the configuration ReadyForExecution and saves it. It then builds replacement tokens,
 * looks up the admin id, fills the mail template and sends the email. Any exception is routed to
 * OnError, which logs it, sets the configuration's status and turns it into an OperationResult.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Specialized;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class EmailOp : VConnectOperation
    {
        private int _vmConfigDataId;
        private string _subscriptionId;
        private ParamValues _templateParams;

        public EmailOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public string OpDescription
        {
            get
            {
                return Resource.EmailOpName;
            }
        }

        public int VMConfigDataId
        {
            get
            {
                return _vmConfigDataId;
            }

            set
            {
                _vmConfigDataId = value;
            }
        }

        public string SubscriptionId
        {
            get
            {
                return _subscriptionId;
            }

            set
            {
                _subscriptionId = value;
            }
        }

        public ParamValues TemplateParams
        {
            get
            {
                return _templateParams;
            }

            set
            {
                _templateParams = value;
            }
        }

        /// <summary>
        /// The context is disposed on both the success and the error path. If GetVMConfig throws, v
        /// stays null, so OnError logs null ids and skips the status update.
        /// </summary>
        public override OperationResult Execute()
        {
            using (var context = base.RepositoryFactory.Create())
            {
                IVMConfigData v = null;
                try
                {
                    v = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    return DoExecute(context, v);
                }
                catch (Exception e)
                {
                    var opMessage = Resource.EmailFailed + e.Message;
                    return OnError(OpDescription, context, v, opMessage, e.ToString());
                }
            }
        }

        private OperationResult DoExecute(IVConnectOpsProviderRepository context, IVMConfigData vmConfig)
        {
            // Saving here commits the queued status before the email is built. A later failure is
            // then recorded by OnError as a further status change instead of being lost.
            VMProvisionExtensions.UpdateStatus(vmConfig, context, Resource.EmailRequestQueued, ResourceConfigOperationStatus.ReadyForExecution);
            context.SaveChanges();
            VMReplacementTokens replacementToken = new VMReplacementTokens(vmConfig);
            // When no subscription data is found, the recipient falls back to an empty string
            // rather than throwing.
            string adminId = context.GetSubscriptionData(((IVMConfig)vmConfig).SubscriptionId)?.AdminId ?? string.Empty;
            // The email goes through a second repository, obtained by casting the factory to
            // IVConnectRepositoryFactory. If that cast fails, it throws and Execute reports the
            // failure.
            SendEmailToAdmin(((IVConnectRepositoryFactory)RepositoryFactory).Create(), replacementToken, adminId);

            return OperationResult.GetSuccess(Resource.EmailSent);
        }
        /// <summary>
        /// Wraps the message with the operation name and logs it with the configuration's id, name
        /// and subscription, each null-safe. The retry flag then picks the outcome. For example,
        /// isRetryable true gives status Accepted and a retryable error, while false gives Failed
        /// and a completed-with-error result.
        /// </summary>
        public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData v, string opMessage,
            string stackTrace = null, bool isRetryable = false)
        {
            opMessage = string.Format(Resource.EmailOpFailedBecause, opName, opMessage);
            EventLogLogger.LogError(string.Format(Resource.EmailOpFailed, ((IVMConfig)v)?.Id, ((IVMConfig)v)?.VMName, ((IVMConfig)v)?.SubscriptionId, opMessage, isRetryable, stackTrace));
            var isSuccess = isRetryable ? ResourceConfigOperationStatus.Accepted : ResourceConfigOperationStatus.Failed;
            return OnError(context, v, isSuccess, opMessage, stackTrace, isRetryable);
        }
        /// <summary>
        /// The status is only written when a configuration was loaded. It always sets the state to
        /// Inactive and attaches the stack trace.
        /// </summary>
        private static OperationResult OnError(IVConnectOpsProviderRepository context, IVMConfigData vmConfig, ResourceConfigOperationStatus status, string message, string stackTrace, bool isRetryable)
        {
            if (vmConfig != null)
            {
                VMProvisionExtensions.UpdateStatus(vmConfig, context, message, status, ResourceConfigState.Inactive, true, stackTrace);
            }

            if (isRetryable)
            {
                return OperationResult.GetRetryableError(message);
            }

            return OperationResult.GetCompletedWithError(message);
        }

        private void SendEmailToAdmin(IVConnectRepository context, VMReplacementTokens replacementToken, string emailTo)
        {
            // These four template tokens are set explicitly. The stored password hash property is
            // unprotected with Constants.PasswordSecretKey before it is placed in the dictionary.
            var listDictMain = new ListDictionary
            {
                { Resource.SubscriptionReplacementTokenName, replacementToken.VMName },
                { Resource.EmaildVMConfigIdReplacementTokenName, replacementToken.SubscriptionId },
                { Resource.EmailVMIpReplacementTokenName, replacementToken.GetCustomProperty(VMCustomPropKeys.PrePrimaryIP)},
                { Resource.EmailVMPasswordReplacementTokenName, DataProtector.Unprotect(replacementToken.GetCustomProperty(VMCustomPropKeys.PreLocalAdminPasswordHash), Constants.PasswordSecretKey)}
            };

            var listDict = ObjectParser.AddPropertiesToListDictionary(replacementToken, listDictMain);
            // The merged dictionary fills the named body template, and the result is sent with the
            // fixed subject.
            string mailBody = MailBodyGenerator.GetMailBody(Resource.EmailBodyTemplateName, listDict);

            EmailHelper.SendEmail(context, emailTo, Resource.EmailSubject, mailBody);
        }
    }
}
