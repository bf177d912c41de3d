/*
 * Serves the home page view with its title set to Home Page.
 */
using System.Web.Mvc;

namespace RestObvaria.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }
    }
}
