/*
 * Serves authenticated HTTP GET, POST and PUT routes under api for pharmacy data: the caller's
 * pharmacy record, the rate, a key check, the pharmacies in the same chain, the last transfer
 * dates, payment-method inserts and a data update. Each action strips the Authorization header
 * down to a key, resolves it to a pharmacy id with ObtenerIdFarmacia and confirms it with
 * VerificarKey, in that order, before its main repository call. The blocking repository work runs
 * inside Task.Run, and the lambda reports back through captured locals (estado, sesion and the
 * payload, or statusCode and response). After the await, the action reads those locals to pick the
 * HTTP status. GET actions signal with the strings "Ok", "Key Invalido" and "Error"; the write
 * actions fill a MensajeResponse whose Codigo mirrors the HTTP status.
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
    public class FarmaciaController : BaseController
    {
        /// <summary>
        /// Created with the controller; IncluirFormaPago uses it for the key check and
        /// ConsultarFarmaciasCadena uses it to read the chain id, while the other actions open and
        /// dispose a RepositorioFarmacia of their own.
        /// </summary>
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        /// <summary>
        /// Returns the caller's own pharmacy: 200 with the Farmacia, 401 with "Key Invalido" when
        /// VerificarKey fails, and 503 with a retry message when any step throws.
        /// </summary>
        [HttpGet]
        [Route("ConsultarFarmacia")]
        public async Task<HttpResponseMessage> ConsultarFarmacia()
        {
            Farmacia farma = null;
            String estado = "Ok";
            // Every occurrence of "Key" and every space is removed from the header, so "Key
            // abc123" becomes "abc123"; the same expression is used in this controller's other
            // actions.
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;

            // The repository is disposed when the action returns, after the response has been
            // built from the captured values.
            using (RepositorioFarmacia db = new RepositorioFarmacia())
            {
                // Only the blocking repository calls run on the thread pool; estado and farma are
                // written inside the lambda and read only after the await has completed.
                await Task.Run(() =>
                {
                    try
                    {
                        // The id is looked up from the key alone and then VerificarKey checks the
                        // pair, so both calls must succeed before ObtenerFarmacia is reached.
                        long _id = db.ObtenerIdFarmacia(_key);
                        sesion = db.VerificarKey(_id, _key);

                        if (sesion)
                        {
                            farma = db.ObtenerFarmacia(_id);
                        }
                        else
                        {
                            estado = "Key Invalido";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception from the repository, including one from the id lookup, is
                        // reduced to "Error"; the exception itself is not kept.
                        estado = "Error";
                    }
                });

                // estado can only be "Ok", "Key Invalido" or "Error" here, and each maps to one
                // status below.
                if (estado == "Ok")
                {
                    return Request.CreateResponse(HttpStatusCode.OK, farma);
                }
                else if (estado == "Error")
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, "No fue posible atender la solicitud, intentar más tarde");
                }
                else
                {
                    // Reached only for "Key Invalido", which is also sent as the response body.
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, estado);
                }
            }
        }

        /// <summary>
        /// Returns the decimal from RepositorioFarmacia.ConsultarTasa; the key must still verify
        /// even though the rate lookup takes no pharmacy id, and the status mapping matches
        /// ConsultarFarmacia.
        /// </summary>
        [HttpGet]
        [Route("ConsultarTasa")]
        public async Task<HttpResponseMessage> ConsultarTasa()
        { 
            decimal Tasa;
            // Stays 0 when the key is invalid or a call throws, but in those cases it is not sent.
            Tasa = 0;
            String estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");
            bool sesion = false;

            using (RepositorioFarmacia db = new RepositorioFarmacia())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = db.ObtenerIdFarmacia(_key);
                        sesion = db.VerificarKey(_id, _key);

                        if (sesion)
                        {
                            Tasa = db.ConsultarTasa();
                            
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
                    return Request.CreateResponse(HttpStatusCode.OK, Tasa);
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
        /// Reports whether the key is valid as a bare boolean: true with 200, false with 401, and a
        /// 400 text message if a lookup throws.
        /// </summary>
        [HttpGet]
        [Route("VerificarKey")]
        public async Task<HttpResponseMessage> VerificarKey()
        {
            String estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            bool sesion = false;

            using (RepositorioFarmacia db = new RepositorioFarmacia())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = db.ObtenerIdFarmacia(_key);
                        sesion = db.VerificarKey(_id, _key);
                        // estado is changed only on failure, so a verified key leaves it at "Ok".
                        if (!sesion)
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
                    // sesion is true on this branch, since estado stays "Ok" only when
                    // VerificarKey returned true.
                    return Request.CreateResponse(HttpStatusCode.OK, sesion);
                }
                else if (estado == "Error")
                {
                    // Unlike ConsultarFarmacia, a repository failure here answers 400 rather than
                    // 503.
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Petición o Solicitud Incorrecta");
                }
                else return Request.CreateResponse(HttpStatusCode.Unauthorized, sesion);
            }
        }

        /// <summary>
        /// Lists the pharmacies that ObtenerFarmaciasPorCadena returns for the chain (ICadena) of
        /// the caller's pharmacy.
        /// </summary>
        [HttpGet]
        [Route("ConsultarFarmaciasCadena")]
        public async Task<HttpResponseMessage> ConsultarFarmaciasCadena()
        {
            string estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            bool sesion = false;
            List<Farmacia> farmacias = null;

            using (RepositorioFarmacia db = new RepositorioFarmacia())
            {                
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = db.ObtenerIdFarmacia(_key);
                        sesion = db.VerificarKey(_id, _key);
                        // The chain id is read through the controller's field repository before
                        // sesion is tested, so this lookup runs even for an invalid key; if it
                        // throws, estado becomes "Error" and the answer is 400 rather than 401.
                        long _idCadena = farmacia.ObtenerFarmacia(_id).ICadena;

                        if (sesion)
                        {                            
                            farmacias = db.ObtenerFarmaciasPorCadena(_idCadena);
                        }

                        // This separate test sets "Key Invalido" in exactly the case where the
                        // fetch above was skipped.
                        if (!sesion)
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
                    return Request.CreateResponse(HttpStatusCode.OK, farmacias);
                }
                else if (estado == "Error")
                {
                    // Errors give 400 with a fixed text; the final else sends sesion, which is
                    // false there, instead of the estado string.
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Petición o Solicitud Incorrecta");
                }
                else return Request.CreateResponse(HttpStatusCode.Unauthorized, sesion);
            }
        }

        /// <summary>
        /// Returns the Fechas object that ObtenerUltimasFechasTransferencia builds for the caller's
        /// pharmacy id.
        /// </summary>
        [HttpGet]
        [Route("UltimasFechasRegistro")]
        public async Task<HttpResponseMessage> UltimasFechasRegistro()
        {
            // Starts as an empty Fechas and is replaced only for a valid key; the empty object is
            // not sent, because the other outcomes return text.
            Fechas _fechas = new Fechas();
            String estado = "Ok";
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            bool sesion = false;

            using (RepositorioFarmacia db = new RepositorioFarmacia())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        long _id = db.ObtenerIdFarmacia(_key);
                        sesion = db.VerificarKey(_id, _key);
                        if (sesion)
                        {
                            _fechas = db.ObtenerUltimasFechasTransferencia(_id);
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
                    return Request.CreateResponse<object>(HttpStatusCode.OK, _fechas);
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
        /// Inserts the posted payment methods for the caller's pharmacy and answers with a
        /// MensajeResponse: 200 when RepositorioFormaPago.IncluirFormaPago returns 1, 400 with a
        /// detail entry for any other return value, 401 for an invalid key and 500 on an exception.
        /// </summary>
        [HttpPost]
        [Route("IncluirFormaPago")]
        public async Task<HttpResponseMessage> IncluirFormaPago(List<FormaPago> listformaPago)
        {
            // These defaults (a 200 status with a 400 body) are overwritten on every path that
            // reaches the final return, since each branch inside the lambda and each outer catch
            // sets both.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            MensajeResponse response = new MensajeResponse();
            response.Codigo = 400;
            response.Estatus = "Solicitud incorrecta";
            // Detalle is created empty so that any branch can append to it; successful and
            // unauthorized answers send it empty.
            response.Detalle = new List<DetalleMensajeResponse>();
            bool sesion = false;
            String _key = ObtenerHeader("Authorization").Replace("Key", "").Replace(" ", "");

            try
            {
                // Only the payment-method repository is opened here; the key check goes through
                // the controller's field repository.
                using (RepositorioFormaPago formaPago = new RepositorioFormaPago())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long _id = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(_id, _key);
                            if (sesion)
                            {
                                // The id resolved from the key is passed with the list; only a
                                // return value of exactly 1 counts as success, so 0 or 2 both fall
                                // to the 400 branch.
                                int opcion = formaPago.IncluirFormaPago(listformaPago, _id);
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
                                    response.Detalle.Add(new DetalleMensajeResponse { Origen = "Inlcuir FormaPago", Descripcion = "FormaPago ya existe o datos incorrectos" });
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
                            // Exceptions from the lookups or the insert end here as 500, with no
                            // detail entry.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";                            
                        }
                    });
                }

            }
            catch (HttpResponseException httpex)
            {
                // Handles an HttpResponseException raised outside the lambda, which catches its
                // own exceptions, by copying its status code and reason phrase into both the HTTP
                // status and the body.
                statusCode = httpex.Response.StatusCode;
                response.Codigo = (int)httpex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse { Origen = "Inlcuir FormaPago", Descripcion = httpex.Response.ReasonPhrase });
            }
            catch (Exception ex)
            {
                // Any other exception outside the lambda, such as one from the repository
                // constructor or Dispose, becomes 500.
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
            }

            // The HTTP status and response.Codigo are equal on every path, so a client can read
            // either one.
            return Request.CreateResponse(statusCode, response);

        }

        /// <summary>
        /// Updates the caller's pharmacy with the flag taken from the route segment and answers
        /// with a MensajeResponse in the same way as IncluirFormaPago.
        /// </summary>
        [HttpPut]
        [Route("ActDatosFarmacia/{_bfarmaciasuscriptor}")]
        public async Task<HttpResponseMessage> ActualizarDatosFarmacia(bool _bfarmaciasuscriptor)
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
                // This using variable has the same name as the controller field and hides it, so
                // every call in the block goes to this newly opened repository, which is disposed
                // afterwards.
                using (RepositorioFarmacia farmacia = new RepositorioFarmacia())
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            long _id = farmacia.ObtenerIdFarmacia(_key);
                            sesion = farmacia.VerificarKey(_id, _key);
                            if (sesion)
                            {
                                // ActualizarDatosFarmacia must return exactly 1 to count as
                                // success; any other value gives 400 with a detail entry whose
                                // description is empty.
                                int opcion = farmacia.ActualizarDatosFarmacia(_id, _bfarmaciasuscriptor);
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
                                    response.Detalle.Add(new DetalleMensajeResponse { Origen = "ActualizarDatosFarmacia", Descripcion = "" });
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
                            // Unlike IncluirFormaPago, the error paths here also add a detail
                            // entry carrying a retry message.
                            statusCode = HttpStatusCode.InternalServerError;
                            response.Codigo = 500;
                            response.Estatus = "Ocurrió un Error";
                            response.Detalle.Add(new DetalleMensajeResponse { Origen = "ActualizarDatosFarmacia", Descripcion = "No fue posible atender la solicitud, intentar más tarde" });
                        }
                    });
                }
            }
            catch (HttpResponseException httpex)
            {
                statusCode = httpex.Response.StatusCode;
                response.Codigo = (int)httpex.Response.StatusCode;
                response.Estatus = "Solicitud incorrecta";
                response.Detalle.Add(new DetalleMensajeResponse { Origen = "ActualizarFarmacia", Descripcion = httpex.Response.ReasonPhrase });
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.InternalServerError;
                response.Codigo = 500;
                response.Estatus = "Ocurrió un Error";
                response.Detalle.Add(new DetalleMensajeResponse { Origen = "ActualizarDatosFarmacia", Descripcion = "No fue posible atender la solicitud, intentar más tarde" });
            }

            // As in IncluirFormaPago, the HTTP status and Codigo match on every path.
            return Request.CreateResponse(statusCode, response);
        }
    }
}
