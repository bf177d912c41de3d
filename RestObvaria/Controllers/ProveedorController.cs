/*
 * Lets a pharmacy read its suppliers and post new ones. Both actions resolve a key to a pharmacy
 * id and verify it through the controller's RepositorioFarmacia field, and only then use a
 * RepositorioProveedor opened for the request. The blocking calls run inside Task.Run, and the
 * results come back through captured locals. The GET answers with the list or a 401/503 text, and
 * the POST with a MensajeResponse whose Codigo matches the HTTP status.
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
    public class ProveedorController : BaseController
    {
        /// <summary>
        /// Used for the key lookup and check in both actions.
        /// </summary>
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        /// <summary>
        /// Returns the suppliers that ObtenerProveedor gives for the caller's pharmacy id, 401 with
        /// "Key Invalido" for an invalid key, and 503 if a repository call throws.
        /// </summary>
        [HttpGet]
        [Route("ConsultarProveedores")]
        public async Task<HttpResponseMessage> ConsultarProveedores()
        {
            List<Proveedor> prov = null;
            string estado = "Ok";
            // The key is taken as-is from a header named Key, with nothing stripped, whereas
            // IncluirProveedores reads it from Authorization after removing "Key" and spaces.
            String _key = ObtenerHeader("Key");
            bool sesion = false;
            using (RepositorioProveedor proveedor = new RepositorioProveedor())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = farmacia.ObtenerIdFarmacia(_key);
                        sesion = farmacia.VerificarKey(_id, _key);
                        if (sesion)
                        {
                            prov = proveedor.ObtenerProveedor(_id);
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
                    return Request.CreateResponse(HttpStatusCode.OK, prov);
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
        /// Inserts the posted suppliers for the caller's pharmacy: 200 when IncluirProveedor
        /// returns 1, 400 with a detail entry for any other value, 401 for an invalid key, and 500
        /// on an exception.
        /// </summary>
        [HttpPost]
        [Route("IncluirProveedores")]
        public async Task<HttpResponseMessage> IncluirProveedores(List<Proveedor> proveedores)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            // Overwritten on every path that reaches the return, since each branch sets both the
            // status and Codigo.
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            try
            {
                using (RepositorioProveedor proveedor = new RepositorioProveedor())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long _id = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(_id, _key);
                            if (sesion)
                            {
                                // Only a return of exactly 1 counts as success; the detail text
                                // below names duplicates or bad data as the cause of other values.
                                int opcion = proveedor.IncluirProveedor(proveedores, _id);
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
                                    response.Detalle.Add(new DetalleMensajeResponse { Origen = "IncluirProveedores", Descripcion = "Proveedor ya existe o datos incorrectos" });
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
                            // No detail entry is added here, so the 500 body carries an empty
                            // Detalle.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }

            }
            catch (HttpResponseException httpex)
            {
                // Handles an HttpResponseException from outside the lambda by copying its status
                // and reason phrase into the answer.
                statusCode = httpex.Response.StatusCode;
                response.Codigo = (int)httpex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse { Origen = "IncluirProveedores", Descripcion = httpex.Response.ReasonPhrase });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }

            // The HTTP status and response.Codigo are equal on every path.
            return Request.CreateResponse(statusCode, response);

        }

    }
}
