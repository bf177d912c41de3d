/*
 * Exposes HTTP endpoints under the "api" prefix that store and query sales data for one pharmacy
 * at a time. Each call turns the Authorization header into a key, resolves it to a pharmacy id
 * through RepositorioFarmacia and checks the key, and only then hands the list or filter to a
 * RepositorioVenta created and disposed per request. The five POST actions fill a MensajeResponse
 * whose Codigo mirrors the HTTP status: a repository result of 1 maps to 200, any other result to
 * 400, a failed key check to 401 and exceptions to 500. The two GET actions track an estado string
 * instead and return the list, a 401 or a 503. Repository work runs inside Task.Run, and the
 * lambda writes captured locals that are read after the await.
 */
using RestObvaria.Data;
using RestObvaria.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using RestObvaria.Models.General;

namespace RestObvaria.Controllers
{
    /// <summary>
    /// Each route below is joined to this prefix, so the first action answers POST
    /// api/IncluirVentaResumen.
    /// </summary>
    [RoutePrefix("api")]
    public class VentaController : BaseController
    {
        /// <summary>
        /// A single RepositorioFarmacia per controller instance serves every action for the key
        /// lookup and check; unlike RepositorioVenta it is not wrapped in a using block.
        /// </summary>
        readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        /// <summary>
        /// Stores a batch of VentaResumen for the pharmacy that owns the key; the bound list goes
        /// to the repository unchanged, together with the resolved pharmacy id.
        /// </summary>
        [HttpPost]
        [Route("IncluirVentaResumen")]
        public async Task<HttpResponseMessage> IncluirVentaResumen(List<VentaResumen> ventaRes)
        {
            // These starting values never reach the client: every branch of the inner try, its
            // catch and both outer catches set statusCode and response.Codigo again.
            var statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            // Detalle starts as an empty list so the 400 branch and the HttpResponseException
            // catch can Add to it; 200, 401 and 500 answers send it empty.
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // Removes each "Key" substring and all spaces from the header, so "Key ab12 cd"
            // becomes "ab12cd". This runs before the try, so an exception while reading the header
            // is not mapped to this action's 500 answer.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                // The await sits inside the using block, so Dispose runs only after the lambda has
                // finished with the repository.
                using (RepositorioVenta venta = new RepositorioVenta())
                {
                    // The repository calls are synchronous; Task.Run moves them to a thread-pool
                    // thread. The lambda writes the captured statusCode, response and sesion, and
                    // the await guarantees those writes are complete before the return below reads
                    // them.
                    await Task.Run(() =>
                    {
                        // This catch takes every exception from the id lookup, the key check and
                        // the insert, so the outer catches only see failures from creating or
                        // disposing the repository or from Task.Run itself.
                        try
                        {
                            // The id is derived from the key alone; VerificarKey then checks the
                            // id and key as a pair, and the insert runs only when it returns true.
                            long idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(idFarmacia, _key);
                            if (sesion)
                            {
                                int resultado = venta.IncluirVentaResumen(ventaRes, idFarmacia);
                                // Only exactly 1 counts as success; 0 or any other value, such as
                                // 2 or -1, gives the 400 answer with one detail entry.
                                if (resultado == 1)
                                {
                                    statusCode = System.Net.HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    statusCode = System.Net.HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "Inlcuir VentaResumen",
                                        Descripcion = "VentaResumen ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // A failed key check answers 401 with no detail entry, and the
                                // insert is never attempted.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception object is not used; the client gets only the generic
                            // 500 status and text.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException exhrex)
            {
                // The status carried by the exception becomes both the HTTP status and Codigo,
                // e.g. a NotFound response gives Codigo 404, and its reason phrase becomes the
                // detail.
                statusCode = exhrex.Response.StatusCode;
                response.Codigo = (int)exhrex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "Inlcuir VentaResumen",
                    Descripcion = exhrex.Response.ReasonPhrase
                });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            // The MensajeResponse is serialized as the body with statusCode, so Codigo and the
            // HTTP status agree on every path.
            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// Same flow as IncluirVentaResumen, applied to a VentaResumenProducto list and the
        /// repository's product insert.
        /// </summary>
        [HttpPost]
        [Route("IncluirVentaResumenProducto")]
        public async Task<HttpResponseMessage> IncluirVentaResumenProducto(List<VentaResumenProducto> ventaResProd)
        {
            var statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // Same key extraction as the other actions; it stays outside the try.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioVenta venta = new RepositorioVenta())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // Key lookup and verification repeat per request; nothing from an
                            // earlier call is cached.
                            long idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(idFarmacia, _key);
                            if (sesion)
                            {
                                int resultado = venta.IncluirVentaResumenProducto(ventaResProd, idFarmacia);
                                // A result of 1 means the whole batch was accepted; anything else
                                // is reported to the caller as existing or incorrect data.
                                if (resultado == 1)
                                {
                                    statusCode = System.Net.HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    statusCode = System.Net.HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "Inlcuir VentaResumenProducto",
                                        Descripcion = "VentaResumenProducto ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // Unauthorized is chosen only when VerificarKey returns false; an
                                // exception during the lookup goes to the 500 branch instead.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception ex)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException exhrex)
            {
                // Reached only if the exception escapes the inner catch, i.e. from the using or
                // Task.Run machinery.
                statusCode = exhrex.Response.StatusCode;
                response.Codigo = (int)exhrex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "Inlcuir VentaResumenProducto",
                    Descripcion = exhrex.Response.ReasonPhrase
                });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// Stores a VentaResumenOrigen list using the same key check and the same status mapping as
        /// the other insert actions.
        /// </summary>
        [HttpPost]
        [Route("IncluirVentaResumenOrigen")]
        public async Task<HttpResponseMessage> IncluirVentaResumenOrigen(List<VentaResumenOrigen> ventaResOrigen)
        {
            var statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // The extracted key is captured by the lambda below and used for both the id lookup
            // and the verification.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioVenta venta = new RepositorioVenta())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // The pharmacy id always comes from the key, so the caller's list is
                            // tied to the key owner's pharmacy.
                            long idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(idFarmacia, _key);
                            if (sesion)
                            {
                                int resultado = venta.IncluirVentaResumenOrigen(ventaResOrigen, idFarmacia);
                                // The repository result must be exactly 1 for a 200; other values
                                // give a 400 naming VentaResumenOrigen in the detail.
                                if (resultado == 1)
                                {
                                    statusCode = System.Net.HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    statusCode = System.Net.HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "Inlcuir VentaResumenOrigen",
                                        Descripcion = "VentaResumenOrigen ya existe o datos incorrectos"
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
                        catch (Exception ex)
                        {
                            // Any failure in lookup, check or insert ends here with 500 and no
                            // detail entry.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException exhrex)
            {
                statusCode = exhrex.Response.StatusCode;
                response.Codigo = (int)exhrex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "Inlcuir VentaResumenOrigen",
                    Descripcion = exhrex.Response.ReasonPhrase
                });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// Stores a VentaResumenPago list; only the repository method, the model type and the
        /// detail texts differ from the other insert actions.
        /// </summary>
        [HttpPost]
        [Route("IncluirVentaResumenPago")]
        public async Task<HttpResponseMessage> IncluirVentaResumenPago(List<VentaResumenPago> ventaResPago)
        {
            var statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // An empty header value after stripping is still passed on to the lookup unchanged.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioVenta venta = new RepositorioVenta())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // Lookup first, then verification; reversing them is not possible
                            // because VerificarKey needs the id.
                            long idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(idFarmacia, _key);
                            if (sesion)
                            {
                                // Inserts the payments for the verified pharmacy id; the returned
                                // int decides between 200 and 400.
                                int resultado = venta.IncluirVentaResumenPago(ventaResPago, idFarmacia);
                                if (resultado == 1)
                                {
                                    statusCode = System.Net.HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    statusCode = System.Net.HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "Inlcuir VentaResumenPago",
                                        Descripcion = "VentaResumenPago ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // Invalid key: 401 and "Key Invalido", leaving Detalle empty.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception ex)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException exhrex)
            {
                // Copies the exception's status into both statusCode and Codigo so the body
                // matches the HTTP status.
                statusCode = exhrex.Response.StatusCode;
                response.Codigo = (int)exhrex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "Inlcuir VentaResumenPago",
                    Descripcion = exhrex.Response.ReasonPhrase
                });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// Stores a VentaDetallada list; its detail Origen text differs in spacing from the other
        /// actions but the flow is the same.
        /// </summary>
        [HttpPost]
        [Route("IncluirVentaDetallada")]
        public async Task<HttpResponseMessage> IncluirVentaDetallada(List<VentaDetallada> ventaDet)
        {
            var statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // Header handling matches every other action in this controller.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioVenta venta = new RepositorioVenta())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(idFarmacia, _key);
                            if (sesion)
                            {
                                // Inserts the detailed sales; only a return of exactly 1 is
                                // treated as success.
                                int resultado = venta.IncluirVentaDetallada(ventaDet, idFarmacia);
                                if (resultado == 1)
                                {
                                    statusCode = System.Net.HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "Ok";
                                }
                                else
                                {
                                    // Non-1 results are reported as 400 with one detail entry
                                    // saying the record exists or the data is wrong.
                                    statusCode = System.Net.HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "InlcuirVentaDetallada",
                                        Descripcion = "VentaDetallada ya existe o datos incorrectos"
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
                        catch (Exception ex)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException exhrex)
            {
                statusCode = exhrex.Response.StatusCode;
                response.Codigo = (int)exhrex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "InlcuirVentaDetallada",
                    Descripcion = exhrex.Response.ReasonPhrase
                });
            }
            catch (Exception ex)
            {
                // Last resort for failures outside the lambda; no detail is added.
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// Returns the detailed sales of the key's pharmacy for one date; the route segment is
        /// passed to the repository as raw text, unparsed here, and the 200 body is the list itself
        /// rather than a MensajeResponse.
        /// </summary>
        [HttpGet]
        [Route("ConsultarVentaDetallada/{_fecha}")]
        public async Task<HttpResponseMessage> ObtenerVentaDetalladaPorFecha(string _fecha)
        {
            // Stays null unless the key check passes; whatever the repository returns, including
            // null or an empty list, is sent as-is with 200.
            List<VentaDetallada> ventaDet = null;
            // estado is the only outcome signal: "Ok" by default, "Key Invalido" after a failed
            // check, "Error" after any exception in the lambda.
            string estado = "Ok";
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            // There is no try around this block, so failures while creating or disposing the
            // repository are not turned into the 503 answer.
            using (RepositorioVenta venta = new RepositorioVenta())
            {
                // The lambda writes ventaDet, estado and sesion; the checks below run only after
                // the await, so they see the final values.
                await Task.Run(() =>
                {
                    try
                    {
                        var idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(idFarmacia, _key);
                        if (sesion)
                        {
                            ventaDet = venta.ObtenerVentaDetalladaPorFecha(idFarmacia, _fecha);
                        }
                        else
                        {
                            estado = "Key Invalido";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is dropped; estado alone tells the code below to answer
                        // 503.
                        estado = "Error";
                    }
                });
                // "Ok" gives 200 with the list, "Error" gives 503 with a fixed message, and any
                // other value gives 401 with estado as the body.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ventaDet);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");
                }
                else
                {
                    // Returning inside the using means the repository is disposed after the
                    // response object has been built.
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }
            }
        }

        /// <summary>
        /// Returns the detailed sales of the key's pharmacy for a month; the route segment is bound
        /// to an int and passed straight to the repository with the pharmacy id.
        /// </summary>
        [HttpGet]
        [Route("ConsultarVentaDetalladaMes/{_mes}")]
        public async Task<HttpResponseMessage> ObtenerVentaDetalladaPorMes(int _mes)
        {
            // Null until a verified call fills it; a failed check or an exception leaves it null,
            // but those paths never send it.
            List<VentaDetallada> ventaDet = null;
            string estado = "Ok";
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            using (RepositorioVenta venta = new RepositorioVenta())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Same lookup-then-verify order as every other action.
                        var idFarmacia = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(idFarmacia, _key);
                        if (sesion)
                        {
                            // The month value is used as bound, with no range check here.
                            ventaDet = venta.ObtenerVentaDetalladaPorMes(idFarmacia, _mes);
                        }
                        else
                        {
                            estado = "Key Invalido";
                        }
                    }
                    catch (Exception ex)
                    {
                        estado = "Error";
                    }
                });
                // The same three-way mapping as the date query: 200 with the list, 503 on error,
                // 401 with "Key Invalido".
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ventaDet);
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

    }
}
