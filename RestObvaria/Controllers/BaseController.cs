/*
 * Base for the API controllers. It reads request headers, parses an Authorization header into the
 * shared _Token field, and reports the caller's IP address. ValidarToken gets the header through
 * ObtenerHeader, and derived controllers should read _Token only after ValidarToken has returned
 * true on the same instance.
 */
using Helpers;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace RestObvaria.Controllers
{
    public class BaseController : ApiController
    {
        /// <summary>
        /// Stays empty until ValidarToken succeeds. After that it holds the decoded Basic value or
        /// the raw Guid value.
        /// </summary>
        protected string _Token=string.Empty;
        protected int _TiempoSesion = 4;
        protected int _IdUsuario;

        /// <summary>
        /// Returns the first value of the named header, or an empty string when the header is
        /// absent, so callers never receive null for a missing header.
        /// </summary>
        protected string ObtenerHeader(string nombre)
        {
            HttpRequestHeaders httpRequestHeaders = Request.Headers;
            string authToken = string.Empty;

            if (httpRequestHeaders.Contains(nombre))
            {
                authToken = httpRequestHeaders.GetValues(nombre).FirstOrDefault();
            }

            return authToken;
        }

        /// <summary>
        /// Accepts the header only when nombre occurs in it, splitting on single spaces yields
        /// exactly two parts, and the second part is non-empty. For "Guid abc-123" with nombre
        /// "Guid", arr is {"Guid","abc-123"} and _Token becomes "abc-123". "Basic  x" with two
        /// spaces splits into three parts and fails.
        /// </summary>
        protected bool ValidarToken(string nombre)
        {

            string authHeader = ObtenerHeader("Authorization");
            if (string.IsNullOrEmpty(authHeader)) { return false; }
            if (authHeader.Contains(nombre))
            {
                char[] delimiters = new char[] { ' ' };
                string[] arr = authHeader.Split(delimiters);

                if (arr.Length == 2)
                {
                    // The scheme checks are substring tests on the whole header, and "Basic" is
                    // tested before "Guid".
                    if (authHeader.Contains("Basic"))
                    {
                        Critografia cg = new Critografia();
                        if (!string.IsNullOrEmpty(arr[1]))
                        {
                            _Token = cg.FromBase64String(arr[1]);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (authHeader.Contains("Guid"))
                    {
                        if (!string.IsNullOrEmpty(arr[1]))
                        {
                            _Token = arr[1];
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }


                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }



        }

        /// <summary>
        /// Reads the client address through the System.Web context stored under "MS_HttpContext",
        /// so it depends on ASP.NET hosting.
        /// </summary>
        protected string ObtenerIp()
        {
            return ((System.Web.HttpContextWrapper)Request.Properties["MS_HttpContext"]).Request.UserHostAddress;
        }



    }
}
