/*
 * Exposes two Web API endpoints under the api prefix: one stores a list of supplier inventory
 * entries and one returns the entries for a given date, both scoped to the pharmacy that owns the
 * Authorization key. Each action reduces the header to a bare key, then resolves and verifies it
 * through the shared RepositorioFarmacia field. Only after that does it call
 * RepositorioInventarioProveedor inside Task.Run, with the outcome written to captured locals that
 * are read after the await. The POST answers with a MensajeResponse envelope, while the GET
 * returns the raw list or a plain message.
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
    /// <summary>
    /// The routes resolve as api/IncluirInventarioProveedor and api/ConsultarInventarioProveedor/{_fecha}.
    /// </summary>
    [RoutePrefix("api")]
    public class InventarioProveedorController : BaseController
    {
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        [HttpPost]
        [Route("IncluirInventarioProveedor")]
        public async Task<HttpResponseMessage> IncluirInventarioProveedor(List<InventarioProveedor> inventario)
        {
            // These are placeholder values; every path below replaces both the HTTP status and
            // Codigo before the response is built.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse
            {
                Codigo = 400,
                Estatus = "Solicitud incorrecta",
                Detalle = new List<DetalleMensajeResponse>()
            };

            bool sesion = false;
            // "Key abc123" becomes "abc123" because the word Key and all spaces are removed. This
            // runs outside the try, so a failure here is not wrapped in the envelope.
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioInventarioProveedor inv = new RepositorioInventarioProveedor())
                {
                    // Because the lambda catches every exception, the outer catches only handle
                    // failures outside it, such as constructing or disposing the repository.
                    await Task.Run(() =>
                    {
                        try
                        {
                            long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(farmaciaId, _key);
                            if (sesion)
                            {
                                // Success requires a return of exactly 1; any other count,
                                // including 0, produces the 400 response with an "already exists
                                // or invalid data" detail.
                                int cant = inv.IncluirInventarioProveedor(inventario, farmaciaId);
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
                                        Origen = "IncluirInventarioProveedor",
                                        Descripcion = "Inventario ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // A rejected key gives 401 without adding a Detalle entry.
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
                // The thrown response supplies both status values, and its reason phrase goes into
                // Detalle.
                statusCode = ex.Response.StatusCode;
                response.Codigo = (int)ex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse
                {
                    Origen = "InlcuirInventarioProveedor",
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
        [Route("ConsultarInventarioProveedor/{_fecha}")]
        public async Task<HttpResponseMessage> ObtenerInventarioPorFecha(string _fecha)
        {
            // estado stays Ok on success, becomes Key Invalido on a rejected key, or becomes Error
            // on any exception; these map to 200, 401 and 503 below.
            List<InventarioProveedor> inventario = null;
            string estado = "Ok";

            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            using (RepositorioInventarioProveedor inv = new RepositorioInventarioProveedor())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long farmaciaId = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(farmaciaId, _key);
                        if (sesion)
                        {
                            // The date is forwarded as the raw route string without any parsing.
                            inventario = inv.ObtenerInventarioProveedorPorFecha(farmaciaId, _fecha);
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
                // Responses are built inside the using block, before the repository is disposed.
                // Errors return 503 with a retry message rather than 500.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, inventario);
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
