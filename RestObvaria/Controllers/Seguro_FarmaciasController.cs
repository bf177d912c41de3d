/*
 * Exposes two insurance-segment endpoints for pharmacies, each authenticated by a key read from
 * the Authorization header. The GET endpoint resolves the pharmacy from that key and checks the
 * key against it. It then loads that pharmacy's pending transfer orders, records an audit of what
 * is being sent, and returns the list. The POST endpoint stores the transfers a pharmacy sends
 * back and, when the insert reports success, runs the cloud processing step. Both do their
 * repository work inside Task.Run, setting captured locals that are read after the await to build
 * the reply.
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
    public class Seguro_FarmaciasController : BaseController
    {
        #region metodos locales

        /// <summary>
        /// A single pharmacy repository per controller instance, used by both actions to turn a key
        /// into a pharmacy id and to verify the key.
        /// </summary>
        RepositorioFarmacia farmacia = new RepositorioFarmacia();

        #endregion
        #region Farmacias

        /// <summary>
        /// Metodo para Obtener Pedidos enviados desde el Cloud (segmento seguros)
        /// </summary>
        [HttpGet]
        [Route("ConTransf_Pedidos_Seguros")]
        public async Task<HttpResponseMessage> ObtenerPedidosPorFarmacia()
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            // The status fields start as 400 and change only on the branches below. In this action
            // they are sent only when statusCode ends up other than OK.
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            // Strips every "Key" substring and every space from the header. For example, "Key ab
            // 12" becomes "ab12".
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;
            List<TransferenciaCloud> transferencias = null;
            // The key is resolved to a pharmacy id first. VerificarKey then checks the pair, so a
            // key that maps to a different pharmacy does not open a session.
            Int64 IdFarmacia = 0;
            try
            {
                using (RepositorioSeguros db = new RepositorioSeguros())
                {
                    // The lambda writes statusCode, response and transferencias, which are read
                    // only after this await completes. The inner catch turns any exception in the
                    // lambda into a 500, so the outer handlers see only errors raised outside it.
                    await Task.Run(() =>
                    {
                        try
                        {
                            IdFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(IdFarmacia, _key);
                            if (sesion)
                            {
                                // Runs before the read on the same repository instance, so the
                                // list read next comes after this step.
                                db.IncluirPedidos_SegurosXFarmacias();
                                transferencias = db.ObtenerPedidos_SegurosXFarmacias(IdFarmacia);
                                if (transferencias.Count >= 0)
                                {
                                    // The exact list about to be returned is passed to the audit.
                                    // A return of 1 marks the status fields as OK.
                                    int r = db.AuditarEnvioTransferenciaPedidos_Seguros(IdFarmacia, transferencias);
                                    if (r == 1)
                                    {
                                        statusCode = HttpStatusCode.OK;
                                        response.Codigo = 200;
                                        response.Estatus = "OK";
                                    }
                                }
                            }
                            else
                            {
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception e)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException h)
            {
                // Copies the status carried by the exception into both the HTTP status and the
                // body code, and keeps its reason phrase as the detail.
                statusCode = h.Response.StatusCode;
                response.Codigo = (int)h.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "ObtenerPedidosPorFarmacia",
                    Descripcion = h.Response.ReasonPhrase
                });
            }
            catch (Exception)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            // The transfer list goes with 200; a rejected key or a failure sends its status and message.
            if (statusCode != HttpStatusCode.OK) { return Request.CreateResponse(statusCode, response); }
            // Reached only while statusCode is still OK, which holds whenever the key was valid
            // and nothing threw.
            return Request.CreateResponse(HttpStatusCode.OK, transferencias);
        }

        /// <summary>
        /// Metodo para Incluir Respuestas de los Pedidos en Farmacias (segmento seguros)
        /// </summary>
        [HttpPost]
        [Route("EnviarTransf_Pedidos_Seguros")]
        public async Task<HttpResponseMessage> IncluirRespuestasPedidos(List<TransferenciaCloud> List_transf)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            // Unlike the GET action, this body is always sent, so Codigo and Estatus must reflect
            // the final outcome on every branch.
            response.Codigo = 400;
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            string _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            try
            {
                using (RepositorioSeguros transf = new RepositorioSeguros())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            Int64 IdFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(IdFarmacia, _key);
                            if (sesion)
                            {
                                // Inserts the posted list under the pharmacy id resolved from the
                                // key, not under any id the payload may carry.
                                int i = transf.IncluirTransferencias_Pedidos_FarmaciasXCloud(List_transf, IdFarmacia);
                                if (i == 1)
                                {
                                    // Processing runs only after an insert that returned 1. Any
                                    // other value skips it and yields 400.
                                    transf.ProcesarTransferencias_Pedidos_Cloud();
                                    statusCode = HttpStatusCode.OK;
                                    response.Codigo = 200;
                                    response.Estatus = "OK";
                                }
                                else
                                {
                                    statusCode = HttpStatusCode.BadRequest;
                                    response.Codigo = 400;
                                    response.Estatus = "Verificar su solicitud";
                                    response.Detalle.Add(new DetalleMensajeResponse()
                                    {
                                        Origen = "IncluirRespuestasPedidos",
                                        Descripcion = "Datos de la Transferencia ya existe o datos incorrectos"
                                    });
                                }
                            }
                            else
                            {
                                // A key that does not verify leaves List_transf untouched and
                                // answers 401.
                                statusCode = HttpStatusCode.Unauthorized;
                                response.Codigo = 401;
                                response.Estatus = "Key Invalido";
                            }
                        }
                        catch (Exception e)
                        {
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }
                    });
                }
            }
            catch (HttpResponseException h)
            {
                statusCode = h.Response.StatusCode;
                response.Codigo = (int)h.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse()
                {
                    Origen = "IncluirInventarioCloud",
                    Descripcion = h.Response.ReasonPhrase
                });
            }
            catch (Exception)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }
            // Every path, including success, replies with the MensajeResponse and the status
            // chosen above.
            return Request.CreateResponse(statusCode, response);
        }
        #endregion Farmacias
    }
}
