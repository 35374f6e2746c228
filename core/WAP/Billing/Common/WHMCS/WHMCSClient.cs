/*
 * Wraps one billing system in two ways: as an HTTP API client, where form-encoded POSTs go through
 * SendAsync and JSON replies are read with the null-tolerant JSON extensions, and as a direct
 * MySQL client for the tables the API does not cover. The constructor builds a fixed query prefix
 * of credentials and response type, which every API call prepends to its own action pairs. Each
 * database method opens its own short-lived MySqlClient from the shared connection string, so only
 * the HttpClient lives as long as the instance. The methods that pass true to MySqlClient run
 * several statements and then call Commit before the client is disposed.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
    using SelbeLix.WAP.Billing.Common.WHMCS.Utilities;
    using MySql.Data.MySqlClient;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Currency = Common.WHMCS.DataContracts.Currency;
    using Order = Common.WHMCS.DataContracts.Order;
    using Product = Providers.WHMCS.DataContracts.Product;
    using Resources = Providers.WHMCS.Resources;

    public class WHMCSClient : IDisposable
    {
        /// <summary>
        /// Reused by every SendAsync call and released only in Dispose.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Credential and response-type pairs ending in "&amp;", so SendAsync can append the call's
        /// own pairs directly.
        /// </summary>
        private readonly string queryPrefix;
        /// <summary>
        /// Stored unopened and passed to a new MySqlClient on each database call.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// The password is sent as its MD5 digest, not as entered, and the base address is the
        /// exact endpoint that every POST targets.
        /// </summary>
        public WHMCSClient(Uri baseAddress, string username, string password, string connectionString)
        {
            using (var md5 = MD5.Create())
            {
                // The password is hashed as UTF-8, and MD5 always yields 16 bytes.
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
                var builder = new StringBuilder(bytes.Length * 2);

                for (var i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so 16 bytes give a 32-character
                    // string; for example, byte 0x0A is written "0a".
                    builder.AppendFormat("{0:x2}", bytes[i]);
                }

                password = builder.ToString();
            }

            // The pairs go through the same filter as call parameters, so an empty username or
            // password is dropped rather than sent blank.
            this.queryPrefix = WHMCSClient.EncodePairs(new Dictionary<string, string>
                                                       {
                                                           { "username", username },
                                                           { "password", password },
                                                           { "responsetype", "json" }
                                                       }) + "&";

            this.httpClient = new HttpClient { BaseAddress = baseAddress };
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the version straight from the configuration table and returns null when no Version
        /// row exists.
        /// </summary>
        public async Task<string> GetVersionAsync()
        {
            using (var sqlClient = new MySqlClient(this.connectionString))
            {
                // The task is awaited inside this using block, so the client stays open until the
                // reader callback has run.
                return await sqlClient.ExecuteReaderAsync(reader =>
                {
                    if (reader.Read() == false)
                    {
                        return null;
                    }

                    return reader.GetString(0);
                }, "SELECT value FROM tblconfiguration WHERE setting='Version';");
            }
        }

        /// <summary>
        /// Matches the group by its exact name and returns the id of the first matching row, or
        /// null if there is none.
        /// </summary>
        public async Task<string> GetProductGroupIdAsync(string productGroupName)
        {
            using (var sqlClient = new MySqlClient(this.connectionString))
            {
                return await sqlClient.ExecuteReaderAsync(reader =>
                {
                    if (reader.Read() == false)
                    {
                        return null;
                    }

                    // ReSharper disable once AccessToDisposedClosure
                    return reader.GetString(0);
                }, "SELECT id FROM tblproductgroups WHERE name=@name;", new MySqlParameter("name", productGroupName));
            }
        }

        public async Task<Currency[]> GetCurrenciesAsync()
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getcurrencies"));
            // Returns null, not an empty array, when the reply has no currencies.currency path.
            return result.PropertyLookupSafe("currencies", "currency").ToObjectSafe<Currency[]>();
        }

        public async Task<Product[]> GetProductsAsync(string productGroupId)
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getproducts"), new KeyValuePair<string, string>("gid", productGroupId));
            // Unlike GetCurrenciesAsync, a reply with no products.product path gives an empty
            // array.
            return result.PropertyLookupSafe("products", "product").ToObjectSafe<Product[]>() ?? new Product[0];
        }

        public async Task<Product> GetProductAsync(string productGroupId, string productId)
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getproducts"), new KeyValuePair<string, string>("gid", productGroupId), new KeyValuePair<string, string>("pid", productId));
            // The pid filter narrows the list, so the first entry is taken, and null is returned
            // when nothing matches.
            return (result.PropertyLookupSafe("products", "product").ToObjectSafe<Product[]>() ?? new Product[0]).FirstOrDefault();
        }

        public async Task<Client> GetClientAsync(string email)
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getclients"), new KeyValuePair<string, string>("search", email));
            // The search may match several clients, and only the first element of clients.client
            // is returned. The result is null when there are no matches.
            return result.PropertyLookupSafe("clients", "client").FirstSafe().ToObjectSafe<Client>();
        }

        /// <summary>
        /// Pages through every client using the offset the server reports.
        /// </summary>
        public async Task<Client[]> GetClientsAsync()
        {
            var start = 0;
            var total = 0;
            int count;
            var clients = new List<Client>();

            do
            {
                // Only limitstart is sent, so the page size is whatever the server uses by
                // default.
                var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getclients"), new KeyValuePair<string, string>("limitstart", start.ToString()));
                count = result.PropertyLookupSafe("numreturned").ToObjectSafe<int>();
                total = result.PropertyLookupSafe("totalresults").ToObjectSafe<int>();
                // The next offset is the server's startnumber plus numreturned. For example, start
                // 0, 25 returned and total 60 give offsets 25 and then 50, and the loop ends after
                // the page that brings the offset to 60.
                start = result.PropertyLookupSafe("startnumber").ToObjectSafe<int>();
                start += count;
                var o = result.PropertyLookupSafe("clients", "client").ToObjectSafe<Client[]>();

                // A page without clients ends the loop early; the clients gathered so far are
                // returned.
                if (o == null)
                {
                    break;
                }

                clients.AddRange(o);
            }
            while (start < total);

            return clients.ToArray();
        }

        public async Task<ClientDetails> GetClientDetailsAsync(string clientId)
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getclientsdetails"), new KeyValuePair<string, string>("clientid", clientId));
            // The whole reply object is deserialized, not a nested property.
            return result.ToObjectSafe<ClientDetails>();
        }

        public async Task<string> AddClientAsync(string email)
        {
            // Only the email is sent, with validation skipped; the new client id comes from the
            // clientid field.
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "addclient"), new KeyValuePair<string, string>("email", email), new KeyValuePair<string, string>("skipvalidation", "true"));
            return result.PropertyLookupSafe("clientid").ToObjectSafe<string>();
        }

        public Task DeleteClientAsync(string clientId)
        {
            return this.SendAsync(new KeyValuePair<string, string>("action", "deleteclient"), new KeyValuePair<string, string>("clientid", clientId));
        }

        public async Task<string> AddOrderAsync(string clientId, string paymentMethod, BillingCycle billingCycle, string productId = null, string addOnId = null)
        {
            // When productId or addOnId is null, a default pair with a null key is passed, and
            // EncodePairs drops it, so pid or addonid is only sent when a value is given. The
            // billing cycle is sent as the enum member name in lowercase.
            var result = await this.SendAsync(
                             new KeyValuePair<string, string>("action", "addorder"),
                             new KeyValuePair<string, string>("clientid", clientId),
                             new KeyValuePair<string, string>("billingcycle", billingCycle.ToString().ToLowerInvariant()),
                             new KeyValuePair<string, string>("paymentmethod", paymentMethod),
                             productId == null ? default(KeyValuePair<string, string>) : new KeyValuePair<string, string>("pid", productId),
                             addOnId == null ? default(KeyValuePair<string, string>) : new KeyValuePair<string, string>("addonid", addOnId));
            return result.PropertyLookupSafe("orderid").ToObjectSafe<string>();
        }

        /// <summary>
        /// Marks the order's add-on rows and hosting rows as Terminated directly in the database
        /// instead of through the API.
        /// </summary>
        public async Task CancelOrderAsync(string orderId)
        {
            using (var sqlClient = new MySqlClient(this.connectionString, true))
            {
                // Both statements share the one @orderid parameter, and Commit runs only after
                // both have finished.
                await sqlClient.ExecuteNonQueryAsync("UPDATE tblhostingaddons SET `status`='Terminated' WHERE orderid=@orderid;UPDATE tblhosting SET `domainstatus`='Terminated' WHERE orderid=@orderid;", new MySqlParameter("orderid", orderId));
                sqlClient.Commit();
            }
        }

        public Task DeleteOrderAsync(string orderId)
        {
            return this.SendAsync(new KeyValuePair<string, string>("action", "deleteorder"), new KeyValuePair<string, string>("orderid", orderId));
        }

        public async Task<Order> GetOrderAsync(string orderId)
        {
            var result = await this.SendAsync(new KeyValuePair<string, string>("action", "getorders"), new KeyValuePair<string, string>("id", orderId));
            var orders = result.PropertyLookupSafe("orders", "order").ToObjectSafe<Order[]>();
            // Null is returned when the reply has no orders.order path; otherwise the first order
            // is taken.
            return orders == null ? null : orders.First();
        }

        public Task AcceptOrderAsync(string orderId, bool sendEmail = false)
        {
            // The flag is sent as "true" or "false" in lowercase. With the default of false, the
            // pair is still sent.
            return this.SendAsync(new KeyValuePair<string, string>("action", "acceptorder"), new KeyValuePair<string, string>("orderid", orderId), new KeyValuePair<string, string>("sendemail", sendEmail.ToString().ToLowerInvariant()));
        }

        /// <summary>
        /// Points the add-on rows of addOnOrderId at the hosting row created by planOrderId. The
        /// subquery matches that hosting row on both the order id and the order's own user id.
        /// </summary>
        public async Task LinkPlanAddOnAsync(string planOrderId, string addOnOrderId)
        {
            using (var sqlClient = new MySqlClient(this.connectionString))
            {
                await sqlClient.ExecuteNonQueryAsync("UPDATE tblhostingaddons SET hostingid=(SELECT id FROM tblhosting WHERE orderid=@planorderid AND userid=(SELECT userid FROM tblorders WHERE id=@planorderid)) WHERE orderid=@addonorderid;", new MySqlParameter("planorderid", planOrderId), new MySqlParameter("addonorderid", addOnOrderId));
            }
        }

        /// <summary>
        /// Lists the order ids of add-ons attached to hosting rows of the given product order. The
        /// check that ha.orderid is greater than 0 leaves out add-ons that have no order of their
        /// own.
        /// </summary>
        public async Task<IEnumerable<string>> GetAddOnOrdersForProductOrder(string productOrderId)
        {
            using (var sqlClient = new MySqlClient(this.connectionString))
            {
                return await sqlClient.ExecuteReaderAsync(reader =>
                                                    {
                                                        var list = new List<string>();

                                                        while (reader.Read())
                                                        {
                                                            // Every row is read before the list is returned, so
                                                            // the caller gets a complete list and not a live
                                                            // reader.
                                                            list.Add(reader.GetString(0));
                                                        }

                                                        return (IEnumerable<string>)list;
                                                    },
                                                    "SELECT ha.orderid FROM tblhostingaddons AS ha JOIN tblhosting AS h ON ha.hostingid = h.id WHERE h.orderid = @orderid AND ha.orderid > 0;",
                                                    new MySqlParameter("orderid", productOrderId));
            }
        }

        /// <summary>
        /// The type defaults to "other"; the new product id is read from the pid field of the
        /// reply.
        /// </summary>
        public async Task<string> AddProductAsync(string productGroupId, string productName, string type = "other")
        {
            var result = await this.SendAsync(
                             new KeyValuePair<string, string>("action", "addproduct"),
                             new KeyValuePair<string, string>("type", type),
                             new KeyValuePair<string, string>("gid", productGroupId),
                             new KeyValuePair<string, string>("name", productName));
            return result.PropertyLookupSafe("pid").ToObjectSafe<string>();
        }

        /// <summary>
        /// Creates the add-on row and then a matching pricing row, both in the database, and
        /// returns the new add-on id.
        /// </summary>
        public async Task<string> AddAddOnAsync(string addOnName, string currencyId)
        {
            using (var sqlClient = new MySqlClient(this.connectionString, true))
            {
                var id = await sqlClient.ExecuteReaderAsync(reader =>
                                                            {
                                                                if (reader.Read() == false)
                                                                {
                                                                    return null;
                                                                }

                                                                // ReSharper disable once AccessToDisposedClosure
                                                                return reader.GetString(0);
                                                            },
                                                            "INSERT INTO tbladdons (`name`,`billingcycle`) VALUES (@name,'Free Account'); SELECT LAST_INSERT_ID();", new MySqlParameter("name", addOnName));

                // Without an id no pricing row can be linked, so the method throws before the
                // second statement and before Commit.
                if (id == null)
                {
                    throw new InvalidOperationException(StringExtenstions.FormatCurrentCulture(
                                                            Resources.AddOnCreateError,
                                                            addOnName));
                }

                // Links the pricing row to the add-on through relid, with the type 'addon' and the
                // given currency.
                await sqlClient.ExecuteNonQueryAsync("INSERT INTO tblpricing (`type`,`currency`,`relid`) VALUES ('addon',@currencyid,@addonid)", new MySqlParameter("currencyid", currencyId), new MySqlParameter("addonid", id));
                sqlClient.Commit();
                return id;
            }
        }

        /// <summary>
        /// Exact name lookup that returns the first matching id, or null when no add-on has that
        /// name.
        /// </summary>
        public async Task<string> GetAddOnIdAsync(string addOnName)
        {
            using (var sqlClient = new MySqlClient(this.connectionString))
            {
                return await sqlClient.ExecuteReaderAsync(reader =>
                                                    {
                                                        if (reader.Read() == false)
                                                        {
                                                            return null;
                                                        }

                                                        // ReSharper disable once AccessToDisposedClosure
                                                        return reader.GetString(0);
                                                    }, "SELECT id FROM tbladdons WHERE name=@name", new MySqlParameter("name", addOnName));
            }
        }

        /// <summary>
        /// Adds planId to, or removes it from, the add-on's comma-separated packages column, then
        /// writes the column back.
        /// </summary>
        public async Task ChangeAddOnLinkAsync(string addOnId, string planId, bool add)
        {
            using (var sqlClient = new MySqlClient(this.connectionString, true))
            {
                var currentPlans = await sqlClient.ExecuteReaderAsync(reader =>
                                                                      {
                                                                          if (reader.Read() == false)
                                                                          {
                                                                              return null;
                                                                          }

                                                                          // ReSharper disable once AccessToDisposedClosure
                                                                          return reader.GetString(0);
                                                                      }, "SELECT packages FROM tbladdons WHERE id=@id;", new MySqlParameter("id", addOnId));

                // A missing add-on row throws; an existing row whose packages value is empty still
                // goes on to the add or remove step.
                if (currentPlans == null)
                {
                    throw new InvalidOperationException(StringExtenstions.FormatCurrentCulture(Resources.AddOnNotFound, addOnId));
                }

                if (add)
                {
                    // An empty list takes the id alone, so the stored value never starts with a
                    // comma.
                    if (string.IsNullOrWhiteSpace(currentPlans))
                    {
                        currentPlans = planId;
                    }
                    else
                    {
                        // No duplicate check is made. Adding 7 to "3,5" gives "3,5,7", and adding
                        // 5 to "3,5" gives "3,5,5".
                        currentPlans += "," + planId;
                    }
                }
                else
                {
                    // Every segment equal to planId, ignoring case, is removed, and segments are
                    // compared untrimmed. For example, removing 5 from "3,5,7" gives "3,7", and
                    // removing from an empty value leaves it empty.
                    currentPlans =
                        string.Join(
                                    ",", currentPlans.Split(',').Where(p => string.Equals(p, planId, StringComparison.OrdinalIgnoreCase) == false));
                }

                await sqlClient.ExecuteNonQueryAsync("UPDATE tbladdons SET packages=@packages WHERE id=@id;", new MySqlParameter("packages", currentPlans),
                                               new MySqlParameter("id", addOnId));

                sqlClient.Commit();
            }
        }

        /// <summary>
        /// Pairs whose key or value is null, empty or whitespace are skipped. Only values are
        /// URL-encoded, so a value "a b" is written as "a+b" and keys are sent unchanged.
        /// </summary>
        private static string EncodePairs(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            return string.Join(
                               "&", pairs
                                      .Where(p => string.IsNullOrWhiteSpace(p.Key) == false && string.IsNullOrWhiteSpace(p.Value) == false)
                                      .Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value)));
        }

        private async Task<JObject> SendAsync(params KeyValuePair<string, string>[] pairs)
        {
            // The prefix already ends in "&", so the call's pairs follow it directly.
            var query = this.queryPrefix + WHMCSClient.EncodePairs(pairs);
            // An empty relative URI posts to the base address itself. ASCII is enough for the body
            // because URL encoding leaves only ASCII characters.
            var response = await this.httpClient.PostAsync(string.Empty,
                                                     new StringContent(query, Encoding.ASCII,
                                                                       "application/x-www-form-urlencoded"));
            // A non-success HTTP status throws here, before the body is read.
            response.EnsureSuccessStatusCode();
            var responseBytes = await response.Content.ReadAsStringAsync();
            var token = JsonConvert.DeserializeObject(responseBytes) as JObject;

            // The API reports failure in the JSON body, so a result of "error" in any letter case
            // becomes an InvalidOperationException carrying the message field, or a generic
            // resource text when that field is absent.
            if (string.Equals(token["result"].ToStringSafe(), "error", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(token["message"].ToStringSafe() ?? Resources.UnknownError);
            }

            return token;
        }

        /// <summary>
        /// Only the HttpClient is disposed, because each database client is disposed inside the
        /// method that created it.
        /// </summary>
        public void Dispose()
        {
            this.httpClient.Dispose();
        }
    }
}
