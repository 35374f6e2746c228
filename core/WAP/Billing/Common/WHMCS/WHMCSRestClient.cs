/*
 * Wraps a billing API that takes form-posted key/value pairs and replies with JSON. Most public
 * methods build pairs and pass them to SendAsyncWithRetry. That method calls SendAsync, which
 * URL-encodes the pairs after a fixed credential prefix, posts them to the base address and parses
 * the reply as a JSON object. The constructor hashes the password once and stores the prefix, and
 * the single HttpClient it creates is shared by every request until Dispose releases it.
 * Higher-level methods chain calls: CancelSubscriptionAsync finds a client by email, lists its
 * products and deletes or cancels the orders tied to a subscription. Which retry overload a method
 * uses decides whether an API error result throws or comes back to the caller as data.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
using SelbeLix.WAP.Billing.Common.WHMCS.Utilities;
using SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts;
using Client = SelbeLix.WAP.Billing.Common.WHMCS.DataContracts.Client;
using JsonConvert = Newtonsoft.Json.JsonConvert;

#endregion

namespace SelbeLix.WAP.Billing.Common.WHMCS
{
    /// <summary>
    /// Keeps one HttpClient and one credential prefix for its whole lifetime. It is disposable
    /// because of the HttpClient, and its methods share no other mutable state.
    /// </summary>
    public class WHMCSRestClient : IDisposable
    {
        #region Fields

        /// <summary>
        /// Created in the constructor with the caller's base address and disposed in Dispose. Every
        /// request posts to that address itself, because SendAsync passes an empty relative URI.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Holds the URL-encoded credentials and response type, ending in '&amp;' so SendAsync can
        /// append the action pairs directly. It is built once because neither the hash nor the
        /// encoding changes for an instance.
        /// </summary>
        private readonly string queryPrefix;

        public static readonly string InvoiceCreatedEmailName = "Invoice Created";

        #endregion Fields

        #region Constructors
        public WHMCSRestClient(Uri baseAddress, string username, string password)
        {
            // The password is sent as the lowercase hex MD5 of its UTF-8 bytes, not as given.
            using (var md5 = MD5.Create())
            {
                var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
                // MD5 yields 16 bytes, so the capacity is 32 characters, two hex digits per byte.
                var sb = new StringBuilder(hashBytes.Length*2);

                for (var i = 0; i < hashBytes.Length; i++)
                {
                    // The x2 format pads each byte to two lowercase digits, so byte 10 becomes 0a
                    // and the result is always 32 characters long.
                    sb.AppendFormat("{0:x2}", hashBytes[i]);
                }

                password = sb.ToString();
            }

            // A null or blank username is dropped by EncodePairs. For username admin the prefix is
            // username=admin&password= followed by 32 hex characters, then &responsetype=json&.
            queryPrefix = EncodePairs(new Dictionary<string, string>() {
                        {"username", username},
                        {"password", password},
                        {"responsetype", "json"}
                    }) + "&";

            this.httpClient = new HttpClient()
            {
                BaseAddress = baseAddress
            };
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Maps the notification state to the delete flag. Suspended deletes the matching orders
        /// outright; every other state moves them to pending and then cancels them.
        /// </summary>
        public async Task DeleteSubscriptionAsync(Microsoft.WindowsAzure.Server.Management.Subscription subscription, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
            if (state == Microsoft.WindowsAzure.Server.AdminManagement.NotificationState.Suspended)
            {
                await CancelSubscriptionAsync(subscription, true);
            }
            else
            {
                await CancelSubscriptionAsync(subscription, false);
            }
        }
        public async Task CancelSubscriptionAsync(Microsoft.WindowsAzure.Server.Management.Subscription subscription, bool isDelete = false)
        {
            // This argument check is the only one that throws; a missing client is not an error
            // and ends the method quietly.
            if (subscription == null || string.IsNullOrWhiteSpace(subscription.SubscriptionID))
            {
                Log.WriteWarning(GetType().Name, "DeleteSubscriptionInvalidArguments");
                throw new ArgumentException("subscription");
            }

            Log.WriteInfo(GetType().Name, "DeleteSubscriptionStart", subscription.SubscriptionID);
            // Query client.
            var client = await GetClientAsync(subscription.AccountAdminLiveEmailId);
            // Returns without writing the completion log entry when no client matches the
            // subscription admin's email.
            if (client == null || string.IsNullOrEmpty(client.Id))
            {
                return;
            }

            // Get Products
            var clientProducts = await GetClientProductsAsync(client.Id);
            foreach (var cp in clientProducts)
            {
                // The field name is matched exactly with ==, while the value comparison below
                // ignores case, so a field whose name differs only in case is not found here.
                var subs = cp.CustomFields.CustomField.FirstOrDefault(s => s.Name == "SubscriptionID");
                // Every product carrying the subscription id is handled, not only the first. Each
                // call below uses the throwing overload, so an API error stops the loop and leaves
                // later products as they were.
                if (subs != null && !string.IsNullOrEmpty(subs.Value) && subs.Value.Equals(subscription.SubscriptionID, StringComparison.OrdinalIgnoreCase))
                {
                    // Cancel it.
                    if (isDelete)
                    {
                        await this.DeleteOrderAsync(cp.OrderId);
                    }
                    else
                    {
                        // Each order is first set to pending and then cancelled, as two awaited
                        // calls in that order.
                        await this.PendingOrderAsync(cp.OrderId);
                        await this.CancelOrderAsync(cp.OrderId);
                    }
                }
            }

            Log.WriteInfo(GetType().Name, "DeleteSubscriptionCompleted", subscription.SubscriptionID);
        }

        /// <summary>
        /// Uses the default overload, so an API error result reaches the caller as
        /// InvalidOperationException.
        /// </summary>
        public async Task PendingOrderAsync(string orderId)
        {
            var r = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "pendingorder"),
                                              new KeyValuePair<string, string>("orderid", orderId));
        }

        /// <summary>
        /// Same request shape as PendingOrderAsync with the cancelorder action, and it throws on an
        /// error result in the same way.
        /// </summary>
        public async Task CancelOrderAsync(string orderId)
        {
            var r = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "cancelorder"),
                                              new KeyValuePair<string, string>("orderid", orderId));
        }

        /// <summary>
        /// Same shape again with deleteorder. CancelSubscriptionAsync calls this instead of pending
        /// plus cancel when isDelete is true.
        /// </summary>
        public async Task DeleteOrderAsync(string orderId)
        {
            var r = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "deleteorder"),
                                              new KeyValuePair<string, string>("orderid", orderId));
        }

        public async Task<Currency[]> GetCurrenciesAsync()
        {
            var jcur = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "getcurrencies"));

            // The API currently will return either an object or an array containing the objects that were found.
            var jarray = jcur.PropertyLookupSafe("currencies", "currency");
            return jarray.ToObjectSafe<Currency[]>();
        }

        /// <summary>
        /// Each filter is added only when it is non-empty, so with no arguments only the action is
        /// sent.
        /// </summary>
        public async Task<ClientProduct[]> GetClientProductsAsync(string clientId = null, string productId = null, string serviceId = null)
        {
            Dictionary<string, string> colloc = new Dictionary<string, string>();
            colloc.Add("action", "getclientsproducts");
            if (!string.IsNullOrEmpty(clientId))
            {
                colloc.Add("clientid", clientId);
            }
            if (!string.IsNullOrEmpty(productId))
            {
                colloc.Add("pid", productId);
            }
            if (!string.IsNullOrEmpty(serviceId))
            {
                colloc.Add("serviceid", serviceId);
            }

            var product = await SendAsyncWithRetry(colloc.ToArray());

            // If nothing was found this could be null
            var jsonproducts = product.PropertyLookupSafe("products", "product");
            // The ?? supplies an empty array for a null conversion, so callers such as
            // CancelSubscriptionAsync can enumerate the result without a null check.
            return jsonproducts.ToObjectSafe<ClientProduct[]>() ?? new ClientProduct[] { };
        }

        /// <summary>
        /// Sends the same body as GetClientProductsAsync given only serviceId. Both paths drop an
        /// empty serviceid: one by its own check, the other in EncodePairs.
        /// </summary>
        public async Task<ClientProduct[]> GetClientProductByServiceId(string serviceId)
        {
            var product = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "getclientsproducts"),
                                                  new KeyValuePair<string, string>("serviceid", serviceId));

            // If nothing was found this could be null
            var jsonproducts = product.PropertyLookupSafe("products", "product");
            return jsonproducts.ToObjectSafe<ClientProduct[]>() ?? new ClientProduct[] { };
        }

        /// <summary>
        /// Sends the custom fields as a base64 string in PHP serialized-array form, together with
        /// the notes and an optional next due date. The returned result is stamped with clientId,
        /// which the request itself never sends.
        /// </summary>
        public async Task<CreateInvoiceResult> UpdateClientProductsAsync(string clientId, string productServiceId, CustomFields customFields, string notes, DateTime? nextDueDate = null)
        {
            // Store custom fields as named arrays.
            var sb = new StringBuilder("a:");
            // The count prefix must equal the number of key/value entries that follow. For one
            // field with Id 7 and Value abc, the string is a:1:{s:1:"7";s:3:"abc";}.
            sb.Append(customFields.CustomField.Length).Append(":{");
            foreach (var cf in customFields.CustomField)
            {
                // A null value becomes an empty string, encoded as s:0:"", so every field still
                // contributes one pair. Id must be non-null because its Length is read.
                var value = cf.Value ?? string.Empty;
                var vlen = value.Length;
                // The lengths are character counts. They match the ASCII byte counts of the
                // encoded string only while Id and Value contain only ASCII characters.
                sb.AppendFormat("s:{0}:\"{1}\";s:{2}:\"{3}\";", cf.Id.Length, cf.Id, vlen, value);
            }
            var s = sb.Append('}').ToString();

            // To Base64 String.
            var cv = Convert.ToBase64String(Encoding.ASCII.GetBytes(s));

            var colloc = new List<KeyValuePair<string, string>>();
            colloc.Add(new KeyValuePair<string, string>("action", "updateclientproduct"));
            colloc.Add(new KeyValuePair<string, string>("serviceid", productServiceId));
            // A null or empty notes value is removed by EncodePairs, so the notes key is then not
            // sent at all.
            colloc.Add(new KeyValuePair<string, string>("notes", notes));
            colloc.Add(new KeyValuePair<string, string>("customfields", cv));

            if (nextDueDate.HasValue)
            {
                // This date uses dashes, unlike the yyyyMMdd dates the invoice methods send.
                colloc.Add(new KeyValuePair<string, string>("nextduedate", nextDueDate.Value.ToString("yyyy-MM-dd")));
            }

            var result = await SendAsyncWithRetry(colloc.ToArray());
            var cir = result.ToObjectSafe<CreateInvoiceResult>();
            cir.ClientId = clientId;
            return cir;
        }

        /// <summary>
        /// Lists all products with no group filter. The ?? turns a null conversion into an empty
        /// array.
        /// </summary>
        public async Task<Product[]> GetProductsAsync()
        {
            var prod = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "getproducts")
            );
            var products = prod.PropertyLookupSafe("products", "product");
            return products.ToObjectSafe<Product[]>() ?? new Product[] { }; // Return empty array if null.
        }

        /// <summary>
        /// A null or empty group id is dropped by EncodePairs, which makes this request identical
        /// to the parameterless overload.
        /// </summary>
        public async Task<Product[]> GetProductsAsync(string productGroupId)
        {
            var prod = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "getproducts"),
                                                 new KeyValuePair<string, string>("gid", productGroupId));

            var products = prod.PropertyLookupSafe("products", "product");
            return products.ToObjectSafe<Product[]>() ?? new Product[] { }; // Return empty array if null.
        }

        public async Task<Product> GetProductAsync(string productGroupId, string productId)
        {
            var prod = await SendAsyncWithRetry(new KeyValuePair<string, string>("action", "getproducts"),
                                                 new KeyValuePair<string, string>("gid", productGroupId),
                                                 new KeyValuePair<string, string>("pid", productId));

            // With both the group and the product filter, only the first returned product is kept.
            // The ?. yields null when no array was converted.
            var products = prod.PropertyLookupSafe("products", "product").ToObjectSafe<Product[]>();
            return products?.FirstOrDefault();
        }

        /// <summary>
        /// Searches clients by email and converts only the first match. Callers treat a null or
        /// Id-less result as not found, as CancelSubscriptionAsync does.
        /// </summary>
        public async Task<Client> GetClientAsync(string email)
        {
            var jcl = await SendAsyncWithRetry(
                        new KeyValuePair<string, string>("action", "getclients"),
                        new KeyValuePair<string, string>("search", email));

            var clients = jcl.PropertyLookupSafe("clients", "client").FirstSafe().ToObjectSafe<Client>();
            return clients;
        }

        /// <summary>
        /// Pages through all clients, setting limitstart to the server's startnumber plus
        /// numreturned. With totalresults 60 and pages of 25, limitstart goes 25, 50, 60, and the
        /// loop stops because 60 is not below 60.
        /// </summary>
        public async Task<Client[]> GetClientsAsync()
        {
            int limitStart = 0;
            int upperIndex = 0, currentCount = 0;
            List<Client> clients = new List<Client>();
            do
            {
                var jcl = await SendAsyncWithRetry(
                          new KeyValuePair<string, string>("action", "getclients"),
                          new KeyValuePair<string, string>("limitstart", limitStart.ToString()));

                var result = jcl;
                currentCount = result.PropertyLookupSafe("numreturned").ToObjectSafe<int>();
                upperIndex = result.PropertyLookupSafe("totalresults").ToObjectSafe<int>();
                limitStart = result.PropertyLookupSafe("startnumber").ToObjectSafe<int>();
                limitStart += currentCount;

                var whmcsClients = result.PropertyLookupSafe("clients", "client").ToObjectSafe<Client[]>();
                // A page with no client list ends paging and returns the clients collected so far.
                if (whmcsClients == null)
                {
                    break;
                }

                clients.AddRange(whmcsClients);

            } while (limitStart < upperIndex);

            return clients.ToArray();
        }

        public async Task<ClientDetails> GetClientDetailsAsync(string clientId)
        {
            var jcl = await SendAsyncWithRetry(
                        new KeyValuePair<string, string>("action", "getclientsdetails"),
                        new KeyValuePair<string, string>("clientid", clientId));

            return jcl.ToObjectSafe<ClientDetails>();
        }

        /// <summary>
        /// Only the email is supplied, with skipvalidation and noemail both set. The new client's
        /// id is read from the clientid property of the reply.
        /// </summary>
        public async Task<string> AddClientAsync(string emailId)
        {
            var jcl = await SendAsyncWithRetry(
                        new KeyValuePair<string, string>("action", "addclient"),
                        new KeyValuePair<string, string>("email", emailId),
                        new KeyValuePair<string, string>("skipvalidation", "true"),
                        new KeyValuePair<string, string>("noemail", "true"));

            var clientId = jcl.PropertyLookupSafe("clientid").ToObjectSafe<string>();
            return clientId;
        }

        public async Task<ClientCreditsResult> GetClientCreditsAsync(string clientId)
        {
            // These calls pass true, so an API error result throws instead of being returned.
            var jcl = await SendAsyncWithRetry(true,
                        new KeyValuePair<string, string>("action", "getcredits"),
                        new KeyValuePair<string, string>("clientid", clientId));

            var result = jcl;
            Log.WriteDebug(GetType().Name, "GetCredits Result:\n" + result);
            return result.ToObjectSafe<ClientCreditsResult>();
        }

        /// <summary>
        /// serviceids[0] passes the single service as the first element of an array parameter.
        /// Because the throwing overload is used, an error result raises before LatestInvoiceId is
        /// logged.
        /// </summary>
        public async Task<GenInvoicesResult> GenerateInvoiceAsync(string clientUserId, string productServiceId)
        {
            var jcl = await SendAsyncWithRetry(true,
                        new KeyValuePair<string, string>("action", "geninvoices"),
                        new KeyValuePair<string, string>("clientid", clientUserId),
                        new KeyValuePair<string, string>("serviceids[0]", productServiceId),
                        new KeyValuePair<string, string>("noemails", "true"));

            var result = jcl.ToObjectSafe<GenInvoicesResult>();
            Log.WriteDebug(GetType().Name, "GenInvoice Result - LatestInvoiceid: " + result.LatestInvoiceId + " Result: " + result.Result);
            return result;
        }

        /// <summary>
        /// Makes no request. It looks for a field named SubscriptionId in any case under the
        /// current culture, so SubscriptionID also matches, then compares the values the same way.
        /// Two null values compare equal, so a field without a value matches a null subscriptionId.
        /// </summary>
        public bool IsSubscriptionMatch(CustomFields customFields, string subscriptionId)
        {
            if (customFields == null || customFields.CustomField == null)
            {
                return false;
            }

            CustomField customField = customFields.CustomField.FirstOrDefault(f => String.Equals("SubscriptionId", f.Name, StringComparison.CurrentCultureIgnoreCase));
            if (customField == null)
            {
                return false;
            }

            return String.Equals(customField.Value, subscriptionId, StringComparison.CurrentCultureIgnoreCase);
        }

        public async Task<WHMCSInvoice> GetInvoiceAsync(string invoiceId)
        {
            // These calls pass false: on an API error the raw result object is returned, and after
            // repeated transport failures null is returned, which the caller reports.
            var jcl = await SendAsyncWithRetry(false,
                                                new KeyValuePair<string, string>("action", "getinvoice"),
                                                new KeyValuePair<string, string>("invoiceid", invoiceId));

            var result = jcl.ToObjectSafe<WHMCSInvoice>();
            // The ?. operators let a null reply be logged and returned without being dereferenced.
            Log.WriteDebug(GetType().Name, "GetInvoice Result - InvoiceId: " + result?.invoiceid + " IsSuccess: " + result?.IsSuccess);
            return result;
        }

        /// <summary>
        /// Rewrites a generated invoice. It can zero out the single existing line, then sets the
        /// dates, status Unpaid and payment method, and adds one new line per billing line item.
        /// Apart from the line-count check, failures come back inside the result rather than as
        /// exceptions.
        /// </summary>
        public async Task<CreateInvoiceResult> UpdateInvoiceAsync(WHMCSInvoice invoice, DateTime invoiceDate, DateTime dueDate, string paymentmethod, bool isSendInvoice, bool updateFirstLineItem, string firstLineDescription, IBillingInvoiceData invoiceData)
        {
            string whmcsInvoiceId = invoice.invoiceid;

            Dictionary<string, string> colloc = new Dictionary<string, string>();
            colloc.Add("action", "updateinvoice");
            colloc.Add("invoiceid", whmcsInvoiceId);

            if (invoice.items != null && invoice.items.item != null)
            {
                var invoiceItemsCount = invoice.items.item.Count;
                // An invoice that already has two or more lines is rejected before any request is
                // sent.
                if (invoiceItemsCount > 1)
                {
                    throw new ApplicationException("Generated Invoice has more than one line item, even before updating actuals.\nInvoice Id: " + whmcsInvoiceId + "\nLine Item count: " + invoiceItemsCount);
                }

                // The existing line is addressed by its own id, so id 42 gives
                // itemdescription[42]. Its amount is set to 0 so that only the new lines carry
                // charges.
                if (updateFirstLineItem && invoiceItemsCount == 1)
                {
                    var item = invoice.items.item[0];
                    var itemid = string.Format("[{0}]", item.id);
                    colloc.Add("itemdescription" + itemid, firstLineDescription);
                    colloc.Add("itemamount" + itemid, 0.ToString());
                    colloc.Add("itemtaxed" + itemid, "1");
                }
            }

            // Invoice dates use the compact yyyyMMdd form, with no separators.
            colloc.Add("date", invoiceDate.ToString("yyyyMMdd"));
            colloc.Add("duedate", dueDate.ToString("yyyyMMdd"));
            colloc.Add("status", "Unpaid");
            if (!string.IsNullOrEmpty(paymentmethod))
            {
                colloc.Add("paymentmethod", paymentmethod);
            }

            int itemcount = 0;
            var periodStart = invoiceData.InvoiceStartTime.GetDateTimeAtThisMonth();
            // The period ends one day before the same day a month later, so a period starting on
            // the first of a 30-day month ends on its 30th.
            var periodEnd = periodStart.AddMonths(1).AddDays(-1);
            string billingPeriodInfo = periodStart.ToShortDateString() + " - " + periodEnd.ToShortDateString();
            if (invoiceData.InvoiceLineItems != null)
            {
                foreach (var item in invoiceData.InvoiceLineItems)
                {
                    // New lines are indexed from 0, independently of the existing line's id.
                    var itemid = string.Format("[{0}]", itemcount);
                    // A line with quantity 1, no units and a unit price equal to its amount is
                    // sent with its bare description. Any other line gets a units line and a
                    // billing period line appended.
                    if (item.Quantity == 1 && string.IsNullOrEmpty(item.Units) && item.UnitPrice == item.Amount)
                    {
                        colloc.Add("newitemdescription" + itemid, item.Description);
                    }
                    else
                    {
                        StringBuilder itemDescription = new StringBuilder();
                        itemDescription.AppendLine(item.Description);
                        var unitsInformation = string.Format("Units: {0} {1}", item.Quantity, item.Units);
                        itemDescription.AppendLine(unitsInformation);
                        itemDescription.AppendLine("Period: " + billingPeriodInfo);
                        var itemDescr = itemDescription.ToString();
                        colloc.Add("newitemdescription" + itemid, itemDescr);
                    }

                    // Rounded to two decimal places and formatted with the invariant culture, so
                    // the decimal separator is always a dot whatever the server's culture.
                    colloc.Add("newitemamount" + itemid, Math.Round(item.Amount, 2).ToString(CultureInfo.InvariantCulture));
                    colloc.Add("newitemtaxed" + itemid, 1.ToString());
                    itemcount++;
                }
            }

            // The non-throwing overload is used, so an error result comes back as data. A failed
            // send yields null, which the next line replaces with an error result.
            var jcl = await SendAsyncWithRetry(false,
                                                colloc.ToArray());

            var result = jcl.ToObjectSafe<CreateInvoiceResult>() ?? new CreateInvoiceResult { Result = "error", Message = "No response received when updating invoice id: '" + whmcsInvoiceId + "'" };
            Log.WriteDebug(GetType().Name, "UpdateInvoice Result - InvoiceId: " + result.InvoiceId + " IsSuccess: " + result.IsSuccess);
            return result;
        }

        /// <summary>
        /// Resolves the email to a client first. An unknown email returns an error result without
        /// sending createinvoice.
        /// </summary>
        public async Task<CreateInvoiceResult> CreateInvoiceAsync(string email, DateTime invoiceDate, DateTime dueDate, string paymentmethod, bool isSendInvoice, IDictionary<string, decimal> items)
        {
            var clientUser = await GetClientAsync(email);
            if (clientUser == null)
            {
                return new CreateInvoiceResult { Result = "error", Message = "No client user exist for email id: '" + email + "'" };
            }

            Dictionary<string, string> colloc = new Dictionary<string, string>();
            colloc.Add("action", "createinvoice");
            colloc.Add("userid", clientUser.Id);
            colloc.Add("date", invoiceDate.ToString("yyyyMMdd"));
            colloc.Add("duedate", dueDate.ToString("yyyyMMdd"));
            if (!string.IsNullOrEmpty(paymentmethod))
            {
                colloc.Add("paymentmethod", paymentmethod);
            }
            // bool.ToString produces True or False.
            colloc.Add("sendinvoice", isSendInvoice.ToString());

            // Items are numbered from 1, so two items give itemdescription1 and itemdescription2.
            // The dictionary's enumeration order decides which item gets which number.
            int itemcount = 1;
            foreach (var item in items)
            {
                colloc.Add("itemdescription" + itemcount, item.Key);
                // Math.Round on a decimal defaults to rounding halves to even, so 12.345 becomes
                // 12.34 and 12.355 becomes 12.36.
                colloc.Add("itemamount" + itemcount, Math.Round(item.Value, 2).ToString(CultureInfo.InvariantCulture));
                // Every item is marked as not taxed, using the string False.
                colloc.Add("itemtaxed" + itemcount, bool.FalseString);
                itemcount++;
            }


            // IsRetrySafe excludes createinvoice from retries, so a failed send happens once and
            // yields null here.
            var jcl = await SendAsyncWithRetry(false,
                                                colloc.ToArray());

            var result = jcl.ToObjectSafe<CreateInvoiceResult>() ?? new CreateInvoiceResult { Result = "error", Message = "No response received when creating invoice for email id: '" + email + "'" };
            result.ClientId = clientUser.Id;
            return result;
        }
        /// <summary>
        /// Sends the named message for the given entity id. A null reply becomes an error result
        /// instead of an exception.
        /// </summary>
        public async Task<GenericResult> SendEmailAsync(string messageName, string entityId)
        {
            var jcl = await SendAsyncWithRetry(false,
                                    new KeyValuePair<string, string>("action", "sendemail"),
                                    new KeyValuePair<string, string>("messagename", messageName),
                                    new KeyValuePair<string, string>("id", entityId));

            var result = jcl.ToObjectSafe<GenericResult>() ?? new GenericResult { Result = "error", Message = "No response received when sending email for id: '" + entityId + "'" };
            Log.WriteDebug(GetType().Name, "SendEmail Result: " + result.Result);
            return result;
        }

        /// <summary>
        /// Returns the retry task without awaiting it. Because the throwing overload is used, an
        /// error result surfaces as InvalidOperationException when the caller awaits.
        /// </summary>
        public Task DeleteClientAsync(string clientId)
        {
            return SendAsyncWithRetry(new KeyValuePair<string, string>("action", "deleteclient"),
                                    new KeyValuePair<string, string>("clientid", clientId));
        }

        /// <summary>
        /// A null productId or addOnId becomes a default pair with a null key, which EncodePairs
        /// drops, so only the ids actually given are sent. The enum name is lowercased, so a value
        /// named Monthly is sent as monthly. addorder is never retried.
        /// </summary>
        public async Task<string> AddOrderAsync(
                                                string clientId,
                                                string paymentMethod,
                                                BillingCycle billingCycle,
                                                string productId = null,
                                                string addOnId = null)
        {
            // pid or addonId must be specified
            var jcl = await SendAsyncWithRetry(
                                        new KeyValuePair<string, string>("action", "addorder"),
                                        new KeyValuePair<string, string>("clientid", clientId),
                                        new KeyValuePair<string, string>("billingcycle", billingCycle.ToString().ToLowerInvariant()),
                                        new KeyValuePair<string, string>("paymentmethod", paymentMethod),
                                        productId != null ? new KeyValuePair<string, string>("pid", productId) : default(KeyValuePair<string, string>),
                                        addOnId != null ? new KeyValuePair<string, string>("addonid", addOnId) : default(KeyValuePair<string, string>));

            var orderId = jcl.PropertyLookupSafe("orderid").ToObjectSafe<string>();
            return orderId;
        }

        /// <summary>
        /// Takes the first order of the returned array. A null array yields null, but First throws
        /// on an empty one.
        /// </summary>
        public async Task<Order> GetOrderAsync(string orderId)
        {
            var jcl = await SendAsyncWithRetry(
                                    new KeyValuePair<string, string>("action", "getorders"),
                                    new KeyValuePair<string, string>("id", orderId));

            var order = jcl.PropertyLookupSafe("orders", "order").ToObjectSafe<Order[]>();
            return order?.First();
        }

        /// <summary>
        /// Lists orders without filters. Unlike the product methods, there is no ?? here, so a null
        /// conversion is returned as null.
        /// </summary>
        public async Task<Order[]> GetOrdersAsync()
        {
            var jcl = await SendAsyncWithRetry(
                                    new KeyValuePair<string, string>("action", "getorders"));

            var orders = jcl.PropertyLookupSafe("orders", "order").ToObjectSafe<Order[]>();
            return orders;
        }

        /// <summary>
        /// The flag is lowercased to true or false. The task is returned without awaiting, so
        /// failures surface at the caller's await.
        /// </summary>
        public Task AcceptOrderAsync(string orderId, bool sendEmail = false)
        {
            var task = SendAsyncWithRetry(
                                    new KeyValuePair<string, string>("action", "acceptorder"),
                                    new KeyValuePair<string, string>("orderid", orderId),
                                    new KeyValuePair<string, string>("sendemail", sendEmail.ToString().ToLowerInvariant()));

            return task;
        }

        /// <summary>
        /// Adds the product.
        /// </summary>
        /// <param name="productGroupId">The product group id.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="type">The object type of the product, in order to simply the UI. It is one of hostingaccount, reselleraccount, server or other leaving the default.</param>
        /// <returns>A Task producing the product id.</returns>
        public async Task<string> AddProductAsync(string productGroupId, string productName, string type = "other")
        {
            // The new product's id is read from the pid property of the reply.
            var p = await SendAsyncWithRetry(
                                    new KeyValuePair<string, string>("action", "addproduct"),
                                    new KeyValuePair<string, string>("type", type),
                                    new KeyValuePair<string, string>("gid", productGroupId),
                                    new KeyValuePair<string, string>("name", productName));

            return p.PropertyLookupSafe("pid").ToObjectSafe<string>();
        }
        /// <summary>
        /// Joins pairs as key=value separated by &amp;, URL-encoding only the values, so a key such
        /// as serviceids[0] keeps its brackets. A pair with a null or blank key or value is
        /// dropped: {a, "x y"} and {b, ""} give a=x+y.
        /// </summary>
        private static string EncodePairs(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            var segments = from p in pairs.ToList()
                           where !string.IsNullOrWhiteSpace(p.Key) &&
                                 !string.IsNullOrWhiteSpace(p.Value)
                           select p.Key + "=" + HttpUtility.UrlEncode(p.Value);

            return String.Join("&", segments);
        }


        /// <summary>
        /// Default overload used by most methods; an API error result throws.
        /// </summary>
        private async Task<Newtonsoft.Json.Linq.JObject> SendAsyncWithRetry(params KeyValuePair<string, string>[] pairs)
        {
            return await SendAsyncWithRetry(true, pairs);
        }

        /// <summary>
        /// Runs SendAsync at most four times, the first try plus three retries, and logs every
        /// exception. An API error result, or a failed addorder or createinvoice call, is not
        /// retried. After the last failure it rethrows only when isThrowOnErrorResult is true;
        /// otherwise it returns null. The do/while posts the increment, so retryCount is 3 on the
        /// last catch.
        /// </summary>
        private async Task<Newtonsoft.Json.Linq.JObject> SendAsyncWithRetry(bool isThrowOnErrorResult, params KeyValuePair<string, string>[] pairs)
        {
            // Attempts run back to back, with no delay between them.
            int retryCount = 0;
            do
            {
                try
                {
                    return await SendAsync(isThrowOnErrorResult, pairs);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(GetType().Name, "WHMCSRestClient: SendAsync threw exception.\nRetry Count: " + retryCount + "\nException:\n" + ex);
                    // The InvalidOperationException thrown for an "error" result is not retried,
                    // and non-idempotent actions such as addorder or createinvoice are sent once.
                    var isLastAttempt = retryCount >= 3 || ex is InvalidOperationException || !IsRetrySafe(pairs);
                    if (isLastAttempt && isThrowOnErrorResult)
                    {
                        throw;
                    }
                    if (isLastAttempt)
                    {
                        return null;
                    }
                }
            } while (retryCount++ < 3);

            // Not reached: the last attempt returns null or rethrows in the catch above.
            return null;
        }

        /// <summary>
        /// Only addorder and createinvoice are treated as unsafe to resend. Every other action may
        /// be sent up to four times.
        /// </summary>
        private static bool IsRetrySafe(KeyValuePair<string, string>[] pairs)
        {
            return !pairs.Any(p => p.Key == "action" && (p.Value == "addorder" || p.Value == "createinvoice"));
        }

        /// <summary>
        /// Posts the credential prefix plus the encoded pairs as a form body and parses the reply
        /// as a JSON object.
        /// </summary>
        private async Task<Newtonsoft.Json.Linq.JObject> SendAsync(bool isThrowOnErrorResult, params KeyValuePair<string, string>[] pairs)
        {
            var actionQuery = EncodePairs(pairs);
            var queryString = queryPrefix + actionQuery;

            Log.WriteDebug(GetType().Name, "WHMCSRestClient Query:\n" + actionQuery);
            // An empty request URI sends the POST to BaseAddress itself, and the credentials
            // travel in the body rather than in the URL.
            var response =
                await
                    httpClient.PostAsync(String.Empty,
                                         new StringContent(queryString,
                                                                 Encoding.ASCII, "application/x-www-form-urlencoded"));

            Log.WriteDebug(GetType().Name, "WHMCSRestClient Response Status Code: " + response.StatusCode);
            // A non-success HTTP status throws here, and SendAsyncWithRetry retries it unless the
            // action must not be sent twice.
            response.EnsureSuccessStatusCode();

            string content = null;
            if (response.Content != null)
            {
                content = await response.Content.ReadAsStringAsync();
                Log.WriteDebug(GetType().Name, "WHMCSRestClient Response Content:\n" + content);
            }
            else
            {
                Log.WriteDebug(GetType().Name, "WHMCSRestClient response.Content is null");
            }
            // The as cast yields null when the reply parses to something other than a JSON object,
            // such as an array.
            var jsonResult = JsonConvert.DeserializeObject(content) as Newtonsoft.Json.Linq.JObject;

            // check for result being error
            if (isThrowOnErrorResult)
            {
                var resultProperty = jsonResult["result"];
                var result = resultProperty.ToStringSafe();
                // The comparison ignores case, so Error and ERROR also throw. SendAsyncWithRetry
                // treats InvalidOperationException as final and does not retry it.
                if (string.Equals(result, "error", StringComparison.OrdinalIgnoreCase))
                {
                    var message = jsonResult["message"];
                    throw new InvalidOperationException(message.ToStringSafe() ?? "UnknownError");
                }
            }
            return jsonResult;
        }

        public void Dispose()
        {
            // Releases the shared HttpClient. The instance should not be used for requests after
            // this call.
            this.httpClient.Dispose();
        }

        #endregion Methods
    }
}
