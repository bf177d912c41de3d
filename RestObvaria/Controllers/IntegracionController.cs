/*
 * Web API endpoints that each read the Authorization header, check it with
 * RepositorioIntegracion.VerificarClaveAtenas and, only when it passes, call one repository method
 * to send a file or fetch data. Each action opens its own repository in a using block and does the
 * synchronous repository work inside Task.Run. The lambda writes its outcome into local variables
 * that the action reads after the await. SubirArchivo wraps the outcome in a MensajeResponse with
 * codes 200, 400, 401 or 500. The GET actions return the raw data with 200, the text of estado
 * with 401, or a fixed message with 503.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using RestObvaria.Data;
using RestObvaria.Models;
using System.Net;
using RestObvaria.Models.General;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace RestObvaria.Controllers
{
    /// <summary>
    /// Every route below is prefixed, so the consult action is reached at api/ConsultarCadenas and
    /// the upload at api/SubirArchivo/{NombreArchivo}.
    /// </summary>
    [RoutePrefix("api")]
    public class IntegracionController : BaseController
    {
        /// <summary>
        /// Método que Enviar archivo en FTP, Parametros tipo 1) Cnx.tnx , 2)CNXSFTPQA.cnx .
        /// </summary>
        /// <remarks>
        /// <p><strong>Ejemplo de uso  1):</strong></p>
        /// {
        /// "NombreArchivo": "Cnx" 
        /// }
        ///<p><strong>Ejemplo de uso  2):</strong></p>
        /// {
        /// "NombreArchivo": "CNXSFTPQA.cnx" 
        /// }
        /// </remarks>

        [HttpPost]
        [Route("SubirArchivo/{NombreArchivo}")]
        public async Task<HttpResponseMessage> SubirArchivo(string NombreArchivo)
        {
            // These starting values pair OK with Codigo 400, but every branch below assigns both
            // statusCode and response.Codigo, so the pair never reaches the client as is.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse
            {
                Codigo = 400,
                Estatus = "Solicitud incorrecta",
                Detalle = new List<DetalleMensajeResponse>()
            };

            // The header is read on the request thread, before the work moves into Task.Run; the
            // lambda only uses this captured string.
            string _clave = ObtenerHeader("Authorization");
            // The lambda sets this; it is not read after the await.
            bool sesion = false;
            try
            {
                // The await sits inside the using block, so the repository is disposed only after
                // the background work has finished.
                using (RepositorioIntegracion repo = new RepositorioIntegracion())

                {
                    // The lambda changes statusCode and response through closure capture; those
                    // changes are visible once the await resumes.
                    await Task.Run(() =>
                    {
                        try
                        {
                            // EnviarArchivo runs only after the key check passes, so a rejected
                            // key never reaches the file transfer.
                            sesion = repo.VerificarClaveAtenas(_clave);
                            if (sesion)
                            {
                                string resul = repo.EnviarArchivo(NombreArchivo);
                                // Success is recognised only by an exact match with the
                                // repository's message; any other text, including null, takes the
                                // 400 branch and is returned to the caller in Detalle.
                                if (resul == "Enviado Exitosamente")
                                {
                                    statusCode = HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    statusCode = HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "EnviarArchivo",
                                        Descripcion = resul
                                    });
                                }


                            }
                            else
                            {
                                // With an invalid key, Detalle stays empty and only the code and
                                // status text report the rejection.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }

                        }
                        catch (Exception)
                        {
                            // This catch handles every exception from VerificarClaveAtenas or
                            // EnviarArchivo, including an HttpResponseException, and reports no
                            // detail to the caller.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }

            }
            catch (HttpResponseException ex)
            {
                // Because the inner catch handles every exception thrown inside the lambda, this
                // branch only sees an HttpResponseException raised outside it, such as from
                // creating or disposing the repository. Its status code is copied into both the
                // HTTP status and Codigo.
                statusCode = ex.Response.StatusCode;
                response.Codigo = (int)ex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "EnviarArchivo",
                    Descripcion = ex.Response.ReasonPhrase
                });
            }
            catch (Exception)
            {
                // Any other failure outside the lambda is reported as a plain 500 with an empty
                // Detalle.
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }


            // The single exit point, so the HTTP status and the envelope's Codigo are sent
            // together, for example 401 with Codigo 401 and Estatus "Key Invalido".
            return Request.CreateResponse(statusCode, response);
        }
        /// <summary>
        /// Método que retorna los datos de todas las cadenas en Atenas. 
        /// </summary>
        [HttpGet]
        [Route("ConsultarCadenas")]
        public async Task<HttpResponseMessage> ObtenerCadenas()
        {
            // estado has three values: "Ok", "Clave Invalida" or "Error". cadena is filled only
            // when the key is valid and the query does not throw.
            List<Cadena> cadena = null;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        sesion = repo.VerificarClaveAtenas(_clave);
                        // Same test as if (sesion); ObtenerCadena is only called for a valid key.
                        if (sesion.Equals(true))
                        {
                            cadena = repo.ObtenerCadena();
                        }
                        else
                        {
                            // This text becomes the body of the 401 response below.
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        // Any exception from the key check or the query ends here, so a failure in
                        // VerificarClaveAtenas is reported as 503 rather than 401.
                        estado = "Error";
                    }
                });


                // The checks read estado after the await and return from inside the using block;
                // the repository is disposed as the return leaves the block.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, cadena);
                }
                else if (estado == "Error")
                {
                    // The caller gets a fixed retry message; the exception itself is not returned.
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
        /// <summary>
        /// Método que retorna los datos de todas las farmacias en Atenas. 
        /// </summary>

        [HttpGet]
        [Route("ConsultarFarmacias")]
        public async Task<HttpResponseMessage> ObtenerFarmacias()
        {
            // Follows ObtenerCadenas step for step, with ObtenerFarmacias as the query. The local
            // shares its name with its element type FarmaciaAtenas.
            List<FarmaciaAtenas> FarmaciaAtenas = null;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The key is checked before every query, because no session is kept
                        // between requests.
                        sesion = repo.VerificarClaveAtenas(_clave);
                        if (sesion.Equals(true))
                        {
                            FarmaciaAtenas = repo.ObtenerFarmacias();
                        }
                        else
                        {
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        // Any failure in the check or the query becomes a 503 response below.
                        estado = "Error";
                    }
                });


                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, FarmaciaAtenas);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
        /// <summary>
        /// Método que retorna los datos de todos los productos en Atenas. 
        /// </summary>

        [HttpGet]
        [Route("ConsultarProductos")]
        public async Task<HttpResponseMessage> ObtenerProductoAtenass()
        {
            // Same flow as ObtenerCadenas, returning the list from ObtenerProductoAtenas on
            // success.
            List<ProductoAtenas> ProductoAtenas= null;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        sesion = repo.VerificarClaveAtenas(_clave);
                        if (sesion.Equals(true))
                        {
                            // This assignment happens on the pool thread; the value is read only
                            // after the await, when the task has completed.
                            ProductoAtenas = repo.ObtenerProductoAtenas();
                        }
                        else
                        {
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        estado = "Error";
                    }
                });


                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ProductoAtenas);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
        /// <summary>
        /// Método que retorna los datos de todas las ventas en Atenas. 
        /// </summary>
        [HttpGet]
        [Route("ObtenerVentasAtenas")]
        public async Task<HttpResponseMessage> ObtenerVentasAtenas()
        {
            // Same flow as ObtenerCadenas, returning the list from ObtenerVentas on success.
            List<VentaAtenas> VentaAtenas =null;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        sesion = repo.VerificarClaveAtenas(_clave);
                        if (sesion.Equals(true))
                        {
                            VentaAtenas = repo.ObtenerVentas();
                        }
                        else
                        {
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        // As in the other queries, an exception here means a 503 and not a partial
                        // list.
                        estado = "Error";
                    }
                });


                // A valid key with a successful query returns the list exactly as the repository
                // built it.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, VentaAtenas);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
        /// <summary>
        /// Método que retorna los datos de la ruta local.  
        /// </summary>
        [HttpGet]
        [Route("ConsultarDirLocal")]
        public async Task<HttpResponseMessage> ConsultarDatosIntegracion()
        {
            // Starts empty and is replaced only for a valid key with a successful call; only the
            // "Ok" branch returns it.
            string UrlLocal = string.Empty;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        sesion = repo.VerificarClaveAtenas(_clave);
                        if (sesion.Equals(true))
                        {
                            // The string from ObtenerUrlLocal is the whole 200 response body.
                            UrlLocal = repo.ObtenerUrlLocal();
                        }
                        else
                        {
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        // A failure while reading the path is reported as 503, the same as for the
                        // list endpoints.
                        estado = "Error";
                    }
                });


                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, UrlLocal);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
        /// <summary>
        /// Returns the string from ObtenerFechas using the same key check and three-way response as
        /// ConsultarDatosIntegracion.
        /// </summary>
        [HttpGet]
        [Route("ConsultarFechas")]
        public async Task<HttpResponseMessage> ConsultarFechasntegracion()
        {
            // Starts empty; it is sent only when estado is still "Ok" after the await.
            string Fechas = string.Empty;
            string _clave = ObtenerHeader("Authorization");
            bool sesion = false;
            string estado = "Ok";

            using (RepositorioIntegracion repo = new RepositorioIntegracion())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        sesion = repo.VerificarClaveAtenas(_clave);
                        if (sesion.Equals(true))
                        {
                            Fechas = repo.ObtenerFechas();
                        }
                        else
                        {
                            estado = "Clave Invalida";
                        }

                    }
                    catch (Exception)
                    {
                        // A failure in the key check or in ObtenerFechas gives 503 with the fixed
                        // message.
                        estado = "Error";
                    }
                });


                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, Fechas);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");

                }
                else
                {
                    // An invalid key gives 401 with "Clave Invalida" as the body.
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }


            }
        }
    }
}
