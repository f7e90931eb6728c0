/*
 * Serves product revenue statistics over Web API. Single returns the figures for one product and
 * List returns them for all products. Each action creates a fresh ProductStatisticsService and
 * passes it the request, which the service uses to get its database connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Products.Services;
using Welrotix.Erp.Core.Modules.Products.ValueObjects;

namespace Welrotix.Erp.Core.Modules.Products.ApiControllers
{
    [Authorize]
    public class ProductStatisticsController : ApiController
    {
        [HttpGet]
        [ActionName("Single")]
        public ProductStatistics Single(int id)
        {
            // Access is validated in ProductStatisticsService.Get!

            var service = new ProductStatisticsService();
            return service.Get(id, Request);
        }

        [HttpGet]
        [ActionName("List")]
        public Task<List<ProductStatistics>> List()
        {
            // Access is validated in ProductStatisticsService.GetAll!

            var service = new ProductStatisticsService();
            // Task.Run moves the blocking GetAll work onto a pool thread, and the task it returns
            // becomes the action's result.
            return Task.Run(() => service.GetAll(Request));
        }
    }
}
