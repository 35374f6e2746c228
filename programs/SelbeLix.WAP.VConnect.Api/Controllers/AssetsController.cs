/*
 * Exposes HTTP actions that list, fetch, create, update and delete automation assets held in the
 * data context, keyed by asset name. Each action opens its own context from GetDataContext and
 * disposes it before returning. Settings JSON flagged as encrypted goes through
 * DataProtector.Protect with a fixed key string before storage. Reads return whatever
 * AutomationAssetInfoOut builds from the stored entity.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Assets;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Assets;
using System.Linq;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class AssetsController : VConnectCommonController
    {
        public AssetsController()
        {
        }

        [HttpGet]
        public System.Collections.Generic.List<AutomationAssetInfoOut> Get()
        {
            // When the database setting check fails, the caller gets null rather than an empty
            // list.
            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            using (var db = GetDataContext())
            {
                // The first ToList loads every asset row, so each AutomationAssetInfoOut is built
                // in memory from the loaded entities.
                return db.AutomationAssets.ToList().Select(entity => new AutomationAssetInfoOut(entity)).ToList();
            }
        }

        [HttpGet]
        public AutomationAssetInfoOut Get(string assetName)
        {
            using (var db = GetDataContext())
            {
                // Unlike Add, Update and Delete, this lookup compares the name without lowering
                // its case; a missing asset yields null.
                var automationAssetData = db.AutomationAssets.FirstOrDefault(x => x.Name == assetName);
                if (automationAssetData == null)
                {
                    return null;
                }

                return new AutomationAssetInfoOut(automationAssetData);
            }
        }

        [HttpPost]
        public void Add(AutomationAssetInfoIn dataIn)
        {
            using (var db = GetDataContext())
            {
                // Names are compared after ToLower, so adding "Backup" when "backup" already
                // exists throws and nothing is saved.
                if (db.AutomationAssets.Any(x => x.Name.ToLower() == dataIn.Name.ToLower()))
                {
                    throw new System.Exception("There is already an asset with same name. Please choose a different name.");
                }

                // The incoming object is changed in place, so the AutomationAssetData constructor
                // receives the already protected settings.
                dataIn.SettingsJson = dataIn.IsSettingsEncrypted ? DataProtector.Protect(dataIn.SettingsJson, "<aes-password>") : dataIn.SettingsJson;

                db.AutomationAssets.Add(new AutomationAssetData(dataIn));
                db.SaveChanges();
            }
        }

        [HttpPut]
        public void Update([FromUri] string existingName, [FromBody] AutomationAssetInfoIn dataIn)
        {
            using (var db = GetDataContext())
            {
                // If no asset matches existingName, nothing is changed, but SaveChanges still
                // runs.
                var automationAssetData = db.AutomationAssets.FirstOrDefault(x => x.Name.ToLower() == existingName.ToLower());
                if (automationAssetData != null)
                {
                    automationAssetData.Name = dataIn.Name;
                    automationAssetData.Scope = dataIn.Scope;
                    // Blank or whitespace-only ScopeId values are stored as null.
                    automationAssetData.ScopeId = string.IsNullOrWhiteSpace(dataIn.ScopeId) ? null : dataIn.ScopeId;
                    automationAssetData.Type = dataIn.Type;
                    automationAssetData.SubType = dataIn.SubType;

                    // An empty SettingsJson leaves both the stored settings and their encryption
                    // flag untouched, so a caller can update the other fields without resending
                    // settings.
                    if (!string.IsNullOrEmpty(dataIn.SettingsJson))
                    {
                        if (dataIn.IsSettingsEncrypted)
                        {
                            automationAssetData.SettingsJson = DataProtector.Protect(dataIn.SettingsJson, "<aes-password>");
                            automationAssetData.IsSettingsEncrypted = true;
                        }
                        else
                        {
                            automationAssetData.SettingsJson = dataIn.SettingsJson;
                            automationAssetData.IsSettingsEncrypted = false;
                        }
                    }
                }

                db.SaveChanges();
            }
        }

        [HttpPost]
        public void Delete([FromBody] string assetName)
        {
            using (var db = GetDataContext())
            {
                // A name that matches no asset is ignored and nothing is saved.
                var automationAssetData = db.AutomationAssets.FirstOrDefault(x => x.Name.ToLower() == assetName.ToLower());
                if (automationAssetData != null)
                {
                    db.AutomationAssets.Remove(automationAssetData);
                    db.SaveChanges();
                }
            }
        }
    }
}
