/*
 * Exposes pharmacy inventory over HTTP: a POST stores a posted inventory list, and two GETs read
 * inventory back, one for the caller's chain from a date in the Date header and one for a date
 * given in the route. Each action strips the Authorization header to a key, resolves it to a
 * pharmacy id and verifies it through the controller's RepositorioFarmacia field. It then calls a
 * RepositorioInventario opened for that request. Repository calls run inside Task.Run and report
 * through captured locals. The POST answers with a MensajeResponse, and the GETs answer with the
 * list, 401 text or a 503 message.
 */
using RestObvaria.Data;
using RestObvaria.Models;
using RestObvaria.Models.General;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace RestObvaria.Controllers
{
    [RoutePrefix("api")]
    public class InventarioController : BaseController
    {
        /// <summary>
        /// Used by all three actions for the key lookup and check, and by ConsultarInventarioCadena
        /// to read the chain id.
        /// </summary>
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        /// <summary>
        /// 200 when IncluirInventario returns 1, 400 with a detail entry for any other value, 401
        /// for an invalid key and 500 on an exception, with Codigo matching the HTTP status.
        /// </summary>
        [HttpPost]
        [Route("IncluirInventario")]
        public async Task<HttpResponseMessage> IncluirInventario(List<Inventario> inventario)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            try
            {
                using (RepositorioInventario inv = new RepositorioInventario())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long _id = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(_id, _key);
                            if (sesion)
                            {
                                // The id resolved from the key is passed with the list; 0 or any
                                // value other than 1 falls to the 400 branch.
                                int opcion = inv.IncluirInventario(inventario, _id);
                                if (opcion == 1)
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
                                    response.Detalle.Add(new DetalleMensajeResponse { Origen = "IncluirInventario", Descripcion = "Inventario ya existe o datos incorrectos" });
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
                            // No detail entry is added for this error, so Detalle is sent empty.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }

            }
            catch (HttpResponseException httpex)
            {
                // Reached only for an HttpResponseException from outside the lambda; its status
                // and reason phrase are copied into the answer.
                statusCode = httpex.Response.StatusCode;
                response.Codigo = (int)httpex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse { Origen = "InlcuirInventario", Descripcion = httpex.Response.ReasonPhrase });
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
        /// Returns the inventory that ObtenerInventarioPorFarmacia gives for the caller's id, its
        /// chain id and a start date.
        /// </summary>
        [HttpGet]
        [Route("ConsultarInventarioCadena")]
        public async Task<HttpResponseMessage> ConsultarInventarioCadena()
        {
            // The Date header is parsed with Convert.ToDateTime under the server's current culture
            // and reformatted as a 24-hour "yyyy-MM-dd HH:mm:ss" string; this runs before any try
            // block, so an unparsable header raises out of the action instead of producing the 503
            // answer.
            var FechaDesde = Convert.ToDateTime(ObtenerHeader("Date")).ToString("yyyy-MM-dd HH:mm:ss");
            

            List<Inventario> inventario = null;
            string estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            bool sesion = false;

            using (RepositorioInventario inv = new RepositorioInventario())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(_id, _key);
                        // The chain id is read before sesion is tested, so this lookup also runs
                        // for an invalid key; if it throws, the answer is 503 rather than 401.
                        long _idCadena = farmacia.ObtenerFarmacia(_id).ICadena;

                        if (sesion)
                        {                            
                            // The pharmacy id, its chain id and the reformatted start date are all
                            // passed on together.
                            inventario = inv.ObtenerInventarioPorFarmacia(_id, _idCadena, FechaDesde);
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

        /// <summary>
        /// Returns the inventory of the caller's pharmacy for the date given in the route segment.
        /// </summary>
        [HttpGet]
        [Route("ConsultarInventario/{_fecha}")]
        public async Task<HttpResponseMessage> ObtenerInventarioPorFecha(String _fecha)
        {            
            List<Inventario> inventario = null;
            string estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            bool sesion = false;

            using (RepositorioInventario inv = new RepositorioInventario())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(_id, _key);

                        if (sesion)
                        {
                            // _fecha is passed on unchanged as a string; this action does not
                            // parse or check its format.
                            inventario = inv.ObtenerInventarioPorFecha(_id, _fecha);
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

                // "Ok" sends the list, "Error" the 503 retry message, and "Key Invalido" a 401
                // with that text.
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
