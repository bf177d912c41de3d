/*
 * Maps attribute routes first, then the convention route api/{controller}/{id} with id optional.
 * So GET api/Compra and api/Compra/5 both reach a controller named Compra.
 */
using System.Web.Http;

namespace RestObvaria
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Rutas de servicios
            config.MapHttpAttributeRoutes();

            // Rutas de servicios RestFull
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
