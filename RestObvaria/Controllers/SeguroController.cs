/*
 * Exposes insurer-facing HTTP endpoints under the Seguro route prefix: pharmacy inventory, the
 * pharmacy list, the active-ingredient list, order creation and order status update. Each action
 * first checks the Activo_API switch. While that switch is false, the action answers 401 with an
 * inactive message before doing anything else. Past that gate, each action reads the Authorization
 * header, turns it into a pharmacy id through RepositorioFarmacia, and confirms it with
 * RepositorioSeguros.VerificarKey_Seguros, where a null session means 401. Only with a valid
 * session does the action call the repository method that does the work, inside a using block so
 * the repository is disposed per request.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using RestObvaria.Models.General;
using RestObvaria.Models;
using RestObvaria.Data;

namespace RestObvaria.Controllers
{
    [RoutePrefix("Seguro")]
    public class SeguroController : BaseController
    {
        /// <summary>
        /// Compile-time switch read at the top of every action; with false, each action returns the
        /// 401 inactive message and none of the key check or repository calls run.
        /// </summary>
        private const bool Activo_API = false;

        /// <summary>
        /// Used only to turn the Authorization key into a pharmacy id; unlike RepositorioSeguros,
        /// it is not created per action nor wrapped in using.
        /// </summary>
        private readonly RepositorioFarmacia farmacia = new RepositorioFarmacia();

        /// <summary>
        /// GET Seguro/ConInventarioFarmacia returns the inventory rows from
        /// ConInventarioFarmaciasXCadenas for the IFarmacia query value, which is 0 when omitted.
        /// </summary>
        [HttpGet]
        [Route("ConInventarioFarmacia")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> ConInventarioFarmacia(int IFarmacia = 0)
        {
            // si la opcion no esta activa enviamos mensaje 
            if (Activo_API == false)
            {
                // Detalle is created here because the Add in the next statement needs a list; the
                // same Origen and Descripcion text is used in all five actions.
                MensajeResponse _InactivoMensaje = new MensajeResponse { Detalle = new List<DetalleMensajeResponse>() };

                _InactivoMensaje.Detalle.Add(

                    new DetalleMensajeResponse()
                    {
                        Origen = "ConTransf_Pedidos_Seguros",
                        Descripcion = "No se Encuentra Activo el "
                    }
                    );

                // The disabled state also answers 401, so clients can tell it from a bad key only
                // by the body, which here carries the Detalle message.
                return Request.CreateResponse(HttpStatusCode.Unauthorized, _InactivoMensaje);


            }

            // A request with no Authorization header makes GetValues throw
            // InvalidOperationException; this line sits outside the try, so that case does not
            // become the 500 below.
            string _key = Request.Headers.GetValues("Authorization").FirstOrDefault();

            Farmacia sesion = new Farmacia();

            HttpStatusCode statusCode;

            MensajeResponse response = new MensajeResponse();

            List<InventarioSeguros> resultado = new List<InventarioSeguros>();

            using (RepositorioSeguros transf = new RepositorioSeguros())
            {
                try
                {
                    // The key is first resolved to a pharmacy id and then checked together with
                    // that id, so a key passes only when both the lookup and VerificarKey_Seguros
                    // agree.
                    long _IdFarmacia = farmacia.ObtenerIdFarmacia(_key);

                    sesion = transf.VerificarKey_Seguros(_IdFarmacia, _key);

                    // Null means USP_CLD_CHEQUEARKEY returned no row for this pharmacy, key and
                    // insurer flag.
                    if (sesion == null)
                    {
                        statusCode = HttpStatusCode.Unauthorized;

                        response.Codigo = Convert.ToInt32(HttpStatusCode.Unauthorized);

                        response.Estatus = "Key Invalido";


                    }
                    else
                    {

                        resultado = transf.ConInventarioFarmaciasXCadenas(IFarmacia);



                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the id lookup, the key check or the inventory query all end
                    // here; the repository has already logged the ones it rethrows.
                    statusCode = HttpStatusCode.InternalServerError;

                    response.Codigo = Convert.ToInt32(HttpStatusCode.InternalServerError);

                    response.Estatus = "Ocurrió un Error" + ex.Message;


                }
            }

            // The reply body is the inventory list, not response, so on 401 or 500 the client
            // receives the empty list created above, and Codigo and Estatus are not part of the
            // reply.
            return Request.CreateResponse(statusCode, resultado);

        }

        /// <summary>
        /// POST Seguro/CreateSolicitudSeguro takes the order header and lines from the body and
        /// stores them under the insurer id of the verified key; Seguroscab_Creacion has no insurer
        /// field of its own.
        /// </summary>
        [HttpPost]
        [Route("CreateSolicitudSeguro")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> IncluirSolicitudesSeguro(Seguroscab_Creacion Pedido_Seguro)
        {
            // si la opcion no esta activa enviamos mensaje 
            if (Activo_API == false)
            {
                MensajeResponse _InactivoMensaje = new MensajeResponse { Detalle = new List<DetalleMensajeResponse>() };

                _InactivoMensaje.Detalle.Add(

                    new DetalleMensajeResponse()
                    {
                        Origen = "ConTransf_Pedidos_Seguros",
                        Descripcion = "No se Encuentra Activo el "
                    }
                    );

                return Request.CreateResponse(HttpStatusCode.Unauthorized, _InactivoMensaje);


            }

            string _key = Request.Headers.GetValues("Authorization").FirstOrDefault();

            Farmacia sesion = new Farmacia();

            HttpStatusCode statusCode;

            MensajeResponse response = new MensajeResponse();

            using (RepositorioSeguros transf = new RepositorioSeguros())
            {
                try
                {
                    long _IdFarmacia = farmacia.ObtenerIdFarmacia(_key);

                    sesion = transf.VerificarKey_Seguros(_IdFarmacia, _key);

                    if (sesion == null)
                    {
                        statusCode = HttpStatusCode.Unauthorized;

                        response.Codigo = Convert.ToInt32(HttpStatusCode.Unauthorized);

                        response.Estatus = "Key Invalido";


                    }
                    else
                    {

                        // sesion.ISeguro comes from the USP_CLD_CHEQUEARKEY row, which ties the
                        // insert to the insurer that owns the key.
                        var result = transf.IncluirPedidosSegurosApi(Pedido_Seguro, sesion.ISeguro);

                        // The repository reports success through the Estatus text, compared
                        // case-sensitively against "OK"; any other value takes the else branch.
                        if (result.Estatus == "OK")
                        {

                            statusCode = HttpStatusCode.OK;

                            response.Codigo = 200;

                            response.Estatus = "Ok";

                            response.Detalle.Add(
                                new DetalleMensajeResponse()
                                {
                                    Origen = "CreateSolicitudSeguro",
                                    Descripcion = result.Detalle
                                }
                            );

                        }
                        else
                        {
                            // The HTTP status comes straight from the database StatusCode. For
                            // example, if the insert throws inside the repository, its default
                            // result (StatusCode 400, Codigo 400) makes the client get 400 with
                            // Estatus "BadRequest", and a StatusCode of 404 would give 404 and
                            // "NotFound".
                            statusCode = (HttpStatusCode)result.StatusCode;

                            response.Codigo = result.Codigo;

                            response.Estatus = ((HttpStatusCode)result.StatusCode).ToString();

                            response.Detalle.Add(
                                new DetalleMensajeResponse()
                                {
                                    Origen = "CreateSolicitudSeguro",
                                    Descripcion = result.Detalle
                                }
                            );


                        }


                    }
                }
                catch (Exception ex)
                {
                    // Unlike the GET actions, this one does not append the exception text to
                    // Estatus.
                    statusCode = HttpStatusCode.InternalServerError;

                    response.Codigo = Convert.ToInt32(HttpStatusCode.InternalServerError);

                    response.Estatus = "Ocurrió un Error";


                }
            }

            // Here the reply body is response, so the status, Codigo, Estatus and Detalle set
            // above all reach the client.
            return Request.CreateResponse(statusCode, response);

        }

        /// <summary>
        /// POST Seguro/Act_Cancelar_pedido_Seguro passes the request number, pharmacy and new
        /// status to ActPedidosSeguros. These are simple types, so Web API binds them from the
        /// query string, and the insurer again comes from the verified key.
        /// </summary>
        [HttpPost]
        [Route("Act_Cancelar_pedido_Seguro")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> Act_Cancelar_pedido_Seguro(string nroSolicitud, long Ifarmacia, int iestatus)
        {
            // si la opcion no esta activa enviamos mensaje 
            if (Activo_API == false)
            {
                MensajeResponse _InactivoMensaje = new MensajeResponse { Detalle = new List<DetalleMensajeResponse>() };

                _InactivoMensaje.Detalle.Add(

                    new DetalleMensajeResponse()
                    {
                        Origen = "ConTransf_Pedidos_Seguros",
                        Descripcion = "No se Encuentra Activo el "
                    }
                    );

                return Request.CreateResponse(HttpStatusCode.Unauthorized, _InactivoMensaje);


            }

            string _key = Request.Headers.GetValues("Authorization").FirstOrDefault();

            Farmacia sesion = new Farmacia();

            HttpStatusCode statusCode;

            MensajeResponse response = new MensajeResponse();



            using (RepositorioSeguros transf = new RepositorioSeguros())
            {
                try
                {
                    long _IdFarmacia = farmacia.ObtenerIdFarmacia(_key);

                    sesion = transf.VerificarKey_Seguros(_IdFarmacia, _key);

                    if (sesion == null)
                    {
                        statusCode = HttpStatusCode.Unauthorized;

                        response.Codigo = Convert.ToInt32(HttpStatusCode.Unauthorized);

                        response.Estatus = "Key Invalido";


                    }
                    else
                    {

                        // Ifarmacia is the caller's value, not the _IdFarmacia resolved from the
                        // key; only the insurer id is taken from the session.
                        var result = transf.ActPedidosSeguros(nroSolicitud, Ifarmacia, sesion.ISeguro, iestatus);

                        if (result.Estatus == "OK")
                        {

                            statusCode = HttpStatusCode.OK;

                            response.Codigo = 200;

                            response.Estatus = "Ok";

                            response.Detalle.Add(
                                new DetalleMensajeResponse()
                                {
                                    Origen = "Act_Cancelar_pedido_Seguro",
                                    Descripcion = result.Detalle
                                }
                            );

                        }
                        else
                        {
                            // Same mapping as in IncluirSolicitudesSeguro: the database StatusCode
                            // becomes the HTTP status and its enum name becomes the Estatus text.
                            statusCode = (HttpStatusCode)result.StatusCode;

                            response.Codigo = result.Codigo;

                            response.Estatus = ((HttpStatusCode)result.StatusCode).ToString();

                            response.Detalle.Add(
                                new DetalleMensajeResponse()
                                {
                                    Origen = "Act_Cancelar_pedido_Seguro",
                                    Descripcion = result.Detalle
                                }
                            );


                        }


                    }
                }
                catch (Exception ex)
                {
                    statusCode = HttpStatusCode.InternalServerError;

                    response.Codigo = Convert.ToInt32(HttpStatusCode.InternalServerError);

                    response.Estatus = "Ocurrió un Error";


                }
            }

            return Request.CreateResponse(statusCode, response);
        }

        /// <summary>
        /// GET Seguro/ConFarmacias returns the pharmacy rows from the repository for the IFarmacia
        /// query value, which is 0 when omitted.
        /// </summary>
        [HttpGet]
        [Route("ConFarmacias")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> ConFarmacias(int IFarmacia = 0)
        {

            // si la opcion no esta activa enviamos mensaje 
            if (Activo_API == false)
            {
                MensajeResponse _InactivoMensaje = new MensajeResponse { Detalle = new List<DetalleMensajeResponse>() };

                _InactivoMensaje.Detalle.Add(

                    new DetalleMensajeResponse()
                    {
                        Origen = "ConTransf_Pedidos_Seguros",
                        Descripcion = "No se Encuentra Activo el "
                    }
                    );

                return Request.CreateResponse(HttpStatusCode.Unauthorized, _InactivoMensaje);


            }


            string _key = Request.Headers.GetValues("Authorization").FirstOrDefault();

            Farmacia sesion = new Farmacia();

            HttpStatusCode statusCode;

            MensajeResponse response = new MensajeResponse();

            List<Farmacias_Seguro> resultado = new List<Farmacias_Seguro>();

            using (RepositorioSeguros transf = new RepositorioSeguros())
            {
                try
                {
                    long _IdFarmacia = farmacia.ObtenerIdFarmacia(_key);

                    sesion = transf.VerificarKey_Seguros(_IdFarmacia, _key);

                    if (sesion == null)
                    {
                        statusCode = HttpStatusCode.Unauthorized;

                        response.Codigo = Convert.ToInt32(HttpStatusCode.Unauthorized);

                        response.Estatus = "Key Invalido";


                    }
                    else
                    {

                        resultado = transf.ConFarmacias(IFarmacia);



                    }
                }
                catch (Exception ex)
                {
                    statusCode = HttpStatusCode.InternalServerError;

                    response.Codigo = Convert.ToInt32(HttpStatusCode.InternalServerError);

                    response.Estatus = "Ocurrió un Error" + ex.Message;


                }
            }

            // As in ConInventarioFarmacia, the list is the reply body, so a bad key or an error
            // reaches the client as an empty list with status 401 or 500.
            return Request.CreateResponse(statusCode, resultado);

        }

        /// <summary>
        /// GET Seguro/ConPrincipiosActivos returns the active-ingredient rows; it takes no filter
        /// but still requires a valid key.
        /// </summary>
        [HttpGet]
        [Route("ConPrincipiosActivos")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> ConPrincipiosActivos()
        {

            // si la opcion no esta activa enviamos mensaje 
            if (Activo_API == false)
            {
                MensajeResponse _InactivoMensaje = new MensajeResponse { Detalle = new List<DetalleMensajeResponse>() };

                _InactivoMensaje.Detalle.Add(

                    new DetalleMensajeResponse()
                    {
                        Origen = "ConTransf_Pedidos_Seguros",
                        Descripcion = "No se Encuentra Activo el "
                    }
                    );

                return Request.CreateResponse(HttpStatusCode.Unauthorized, _InactivoMensaje);


            }


            string _key = Request.Headers.GetValues("Authorization").FirstOrDefault();

            Farmacia sesion = new Farmacia();

            HttpStatusCode statusCode;

            MensajeResponse response = new MensajeResponse();

            List<PrincipioActivo> resultado = new List<PrincipioActivo>();

            using (RepositorioSeguros transf = new RepositorioSeguros())
            {
                try
                {
                    long _IdFarmacia = farmacia.ObtenerIdFarmacia(_key);

                    sesion = transf.VerificarKey_Seguros(_IdFarmacia, _key);

                    if (sesion == null)
                    {
                        statusCode = HttpStatusCode.Unauthorized;

                        response.Codigo = Convert.ToInt32(HttpStatusCode.Unauthorized);

                        response.Estatus = "Key Invalido";


                    }
                    else
                    {

                        resultado = transf.ConPrincipioActivo();



                    }
                }
                catch (Exception ex)
                {
                    statusCode = HttpStatusCode.InternalServerError;

                    response.Codigo = Convert.ToInt32(HttpStatusCode.InternalServerError);

                    response.Estatus = "Ocurrió un Error" + ex.Message;


                }
            }

            return Request.CreateResponse(statusCode, resultado);

        }


    }
}
