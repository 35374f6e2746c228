/*
 * Supports the dynamic settings UI in two ways. It renders a named Razor view to a string outside
 * a normal MVC request, and it converts a payment FormDefinition into a one-step GenericWizard.
 * Conversion maps each field definition to a typed StepField by its field type. It then applies
 * its render type and fills shared properties, including a data-binding path into the wizard's
 * Entity.
 */
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Discoverability;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public static class DynamicUIHelper
    {
        /// <summary>
        /// Finds the view under the given controller name, renders it with viewData as the model
        /// into a StringWriter, and returns the text produced.
        /// </summary>
        public static string RenderViewToString(string controllerName, string viewName, object viewData)
        {
            using (var writer = new StringWriter())
            {
                var routeData = new RouteData();
                routeData.Values.Add("controller", controllerName);
                // MVC view lookup needs a controller context: the request's own HTTP context (Mono's
                // HttpRequest without one fails when Razor asks IsLocal), else a stub one for localhost
                // with no output stream, around a do-nothing controller.
                var fakeControllerContext = new ControllerContext(
                    new HttpContextWrapper(HttpContext.Current ??
                        new HttpContext(
                            new HttpRequest(null, "http://localhost", null),
                            new HttpResponse(null))), routeData, new FakeController());
                var razorViewEngine = new RazorViewEngine();
                // The empty master name applies no layout override, and false skips the
                // view-location cache, so locations are searched on every call.
                var razorViewResult = razorViewEngine.FindView(fakeControllerContext, viewName, "", false);

                // The same writer is given to the view context and to Render, so all output lands
                // in the string returned. TempData starts empty.
                var viewContext = new ViewContext(fakeControllerContext, razorViewResult.View, new ViewDataDictionary(viewData), new TempDataDictionary(), writer);
                razorViewResult.View.Render(viewContext, writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// An empty controller, present only because ControllerContext needs a controller instance;
        /// ExecuteCore is never meant to do work.
        /// </summary>
        public class FakeController : ControllerBase
        {
            protected override void ExecuteCore() {}
        }

         /// <summary>
         /// All fields go into a single step, in the order of FieldDefinitions. Definitions for
         /// which ConvertField returns null are left out. Example: three definitions, one of them
         /// WriteOnly, give one step with two fields.
         /// </summary>
         public static GenericWizard ConvertToGenericWizard(this FormDefinition formDefinition)
         {
            var step = new WizardStep() { Fields = new List<StepField>() };
            var genericWizard = new GenericWizard() { Steps = new List<WizardStep> { step } };

            foreach (var fieldDef in formDefinition.FieldDefinitions)
            {
                var field = ConvertField(fieldDef);

                if (field != null)
                {
                    step.Fields.Add(field);
                }
            }

            return genericWizard;
         }

        private static StepField ConvertField(FieldDefinition fieldDef)
        {
            // Write-only fields are never shown, so they are dropped before their type is checked.
            if (fieldDef.RenderType == RenderType.WriteOnly)
            {
                return null;
            }

            // Set properties specific to field type
            StepField field;
            // Picks the control from the field type. Sensitive String, Text and MultiLineString
            // fields become password inputs.
            switch (fieldDef.FieldType)
            {
                case Payment.Contracts.Definitions.FieldType.HTMLString:
                case Payment.Contracts.Definitions.FieldType.Html:
                    field = new StringField { IsRawHtml = true };
                    break;
                case Payment.Contracts.Definitions.FieldType.String:
                case Payment.Contracts.Definitions.FieldType.Text:
                    field = new StringField { IsPassword = fieldDef.IsSensitiveData };
                    break;
                case Payment.Contracts.Definitions.FieldType.MultiLineString:
                    field = new StringField { IsTextArea = true, IsPassword = fieldDef.IsSensitiveData };
                    break;
                case Payment.Contracts.Definitions.FieldType.Boolean:
                    field = new CheckboxField();
                    break;
                case Payment.Contracts.Definitions.FieldType.OptionList:
                    // Each option keeps its display name and value, in the source order.
                    var options = fieldDef.Options.Select<FieldOption, SelectOption>(
                        (fieldOpt) =>
                        {
                            return new SelectOption(fieldOpt.DisplayName, fieldOpt.Value);
                        }).ToList();
                    field = new SelectBoxField { Options = options };
                    break;
                default:
                    // An unrecognized type throws, which aborts the whole wizard conversion rather
                    // than skipping the field.
                    throw new SelbeLixOpError("Unknown FieldDef type: " + fieldDef.FieldType);
            }

            // Set properties common for all
            switch (fieldDef.RenderType)
            {
                case RenderType.Default:
                // These render types keep the field's default visibility; only Hidden changes it.
                case RenderType.Show: case RenderType.Text: case RenderType.Small: case RenderType.ReadOnly: case RenderType.NonEditable: case RenderType.MediumNonEditable:
                    break;
                case RenderType.Hidden:
                    field.IsHidden = true;
                    break;
                default:
                    throw new SelbeLixOpError("Unknown Field Render Type: " + fieldDef.RenderType);
            }
            
            field.Id = fieldDef.Name;
            field.Name = fieldDef.Name;
            // Falls back to the field name when DisplayName is null or empty.
            field.Label = string.IsNullOrEmpty(fieldDef.DisplayName) ? field.Name : fieldDef.DisplayName;
            field.Value = fieldDef.DefaultValue;
            field.EntityPropertyPath = string.Format("Entity.{0}", field.Name);
            // Doubled braces are literal in string.Format. A field named ApiKey gets the path
            // Entity.ApiKey and the data link {:data.Entity.ApiKey:}.
            field.DataLink = string.Format("{{:data.{0}:}}", field.EntityPropertyPath);
            // Required flag and help text are copied as is, and the default value becomes the
            // field's starting Value.
            field.IsRequired = fieldDef.IsRequired;
            field.HelpText = fieldDef.HelpText;

            return field;
        }
    }
}
