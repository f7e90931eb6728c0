using Welrotix.Erp.Core.Modules.GlobalConfigurations.Entities;
using Welrotix.Erp.Core.Modules.GlobalConfigurations.Services;
using Welrotix.Erp.Core.Modules.GlobalConfigurations.ValueObjects;
using System.Linq;
using System.Web.Http;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.ApiControllers
{
    /// <summary>
    /// Bearbeitung der (festen) Einstellungen eines Unternehmens.
    /// </summary>
    [Authorize]
    public class GlobalConfigurationsController : ApiController
    {
        /// <summary>
        /// Ruft die festen Einstellungen des Unternehmens, welches unter dem autorisierten Key dieser Anfrage verfügbar ist, ab.
        /// </summary>
        [HttpGet, Authorize, ActionName("Get")]
        public GlobalConfiguration Get()
        {
            // A new service is created per call. Read returns null when the company database has
            // no configuration row, and that null is returned as is.
            var service = new GlobalConfigurationsService();
            return service.Read(Request);
        }

        /// <summary>
        /// Ruft sämtliche Systemoptionen des Unternehmens ab.
        /// </summary>
        [HttpGet, Authorize, ActionName("GetAll")]
        public IQueryable<SystemOption> GetAll()
        {
            // Without the CompanySettings view right, ReadAll throws
            // HttpMissingUserRightsException. Get has no check beyond Authorize.
            var service = new GlobalConfigurationsService();
            return service.ReadAll(Request);
        }
    }
}
