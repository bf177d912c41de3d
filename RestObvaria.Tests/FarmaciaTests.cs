/*
 * Exercises the pharmacy endpoints end to end. Each test creates a fresh chain and pharmacy with
 * BaseDatos, calls the in-memory service with that pharmacy's key, and then checks the JSON body,
 * the status code or the rows left in the database. The key goes in the Authorization header
 * either bare or after "Key ", and several tests send both forms to the same endpoint. The first
 * test instead checks MVC routing and the home controller without any HTTP call.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;
using RestObvaria.Controllers;
using Xunit;

namespace RestObvaria.Tests
{
    public class FarmaciaTests
    {
        /// <summary>
        /// A minimal request context for route matching: it only answers Request, which reports the
        /// application root with no extra path.
        /// </summary>
        private class Contexto : HttpContextBase
        {
            private readonly HttpRequestBase solicitud = new Solicitud();
            public override HttpRequestBase Request { get { return solicitud; } }
        }

        private class Solicitud : HttpRequestBase
        {
            /// <summary>
            /// "~/" is the application-relative path of the site root, which the default MVC route
            /// has to match.
            /// </summary>
            public override string AppRelativeCurrentExecutionFilePath { get { return "~/"; } }
            public override string PathInfo { get { return ""; } }
        }

        [Fact]
        public void LaRaizLlevaAHomeIndexConSuTitulo()
        {
            RouteCollection rutas = new RouteCollection();
            RouteConfig.RegisterRoutes(rutas);
            // Matching the root path should yield the route defaults for controller and action.
            RouteData ruta = rutas.GetRouteData(new Contexto());
            Assert.Equal("Home", ruta.Values["controller"]);
            Assert.Equal("Index", ruta.Values["action"]);

            HomeController home = new HomeController();
            Assert.IsType<ViewResult>(home.Index());
            Assert.Equal("Home Page", (string)home.ViewBag.Title);
        }

        [Fact]
        public void ValuesRespondeSinClave()
        {
            // The values controller needs no key, so no Authorization header is sent.
            Assert.Equal(new[] { "value1", "value2" }, Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/values")).ToObject<string[]>());
            Assert.Equal("value", (string)Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/values/5")));
        }

        [Fact]
        public void ConsultarFarmaciaDevuelveLaFarmaciaDeLaClave()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            // The key goes bare, without the "Key " prefix.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarFarmacia", clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var farmacia = Servicio.Leer(respuesta);
            Assert.Equal(ifarmacia, (long)farmacia["IdFarmacia"]);
            Assert.Equal("Farmacia de prueba", (string)farmacia["Descripcion"]);
            // The JObject indexer returns null only for an absent property; a property sent as
            // JSON null would come back as a token. So this asserts that the key is left out of
            // the response entirely.
            Assert.Null(farmacia["Key"]);
        }

        [Fact]
        public void UnaClaveDesconocidaRecibe401()
        {
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarFarmacia", "desconocida");

            Assert.Equal(HttpStatusCode.Unauthorized, respuesta.StatusCode);
            // On rejection the body is a JSON string, not an object.
            Assert.Equal("Key Invalido", (string)Servicio.Leer(respuesta));
        }

        [Fact]
        public void VerificarKeyYConsultarFarmaciaQuitanElPrefijoKey()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            // The same key with "Key " in front: VerificarKey answers true with 200 and, below,
            // false with 401.
            HttpResponseMessage verificada = Servicio.Enviar(HttpMethod.Get, "api/VerificarKey", "Key " + clave);
            Assert.Equal(HttpStatusCode.OK, verificada.StatusCode);
            Assert.True((bool)Servicio.Leer(verificada));

            Assert.Equal(HttpStatusCode.OK, Servicio.Enviar(HttpMethod.Get, "api/ConsultarFarmacia", "Key " + clave).StatusCode);

            HttpResponseMessage rechazada = Servicio.Enviar(HttpMethod.Get, "api/VerificarKey", "Key desconocida");
            Assert.Equal(HttpStatusCode.Unauthorized, rechazada.StatusCode);
            Assert.False((bool)Servicio.Leer(rechazada));
        }

        [Fact]
        public void ConsultarTasaDevuelveLaUltimaTasa()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            // The older rate, dated one day back.
            BaseDatos.Escalar("INSERT INTO tasa (ntasa, dfecharegistro) VALUES (10, now() - interval '1 day')");
            // The newer rate leaves dfecharegistro to the table default. The endpoint must return
            // this one, 36.5, and not 10.
            BaseDatos.Escalar("INSERT INTO tasa (ntasa) VALUES (36.5)");

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarTasa", "Key " + clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            Assert.Equal(36.5m, (decimal)Servicio.Leer(respuesta));
        }

        [Fact]
        public void ConsultarFarmaciasCadenaListaLasFarmaciasDeLaCadena()
        {
            long icadena = BaseDatos.CrearCadena();
            string clave = BaseDatos.CrearFarmacia(icadena, out long primera, "Primera");
            BaseDatos.CrearFarmacia(icadena, out long segunda, "Segunda");
            // A pharmacy in another chain, which must not appear in the list.
            BaseDatos.CrearFarmacia(out long deOtraCadena);

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/ConsultarFarmaciasCadena", "Key " + clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var farmacias = Servicio.Leer(respuesta);
            // Exactly the two pharmacies of the caller's chain, in the order they were created,
            // and no others.
            Assert.Equal(new[] { primera, segunda }, farmacias.Select(f => (long)f["IdFarmacia"]).ToArray());
            Assert.Equal("Cadena de prueba", (string)farmacias[1]["DescripcionCadena"]);
            Assert.Equal("Corporacion de prueba", (string)farmacias[1]["DescripcionCorporacion"]);
            Assert.Equal("Lara", (string)farmacias[1]["VEstado"]);
        }

        [Fact]
        public void IncluirFormaPagoGuardaYRechazaLaRepeticion()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            // One payment row; the same array is posted twice.
            var formasPago = new[] { new { IFormaPago = 1, Fecha = "2026-12-14", Nombre = "Efectivo", monto = 150.5, montoDolar = 4.1, Cantidad = 3, NumeroFactura = "F-1" } };

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Post, "api/IncluirFormaPago", "Key " + clave, formasPago);
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            Assert.Equal(200, (int)Servicio.Leer(respuesta)["Codigo"]);
            Assert.Equal("Efectivo", BaseDatos.Escalar("SELECT vnombre FROM formapago WHERE ifarmacia = ? AND nmonto = 150.5", ifarmacia));

            HttpResponseMessage repetida = Servicio.Enviar(HttpMethod.Post, "api/IncluirFormaPago", "Key " + clave, formasPago);
            // The second post of the same row is refused with 400 in both the status and the
            // Codigo field. The count below shows nothing new was written.
            Assert.Equal(HttpStatusCode.BadRequest, repetida.StatusCode);
            Assert.Equal(400, (int)Servicio.Leer(repetida)["Codigo"]);
            Assert.Equal(1L, Convert.ToInt64(BaseDatos.Escalar("SELECT count(*) FROM formapago WHERE ifarmacia = ?", ifarmacia)));
        }

        [Fact]
        public void UltimasFechasRegistroMuestraLaCargaDeFormasDePago()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            // Only IFormaPago and Fecha are sent, and the response is not checked.
            Servicio.Enviar(HttpMethod.Post, "api/IncluirFormaPago", "Key " + clave, new[] { new { IFormaPago = 2, Fecha = "2026-12-14" } });

            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Get, "api/UltimasFechasRegistro", "Key " + clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var fechas = Servicio.Leer(respuesta);
            // The last payment date is compared with the current local day, not with the Fecha
            // sent, so it reflects when the row was stored.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), ((string)fechas["UltFechaFormaPago"]).Substring(0, 10));
            // The property exists but holds JSON null, because this new pharmacy has no detailed
            // sales.
            Assert.Equal(JTokenType.Null, fechas["UltFechaVentaDet"].Type);
        }

        [Fact]
        public void ActDatosFarmaciaCambiaLaSuscripcion()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);

            // The flag travels in the route. The key goes bare here and with the prefix below.
            HttpResponseMessage respuesta = Servicio.Enviar(HttpMethod.Put, "api/ActDatosFarmacia/true", clave);

            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            // Escalar returns a boxed boolean, so it is compared against the object true.
            Assert.Equal(true, BaseDatos.Escalar("SELECT bfarmaciasuscriptor FROM farmacia WHERE ifarmacia = ?", ifarmacia));
            Assert.Equal(HttpStatusCode.OK, Servicio.Enviar(HttpMethod.Put, "api/ActDatosFarmacia/false", "Key " + clave).StatusCode);
            Assert.Equal(false, BaseDatos.Escalar("SELECT bfarmaciasuscriptor FROM farmacia WHERE ifarmacia = ?", ifarmacia));
        }
    }
}
