/*
 * Command-line commands for Azure Stack billing, run against a billing admin API or the local
 * disk. The API commands build an admin client from the endpoint and credential switches, so those
 * switches must be set before any such command runs. The meter, SKU and pricing commands prompt
 * for an .xlsx file in the current directory and read its rows into the nested row classes with
 * LinqToExcel. They map each row to a MeteredResourcePriceJson with fixed defaults and serialize
 * the list to JSON. That JSON is then sent to the API under a pricing profile the user picks, or
 * written to a local file. A separate command gets an access token with a client certificate taken
 * from the local machine store and prints it.
 */
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using LinqToExcel;
using LinqToExcel.Attributes;
using Newtonsoft.Json;
using System.Reflection;
using System.Data.SqlTypes;
using System.Net.Http;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Security.Cryptography.X509Certificates;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Public methods marked with CommandLineAttribute are the tool's commands; the three switch
    /// properties are the only state they share.
    /// </summary>
    public class AzureStackApiCommands : CommandLineBase
    {
        #region Properties

        /// <summary>
        /// Base address for every API command; each one passes it to new Uri, which throws if it is
        /// null or not a valid URI.
        /// </summary>
        [CommandLineSwitchAttribute]
        public string ApiEndpoint { get; set; }

        /// <summary>
        /// Passed with Password to the admin client constructor in every API command.
        /// </summary>
        [CommandLineSwitchAttribute]
        public string Username { get; set; }

        [CommandLineSwitchAttribute]
        public string Password { get; set; }

        #endregion

        #region Cmdlet

        [CommandLineAttribute(Group = "Azure Stack API")]
        public void UpdateResourceNameForAzureStackRawUsageAsync(string startTime)
        {
            // The client is built outside the try, so a missing or malformed endpoint throws out
            // of the command instead of printing the failure message.
            var client = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);

            // DateTime.Parse uses the current culture and also sits outside the try, so text that
            // cannot be parsed ends the command with an unhandled exception.
            var dateTime = DateTime.Parse(startTime);
            try
            {
                Console.WriteLine("\nProcessing records...\n");
                var result = client.UpdateResourceNameForAzureStackRawUsage(dateTime);
                // Wait blocks until the call finishes; a faulted task throws an
                // AggregateException, and the catch below prints all of it.
                result.Wait();
                // A false result means the call returned without throwing, so only the short
                // failure line is printed.
                if (result.Result)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("\nRecords Updated\n");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("\nFailure updating records\n");
                }
                Console.ResetColor();

            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure updating records\n");
                Console.WriteLine(string.Format("\n{0}\n", ex));
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Gets a token with the client-credentials flow, using the application id and a
        /// certificate from the local machine store, and prints it to the console.
        /// </summary>
        [CommandLineAttribute(Group = "Azure Stack API")]
        public void GetAzureStackAccessToken(
            string adminSubscriptionId = "00000000-0000-0000-0000-000000000000",
            string tenantId = "00000000-0000-0000-0000-000000000000",
            string applicaionId = "00000000-0000-0000-0000-000000000000",
            string certificateThumbprint = "YOUR_CERTIFICATE_THUMBPRINT",
            string adminArmEndpoint = "https://adminmanagement.azurestack.example",
            string tokenRequestResourceUrl = "https://adminmanagement.tenant.example/00000000-0000-0000-0000-000000000000",
            string authorityEndpointUrl = "https://login.windows.net/",
            // Set to false for ADAL
            bool isAdfs = false)
        {
            //// Prepare AD request
            var authorityEndpoint = new Uri(authorityEndpointUrl);
            var authorityTenant = new Uri(authorityEndpoint, tenantId);
            // The first context validates the authority; the ADFS branch below replaces it with
            // one whose validation is turned off.
            AuthenticationContext authenticationContext = new AuthenticationContext(authorityTenant.ToString(), validateAuthority: true);
            if (isAdfs)
            {
                authenticationContext = new AuthenticationContext(authorityTenant.ToString(), false);
            }

            //// Request AD Token
            try
            {
                // Result blocks on the async call, so errors arrive as an AggregateException whose
                // InnerException carries the token service's message, which is why the catch
                // appends it.
                AuthenticationResult authenticationResult;
                // Attempt to Get New Token
                authenticationResult = authenticationContext.AcquireTokenAsync(
                    tokenRequestResourceUrl,
                    new ClientAssertionCertificate(applicaionId, this.GetCertificatebyThumbprint(certificateThumbprint))).Result;

                //// Validate token
                if ((authenticationResult != null) || (authenticationResult.ExpiresOn >= DateTimeOffset.Now))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    // The full token is written in plain text to the console.
                    Console.WriteLine("Token: " + authenticationResult.AccessToken);
                }

            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                var accessTokenRequestError = ex.Message;
                // Only one level of inner exception is added, joined directly to the outer message
                // with no separator.
                if ((ex.InnerException != null) && (!string.IsNullOrEmpty(ex.InnerException.Message)))
                {
                    accessTokenRequestError += ex.InnerException.Message;
                }

                Console.WriteLine("\nError acquiring Azure Stack token\n");
                Console.WriteLine("\n" + accessTokenRequestError + "\n");
            }

            // Runs after both the success and the error path, so the colour set in either branch
            // is always cleared.
            Console.ResetColor();
        }

        /// <summary>
        /// Searches the LocalMachine My store read-only; with validOnly false, Find also returns
        /// certificates that fail chain validation, such as expired ones.
        /// </summary>
        private X509Certificate2 GetCertificatebyThumbprint(string certThumbPrint)
        {
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = certStore.Certificates.Find(X509FindType.FindByThumbprint, certThumbPrint, false);

            // Close the certificate store.
            certStore.Close();
            if ((certCollection == null) || (certCollection.Count == 0))
            {
                // A missing certificate surfaces as a plain Exception, which the token command's
                // catch prints together with any inner message.
                throw new Exception(string.Format("Certificate with thumbprint {0} not found", certThumbPrint));
            }
            // When several certificates match, the first one is used.
            return certCollection[0];
        }

        [CommandLineAttribute(Group = "Azure Stack API")]
        public void AddNewPropertyForAllAzureStackMeters(string key, string value)
        {
            // The profile list is fetched before the try, so an API failure here ends the command
            // unhandled.
            var client = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);
            var pricingProfileList = client.ListPricingProfile();
            pricingProfileList.Wait();
            // ToDictionary throws if two profiles share an Id, also outside the try.
            var pricingProfileDict = pricingProfileList.Result.ToDictionary(p => p.Id, p => p.ProfileName);

            try
            {
                Console.WriteLine("\nAvailable Pricing Profiles\n");
                foreach (var profile in pricingProfileDict)
                {
                    Console.WriteLine(string.Format("{0}-{1}", profile.Key, profile.Value));
                }

                Console.Write("\nEnter a Pricing Profile Id (Enter 0 to update Azure stack meters across all pricing profiles):");
                // Int32.Parse throws FormatException on empty or non-numeric input; the catch
                // below reports it as a failure to add the property.
                var id = Int32.Parse(Console.ReadLine());

                Console.WriteLine("\nAdding property for meteres...\n");
                // Id 0 asks the API to apply the key and value to Azure Stack meters in every
                // pricing profile, as the prompt says.
                var result = client.AddNewPropertyForAllAzureStackMeters(id, key, value);
                result.Wait();
                if (result.Result)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("\nProperty Updated\n");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("\nFailure adding property\n");
                }
                Console.ResetColor();

            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure adding property\n");
                Console.WriteLine(string.Format("\n{0}\n", ex));
                Console.ResetColor();
            }
        }

        [CommandLineAttribute(Group = "Azure Stack API")]
        public void UpdateAzureStackMeters()
        {
            // Order of steps: read the meter sheet, map and serialize the rows, list the profiles,
            // read the chosen profile id, then send the request. Only the final call is inside the
            // try.
            var client = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);

            var azureMeterList = new List<AzureMeter>();
            ImportMeterResourceIn meterResource = new ImportMeterResourceIn();
            // Prompts for and reads the spreadsheet; a file that cannot be opened throws before
            // the try.
            azureMeterList = GetAzureMeters();

            var resources = GetMRPFromAzureMeteres(azureMeterList);
            // Serializes a bare array of resources; CreateAzureStackPricingJson instead wraps its
            // resources in a named profile object.
            var jsonContent = JsonConvert.SerializeObject(resources);
            var pricingProfileDict = client.ListPricingProfile().Result.ToList();
            Console.WriteLine("\nID - Profile Name");
            foreach (var profile in pricingProfileDict)
            {
                Console.WriteLine(string.Format("{0} - {1}", profile.Id, profile.ProfileName));
            }
            Console.WriteLine("\nEnter Pricing Profile ID to update meters:");
            // The parsed id becomes the target profile of the update.
            int input = Console.ReadLine().TryParseInt(0);
            meterResource.PricingprofileId = input;
            meterResource.JsonContent = jsonContent;

            try
            {
                // Any exception from the call counts as failure; when nothing is thrown the
                // success message is printed, with no result value to check.
                client.UpdateAzureStackMeters(meterResource).Wait();

                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("\nMeters Updated\n");
                Console.ResetColor();

            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure updating Meters\n");
                Console.WriteLine(string.Format("\n{0}\n", ex));
                Console.ResetColor();
            }

        }

        [CommandLineAttribute(Group = "Azure Stack API")]
        public void UpdateAzureStackVmSkus()
        {
            // Same flow as UpdateAzureStackMeters, but it reads VM SKU rows and maps them with
            // GetMRPFromAzureSkus before sending them to the same meter update endpoint.
            var client = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);

            var azureVmSkusList = new List<AzureVmSkus>();
            ImportMeterResourceIn meterResource = new ImportMeterResourceIn();
            azureVmSkusList = GetAzureVmSkus();

            var resources = GetMRPFromAzureSkus(azureVmSkusList);
            var jsonContent = JsonConvert.SerializeObject(resources);
            var pricingProfileDict = client.ListPricingProfile().Result.ToList();
            Console.WriteLine("\nID - Profile Name");
            foreach (var profile in pricingProfileDict)
            {
                Console.WriteLine(string.Format("{0} - {1}", profile.Id, profile.ProfileName));
            }
            Console.WriteLine("\nEnter Pricing Profile ID to update meters:");
            int input = Console.ReadLine().TryParseInt(0);
            meterResource.PricingprofileId = input;
            meterResource.JsonContent = jsonContent;
            try
            {
                client.UpdateAzureStackMeters(meterResource).Wait();

                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("\nMeters Updated\n");
                Console.ResetColor();

            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure updating Meters\n");
                Console.WriteLine(string.Format("\n{0}\n", ex));
                Console.ResetColor();
            }

        }

        /// <summary>
        /// Works offline and makes no API call: it turns a pricing sheet into a complete profile
        /// JSON file in the current directory.
        /// </summary>
        [CommandLineAttribute(Group = "Azure Stack API")]
        public void CreateAzureStackPricingJson()
        {
            var azureStackPricingList = new List<AzureStackPricing>();
            azureStackPricingList = GetAzureStackPricing();

            // Malformed FilterPropertiesJson in any row throws during mapping, before the try, and
            // ends the command.
            var resources = GetMRPFromAzureStackPricing(azureStackPricingList);

            var profile = new PricingProfileJson();
            profile.ProfileName = "New Azure Stack Profile";
            profile.Resources.AddRange(resources);
            var jsonContent = JsonConvert.SerializeObject(profile);
            try
            {
                // Writes "<current directory>\New Azure Stack Profile.json"; File.WriteAllText
                // replaces any existing file with that name.
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\" + profile.ProfileName + ".json", jsonContent);
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("\nMeters Updated\n");
                Console.ResetColor();
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure updating Meters\n");
                Console.WriteLine(string.Format("\n{0}\n", ex));
                Console.ResetColor();
            }
        }

        [CommandLineAttribute(Group = "Azure Stack API")]
        private void WriteToCsv(List<AzureStackRawUsage> usageRecords, string fileName)
        {
            // Columns are the public instance properties of AzureStackRawUsage, sorted by name:
            // EndTime, MeterId, Quantity, ResourceJson, ServiceType, StartTime, SubscriptionId.
            var type = typeof(AzureStackRawUsage);
            var toExclude = new List<string> { "resourceDict"};
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => !toExclude.Contains(property.Name))
                .OrderBy(p => p.Name);

            // ".csv" is appended to fileName, and an existing file with that name is overwritten.
            using (StreamWriter writer = new StreamWriter(fileName + ".csv"))
            {
                // Write the headers
                writer.WriteLine(String.Join(", ", properties.Select(p => p.Name)));

                foreach (var usageRecord in usageRecords)
                {
                    // Values are joined with ", " using their default string form; String.Join
                    // writes a null value as an empty field.
                    writer.WriteLine(String.Join(", ", 
                        properties.Select(p => p.GetValue(usageRecord, null))));
                }
            }

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(fileName + ".csv written to disk");
            Console.ResetColor();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every meter gets the fixed provider "Microsoft.AzureStack", region "default", a unit
        /// multiplier of 1 and collection turned off; no price is set here.
        /// </summary>
        private List<MeteredResourcePriceJson> GetMRPFromAzureMeteres(List<AzureMeter> azureMeterList)
        {
            var meterResources = new List<MeteredResourcePriceJson>();

            foreach (var meter in azureMeterList)
            {
                meterResources.Add(new MeteredResourcePriceJson
                {
                    ProviderName = "Microsoft.AzureStack",
                    ServiceType = GetServiceType(meter.ResourceProvider),
                    MeteredResourceName = meter.MeterID,
                    MeteredResourceDisplayName = meter.MeterName,
                    UnitDisplayName = meter.Unit,
                    EffectiveStartDate = SqlDateTime.MinValue.Value,
                    EffectiveEndDate = SqlDateTime.MaxValue.Value,
                    UnitMultiplier = 1,
                    UnitMultiplierFormula = "1",
                    IsCollectionEnabled = false,
                    Region = "default"
                });
            }

            return meterResources;
        }

        /// <summary>
        /// Unlike the meter mapping, this one carries a price and an enabled flag from the sheet,
        /// and its service type is always Compute.
        /// </summary>
        private List<MeteredResourcePriceJson> GetMRPFromAzureSkus(List<AzureVmSkus> azureVmSkusList)
        {
            var meterResources = new List<MeteredResourcePriceJson>();

            foreach (var meter in azureVmSkusList)
            {

                var resource = new MeteredResourcePriceJson();
                resource.ProviderName = "Microsoft.AzureStack";
                resource.ServiceType = "Microsoft.Compute";
                resource.MeteredResourceName = meter.MeterID;
                resource.MeteredResourceDisplayName = meter.DisplayName;
                resource.UnitDisplayName = meter.Unit;
                resource.EffectiveStartDate = SqlDateTime.MinValue.Value;
                resource.EffectiveEndDate = SqlDateTime.MaxValue.Value;
                resource.UnitMultiplier = 1;
                resource.UnitMultiplierFormula = "1";
                // The monthly price read from the sheet is copied into the resource.
                resource.MonthlyUnitPrice = meter.MonthlyUnitPrice;
                // Both the unit multiplier formula and the custom formula are the constant "1".
                resource.CustomFormula = "1";
                resource.IsCollectionEnabled = meter.EnableMeter;
                resource.Region = "default";
                // The SKU size is stored as a filter property under "AdditionalInfo_ServiceType";
                // each resource is new, so this key is added once and Add cannot find a duplicate.
                resource.FilterProperties.Add("AdditionalInfo_ServiceType", meter.Size);

                meterResources.Add(resource);
            }

            return meterResources;
        }

        /// <summary>
        /// Every field apart from the fixed dates, multiplier and region comes straight from the
        /// sheet, including provider name and service type.
        /// </summary>
        private List<MeteredResourcePriceJson> GetMRPFromAzureStackPricing(List<AzureStackPricing> azurePricingList)
        {
            var meterResources = new List<MeteredResourcePriceJson>();

            foreach (var meter in azurePricingList)
            {
                // The cell must hold a JSON object of string values, for example
                // {"AdditionalInfo_ServiceType":"Standard_A1"}; malformed JSON makes Newtonsoft
                // throw a JsonReaderException, which is not caught here.
                var filterProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(meter.FilterPropertiesJson);
                
                var resource = new MeteredResourcePriceJson();
                    resource.ProviderName = meter.ProviderName;
                    resource.ServiceType = meter.ServiceType;
                    resource.MeteredResourceName = meter.MeteredID;
                    resource.MeteredResourceDisplayName = meter.MeteredResourceDisplayName;
                    resource.IsCollectionEnabled = meter.EnableMeter;
                    resource.UnitDisplayName = meter.UnitDisplayName;
                    resource.MonthlyUnitPrice = meter.MonthlyUnitPrice;
                    resource.EffectiveStartDate = SqlDateTime.MinValue.Value;
                    resource.EffectiveEndDate = SqlDateTime.MaxValue.Value;
                    resource.UnitMultiplier = 1;
                    resource.UnitMultiplierFormula = "1";
                    resource.Region = "default";
                    // Replaces the whole FilterProperties dictionary with the deserialized one
                    // instead of adding entries to it.
                    resource.FilterProperties = filterProperties;

                    meterResources.Add(resource);
                }

            return meterResources;

        }

        /// <summary>
        /// Exact, case-sensitive match on the sheet's provider text, with seven names recognised;
        /// for example "Storage" gives "Microsoft.Storage", while "storage" or any unlisted name
        /// gives an empty string.
        /// </summary>
        private string GetServiceType(string resourceProvider)
        {
            var serviceType = string.Empty;
            switch (resourceProvider)
            {
                case "Network":
                    serviceType = "Microsoft.Network";
                    break;
                case "Storage":
                    serviceType = "Microsoft.Storage";
                    break;
                case "Sql RP":
                    serviceType = "Microsoft.SQLAdapter";
                    break;
                case "MySql RP":
                    serviceType = "Microsoft.MySQLAdapter";
                    break;
                case "Compute":
                    serviceType = "Microsoft.Compute";
                    break;
                case "Key Vault":
                    serviceType = "Microsoft.KeyVault";
                    break;
                case "App service":
                    serviceType = "Microsoft.AppService";
                    break;
            }

            return serviceType;
        }

        private List<AzureMeter> GetAzureMeters()
        {
            var path = Directory.GetCurrentDirectory();
            // Only the file names are shown, not full paths; the chosen name is joined to the
            // current directory below.
            var excelFiles = Directory
                .GetFiles(path, "*.xlsx")
                .Select(Path.GetFileName)
                .ToArray();

            Console.WriteLine("\nAvailable Excel files:");
            excelFiles.ToList().ForEach(i => Console.WriteLine(i.ToString()));

            Console.WriteLine("\nEnter the file name with extension: ");
            // The name is upper-cased and trimmed before use; this method expects the extension
            // typed in, e.g. "meters.xlsx" opens "<current directory>\METERS.XLSX".
            var input = Console.ReadLine().ToUpperInvariant().Trim();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\nProcessing...");
            Console.ResetColor();

            // string.Format gets the concatenated path as its format string, so a file name
            // containing { or } makes it throw a FormatException.
            string excelFile = string.Format(path + "\\" + input);
            var factory = new ExcelQueryFactory(excelFile);

            // Rows come from the worksheet named "Sheet1"; ExcelColumn attributes on AzureMeter
            // map the header texts to properties.
            IQueryable<AzureMeter> tc = from item in factory.Worksheet<AzureMeter>("Sheet1")
                select item;

            // ToList runs the query, so the workbook is read here and any open or read error
            // surfaces at this point.
            return tc.ToList();
        }

        private List<AzureVmSkus> GetAzureVmSkus()
        {
            var path = Directory.GetCurrentDirectory();
            var excelFiles = Directory
                .GetFiles(path, "*.xlsx")
                .Select(Path.GetFileName)
                .ToArray();

            Console.WriteLine("\nAvailable Excel files:");
            excelFiles.ToList().ForEach(i => Console.WriteLine(i.ToString()));

            Console.WriteLine("\nEnter the file name with extension: ");
            // Same prompt as GetAzureMeters: the extension must be typed in, since nothing is
            // appended.
            var input = Console.ReadLine().ToUpperInvariant().Trim();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\nProcessing...");
            Console.ResetColor();

            string excelFile = string.Format(path + "\\" + input);
            var factory = new ExcelQueryFactory(excelFile);

            IQueryable<AzureVmSkus> tc = from item in factory.Worksheet<AzureVmSkus>("Sheet1")
                                         select item;

            return tc.ToList();
        }

        private List<AzureStackPricing> GetAzureStackPricing()
        {
            var path = Directory.GetCurrentDirectory();
            var excelFiles = Directory
                .GetFiles(path, "*.xlsx")
                .Select(Path.GetFileName)
                .ToArray();

            Console.WriteLine("\nAvailable Excel files:");
            excelFiles.ToList().ForEach(i => Console.WriteLine(i.ToString()));

            // Unlike the meter and SKU readers, ".xlsx" is appended below, so the user types the
            // name without its extension.
            Console.WriteLine("\nEnter the file name: ");
            var input = Console.ReadLine().ToUpperInvariant().Trim();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\nProcessing...");
            Console.ResetColor();

            string excelFile = string.Format(path + "\\" + input + ".xlsx");
            var factory = new ExcelQueryFactory(excelFile);

            IQueryable<AzureStackPricing> tc = from item in factory.Worksheet<AzureStackPricing>("Sheet1")
                                               select item;

            return tc.ToList();

        }

        private List<AzureStackRawUsage> GetAzureStackUsageXlsx()
        {
            var path = Directory.GetCurrentDirectory();
            var excelFiles = Directory
                .GetFiles(path, "*.xlsx")
                .Select(Path.GetFileName)
                .ToArray();

            Console.WriteLine("\nAvailable Excel files:");
            excelFiles.ToList().ForEach(i => Console.WriteLine(i.ToString()));

            Console.WriteLine("\nEnter the file name: ");
            var input = Console.ReadLine().ToUpperInvariant().Trim();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\nProcessing...");
            Console.ResetColor();

            string excelFile = string.Format(path + "\\" + input  + ".xlsx");
            var factory = new ExcelQueryFactory(excelFile);

            // The worksheet name is the same upper-cased text the user typed, so the sheet must be
            // named like the file, e.g. input "usage" reads sheet "USAGE" from "USAGE.xlsx".
            IQueryable<AzureStackRawUsage> tc = from item in factory.Worksheet<AzureStackRawUsage>(input)
                                                  select item;
            return tc.ToList();
        }

        #endregion

        /// <summary>
        /// One row of the meter sheet; each property is filled from the column whose header matches
        /// its ExcelColumn text.
        /// </summary>
        internal class AzureMeter
        {
            [ExcelColumn("Resource provider")]
            public string ResourceProvider { get; set; }

            [ExcelColumn("Meter ID")]
            public string MeterID { get; set; }

            [ExcelColumn("Meter name")]
            public string MeterName { get; set; }

            [ExcelColumn("Unit")]
            public string Unit { get; set; }
        }

        /// <summary>
        /// One row of the VM SKU sheet; the price is read as a decimal and the enable flag as a
        /// bool from their cells.
        /// </summary>
        internal class AzureVmSkus
        {
            [ExcelColumn("Size")]
            public string Size { get; set; }

            [ExcelColumn("Meter ID")]
            public string MeterID { get; set; }

            [ExcelColumn("Display Name")]
            public string DisplayName { get; set; }

            [ExcelColumn("Monthly Unit Price")]
            public decimal MonthlyUnitPrice { get; set; }

            [ExcelColumn("Unit")]
            public string Unit { get; set; }

            [ExcelColumn("Enable Meter")]
            public bool EnableMeter { get; set; }
        }

        /// <summary>
        /// One row of the pricing sheet; FilterPropertiesJson holds the filter properties as a JSON
        /// object in text form.
        /// </summary>
        internal class AzureStackPricing
        {
            [ExcelColumn("ProviderName")]
            public string ProviderName { get; set; }

            [ExcelColumn("ServiceType")]
            public string ServiceType { get; set; }

            [ExcelColumn("MeteredID")]
            public string MeteredID { get; set; }

            [ExcelColumn("MeteredResourceDisplayName")]
            public string MeteredResourceDisplayName { get; set; }

            [ExcelColumn("EnableMeter")]
            public bool EnableMeter { get; set; }

            [ExcelColumn("MonthlyUnitPrice")]
            public decimal MonthlyUnitPrice { get; set; }

            [ExcelColumn("UnitDisplayName")]
            public string UnitDisplayName { get; set; }

            [ExcelColumn("FilterPropertiesJson")]
            public string FilterPropertiesJson { get; set; }

        }

        /// <summary>
        /// One usage row; the time columns are read as DateTime, while Quantity stays a string.
        /// </summary>
        internal class AzureStackRawUsage
        {
            [ExcelColumn("SubscriptionId")]
            public string SubscriptionId { get; set; }

            [ExcelColumn("MeterId")]
            public string MeterId { get; set; }

            [ExcelColumn("Quantity")]
            public string Quantity { get; set; }

            [ExcelColumn("ServiceType")]
            public string ServiceType { get; set; }


            [ExcelColumn("StartTime")]
            public DateTime StartTime { get; set; }


            [ExcelColumn("EndTime")]
            public DateTime EndTime { get; set; }

            private Dictionary<string, string> resourceDict
            {
                // A new single-entry dictionary is built on each read; a null MeterId makes the
                // initializer throw an ArgumentNullException.
                get { return new Dictionary<string, string> { { MeterId, Quantity } }; }
            }

            /// <summary>
            /// Serializes the MeterId-to-Quantity pair, e.g. MeterId "m1" and Quantity "5" give
            /// {"m1":"5"}.
            /// </summary>
            public string ResourceJson
            {
                get { return JsonConvert.SerializeObject(resourceDict); }
            }

        }
    }
}
