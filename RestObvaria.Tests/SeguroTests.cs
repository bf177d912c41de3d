/*
 * Tests the insurance order endpoints. The Seguro routes must answer 401 as inactive. Pending
 * insurance orders are delivered to a pharmacy, the pharmacy replies with a new status, and
 * ComparaMejor transfers are saved. CrearPedido inserts an order for a pharmacy straight into
 * pedidos_seguro, and the transfer endpoints then read or change it using that pharmacy's key.
 * Orders are handed out once, replies and transfers are saved once, and repeats are refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace RestObvaria.Tests
{
    public class SeguroTests
    {
        private static string CrearPedido(long ifarmacia)
        {
            // "S-" plus 8 hex characters keeps order numbers apart across tests.
            string numero = "S-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The order starts with iestatus 1, which the reply test changes to 3.
            BaseDatos.Escalar("INSERT INTO pedidos_seguro (nrosolicitud, cedula, nomcliente, ifarmacia, iseguro, iestatus) VALUES (?, 'V-123', 'Ana Pérez', ?, 3, 1)", numero, ifarmacia);
            return numero;
        }

        [Fact]
        public void LaApiDeSegurosInactivaResponde401ConSuMensaje()
        {
            // Five routes without the "api/" prefix, mixing GET and POST.
            foreach (var (metodo, ruta) in new[] { (HttpMethod.Get, "Seguro/ConInventarioFarmacia"), (HttpMethod.Post, "Seguro/CreateSolicitudSeguro"),
                (HttpMethod.Post, "Seguro/Act_Cancelar_pedido_Seguro?nroSolicitud=1&Ifarmacia=1&iestatus=2"), (HttpMethod.Get, "Seguro/ConFarmacias"), (HttpMethod.Get, "Seguro/ConPrincipiosActivos") })
            {
                // POSTs carry an empty JSON object, while GETs carry no body.
                HttpResponseMessage respuesta = Servicio.Enviar(metodo, ruta, "clave", metodo == HttpMethod.Post ? new { } : null);

                Assert.Equal(HttpStatusCode.Unauthorized, respuesta.StatusCode);
                // The message sits in the single entry of the Detalle array.
                Assert.StartsWith("No se Encuentra Activo", (string)Servicio.Leer(respuesta)["Detalle"].Single()["Descripcion"]);
            }
        }

        [Fact]
        public void ConTransfPedidosSegurosEntregaElPedidoUnaSolaVez()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            string numero = CrearPedido(ifarmacia);

            var primera = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConTransf_Pedidos_Seguros", "Key " + clave));
            // The second call comes right after the first, with nothing new inserted.
            var segunda = Servicio.Leer(Servicio.Enviar(HttpMethod.Get, "api/ConTransf_Pedidos_Seguros", "Key " + clave));

            var transferencia = primera.Single();
            Assert.Equal("PEDIDOS_SEGUROS", (string)transferencia["Tabla"]);
            Assert.Contains("<NROSOLICITUD>" + numero + "</NROSOLICITUD>", (string)transferencia["xmlDatos"]);
            // Procesado is false on delivery, yet the order is not handed out again below.
            Assert.False((bool)transferencia["Procesado"]);
            Assert.Empty(segunda);
        }

        [Fact]
        public void LaRespuestaDeLaFarmaciaCambiaElEstadoDelPedido()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            string numero = CrearPedido(ifarmacia);
            // The xml names the order and a new status of 3.
            var respuesta = new[] { new { ITransferencia = 1L, Tabla = "PEDIDOS_SEGUROS", Tipo = "U", xmlDatos = "<PEDIDOCAB><NROSOLICITUD>" + numero + "</NROSOLICITUD><IESTATUS>3</IESTATUS></PEDIDOCAB>" } };

            var cuerpo = Servicio.Leer(Servicio.Enviar(HttpMethod.Post, "api/EnviarTransf_Pedidos_Seguros", "Key " + clave, respuesta));

            Assert.Equal(200, (int)cuerpo["Codigo"]);
            // ExecuteScalar boxes the integer column, so it is compared with the int 3.
            Assert.Equal(3, BaseDatos.Escalar("SELECT iestatus FROM pedidos_seguro WHERE nrosolicitud = ?", numero));
            Assert.Equal(true, BaseDatos.Escalar("SELECT bprocesado FROM respuesta_pedidos_farmacias WHERE ifarmacia = ?", ifarmacia));
            // A repeated reply gets Codigo 400; only the body is checked here.
            Assert.Equal(400, (int)Servicio.Leer(Servicio.Enviar(HttpMethod.Post, "api/EnviarTransf_Pedidos_Seguros", "Key " + clave, respuesta))["Codigo"]);
        }

        [Fact]
        public void UnaClaveDesconocidaRecibe401ConSuMensaje()
        {
            // An unknown key on three endpoints. The EnviarTransf_ComparaMejor route is written in
            // capitals, and routing still matches it.
            foreach (HttpResponseMessage respuesta in new[] { Servicio.Enviar(HttpMethod.Post, "api/EnviarTransf_Pedidos_Seguros", "Key desconocida", new[] { new { ITransferencia = 1L } }),
                Servicio.Enviar(HttpMethod.Get, "api/ConTransf_Pedidos_Seguros", "Key desconocida"), Servicio.Enviar(HttpMethod.Post, "API/EnviarTransf_ComparaMejor", "Key desconocida", new[] { new { ITransferencia = 1L } }) })
            {
                Assert.Equal(HttpStatusCode.Unauthorized, respuesta.StatusCode);
                // These endpoints put the message in an Estatus field of an object.
                Assert.Equal("Key Invalido", (string)Servicio.Leer(respuesta)["Estatus"]);
            }
        }

        [Fact]
        public void LasTransferenciasComparaMejorSeGuardanUnaVez()
        {
            string clave = BaseDatos.CrearFarmacia(out long ifarmacia);
            var transferencias = new[] { new { ITransferencia = 41L, Tabla = "PRECIOS", Tipo = "I", xmlDatos = "<PRECIO>10</PRECIO>", IFarmaciaOrigen = ifarmacia } };

            // The first post is accepted with Codigo 200.
            Assert.Equal(200, (int)Servicio.Leer(Servicio.Enviar(HttpMethod.Post, "API/EnviarTransf_ComparaMejor", "Key " + clave, transferencias))["Codigo"]);
            HttpResponseMessage repetida = Servicio.Enviar(HttpMethod.Post, "API/EnviarTransf_ComparaMejor", "Key " + clave, transferencias);
            Assert.Equal(HttpStatusCode.BadRequest, repetida.StatusCode);
            Assert.Equal(400, (int)Servicio.Leer(repetida)["Codigo"]);
            // The xml is stored exactly as sent.
            Assert.Equal("<PRECIO>10</PRECIO>", BaseDatos.Escalar("SELECT xdatos FROM transferencia_comparamejor WHERE ifarmacia = ? AND itransferencia = 41", ifarmacia));

            // With no body at all, the endpoint answers 500 with its Estatus message instead of
            // 400.
            HttpResponseMessage sinCuerpo = Servicio.Enviar(HttpMethod.Post, "API/EnviarTransf_ComparaMejor", "Key " + clave);
            Assert.Equal(HttpStatusCode.InternalServerError, sinCuerpo.StatusCode);
            Assert.Equal("Ocurrió un Error", (string)Servicio.Leer(sinCuerpo)["Estatus"]);
        }
    }
}
