/*
 * Exposes POST API/EnviarTransf_ComparaMejor, which takes a list of TransferenciaCloud records,
 * resolves the calling pharmacy from a key in the Authorization header, and hands the list to
 * RepositorioComparaMejor. The pharmacy lookup and the key check go through RepositorioFarmacia,
 * and both must pass before anything is inserted. The outcome is reported twice: as the HTTP
 * status and as Codigo/Estatus in a MensajeResponse body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using RestObvaria.Data;
using RestObvaria.Models;
using RestObvaria.Models.General;
using Helpers;
using System.Collections.Generic;

namespace RestObvaria.Controllers
{
    [RoutePrefix("API")]
    public class ComparaMejorController : BaseController
    {
        /// <summary>
        /// One repository instance per controller instance; Web API creates a controller per
        /// request.
        /// </summary>
        readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        [HttpPost]
        [Route("EnviarTransf_ComparaMejor")]
        public async Task<HttpResponseMessage> EnviarTransf_ComparaMejor(List<TransferenciaCloud> List_transf)
        {
            // statusCode and response are captured by the lambda below and written inside it.
            // Awaiting the task makes those writes visible before the response is built.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            // "Key abc123" becomes "abc123". Every "Key" substring and every space is removed, not
            // only a leading scheme. A missing header yields an empty key.
            string _key = ObtenerHeader("Authorization");
            _key = _key.Replace("Key", "");
            _key = _key.Replace(" ", "");

            try
            {
                using (RepositorioComparaMejor transf = new RepositorioComparaMejor())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // ObtenerIdFarmacia returns 0 when no pharmacy matches or the lookup
                            // fails. VerificarKey then decides whether the key belongs to that id.
                            long IFarmacia = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(IFarmacia, _key);

                            if (sesion)
                            {
                                int returnValue = transf.IncluirTransferencias_ComparaMejor(List_transf, IFarmacia);
                                // Only a return value of 1 counts as success. Any other value
                                // becomes a 400 with a detail saying the transfer already exists
                                // or its data is wrong.
                                if (returnValue == 1)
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
                                        Origen = "EnviarTransf_ComparaMejor",
                                        Descripcion = "Datos de la Transferencia ya existe o datos incorrectos"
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
                            // Exceptions from the lookup, the key check or the insert end here.
                            // The outer handlers only see failures outside the lambda, such as
                            // creating the repository.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                        }

                    });
                }
            }
            catch (HttpResponseException httpEx)
            {
                // Copies the status code and reason phrase of an HttpResponseException into both
                // the HTTP status and the response body.
                statusCode = httpEx.Response.StatusCode;
                response.Codigo = (int)httpEx.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse
                {
                    Origen = "EnviarTransf_ComparaMejor",
                    Descripcion = httpEx.Response.ReasonPhrase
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


    }
}
