/*
 * Converts parameter definitions (sections holding categories of parameters) and their values to
 * and from indented JSON, optionally passing the text through DataProtector, and reshapes them for
 * storage, for user input and for deployment. When a template is saved,
 * CheckAndMergeValuesWithParamDef folds the user's inputs into the template and keeps a default
 * only where it differs from the matching spec parameter. When it is read back,
 * ConvertParamDefToUserInput and GetSanitizedParamValues fill the missing defaults in from the
 * spec and append parameters that exist only in the spec. Spec parameters are found by exact
 * section title, then category name, then parameter name through GetCategorySpecParams. Most
 * methods change the Parameter objects they receive in place. ConvertParamDefToUserInput and the
 * three Get...Parameters methods blank SecureString defaults and option values and omit categories
 * and sections that end up empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// Helper methods for ParamDef
    /// </summary>
    public class ParamDefHelper
    {
        /// <summary>
        /// Passed as the purpose to both DataProtector.Protect and DataProtector.Unprotect below,
        /// so text produced by EncryptParamDef is unprotected under the same purpose by
        /// DecryptParamDef.
        /// </summary>
        private const string protectPurpose = "ParamDefProtectKey";
        /// <summary>
        /// Format with three positional slots: formatting with "Net", "10" and "Prod" gives "Net
        /// (10) - Prod".
        /// </summary>
        public const string CreateNetworkTemplateNameFormatUi = "{0} ({1}) - {2}";

        /// <summary>
        /// Parses the json to parameters list.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <param name="isEncrypted">if set to <c>true</c> [is encrypted].</param>
        /// <returns></returns>
        public static ParametersList GetParametersList(string json, bool isEncrypted = false)
        {
            // Null or empty JSON yields null rather than an empty list, so callers must handle a
            // null result; decryption is attempted only on non-empty input.
            if (string.IsNullOrEmpty(json)) return null;
            // Encrypted text is first turned back into plain JSON under the shared purpose, then
            // deserialized.
            if (isEncrypted) json = DecryptParamDef(json);
            var paramsList = JsonConvert.DeserializeObject<ParametersList>(json);
            return paramsList;
        }

        /// <summary>
        /// Converts the parameters list to JSON string.
        /// </summary>
        /// <param name="parameters">The Parameters List.</param>
        /// <returns></returns>
        public static string GetJson(ParametersList parameters)
        {
            // Forwards to the List<Parameter> overload through an as-cast; that overload returns
            // null when it is given null.
            return GetJson(parameters as List<Parameter>);
        }

        /// <summary>
        /// Converts the parameters list to JSON string.
        /// </summary>
        /// <param name="parameters">The Parameters List.</param>
        /// <returns></returns>
        public static string GetJson(List<Parameter> parameters)
        {
            if (parameters == null) return null;
            // Indented formatting is used by every serializer in this class.
            return JsonConvert.SerializeObject(parameters, Formatting.Indented);
        }

        /// <summary>
        /// Converts a parameter Definitions to JSON string
        /// </summary>
        /// <param name="def">The parameter defintions</param>
        /// <returns>the JSON</returns>
        public static string GetJson(ParamDef def)
        {
            // A null definition gives null instead of the JSON text "null".
            if (def == null)
            {
                return null;
            }

            return JsonConvert.SerializeObject(def, Formatting.Indented);
        }

        /// <summary>
        /// Parses the JSON as a ParamDef.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <param name="isEncrypted">if set to <c>true</c> [is encrypted].</param>
        /// <returns></returns>
        public static ParamDef GetParamDef(string json, bool isEncrypted = false)
        {
            // Same null-or-empty and decryption handling as GetParametersList, but this
            // deserializes the full section, category and parameter tree.
            if (string.IsNullOrEmpty(json)) return null;
            if (isEncrypted) json = DecryptParamDef(json);
            var paramsDef = JsonConvert.DeserializeObject<ParamDef>(json);
            return paramsDef;
        }

        /// <summary>
        /// Converts the values into JSON.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public static string GetJson(ParameterValues values)
        {
            return JsonConvert.SerializeObject(values, Formatting.Indented);
        }

        /// <summary>
        /// Parses the json to parameter values list.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <returns></returns>
        public static ParameterValues GetParamValues(string json)
        {
            return JsonConvert.DeserializeObject<ParameterValues>(json);
        }

        /// <summary>
        /// Encrypts the parameter definition.
        /// </summary>
        /// <param name="paramDefString">The parameter definition string.</param>
        /// <returns></returns>
        public static string EncryptParamDef(string paramDefString)
        {
            return DataProtector.Protect(paramDefString, protectPurpose);
        }

        /// <summary>
        /// Decrypts the parameter definition.
        /// </summary>
        /// <param name="paramDefString">The parameter definition string.</param>
        /// <returns></returns>
        public static string DecryptParamDef(string paramDefString)
        {
            return DataProtector.Unprotect(paramDefString, protectPurpose);
        }

        /// <summary>
        /// Creates a parameter list from the orderOne and orderTwo considering common parameter and orders to be unique.
        /// </summary>
        /// <param name="orderOne">The parameters which are preferred over in orderTwo.</param>
        /// <param name="orderTwo">The parameters to be considered second, after orderOne.</param>
        /// <param name="isRemoveNonConfigurable"></param>
        /// <param name="isRemoveSecuredParams"></param>
        /// <exception cref="SelbeLix.WAP.Common.SelbeLixOpError"></exception>
        public static ParametersList CheckAndMergeParameters(ParametersList orderOne, ParametersList orderTwo = null, bool isRemoveNonConfigurable = true, bool isRemoveSecuredParams = true)
        {
            // orderOne must not be null; orderTwo may be. Names from orderOne must be unique, and
            // each orderTwo entry either updates the matching entry or is appended.
            var list = new ParametersList();

            foreach (var one in orderOne)
            {
                // A repeated name inside orderOne is rejected. orderTwo never triggers this error,
                // because its repeats go to the update branch.
                if (list.Contains(one.Name))
                {
                    throw new SelbeLixOpError(string.Format("Duplicate name found in input values, for parameter: {0}", one.Name));
                }

                // Secure strings take the two-argument Add with null only on this first insert.
                // The type is compared exactly, so "securestring" would not match.
                if (isRemoveSecuredParams && one.Type == "SecureString")
                {
                    list.Add(one, null);
                }
                else
                {
                    list.Add(one);
                }
            }

            if (orderTwo != null)
            {
                foreach (var two in orderTwo)
                {
                    // A name already present, whether from orderOne or from an earlier orderTwo
                    // entry, is updated in place rather than added, and this path does not look at
                    // isRemoveSecuredParams.
                    if (list.Contains(two.Name))
                    {
                        //overwrite with value from order two
                        var p = list.Get(two.Name);
                        // The earlier entry's option values are emptied before Update is called
                        // with the orderTwo entry; the list keeps the orderOne object itself.
                        p.OptionValues.Clear();
                        p.Update(two);
                    }
                    else
                    {
                        if (isRemoveSecuredParams && two.Type == "SecureString")
                        {
                            list.Add(two, null);
                        }
                        else
                        {
                            list.Add(two);
                        }
                    }
                }
            }

            // With filtering off, non-configurable parameters stay in the list and no
            // required-value check runs.
            if (!isRemoveNonConfigurable) return list;

            var paramsList = new ParametersList();
            // AddRange enumerates the filter at once, so ValidateIsConfigurableAndRequired runs
            // for each parameter here and may throw or rewrite DefaultValue before the method
            // returns. The order of the merged list is kept.
            paramsList.AddRange(list.Where(parameter => ValidateIsConfigurableAndRequired(parameter)));

            return paramsList;
        }

        /// <summary>
        /// Keeps only configurable parameters. Before a non-configurable one is dropped, a blank
        /// default is replaced by alternateDefaultValue, and if the parameter is required it must
        /// end up with a value. Example: IsConfigurable false, Required true, DefaultValue "  " and
        /// no alternate gives DefaultValue null and an error; with DefaultValue "5" the parameter
        /// is simply dropped.
        /// </summary>
        private static bool ValidateIsConfigurableAndRequired(Parameter p, string alternateDefaultValue = null)
        {
            if (!p.IsConfigurable)
            {
                // Writes back onto the parameter, so even a dropped parameter leaves with its
                // whitespace default replaced.
                p.DefaultValue = !string.IsNullOrWhiteSpace(p.DefaultValue) ? p.DefaultValue : alternateDefaultValue;
                if (p.Validation.Required && string.IsNullOrWhiteSpace(p.DefaultValue))
                {
                    throw new SelbeLixOpError(string.Format("Required parameter '{0}' which is not configurable by Tenant, is missing value", p.Name));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the and merges the values with the parameter definition.
        /// </summary>
        /// <param name="paramDef">The parameter definition.</param>
        /// <param name="parametersIn">The values out.</param>
        /// <param name="specParamDef">The specifications parameter definition.</param>
        /// <returns></returns>
        /// <exception cref="SelbeLix.WAP.Common.SelbeLixOpError">
        /// </exception>
        public static ParamDef CheckAndMergeValuesWithParamDef(ParamDef paramDef, List<ParameterIn> parametersIn, ParamDef specParamDef)
        {
            // Input values are indexed by exact name; a repeated name is an error rather than a
            // last-one-wins overwrite.
            var dictionaryParamsIn = new Dictionary<string, ParameterIn>();
            foreach (var paramIn in parametersIn)
            {
                if (dictionaryParamsIn.ContainsKey(paramIn.Name))
                {
                    throw new SelbeLixOpError(string.Format("Duplicate name found in input values, for parameter: {0}", paramIn.Name));
                }
                dictionaryParamsIn.Add(paramIn.Name, paramIn);
            }

            // Collects every template parameter name across all sections and categories, so names
            // must be unique over the whole definition, not only within a category.
            var dictionaryParams = new Dictionary<string, Parameter>();
            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    // Returns an empty list when there is no spec or no matching section or
                    // category, which turns off all spec comparison below.
                    var specList = GetCategorySpecParams(specParamDef, section.Title, category.CategoryName);

                    foreach (var paramDefParameter in category.Parameters)
                    {
                        var paramName = paramDefParameter.Name;
                        Parameter paramSpec = null;
                        if (specList.Count > 0)
                        {
                            paramSpec = specList.FirstOrDefault(p => p.Name == paramDefParameter.Name);
                        }

                        if (dictionaryParams.ContainsKey(paramName))
                        {
                            throw new SelbeLixOpError(string.Format("Duplicate name found in Template Definition, for parameter: {0}", paramName));
                        }
                        dictionaryParams.Add(paramName, paramDefParameter);

                        // Every template parameter needs an input entry. Input entries that name
                        // no template or spec parameter are never read, so they are ignored.
                        if (!dictionaryParamsIn.ContainsKey(paramName))
                        {
                            throw new SelbeLixOpError(string.Format("Missing value for parameter: {0}", paramName));
                        }

                        ParameterIn paramIn = dictionaryParamsIn[paramName];

                        // A tenant cannot fill a non-configurable required parameter later, so the
                        // input itself must carry a non-blank value.
                        if (!paramIn.IsConfigurable && paramIn.IsRequired && string.IsNullOrWhiteSpace(paramIn.DefaultValue))
                        {
                            throw new SelbeLixOpError(string.Format("Required parameter '{0}' which is not configurable by Tenant, is missing value", paramName));
                        }

                        // Linked means the value was left at the spec default. Example: spec
                        // default "10" with input "10" gives true; input "20", or no spec at all,
                        // gives false.
                        paramDefParameter.IsLinkedToParamSpec = paramSpec != null && paramIn.DefaultValue == paramSpec.DefaultValue;
                        // Must run after the line above, because it can only turn a true link into
                        // false when the advanced options differ from the spec.
                        VerifyChangesInAdvancedOptions(paramDefParameter, paramSpec);

                        var specValue = paramSpec != null ? paramSpec.DefaultValue : null;
                        // Stores only an override: a value equal to the spec default becomes null,
                        // so the spec default can be filled back in when the definition is read.
                        // With spec "10", input "10" stores null and input "20" stores "20";
                        // without a spec the input value is kept as is.
                        paramDefParameter.DefaultValue = paramIn.DefaultValue != specValue ? paramIn.DefaultValue : null;

                        // From here on the input, not the template, decides configurability and
                        // requiredness.
                        paramDefParameter.IsConfigurable = paramIn.IsConfigurable;
                        paramDefParameter.Validation.Required = paramIn.IsRequired;
                    }
                    // Runs after the template's own parameters, so spec-only parameters are
                    // checked against the finished list and appended at the end of the category.
                    AddAdditionalParamsIfRequired(category.Parameters, specList, dictionaryParamsIn);
                }
            }
            // The given paramDef is changed in place and returned.
            return paramDef;
        }

        /// <summary>
        /// Clears IsLinkedToParamSpec when the template has its own advanced options that differ
        /// from the spec's. Without a spec there is nothing to compare.
        /// </summary>
        private static void VerifyChangesInAdvancedOptions(Parameter parameter, Parameter specParam)
        {
            if (specParam == null)
            {
                return;
            }

            var defaultDataSourceOptions = new DataSourceOptions(false, null);
            var defaultValidationOptions = new ValidationOptions(false, null);

            // Options equal to the (false, null) defaults under their Equals mean nothing was
            // customised, so the link set by the caller stands.
            if (parameter.DataSourceOptions.Equals(defaultDataSourceOptions) && parameter.ValidationOptions.Equals(defaultValidationOptions))
            {
                return;
            }

            // A difference in either kind of option breaks the link, even if the default value
            // matched.
            if (parameter.DataSourceOptions.Equals(specParam.DataSourceOptions) == false ||
                parameter.ValidationOptions.Equals(specParam.ValidationOptions) == false)
            {
                parameter.IsLinkedToParamSpec = false;
            }
        }

        /// <summary>
        /// Converts the user parameter definition out.
        /// </summary>
        /// <param name="templateParamDefJson">The template parameter definition json.</param>
        /// <param name="isEncrypted">if set to <c>true</c> [is encrypted].</param>
        public static ParamDef ConvertParamDefToUserInput(string templateParamDefJson, bool isEncrypted)
        {
            // Parses the stored definition and converts it with no spec, so no defaults are filled
            // from a spec and no spec-only parameters are added.
            return ConvertParamDefToUserInput(GetParamDef(templateParamDefJson, isEncrypted), null);
        }

        /// <summary>
        /// Converts the user parameter definition out.
        /// </summary>
        /// <param name="templateParamDef">The parameter definition.</param>
        /// <param name="specParamDef"></param>
        /// <returns></returns>
        public static ParamDef ConvertParamDefToUserInput(ParamDef templateParamDef, ParamDef specParamDef)
        {
            // Builds a new definition shell, but the Parameter objects placed in it are the
            // template's own, so the edits below also change templateParamDef.
            var paramDef = new ParamDef(templateParamDef.Name, templateParamDef.Label, templateParamDef.Description)
            {
                AllowNewSections = templateParamDef.AllowNewSections,
                Sections = new List<Section>()
            };

            foreach (var section in templateParamDef.Sections)
            {
                var newSection = new Section()
                {
                    Title = section.Title,
                    AllowNewCategories = section.AllowNewCategories,
                    Categories = new List<Category>()
                };

                foreach (var category in section.Categories)
                {
                    var paramDefParams = category.Parameters;
                    // Spec parameters for the same section title and category name, or an empty
                    // list.
                    var specParams = GetCategorySpecParams(specParamDef, section.Title, category.CategoryName);
                    // Appends spec-only parameters to the template's own category list before the
                    // loop, so they are shown too and go through the same clean-up.
                    AddAdditionalParams(paramDefParams, specParams);
                    var userInputParams = new List<Parameter>();

                    foreach (var param in paramDefParams)
                    {
                        string specDefaultValue = null;

                        if (specParams.Count > 0)
                        {
                            var specParam = specParams.FirstOrDefault(p => p.Name == param.Name);

                            if (specParam != null)
                            {
                                specDefaultValue = specParam.DefaultValue;

                                // Only a parameter still linked to the spec takes the spec's
                                // current data source and validation options.
                                if (param.IsLinkedToParamSpec)
                                {
                                    param.DataSourceOptions = specParam.DataSourceOptions;
                                    param.ValidationOptions = specParam.ValidationOptions;
                                }
                            }
                        }

                        // Script paths are blanked on every parameter sent to the user, after any
                        // spec options have been assigned.
                        param.DataSourceOptions.ScriptPath = "";
                        param.ValidationOptions.ScriptPath = "";
                        // Refills a default stored as null or empty, which
                        // CheckAndMergeValuesWithParamDef does when the value matched the spec.
                        // Example: stored null with spec "Small" gives "Small"; stored "Large"
                        // stays "Large".
                        param.DefaultValue = string.IsNullOrEmpty(param.DefaultValue) ? specDefaultValue : param.DefaultValue;

                        // Runs after the fallback, so a secure default coming from the spec is
                        // also removed.
                        if (param.Type == "SecureString")
                        {
                            param.DefaultValue = null;
                            param.OptionValues = null;
                        }

                        // Non-configurable parameters are still modified above but are left out of
                        // the output.
                        if (param.IsConfigurable)
                        {
                            userInputParams.Add(param);
                        }
                    }

                    // Categories with no configurable parameters are omitted, and sections left
                    // with no categories are omitted below.
                    if (userInputParams.Count > 0)
                    {
                        newSection.Categories.Add(new Category()
                        {
                            CategoryName = category.CategoryName,
                            Parameters = userInputParams,
                            AllowNewParameters = category.AllowNewParameters
                        });
                    }
                }

                if (newSection.Categories.Count > 0)
                {
                    paramDef.Sections.Add(newSection);
                }
            }

            return paramDef;
        }

        /// <summary>
        /// Appends, in spec order, each spec parameter whose name is missing from templateParams;
        /// templateParams is the caller's list and grows in place. Example: template [A, B] and
        /// spec [B, C] give [A, B, C].
        /// </summary>
        private static void AddAdditionalParams(List<Parameter> templateParams, List<Parameter> specParams)
        {
            var additionalParams = specParams.Where(sp => !templateParams.Select(p => p.Name).Contains(sp.Name)).ToList();
            templateParams.AddRange(additionalParams);
        }

        /// <summary>
        /// Like AddAdditionalParams, but a spec-only parameter is appended only when the inputs
        /// hold a non-empty value for it that differs from its spec default. That value is written
        /// onto the spec's own Parameter object before it is added.
        /// </summary>
        private static void AddAdditionalParamsIfRequired(List<Parameter> templateParams, List<Parameter> specParams, Dictionary<string, ParameterIn> paramsInDict)
        {
            var additionalParams = specParams.Where(sp => !templateParams.Select(p => p.Name).Contains(sp.Name)).ToList();

            foreach (var additionalParam in additionalParams)
            {
                var paramName = additionalParam.Name;
                if (paramsInDict.ContainsKey(paramName))
                {
                    var paramIn = paramsInDict[paramName];
                    // Example: with spec default "1", input "1" or "" adds nothing; input "2" adds
                    // the parameter with default "2".
                    if (!string.IsNullOrEmpty(paramIn.DefaultValue) && paramIn.DefaultValue != additionalParam.DefaultValue)
                    {
                        additionalParam.DefaultValue = paramIn.DefaultValue;
                        templateParams.Add(additionalParam);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the spec category by exact section title and then exact category name, taking the
        /// first match of each. When nothing matches, a new empty list is returned; on a match, the
        /// spec category's own Parameters list is returned.
        /// </summary>
        private static List<Parameter> GetCategorySpecParams(ParamDef specParamDef, string sectionTitle, string categoryName)
        {
            var categoryParam = new List<Parameter>();
            if (specParamDef == null)
            {
                return categoryParam;
            }

            var section = specParamDef.Sections.FirstOrDefault(s => s.Title == sectionTitle);
            if (section == null)
            {
                return categoryParam;
            }

            var category = section.Categories.FirstOrDefault(c => c.CategoryName == categoryName);
            return category == null ? categoryParam : category.Parameters;
        }

        /// <summary>
        /// Sanitizes the secure string.
        /// </summary>
        /// <param name="paramDef">The parameter definition.</param>
        /// <returns></returns>
        public static ParamDef SanitizeSecureString(ParamDef paramDef)
        {
            // Clears secure strings in place and returns the same instance; parameters of any
            // other type are untouched.
            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    foreach (var param in category.Parameters)
                    {
                        if (param.Type == "SecureString")
                        {
                            param.DefaultValue = null;
                            param.OptionValues = null;
                        }
                    }
                }
            }

            return paramDef;
        }

        /// <summary>
        /// Converts the parameter definition to simple settings version.
        /// </summary>
        /// <param name="paramDef">The parameter definition.</param>
        /// <returns></returns>
        public static ParamDef ConvertParamDefToExpress(ParamDef paramDef)
        {
            // Every qualifying category goes under this single section. The original section
            // titles are dropped, and same-named categories from different sections stay as
            // separate entries.
            var expressCategories = new List<Category>();
            var express = new Section()
            {
                Title = "Express Setup",
                Categories = expressCategories
            };

            // The result always has exactly one section, even when no category qualifies and its
            // category list is empty.
            var newParamDef = new ParamDef(paramDef.Name, paramDef.Label, paramDef.Description)
            {
                AllowNewSections = paramDef.AllowNewSections,
                Sections = new List<Section>() { express }
            };

            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    var expressParams = new List<Parameter>();

                    foreach (var param in category.Parameters)
                    {
                        // Only parameters the user can and must fill are kept; the same objects
                        // are shared with the source definition.
                        if (param.IsConfigurable && param.Validation.Required)
                        {
                            expressParams.Add(param);
                        }
                    }

                    if (expressParams.Count > 0)
                    {
                        expressCategories.Add(new Category()
                        {
                            CategoryName = category.CategoryName,
                            Parameters = expressParams,
                            AllowNewParameters = category.AllowNewParameters
                        });
                    }
                }
            }

            return newParamDef;
        }

        #region Resource Template
        public static ParameterValues GetSanitizedNetworkTemplateDeploymentParams(Public.Contracts.Provider.IResourceTemplateData createNetworkResourceTemplate,
                string networkName, Public.Contracts.VSphere.IVSphereVMTemplateDefData templateDef)
        {
            // Parse Deployment Name from network name
            int lastIndex = networkName.LastIndexOf('-');
            // Keeps the text before the last dash: "Web-Net-3" becomes "Web-Net", while a name
            // without a dash is used whole.
            if (lastIndex != -1)
            {
                networkName = networkName.Substring(0, lastIndex);
            }

            // With no resource template the document is null, and through the null-conditional
            // calls below no values result.
            var resourceTemplateDocument = createNetworkResourceTemplate != null ? CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(createNetworkResourceTemplate.ResourceTemplateJson) : null;

            // Takes the first resource whose name equals the trimmed network name, compared
            // exactly.
            var resource = resourceTemplateDocument?.Resources.FirstOrDefault(rt => rt.Name == networkName);

            // If the resource or the template is missing, properties is null, and
            // GetParameterValues then returns no values.
            var properties = resource?.Properties.FirstOrDefault(s => s.Key == "settings").Value?.GetPropertyValues().ToList() ?? null;
            // When there is no "settings" key, FirstOrDefault yields the default pair with a null
            // Value, which also leads to null properties and an empty result.
            var result = GetParameterValues(properties);

            // The settings values are passed as the user values with no spec. Each configurable
            // template parameter gets its settings value when one is present, and otherwise every
            // parameter gets its template default; a required configurable one with neither
            // throws.
            return GetSanitizedParamValues(templateDef, result, null);
        }

        /// <summary>
        /// Copies the name, value and type of each operations-layer value into this layer's
        /// ParamVal; a null list gives empty Values.
        /// </summary>
        private static ParameterValues GetParameterValues(List<SelbeLix.Operations.Common.ParamVal> properties)
        {
            var responseParams = new ParameterValues();
            foreach (var parameter in properties ?? new List<SelbeLix.Operations.Common.ParamVal>())
            {
                responseParams.Values.Add(new ParamVal() { Name = parameter.Name, Value = parameter.Value, Type = parameter.Type });
            }

            return responseParams;
        }
        #endregion

        /// <summary>
        /// Gets the sanitized parameter values.
        /// </summary>
        /// <param name="templateDefData">The template deployment VM definition.</param>
        /// <param name="paramValuesFromUser">The user input param values.</param>
        /// <param name="templateParamSpec">The template param def (ParamSpec raw data).</param>
        /// <param name="isAllowParamsWithNullValue"></param>
        /// <exception cref="SelbeLix.WAP.Common.SelbeLixOpError"></exception>
        public static ParameterValues GetSanitizedParamValues(Public.Contracts.VSphere.IVSphereVMTemplateDefData templateDefData, ParameterValues paramValuesFromUser, Public.Contracts.IVMTemplateParamSpecData templateParamSpec, bool isAllowParamsWithNullValue = false)
        {
            // The spec definition is always read as encrypted, while the template's own flag
            // decides how the template definition is read.
            ParamDef specParamDef = null;
            if (templateParamSpec != null)
            {
                specParamDef = GetParamDef(templateParamSpec.ParamSpec.ParamDefJson, true);
            }

            var paramDef = GetParamDef(templateDefData.TemplateParamDefString, templateDefData.IsEncrypted);

            var paramValuesFromUserDict = new Dictionary<string, ParamVal>();
            if (paramValuesFromUser != null && paramValuesFromUser.Values != null)
            {
                // ToDictionary throws when two user values share a name, so duplicate names are
                // rejected before any lookup.
                paramValuesFromUserDict = paramValuesFromUser.Values.ToDictionary(pv => pv.Name, pv => pv);
            }
            var outputParamValues = new ParameterValues();

            // The output holds one value per template parameter plus the spec-only ones, in
            // definition order; user values for any other names are dropped.
            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    var paramDefParams = category.Parameters;
                    var specParams = GetCategorySpecParams(specParamDef, section.Title, category.CategoryName);

                    // Mutates only the freshly parsed paramDef, which is local to this call.
                    AddAdditionalParams(paramDefParams, specParams);

                    foreach (var parameter in paramDefParams)
                    {
                        // With no spec parameters the lookup gets a freshly constructed Parameter;
                        // with some, FirstOrDefault may give null, which GetParamValue also
                        // handles.
                        var specParameter = new Parameter();
                        if (specParams.Count > 0)
                        {
                            specParameter = specParams.FirstOrDefault(p => p.Name == parameter.Name);
                        }

                        var paramValue = GetParamValue(parameter, specParameter, paramValuesFromUserDict, isAllowParamsWithNullValue);

                        var outputParam = new ParamVal()
                        {
                            Name = parameter.Name,
                            Type = parameter.Type,
                            Value = paramValue
                        };

                        outputParamValues.Values.Add(outputParam);
                    }
                }
            }

            return outputParamValues;
        }

        /// <summary>
        /// Chooses one value. The default is the template default, or the spec default when that is
        /// null or empty. A configurable parameter takes the user value unless it is missing or
        /// empty; a non-configurable one always takes the default and ignores the user. Example:
        /// template "", spec "2", user "" gives "2"; user "4" gives "4".
        /// </summary>
        private static string GetParamValue(Parameter parameter, Parameter specParam, Dictionary<string, ParamVal> paramValuesFromUserDict, bool isAllowParamsWithNullValue)
        {
            var paramName = parameter.Name;
            var defaultValue = parameter.DefaultValue;
            if (string.IsNullOrEmpty(parameter.DefaultValue))
            {
                defaultValue = specParam != null ? specParam.DefaultValue : defaultValue;
            }
            if (parameter.IsConfigurable)
            {
                string paramValue = null;
                if (paramValuesFromUserDict.ContainsKey(paramName))
                {
                    paramValue = paramValuesFromUserDict[paramName].Value;
                }

                if (string.IsNullOrEmpty(paramValue))
                {
                    paramValue = defaultValue;
                }

                // An empty result for a required configurable parameter throws, unless the caller
                // allows null values, in which case the null or empty value is returned.
                if (parameter.Validation.Required && string.IsNullOrEmpty(paramValue) && isAllowParamsWithNullValue == false)
                {
                    throw new SelbeLixOpError(string.Format("Value for the required parameter '{0}' was not passed!", paramName));
                }
                return paramValue;
            }

            // Non-configurable parameters are never checked for a required value here.
            return defaultValue;
        }

        /// <summary>
        /// Rebuilds the definition with only its configurable parameters, each defaulting to the
        /// value already given in commandParams. commandParams and its Values must not be null.
        /// </summary>
        public static ParamDef GetServiceRequestUserParameters(string paramDefJson, bool isEncrypted, ParameterValues commandParams)
        {
            var templateParams = GetParamDef(paramDefJson, isEncrypted);

            var paramDef = new ParamDef(templateParams.Name, templateParams.Label, templateParams.Description)
            {
                AllowNewSections = templateParams.AllowNewSections,
                Sections = new List<Section>()
            };

            foreach (var section in templateParams.Sections)
            {
                var newSection = new Section()
                {
                    Title = section.Title,
                    AllowNewCategories = section.AllowNewCategories,
                    Categories = new List<Category>()
                };

                foreach (var category in section.Categories)
                {
                    var paramDefParams = category.Parameters;
                    var userInputParams = new List<Parameter>();

                    foreach (var param in paramDefParams)
                    {
                        if (param.IsConfigurable)
                        {
                            var key = param.Name.ToLowerInvariant();
                            // Names are matched ignoring case, so a command value named "cpu"
                            // fills parameter "CPU".
                            var deploymentParam = commandParams.Values.FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                            if (deploymentParam != null)
                            {
                                param.DefaultValue = deploymentParam.Value;
                            }
                            else
                            {
                                // A missing command value sets an empty string, not null, so the
                                // template default is never shown here.
                                param.DefaultValue = "";
                            }
                            // Checked after the command value is applied, so secure values from
                            // the command are not passed back.
                            if (param.Type == "SecureString")
                            {
                                param.DefaultValue = null;
                                param.OptionValues = null;
                            }

                            userInputParams.Add(param);
                        }
                    }

                    // Empty categories, and then empty sections, are left out, as in
                    // ConvertParamDefToUserInput.
                    if (userInputParams.Count > 0)
                    {
                        newSection.Categories.Add(new Category()
                        {
                            CategoryName = category.CategoryName,
                            Parameters = userInputParams,
                            AllowNewParameters = category.AllowNewParameters
                        });
                    }
                }

                if (newSection.Categories.Count > 0)
                {
                    paramDef.Sections.Add(newSection);
                }
            }

            return paramDef;
        }

        /// <summary>
        /// Builds a new definition of configurable parameters whose defaults come from the
        /// deployment values, matched by exact name; parameters with no matching value keep their
        /// current default. The given definition's Parameter objects are reused and changed.
        /// </summary>
        public static ParamDef GetResourceTemplateParameters(ParamDef paramDef, List<ParamVal> deploymentParams)
        {
            var newParamDef = new ParamDef(paramDef.Name, paramDef.Label, paramDef.Description)
            {
                AllowNewSections = paramDef.AllowNewSections,
                Sections = new List<Section>()
            };

            foreach (var section in paramDef.Sections)
            {
                var newSection = new Section()
                {
                    Title = section.Title,
                    AllowNewCategories = section.AllowNewCategories,
                    Categories = new List<Category>()
                };

                foreach (var category in section.Categories)
                {
                    var paramDefParams = category.Parameters;
                    var userInputParams = new List<Parameter>();

                    foreach (var param in paramDefParams)
                    {
                        if (param.IsConfigurable)
                        {
                            var key = param.Name;
                            // A parameter named "Network" keeps its default even when a deployment
                            // value exists for it; this checks the name, unlike
                            // IsParameterNetworkType, which checks the type.
                            if (key != "Network" && deploymentParams.Any(dp => dp.Name == key))
                            {
                                // Any has already shown that a match exists, so FirstOrDefault
                                // here gives the first value with that name.
                                param.DefaultValue = deploymentParams.FirstOrDefault(dp => dp.Name == key).Value;
                            }
                            if (param.Type == "SecureString")
                            {
                                param.DefaultValue = null;
                                param.OptionValues = null;
                            }

                            userInputParams.Add(param);
                        }
                    }

                    if (userInputParams.Count > 0)
                    {
                        newSection.Categories.Add(new Category()
                        {
                            CategoryName = category.CategoryName,
                            Parameters = userInputParams,
                            AllowNewParameters = category.AllowNewParameters
                        });
                    }
                }

                if (newSection.Categories.Count > 0)
                {
                    newParamDef.Sections.Add(newSection);
                }
            }

            return newParamDef;
        }

        /// <summary>
        /// Parses the stored definition and keeps its configurable parameters, taking defaults from
        /// deploymentParams by exact name; a null deploymentParams leaves the template defaults.
        /// </summary>
        public static ParamDef GetDeploymentUserParameters(string paramDefJson, bool isEncrypted, IEnumerable<IParamVal> deploymentParams)
        {
            var templateParams = GetParamDef(paramDefJson, isEncrypted);

            var paramDef = new ParamDef(templateParams.Name, templateParams.Label, templateParams.Description)
            {
                AllowNewSections = templateParams.AllowNewSections,
                Sections = new List<Section>()
            };

            foreach (var section in templateParams.Sections)
            {
                var newSection = new Section()
                {
                    Title = section.Title,
                    AllowNewCategories = section.AllowNewCategories,
                    Categories = new List<Category>()
                };

                foreach (var category in section.Categories)
                {
                    var paramDefParams = category.Parameters;
                    var userInputParams = new List<Parameter>();

                    foreach (var param in paramDefParams)
                    {
                        if (param.IsConfigurable)
                        {
                            var key = param.Name;
                            if (deploymentParams != null && deploymentParams.Any(dp => dp.Name == key))
                            {
                                param.DefaultValue = deploymentParams.FirstOrDefault(dp => dp.Name == key).Value;
                            }
                            // Network-type parameters and the one named "DataStoreHint" always
                            // lose their default, even one just taken from deploymentParams.
                            if (IsParameterNetworkType(param) || key == "DataStoreHint")
                            {
                                param.DefaultValue = null;
                            }
                            // Secure strings are cleared last, overriding both steps above.
                            if (param.Type == "SecureString")
                            {
                                param.DefaultValue = null;
                                param.OptionValues = null;
                            }

                            userInputParams.Add(param);
                        }
                    }

                    if (userInputParams.Count > 0)
                    {
                        newSection.Categories.Add(new Category()
                        {
                            CategoryName = category.CategoryName,
                            Parameters = userInputParams,
                            AllowNewParameters = category.AllowNewParameters
                        });
                    }
                }

                if (newSection.Categories.Count > 0)
                {
                    paramDef.Sections.Add(newSection);
                }
            }

            return paramDef;
        }

        /// <summary>
        /// True only when Type is exactly "Network", compared case-sensitively.
        /// </summary>
        private static bool IsParameterNetworkType(Parameter parameter)
        {
            if (parameter.Type == "Network")
            {
            return true;
            }

            return false;
        }
    }
}
