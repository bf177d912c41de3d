/*
 * Registers HandleErrorAttribute globally, so unhandled MVC controller exceptions render the
 * shared Error view.
 */
using System.Web;
using System.Web.Mvc;

namespace RestObvaria
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
