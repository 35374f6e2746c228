/*
 * Builds the pay-invoice form for a tenant and handles the payment gateway's postback for it. Both
 * paths read the InvoiceMonthlyDataGenerator setting: USER in any letter case means per-user
 * invoices, and anything else, including a missing setting, means per-subscription invoices. That
 * choice decides which repository the invoice id is looked up in. Both paths need the tenant's
 * basic profile, a gateway connection named by gatewayType and a payment profile, and fail with a
 * SelbeLixOpError if any is missing. A successful postback marks the invoice Settled, saves it,
 * then calls the matching InvoiceService hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Api.Models;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Common;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class PaymentsControllerHelper
    {
        /// <summary>
        /// A form is built only for an invoice that exists and is not yet Settled. The repository
        /// from the factory is disposed whether the form is returned or an error is thrown.
        /// </summary>
        public static TenantPaymentCreateDefn GetTenantPaymentCreateDefn(string userId, long invoiceId, string gatewayType,
            CABillingRepoFactory factory, Payment.Services.TenantPaymentService paymentService, string ipAddress, string initiatedBy, string initiatedBySource)
        {
            using (ISelbeLixBillingRepository db = factory.Create())
            {
                // Only the text USER, compared after upper-casing, selects user invoices; a null
                // setting or a null value leaves the subscription path.
                bool monthlyDailyUsagePerUser = (db.GetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration")?.Value)?.ToUpper() == "USER";
                Payment.Contracts.DataContracts.CustomerInvoice customerInvoice = new Payment.Contracts.DataContracts.CustomerInvoice();

                if (!monthlyDailyUsagePerUser)
                {
                    IBillingInvoiceData invoice = new BillingInvoicesRepository(db).GetBillingInvoice(invoiceId);
                    if (invoice == null)
                    {
                        throw new SelbeLixOpError("Invoice not found. Please check the details");
                    }
                    if (invoice.PaymentStatus == InvoicePaymentStatusEnum.Settled)
                    {
                        throw new SelbeLixOpError("Selected Invoice has already been paid for.");
                    }
                    // Both branches produce the same CustomerInvoice contract, so the rest of the
                    // method works the same for either kind of invoice.
                    customerInvoice = InvoiceMapper.MapToCustomerInvoice(invoice);
                }
                else
                {
                    IBillingUserInvoiceData invoice = new BillingUserInvoicesRepository(db).GetUserInvoiceById(invoiceId);
                    if (invoice == null)
                    {
                        throw new SelbeLixOpError("Invoice not found. Please check the details");
                    }
                    if (invoice.PaymentStatus == InvoicePaymentStatusEnum.Settled)
                    {
                        throw new SelbeLixOpError("Selected Invoice has already been paid for.");
                    }
                    customerInvoice = InvoiceMapper.MapUserInvoiceToCustomerInvoice(invoice);
                }
                

                ITenantBasicProfile basicTenantProfile = db.GetTenantProfileByUserId(userId);
                if (basicTenantProfile == null)
                {
                    throw new SelbeLixOpError("Valid Basic Profile has not been setup. Please set it up or contact Administrator.");
                }

                // The billing repository must also implement the payment repository; otherwise
                // this cast throws InvalidCastException.
                var paymentDb = (Payment.Persistence.Sql.IPaymentRepository)db;
                // Gateways are matched by exact name; if several share the name, the first
                // returned is used.
                var gatewayConnection = paymentDb.GetPaymentGatewayConnections()
                    .FirstOrDefault(x => x.Name == gatewayType);

                if (gatewayConnection == null)
                {
                    throw new SelbeLixOpError("No Payment Gateway Connections have been defined. Please contact Administrator.");
                }


                var paymentProfile = paymentDb.GetTenantPaymentProfileByBasicProfileId(basicTenantProfile.Id);
                if (paymentProfile == null)
                {
                    throw new SelbeLixOpError("Valid Payment Profile has not been setup. Please set it up or contact Administrator.");
                }

                var customerProfile = MapToCustomerProfile(basicTenantProfile);

                string value = "<PAYMENT_TOKEN_PLACEHOLDER>"; 
                // The payment definition ties together the invoice, the customer, the gateway
                // connection and the payment profile; both the wizard and the post URL are taken
                // from it.
                var formDefinition = paymentService.GetTenantPaymentDefinition(customerInvoice, customerProfile,
                    gatewayType, gatewayConnection.Id, paymentProfile.Id, value, ipAddress, initiatedBy, initiatedBySource);
                var wizard = formDefinition.ConvertToGenericWizard();

                //Render the view.            
                string postUrl = formDefinition.GetEndPointUrl();
                // The form step is rendered to HTML on the server, with step index 0 and the
                // gateway post URL, so the client receives markup that is ready to post.
                string stepHtmlTemplate = DynamicUIHelper.RenderViewToString("fake",
                    "~/Views/JSViews/_FormStepTemplate.cshtml",
                    new JSViewsFormStepModel("createTenantPaymentForm", "Create Tenant Payment",
                        "create-tenant-payment-step", wizard)
                    {
                        StepIndex = 0,
                        PostUrl = postUrl
                    });


                // Load the HTML into the JSON object.
                var step = wizard.Steps.Single();
                step.Header = "Pay Invoice";
                step.SubHeader = "";
                step.HtmlTemplate = stepHtmlTemplate;

                //Return the object.
                return new TenantPaymentCreateDefn
                {
                    PostUrl = postUrl,
                    WizardJson = JsonConvert.SerializeObject(wizard)
                };
            }
        }
        



        /// <summary>
        /// Post the payment details to the service so it can persist it prior to integration to gateway.
        /// </summary>
        public static InvoicePaymentResultOut PostPayment(TenantPaymentProfileCreatePostBack input, string gatewayType,
            CABillingRepoFactory factory, Payment.Services.TenantPaymentService paymentService, string initiationSource)
        {
            // A SelbeLixOpError is an expected refusal, and its message goes back to the caller
            // without logging. Any other exception is logged with the user id, and its message is
            // returned too. Either way IsSuccess is false and InvoiceId is 0, so the caller never
            // sees an exception.
            try
            {
                return InternalPostPayment(input, gatewayType, initiationSource, factory, paymentService);
            }
            catch (SelbeLixOpError catchedError)
            {

                return new InvoicePaymentResultOut()
                {
                    IsSuccess = false,
                    InvoiceId = 0,
                    Message = catchedError.Message
                };
            }
            catch (Exception catchedError)
            {
                string message = string.Format("Unhandled exception while processing Invoice Payment Postback response. User Id: {0}\nException:\n{1}",
                    input.UserId, catchedError);

                Common.Log.WriteError("InvoiceProcessor", message);

                return new InvoicePaymentResultOut()
                {
                    IsSuccess = false,
                    InvoiceId = 0,
                    Message = catchedError.Message
                };
            }
        }



        private static InvoicePaymentResultOut InternalPostPayment(TenantPaymentProfileCreatePostBack input, string gatewayType, string initiationSource,
            CABillingRepoFactory factory, Payment.Services.TenantPaymentService paymentService)
        {
            using (ISelbeLixBillingRepository db = factory.Create())
            {

                // The gateway's req_reference_number parameter carries the invoice id. First
                // throws if that parameter is absent, and PostPayment then logs and reports it as
                // an unhandled error.
                var userId = input.UserId;
                var tenantBasicProfile = db.GetTenantProfileByUserId(userId);
                if (tenantBasicProfile == null)
                {
                    throw new SelbeLixOpError("You are yet to setup your Basic Profile. Please set it up first.");
                }

                //invoice reference to pay
                var reqReferenceNumber = input.Params.First(pd => pd.Key == "req_reference_number");
                // The setting is read again on postback, and it decides which invoice table the
                // reference number is looked up in.
                bool monthlyDailyUsagePerUser = (db.GetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration")?.Value)?.ToUpper() == "USER";

                if (monthlyDailyUsagePerUser)
                {
                    return UserInvoicePayment(input, gatewayType, initiationSource, paymentService, db, tenantBasicProfile, reqReferenceNumber);
                }
                else
                {
                    return SubInvoicePayment(input, gatewayType, initiationSource, paymentService, db, tenantBasicProfile, reqReferenceNumber);
                }
            }
        }

        private static InvoicePaymentResultOut UserInvoicePayment(TenantPaymentProfileCreatePostBack input, string gatewayType, string initiationSource, Payment.Services.TenantPaymentService paymentService, ISelbeLixBillingRepository db, 
            ITenantBasicProfile tenantBasicProfile, KeyValuePair<string, string> reqReferenceNumber)
        {
            
            //update invoice status.
            long invoiceId = reqReferenceNumber.Value.TryParseLong(0);
            // The id parsed by TryParseLong must match a user invoice. Otherwise the error message
            // includes the whole key-value pair, for example "[req_reference_number, 42]".
            IBillingUserInvoiceData invoice = new BillingUserInvoicesRepository(db).GetUserInvoiceById(invoiceId);
            if (invoice == null)
            {
                throw new SelbeLixOpError("Payment made for an unknown/invalid Invoice Id: " + reqReferenceNumber);
            }


            // The gateway result is requested only after the invoice is known to exist.
            var serviceResult = GetPaymentResult(input, gatewayType, initiationSource, paymentService, db, tenantBasicProfile);
            if (serviceResult.IsSuccess)
            {
                // The invoice is marked Settled only on success, and the change is saved before
                // OnUserInvoicePaid runs with the same repository. On failure the invoice is left
                // unchanged, but its id and the service's message are still returned.
                invoice.PaymentStatus = InvoicePaymentStatusEnum.Settled;
                db.SaveChanges();

                SelbeLix.Billing.WAP.Services.InvoiceService.OnUserInvoicePaid(invoice, db);
            }

            return new InvoicePaymentResultOut()
            {
                IsSuccess = serviceResult.IsSuccess,
                InvoiceId = invoice.Id,
                Message = serviceResult.Message
            };
        }

        /// <summary>
        /// Same steps as UserInvoicePayment, but against subscription invoices and with
        /// OnInvoicePaid as the hook.
        /// </summary>
        private static InvoicePaymentResultOut SubInvoicePayment(TenantPaymentProfileCreatePostBack input, string gatewayType, string initiationSource, Payment.Services.TenantPaymentService paymentService, ISelbeLixBillingRepository db, 
            ITenantBasicProfile tenantBasicProfile, KeyValuePair<string, string> reqReferenceNumber)
        {
            
            //update invoice status.
            long invoiceId = reqReferenceNumber.Value.TryParseLong(0);
            IBillingInvoiceData invoice = new BillingInvoicesRepository(db).GetBillingInvoice(invoiceId);
            if (invoice == null)
            {
                throw new SelbeLixOpError("Payment made for an unknown/invalid Invoice Id: " + reqReferenceNumber);
            }


            var serviceResult = GetPaymentResult(input, gatewayType, initiationSource, paymentService, db, tenantBasicProfile);
            if (serviceResult.IsSuccess)
            {
                // As on the user path, the status is saved before the hook runs, and only when the
                // gateway reported success.
                invoice.PaymentStatus = InvoicePaymentStatusEnum.Settled;
                db.SaveChanges();

                SelbeLix.Billing.WAP.Services.InvoiceService.OnInvoicePaid(invoice, db);
            }

            return new InvoicePaymentResultOut()
            {
                IsSuccess = serviceResult.IsSuccess,
                InvoiceId = invoice.Id,
                Message = serviceResult.Message
            };
        }

        private static Payment.Contracts.Interfaces.IPaymentServiceResult GetPaymentResult(TenantPaymentProfileCreatePostBack input, string gatewayType, string initiationSource, Payment.Services.TenantPaymentService paymentService, ISelbeLixBillingRepository db, ITenantBasicProfile tenantBasicProfile)
        {
            // These are the same gateway and payment profile checks as in the form builder, with a
            // message worded for the tenant.
            var paymentDb = (Payment.Persistence.Sql.IPaymentRepository)db;
            var gatewayConnection = paymentDb.GetPaymentGatewayConnections()
                .FirstOrDefault(x => x.Name == gatewayType);

            if (gatewayConnection == null)
            {
                throw new SelbeLixOpError("No Payment Gateway Connections have been defined. Please contact Administrator.");
            }


            var paymentProfile = paymentDb.GetTenantPaymentProfileByBasicProfileId(tenantBasicProfile.Id);
            if (paymentProfile == null)
            {
                throw new SelbeLixOpError("You do not have a valid Payment Profile setup. Please set it up or contact Administrator.");
            }

            var customerProfile = MapToCustomerProfile(tenantBasicProfile);

            //Actually call the service to do the work
            
            var serviceResult = paymentService.OnCreateTenantPayment(customerProfile, gatewayType,
                gatewayConnection.Id, paymentProfile.Id, input.Params, input.UserId, initiationSource);
            return serviceResult;
        }

        /// <summary>
        /// Map Database profile to data contract
        /// </summary>
        public static Payment.Contracts.DataContracts.CustomerProfile MapToCustomerProfile(ITenantBasicProfile tenantBasicProfile)
        {
            Payment.Contracts.DataContracts.CustomerProfile customerProfile = new Payment.Contracts.DataContracts.CustomerProfile();
            DataMapper.Map(tenantBasicProfile, customerProfile);

            // This is set after DataMapper.Map, so the payment contract carries the billing
            // country's code whatever Map copied.
            customerProfile.BillingCountryCode = tenantBasicProfile.GetBillingCountry().Code;
            return customerProfile;
        }


    }
}
