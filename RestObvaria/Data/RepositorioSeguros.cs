/*
 * Wraps the insurer stored procedures behind typed methods. Each method builds DbParameter values
 * through DataBaseFactory, calls a procedure, and maps the result columns to model properties with
 * the dictionaries declared at the top. Order headers and lines become XElement trees, and
 * transfer lists become serialized XML strings, before being passed as string parameters. Each
 * public method that catches an exception logs it through Logger, but what follows differs: some
 * rethrow, while others return a default result, 0 or null. The controller creates one instance
 * per request inside a using block.
 */
using RestObvaria.Models;
using Helpers;
using Helpers.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using RestObvaria.Models.General;

namespace RestObvaria.Data
{
    public class RepositorioSeguros : IDisposable
    {
        private DataBaseFactory _db;

        private Logger _log;

        /// <summary>
        /// Column mapping for the Response_Of_BD row from the order insert and update procedures;
        /// keys are Response_Of_BD property names and values are result column names.
        /// </summary>
        private Dictionary<string, string> esquema_response_BD = new Dictionary<string, string>
        {
            {"Codigo", "CODIGO" }, {"Estatus", "ESTATUS" },  { "StatusCode", "STATUSCODE" }, { "Detalle", "DETALLE" }
        };

        private Dictionary<string, string> esquema_transferencias = new Dictionary<string, string>
        {
            {"ITransferencia", "ITRANSFERENCIA" }, {"Tabla", "VTABLA" },  { "xmlDatos", "XDATOS" }, { "Tipo", "VTIPO" },
            {"Procesado", "BPROCESADO" },{"IFarmaciaOrigen", "IFARMACIAORIGEN" }
        };

        /// <summary>
        /// Pairs each InventarioSeguros property with its column from USP_CONINVENTARIO_IXVENO.
        /// </summary>
        private Dictionary<string, string> Esquema_Inventarios = new Dictionary<string, string>
        {
            { "IProductoCloud", "IPRODUCTOCLOUD" }, { "CodigoBarra", "VCODBARRA" }, { "Descripcion", "VDESPROD" }, { "IPrincipioActivo", "IPRINCIPIOACTIVO" },
            {"Cantidad", "ICANTIDAD_INVENTARIO" }, { "Precio", "NPRECIO" }, { "Costo", "NCOSTO" },{ "IFarmacia", "IFARMACIA" }
        };

        private Dictionary<string, string> Esquema_Farmacias = new Dictionary<string, string>
        {
            { "IdFarmacia", "IFARMACIA"}, { "Rif", "VRIF" }, { "Descripcion", "VDESCRIPCION" }, { "Correo", "VCORREO" }, {"Telefono", "VTELEFONO" }
        };

        private Dictionary<string, string> Esquema_PA = new Dictionary<string, string>
        {
            { "IPrincipioActivo", "IPRINCIPIOACTIVO" }, { "Descripcion", "VDESCRIPCION" }
        };

        public RepositorioSeguros()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        public Farmacia VerificarKey_Seguros(long IdFarmacia, string Key)
        {
            Farmacia sesion = null;

            DbParameter[] parametros = new[] {

                _db.CreateParameter("@IFARMACIA", IdFarmacia),

                _db.CreateParameter("@KEY", Key),

                _db.CreateParameter("@BSEGURO", true)
            };

            Dictionary<string, string> esquema = new Dictionary<string, string>
            {
                {"IdFarmacia", "IFARMACIA" },{"Key", "VKEY" },{"ISeguro", "ISEGURO" }
            };

            try
            {
                sesion = _db.ExecuteReader<Farmacia>("USP_CLD_CHEQUEARKEY", esquema, parametros).FirstOrDefault();
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return sesion;

        }

        public int BuscarSeguro(int Ifarmcia)
        {
            return 0;
        }

        /// <summary>
        /// Inserts one order: the header and lines go to USP_CLD_INCPEDIDOS_SEGURO as two XML
        /// strings plus the insurer id, and the first result row is returned.
        /// </summary>
        public Response_Of_BD IncluirPedidosSegurosApi(Seguroscab_Creacion Pedido, long ISeguro)
        {
            // Returned when the call throws: StatusCode 400 and Codigo 400 with a blank Estatus,
            // which the controller turns into an HTTP 400 reply.
            Response_Of_BD result = new Response_Of_BD()
            {
                Codigo = 400,
                Estatus = "",
                StatusCode = 400
            };

            XElement pedidoCab;

            XElement pedidoDet;

            // Both XML builds run before the try, so a null Pedido or a null Detalle list throws
            // to the caller instead of returning the default result.
            pedidoCab = Cabecera_Pedido_Creacion_toXml(Pedido);

            pedidoDet = Detalle_Pedido_Creacion_toXml(Pedido.Detalle);

            DbParameter[] parametros = new[] {

                _db.CreateParameter("@XMLCABECERA", pedidoCab.ToString()),

                _db.CreateParameter("@XMLDETALLE", pedidoDet.ToString()),

                _db.CreateParameter("@ISEGURO", ISeguro)

            };

            try
            {

                // Indexing [0] needs at least one row; an empty result throws, is logged below,
                // and leaves the default 400 result in place.
                result = _db.ExecuteReader<Response_Of_BD>("USP_CLD_INCPEDIDOS_SEGURO", esquema_response_BD, parametros)[0];

            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so the caller sees only the default
                // result.
                _log.AuditarError(ex);

            }

            return result;

        }

        /// <summary>
        /// Returns the inventory rows for Ifarmacia; errors are logged and rethrown to the
        /// controller, which answers 500.
        /// </summary>
        public List<InventarioSeguros> ConInventarioFarmaciasXCadenas(int Ifarmacia)
        {
            List<InventarioSeguros> _Lista = null;

            DbParameter[] parametros = new[] {
                _db.CreateParameter("@IFARMACIA", Ifarmacia)

            };

            try
            {

                _Lista = _db.ExecuteReader<InventarioSeguros>("USP_CONINVENTARIO_IXVENO", Esquema_Inventarios, parametros);

                return _Lista;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);

                throw ex;
            }
        }
        /// <summary>
        /// Updates an order's status for the given request number, pharmacy and insurer. Like
        /// IncluirPedidosSegurosApi, it returns the first result row, or the default 400 result
        /// when the call fails.
        /// </summary>
        public Response_Of_BD ActPedidosSeguros(string nroSolicitud, long Ifarmacia, long iseguro, int iestatus)
        {
            Response_Of_BD result = new Response_Of_BD()
            {
                Codigo = 400,
                Estatus = "",
                StatusCode = 400
            };

            DbParameter[] parametros = new[] {
                
                _db.CreateParameter("@NROSOLICITUD", nroSolicitud),
                
                _db.CreateParameter("@IFARMACIA", Ifarmacia),
              
                _db.CreateParameter("@ISEGURO", iseguro),

                _db.CreateParameter("@IESTATUS",iestatus)

            };

            try
            {

                result = _db.ExecuteReader<Response_Of_BD>("USP_CLD_ACTPEDIDOS_SEGURO", esquema_response_BD, parametros)[0];

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);

            }

            return result;

        }

        /// <summary>
        /// Returns the pharmacy rows for Ifarmacia, mapped with Esquema_Farmacias; errors are
        /// logged and rethrown.
        /// </summary>
        public List<Farmacias_Seguro> ConFarmacias(int Ifarmacia)
        {
            List<Farmacias_Seguro> _Lista = null;

            DbParameter[] parametros = new[] {
                _db.CreateParameter("@IFARMACIA", Ifarmacia)

            };

            try
            {

                _Lista = _db.ExecuteReader<Farmacias_Seguro>("USP_CLD_CONFARMACIASXANA_SEGURO", Esquema_Farmacias, parametros);

                return _Lista;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);

                throw ex;
            }
        }

        public List<PrincipioActivo> ConPrincipioActivo()
        {
            List<PrincipioActivo> _Lista = null;



            try
            {

                _Lista = _db.ExecuteReader<PrincipioActivo>("USP_CLD_CONPRINCIPIO_ACTIVO_SEGURO", Esquema_PA, null);

                return _Lista;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Runs USP_CLD_INCTRANSFERENCIAS_PEDIDOS_SEGUROSXFARMACIAS and reports a flag, 1 when it
        /// completes and 0 when it throws, with the error logged; rows it returns are not read.
        /// </summary>
        public int IncluirPedidos_SegurosXFarmacias()
        {
            try
            {

                _db.ExecuteReader<int>("USP_CLD_INCTRANSFERENCIAS_PEDIDOS_SEGUROSXFARMACIAS");

                return 1;
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);

                return 0;

            }

        }

        /// <summary>
        /// Returns the transfer rows for one pharmacy, or null when the call fails, so callers must
        /// tell null (failure) apart from an empty list.
        /// </summary>
        public List<TransferenciaCloud> ObtenerPedidos_SegurosXFarmacias(long IFarmacia)
        {

            try
            {

                List<TransferenciaCloud> transferencias = new List<TransferenciaCloud>();


                DbParameter[] parametros = new[] {
                _db.CreateParameter("@IFARMACIA", IFarmacia)

            };

                transferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PEDIDOS_SEGUROS", esquema_transferencias, parametros);

                return transferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }

        }

        /// <summary>
        /// Sends the transfer list, serialized by ToXML, with the pharmacy id, and returns the
        /// procedure's scalar int; errors are logged and rethrown.
        /// </summary>
        public int IncluirTransferencias_Pedidos_FarmaciasXCloud(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int result = 0;

            // ToXML runs before the try, so a null list throws from GetType without being logged.
            string _xml = ToXML(_ListaTransferencias);

            DbParameter[] parametros = new[] {
                _db.CreateParameter("@IFARMACIA", IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS", _xml)

            };

            try
            {

                result = _db.ExecuteScalarReader<int>("USP_CLD_INC_PEDIDOS_FARMACIASXCLOUD", parametros);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;

            }

            return result;

        }

        /// <summary>
        /// Runs the server-side processing of received transfers. Errors are logged and rethrown.
        /// </summary>
        public void ProcesarTransferencias_Pedidos_Cloud()
        {
            try
            {
                _db.ExecuteScalarReader<int>("USP_CLD_ACT_PROCESAR_PEDIDOS_FARMACIASXCLOUD");
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the same XML form as IncluirTransferencias_Pedidos_FarmaciasXCloud to the audit
        /// procedure and returns its scalar int.
        /// </summary>
        public int AuditarEnvioTransferenciaPedidos_Seguros(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {

            int result = 0;

            string _xml = ToXML(transferencias);

            DbParameter[] parametros = new[]{

                _db.CreateParameter("@IFARMACIA", IdFarmacia),

                _db.CreateParameter("@XMLTRANSFERENCIAS", _xml)

            };

            try
            {
                result = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PEDIDOS_SEGUROS", parametros);
                
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return result;
        }


        /// <summary>
        /// Explicit implementation, so Dispose is reached through IDisposable or a using block. It
        /// only drops the references, so any call after disposal fails on the null _db or _log.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null;

            _log = null;

        }


        /// <summary>
        /// Builds the header XML, e.g. PEDIDOCAB holding NROSOLICITUD, CEDULA, NOMCLIENTE and
        /// IFARMACIA children in that order; a null string property becomes an empty element.
        /// </summary>
        private XElement Cabecera_Pedido_Creacion_toXml(Seguroscab_Creacion Pedido)
        {
            try
            {
                XElement _xml = new XElement("PEDIDOCAB",
                        new XElement("NROSOLICITUD", Pedido.NroSolicitud),
                        new XElement("CEDULA", Pedido.Cedula),
                        new XElement("NOMCLIENTE", Pedido.NomCliente),
                        new XElement("IFARMACIA", Pedido.ifarmacia)
                    );
                return _xml;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Builds one PRODUCTO element with IPRODUCTO and ICANTIDAD per line, so two lines give two
        /// PRODUCTO children and an empty list gives an empty PEDIDODET element.
        /// </summary>
        private XElement Detalle_Pedido_Creacion_toXml(List<SegurosDet_Creacion> PedidosDet)
        {
            try
            {
                XElement _xml = new XElement("PEDIDODET",
                    from prod in PedidosDet
                    select new XElement("PRODUCTO",
                               new XElement("IPRODUCTO", prod.iproducto),
                               new XElement("ICANTIDAD", prod.cantidad)

                    )
                );

                return _xml;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Serializes the object with an XmlSerializer for its runtime type into a memory stream,
        /// reloads it into an XmlDocument and returns the document's markup; a
        /// List&lt;TransferenciaCloud&gt; serializes under an ArrayOfTransferenciaCloud root.
        /// </summary>
        private string ToXML(Object oObject)
        {
            XmlDocument xmlDoc = new XmlDocument();

            StringWriter swriter;

            using (swriter = new Utf8StringWriter())
            {

                XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());

                string sEntityXML = swriter.ToString();

                using (MemoryStream memStm = new MemoryStream())
                {
                    xmlSerializer.Serialize(memStm, oObject);
                    memStm.Position = 0;
                    xmlDoc.Load(memStm);
                    return xmlDoc.InnerXml;
                }

            }


        }

        /// <summary>
        /// Reports UTF-8 as its encoding, so XML written through it declares utf-8 instead of the
        /// UTF-16 a plain StringWriter reports.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
