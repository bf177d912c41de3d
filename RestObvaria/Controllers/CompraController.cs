/*
 * Exposes four Web API endpoints under the api prefix that record and query purchase data for the
 * pharmacy identified by the Authorization header key. Each action strips the header down to a
 * bare key, resolves it to a pharmacy id through the shared RepositorioFarmacia field, and checks
 * the pair with VerificarKey before it calls RepositorioCompra with that id. The repository work
 * runs inside Task.Run, and the lambda writes its outcome into locals captured from the enclosing
 * method, which are read only after the await completes. The two POST actions answer with a
 * MensajeResponse envelope, while the two GET actions return the raw list or a plain message.
 */
using RestObvaria.Data;
using RestObvaria.Models;
using RestObvaria.Models.General;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace RestObvaria.Controllers
{
    [RoutePrefix("api")]
    public class CompraController : BaseController
    {
        /// <summary>
        /// Used by every action to map the key to a pharmacy id and to validate that pair; unlike
        /// RepositorioCompra, it lives as long as the controller instead of being opened per call.
        /// </summary>
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        [HttpPost]
        [Route("IncluirCompraResumen")]
        public async Task<HttpResponseMessage> IncluirCompraResumen(List<CompraResumen> compraRes)
        {
            // These defaults are placeholders: every branch below (success, rejection, bad key or
            // exception) overwrites both the HTTP status and Codigo, so neither leaves the method
            // unchanged.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse
            {
                Codigo = 400,
                Estatus = "Solicitud incorrecta",
                Detalle = new List<DetalleMensajeResponse>()
            };

            bool sesion = false;
            // Removes the word Key and every space from the header, so a value of "Key abc123"
            // becomes "abc123". This runs before the try block, so anything thrown here is not
            // turned into a MensajeResponse.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                // The using block encloses the await, so the repository is disposed only after the
                // background work has finished with it.
                using (RepositorioCompra compra = new RepositorioCompra())
                {
                    // The lambda catches every exception itself, so the outer catch blocks only
                    // see failures raised outside it, such as while constructing or disposing the
                    // repository.
                    await Task.Run(() =>
                    {
                        try
                        {
                            // The id is looked up from the key first and then checked against that
                            // same key; the insert runs only when VerificarKey returns true.
                            long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(farmaciaId, _key);
                            if (sesion)
                            {
                                // Only a result of exactly 1 counts as success; 0, or any other
                                // count such as 2, falls to the 400 branch that reports a
                                // duplicate or invalid purchase.
                                int cant = compra.IncluirCompraResumen(compraRes, farmaciaId);
                                if (cant == 1)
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
                                    response.Detalle.Add(new DetalleMensajeResponse
                                    {
                                        Origen = "Inlcuir CompraResumen",
                                        Descripcion = "CompraResumen ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // A rejected key yields 401 with no Detalle entry.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure in lookup, verification or insert becomes a generic 500,
                            // and the exception text is not passed to the client.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException ex)
            {
                // Copies the thrown response's status into both the HTTP status and Codigo, and
                // puts its reason phrase in Detalle, so the client sees the same code in the
                // header and the body.
                statusCode = ex.Response.StatusCode;
                response.Codigo = (int)ex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse
                {
                    Origen = "Inlcuir CompraResumen",
                    Descripcion = ex.Response.ReasonPhrase
                });
            }
            catch (Exception)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            // The envelope is serialized with the status chosen above; Codigo and the HTTP status
            // agree on every path.
            return Request.CreateResponse(statusCode, response);
        }

        [HttpPost]
        [Route("IncluirCompraDetallada")]
        public async Task<HttpResponseMessage> IncluirCompraDetallada(List<CompraDetallada> compraDet)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse
            {
                Codigo = 400,
                Estatus = "Solicitud incorrecta",
                Detalle = new List<DetalleMensajeResponse>()
            };

            bool sesion = false;
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioCompra compra = new RepositorioCompra())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(farmaciaId, _key);
                            if (sesion)
                            {
                                // Same flow as the summary insert, but passes the detailed list to
                                // IncluirCompraDetallada; again only a return of exactly 1 is
                                // treated as success.
                                int cant = compra.IncluirCompraDetallada(compraDet, farmaciaId);
                                if (cant == 1)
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
                                    response.Detalle.Add(new DetalleMensajeResponse
                                    {
                                        Origen = "InlcuirCompraDetallada",
                                        Descripcion = "CompraDetallada ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException ex)
            {
                statusCode = ex.Response.StatusCode;
                response.Codigo = (int)ex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse
                {
                    Origen = "InlcuirCompraDetallada",
                    Descripcion = ex.Response.ReasonPhrase
                });
            }
            catch (Exception)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            return Request.CreateResponse(statusCode, response);
        }

        [HttpGet]
        [Route("ConsultarCompraDetallada/{_fecha}")]
        public async Task<HttpResponseMessage> ObtenerCompraDetalladaPorFecha(string _fecha)
        {
            // estado carries the outcome out of the lambda: it stays Ok on success, becomes Key
            // Invalido for a rejected key, or becomes Error when anything throws, and the checks
            // after the await map these to 200, 401 and 503.
            List<CompraDetallada> compraDetallada = null;
            string estado = "Ok";

            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            using (RepositorioCompra compra = new RepositorioCompra())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(farmaciaId, _key);
                        if (sesion)
                        {
                            // The date segment is passed on as the raw route string with no
                            // parsing here, so its accepted format is whatever the repository
                            // accepts.
                            compraDetallada = compra.ObtenerCompraDetalladaPorFecha(farmaciaId, _fecha);
                        }
                        else
                        {
                            estado = "Key Invalido";
                        }
                    }
                    catch (Exception)
                    {
                        estado = "Error";
                    }
                });
                // These returns build the response before the using block disposes the repository.
                // Failures go out as 503 with a retry message, not as 500 like in the POST
                // actions.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, compraDetallada);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");
                }
                else
                {
                    // The body is the estado text itself, Key Invalido, because that is the only
                    // other value the lambda assigns.
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }
            }
        }

        /// <summary>
        /// Same flow as the date query, except that the month arrives as an int bound from the
        /// route and is forwarded unchanged to the repository.
        /// </summary>
        [HttpGet]
        [Route("ConsultarCompraDetalladaMes/{_mes}")]
        public async Task<HttpResponseMessage> ObtenerCompraDetalladaPorMes(int _mes)
        {
            List<CompraDetallada> compraDetallada = null;
            string estado = "Ok";

            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            using (RepositorioCompra compra = new RepositorioCompra())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(farmaciaId, _key);
                        if (sesion)
                        {
                            compraDetallada = compra.ObtenerCompraDetalladaPorMes(farmaciaId, _mes);
                        }
                        else
                        {
                            estado = "Key Invalido";
                        }
                    }
                    catch (Exception)
                    {
                        estado= "Error";
                    }
                });
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, compraDetallada);
                }
                else if (estado=="Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }
            }
        }
    }
}
