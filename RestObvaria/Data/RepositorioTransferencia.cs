/*
 * Moves batches of TransferenciaCloud records between callers and stored procedures, with one
 * procedure name per record category. The list-taking insert methods and the AuditarEnvio methods
 * turn a list into a single XML string through the private ToXML, send it with a pharmacy id to
 * ExecuteScalarReader, and return the int it gives back. The read methods send only the pharmacy
 * id and let ExecuteReader build TransferenciaCloud objects using a name-to-column mapping. Every
 * method goes through the DataBaseFactory and Logger created in the constructor, and the class
 * keeps no other state, so calls on one instance do not depend on each other until Dispose clears
 * both fields. Inserts and audits log a failure and rethrow it, while reads log it and return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Helpers;
using Helpers.Data;
using RestObvaria.Models;

namespace RestObvaria.Data
{
    /// <summary>
    /// Each public method is a thin wrapper: it builds DbParameter objects from the shared factory
    /// and names exactly one stored procedure. Supporting a new category therefore means copying a
    /// method and changing only the procedure name. Nothing here branches on the data itself.
    /// </summary>
    public class RepositorioTransferencia : IDisposable
    {
        /// <summary>
        /// Every call on this instance uses this factory to create parameters and run procedures.
        /// Dispose sets it to null, and after that each public method ends in a
        /// NullReferenceException the first time it touches this field or the logger.
        /// </summary>
        DataBaseFactory _db;
        /// <summary>
        /// Every caught exception passes through AuditarError before it is rethrown or turned into
        /// a null result. Dispose also sets this field to null, so after disposal a read method's
        /// catch block would itself throw when it reaches this field.
        /// </summary>
        Logger _log;
        /// <summary>
        /// Both collaborators are created eagerly with parameterless constructors. No connection
        /// details are passed in, so the choice of database is left entirely to how DataBaseFactory
        /// constructs itself.
        /// </summary>
        public RepositorioTransferencia()
        {
            _db = new DataBaseFactory();
            _log = new Logger();
        }

        public int IncluirTransferencias(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            // This is only a placeholder. The normal path overwrites it with the procedure's
            // result and the failure path rethrows, so the caller never receives this 0.
            int isSuccess = 0;
            // Serialization runs before the try block, so a null list fails here with a
            // NullReferenceException from ToXML, and that failure is not passed to _log. An empty
            // list still yields a root element with no children, and it is sent as is.
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            // These parameter names must match what the procedure declares. Every list-insert
            // method uses @IFARMACIA and @XMLTRANSFERENCIACLOUD, while the audit methods further
            // down use @XMLTRANSFERENCIAS for the XML instead.
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),
              
            };

            try
            {
                // The int type argument tells ExecuteScalarReader how to type the value it hands
                // back. What that value means is decided by the procedure and is not checked here.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD", dbParameterArray);
            }
            catch (Exception ex)
            {
                // Logging comes first so the exception is recorded even if the caller later
                // swallows it. The bare throw then rethrows the same exception with its original
                // stack trace, which throw ex would reset.
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Same shape as IncluirTransferencias, but it targets
        /// USP_CLD_INCTRANSFERENCIACLOUD_INVENTARIO. The list comes first and the pharmacy id
        /// second, which is the reverse of the AuditarEnvio methods. A call site that swaps them
        /// fails to compile only because the two types differ.
        /// </summary>
        public int IncluirTransferenciasInventario(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            // The XML is built fresh at this point on every call, so changes made to the list
            // after this line do not affect what the procedure receives.
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Inventory records go to their own procedure. If it fails, the exception is
                // logged and rethrown; nothing in this method retries the call.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_INVENTARIO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Inserts through USP_CLD_INCTRANSFERENCIACLOUD_VARIACIONCONTEOCICLICO. The matching read
        /// and audit procedures end in VARIACIONCICLICO and VARIACIONOCICLICO. The three names do
        /// not follow one pattern, so each must be edited on its own if the database names change.
        /// </summary>
        public int IncluirTransferenciasVariacionCiclico(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // This is the only place the CONTEO form of the name appears.
                // ObtenerVariacionCiclicloPorFarmacia and AuditarEnvioTransferenciaVaracionConteo
                // call differently named procedures.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_VARIACIONCONTEOCICLICO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_MACROMEGASOFT. On the read side two
        /// methods carry this suffix in their procedure names, one plain and one with a COBROS
        /// prefix, while inserting and auditing each have a single method.
        /// </summary>
        public int IncluirTransferenciasMacroMegasoft(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // As in every list insert, the pharmacy id is passed straight through without a
                // range check, so zero or a negative value reaches the procedure unchanged.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_MACROMEGASOFT", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Product records travel as XML to USP_CLD_INCTRANSFERENCIACLOUD_PRODUCTOS. The plural
        /// suffix matches the read procedure, but the audit procedure uses the singular PRODUCTO.
        /// </summary>
        public int IncluirTransferenciasProducto(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // A failure here surfaces to the caller as the original exception after logging.
                // The XML string built above is discarded either way.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_PRODUCTOS", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Calls USP_CLD_INCTRANSFERENCIACLOUD_MaestroS with mixed case as written. The read
        /// procedure ends in MAESTRO and the audit one in MAESTROS. Whether letter case in object
        /// names matters depends on the database, so keep each name exactly as the procedure is
        /// registered.
        /// </summary>
        public int IncluirTransferenciasMaestro(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_MaestroS", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends client records to USP_CLD_INCTRANSFERENCIACLOUD_CLIENTE. Nothing here filters the
        /// list by Tabla or Tipo, so if elements meant for another category are mixed in, what
        /// happens to them is up to the procedure.
        /// </summary>
        public int IncluirTransferenciasCliente(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The int returned by the procedure is handed back without inspection. A caller
                // that needs to tell success from a rejected batch must interpret it.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_CLIENTE", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Targets USP_CLD_INCTRANSFERENCIACLOUD_AJUSTEINVENTARIO. No read or audit method in this
        /// class names an AJUSTEINVENTARIO procedure, so this insert is the only member that
        /// touches it.
        /// </summary>
        public int IncluirTransferenciasAjusteInventario(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Like the other inserts, this waits synchronously for the procedure. The class
                // offers no asynchronous variant, so the calling thread blocks until the database
                // answers or the call throws.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_AJUSTEINVENTARIO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_FOTO_INVENTARIO. Like the adjustment
        /// insert above, it has no read or audit counterpart here. Note the underscore between FOTO
        /// and INVENTARIO when copying the name.
        /// </summary>
        public int IncluirTransferenciasFotoInventario(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // No command timeout is set in this method. Any limit on how long the procedure
                // may run comes from DataBaseFactory.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_FOTO_INVENTARIO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sales records go to USP_CLD_INCTRANSFERENCIACLOUD_Venta. The suffix is mixed case, and
        /// the read and audit procedures use the same mixed-case Venta.
        /// </summary>
        public int IncluirTransferenciasVenta(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // A caller that also logs after catching will record the same failure a second
                // time, because this method has already passed it to AuditarError before
                // rethrowing.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_Venta", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Purchase records go to USP_CLD_INCTRANSFERENCIACLOUD_Compra. The list itself is not
        /// modified; only its serialized copy leaves the method, so the caller can reuse or resend
        /// the same list.
        /// </summary>
        public int IncluirTransferenciasCompra(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Re-sending an identical list produces identical XML and a second procedure call.
                // Any detection of duplicates has to live in the procedure.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_Compra", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Sends records to USP_CLD_INCTRANSFERENCIACLOUD_TRASLADOCAB. No insert method in this
        /// class uses a matching DET procedure for TRASLADO, so this name stands alone among the
        /// inserts.
        /// </summary>
        public int IncluirTransferenciasTRASLADOCAB(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Parameters are built before the try block, so if CreateParameter throws, that
                // exception leaves the method without passing through _log.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_TRASLADOCAB", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Supplier records go to USP_CLD_INCTRANSFERENCIACLOUD_PROVEEDOR. The pharmacy id is
        /// wrapped by _db.CreateParameter from a long value, so the procedure parameter must accept
        /// a value of that size.
        /// </summary>
        public int IncluirTransferenciasPROVEEDOR(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Only one procedure runs per call. If the caller needs several categories stored
                // together, each needs its own method call, and this class does not group them.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_PROVEEDOR", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Account records go to USP_CLD_INCTRANSFERENCIACLOUD_CUENTAS. Whatever int the procedure
        /// yields, including 0, is returned as is, so 0 here does not by itself mean failure;
        /// failures arrive as exceptions.
        /// </summary>
        public int IncluirTransferenciasCUENTAS(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_CUENTAS", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_SOBRESTOCKCADENA. The whole batch
        /// becomes one string parameter, and while ToXML runs it also exists in the memory stream
        /// and the XmlDocument, so memory use grows with list size.
        /// </summary>
        public int IncluirTransferenciasSOBRESTOCKCADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // If the procedure rejects part of the XML, the only signal back is its int result
                // or an exception. This method cannot report which elements failed.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_SOBRESTOCKCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Header records go to USP_CLD_INCTRANSFERENCIACLOUD_DEVOLUCIONCAB. Nothing in this class
        /// ties this call to IncluirTransferenciasDEVOLUCIONDET; each runs its own
        /// ExecuteScalarReader call, so calling order and consistency between them rest with the
        /// caller and the procedures.
        /// </summary>
        public int IncluirTransferenciasDEVOLUCIONCAB(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // On failure, the header batch is reported to the caller by the rethrow. No
                // compensating call to any other procedure is made here.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_DEVOLUCIONCAB", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Calls USP_CLD_INCTRANSFERENCIACLOUD_VENTASXFORMAPAGO_CADENA. This name puts an
        /// underscore before CADENA, while the other CADENA procedures in the class do not, so copy
        /// it exactly.
        /// </summary>
        public int IncluirTransferenciasVENTASXFORMAPAGO_CADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // XmlSerializer escapes markup characters in member values. For example, an
                // ampersand in a text member arrives inside the XML as &amp;, and the procedure
                // must read it through an XML parser.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_VENTASXFORMAPAGO_CADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_RPTINVENTARIOFISCALCADENA. The matching
        /// read and audit procedures use the same suffix, so all three can be located by searching
        /// for it.
        /// </summary>
        public int IncluirTransferenciasRPTINVENTARIOFISCALCADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The procedure receives the XML as a plain string parameter. Any validation of
                // its structure happens there, not in this method.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_RPTINVENTARIOFISCALCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Targets USP_CLD_INCTRANSFERENCIACLOUD_VENTASIGTFCADENA. As with every list insert, an
        /// empty list still sends a well-formed root element, so the procedure is called even when
        /// there is nothing to store.
        /// </summary>
        public int IncluirTransferenciasVENTASIGTFCADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The pharmacy id and the XML are independent arguments. This code does not check
                // that the elements in the list belong to IdFarmacia.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_VENTASIGTFCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_DATOSCUADRECADENA. Its read and audit
        /// counterparts carry the identical suffix.
        /// </summary>
        public int IncluirTransferenciasDATOSCUADRECADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The logger is the only place the exception is recorded inside this class. The
                // caller still receives the exception itself and decides how to continue.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_DATOSCUADRECADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Detail records go to USP_CLD_INCTRANSFERENCIACLOUD_DEVOLUCIONDET. Whether the related
        /// DEVOLUCIONCAB data must already exist is up to the procedure; this method does not check
        /// for it.
        /// </summary>
        public int IncluirTransferenciasDEVOLUCIONDET(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The DET procedure is called with the same two parameter names as the header
                // insert, so both procedures must declare @IFARMACIA and @XMLTRANSFERENCIACLOUD.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_DEVOLUCIONDET", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends records to USP_CLD_INCTRANSFERENCIACLOUD_PROMOCION. This is separate from
        /// IncluirTransferenciasPromoAliado further down, which calls the PROMOALIADO procedure.
        /// </summary>
        public int IncluirTransferenciasPROMOCION(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // Every call creates new DbParameter objects, so no parameter object is reused
                // from an earlier call on this instance.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_PROMOCION", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Targets USP_CLD_INCTRANSFERENCIACLOUD_PRECIOLISTACADENA. The read and audit procedures
        /// use the same suffix.
        /// </summary>
        public int IncluirTransferenciasPRECIOLISTACADENA(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // If serialization succeeded but this call throws, the XML is not kept anywhere,
                // so a retry has to call the method again with the list.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_PRECIOLISTACADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Sends the list to USP_CLD_INCTRANSFERENCIACLOUD_ORDENCOMPRA. The method name is mixed
        /// case, but the procedure name is fully uppercase, as in the read and audit methods for
        /// the same category.
        /// </summary>
        public int IncluirTransferenciasOrdenCompra(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                // The procedure's int is the method's result. The method has no other return path
                // apart from the rethrow.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_ORDENCOMPRA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        #region "Obtener transferencias que No se han Enviado"

        /// <summary>
        /// Reads rows for one pharmacy from USP_CLD_CONTRANSFERENCIAS_FARMACIA, and ExecuteReader
        /// builds TransferenciaCloud objects from them using dicMapping. Unlike the inserts,
        /// failures are logged and swallowed: null tells the caller the read failed, as opposed to
        /// any list ExecuteReader returned.
        /// </summary>
        public List<TransferenciaCloud> ObtenerTransferenciasPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                // The only input is the pharmacy id. There is no paging or limit, so everything
                // the procedure returns is loaded into one list.
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                // Pairs the names ITransferencia, Tabla, xmlDatos, Tipo, Procesado and
                // IFarmaciaOrigen with the columns ITRANSFERENCIA, VTABLA, XDATOS, VTIPO,
                // BPROCESADO and IFARMACIAORIGEN. Renaming either side changes what ExecuteReader
                // is asked to match, so both sides must stay in step with the procedure and the
                // model.
                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // The same dictionary is written out again in every read method rather than
                // shared. A new column therefore has to be added to each copy that needs it.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_FARMACIA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                // Returning null instead of rethrowing means a database failure reaches the caller
                // only as a null result. The exception's details exist only in what AuditarError
                // records.
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_INVENTARIO with the same six-entry mapping. Nothing
        /// in this class inspects the value mapped from XDATOS; it passes from the reader to the
        /// caller untouched.
        /// </summary>
        public List<TransferenciaCloud> ObtenerInventarioPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // The result comes straight from ExecuteReader. Its order is whatever the
                // procedure returns, because no sorting happens here.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_INVENTARIO", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Product rows come from USP_CLD_CONTRANSFERENCIAS_PRODUCTOS. The plural suffix matches
        /// the insert procedure but not the audit procedure, which uses PRODUCTO.
        /// </summary>
        public List<TransferenciaCloud> ObtenerProductoPorFarmacia(long IdFarmacia)
        {
           try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // A null return after a failure is indistinguishable, to a caller that skips the
                // null check, from a crash further on when the caller iterates it.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PRODUCTOS", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_ORDENDESPACHO. No insert method uses an
        /// ORDENDESPACHO procedure; only this read and AuditarEnvioTransferenciaOrdenDespacho use
        /// that suffix.
        /// </summary>
        public List<TransferenciaCloud> ObtenerOrdenDespachoPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // IdFarmacia names the pharmacy being asked about. The IFARMACIAORIGEN column
                // returned in each row is a separate value, and this code never compares the two.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_ORDENDESPACHO", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_MAESTRO, in the singular. The insert procedure ends
        /// in MaestroS and the audit procedure in MAESTROS.
        /// </summary>
        public List<TransferenciaCloud> ObtenerMaestroPorFarmacia(long IdFarmacia)
        {
           try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // BPROCESADO comes back through the Procesado entry. This method neither filters
                // nor changes rows based on that value.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_MAESTRO", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Client rows come from USP_CLD_CONTRANSFERENCIAS_CLIENTE with the six standard mapping
        /// entries. A failure yields null after logging.
        /// </summary>
        public List<TransferenciaCloud> ObtenerClientePorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // ExecuteReader receives its arguments in this order: procedure name, mapping,
                // then parameters. The insert and audit methods use ExecuteScalarReader, which
                // takes no mapping.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_CLIENTE", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads sales rows from USP_CLD_CONTRANSFERENCIAS_Venta, whose mixed-case suffix matches
        /// the insert and audit procedures.
        /// </summary>
        public List<TransferenciaCloud> ObtenerVentaPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // Any exception, including a mapping problem raised inside ExecuteReader, lands in
                // the catch below and turns into a null result.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_Venta", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Purchase rows come from USP_CLD_CONTRANSFERENCIAS_Compra. The same list can later be
        /// passed to AuditarEnvioTransferenciaCompra, which serializes it to XML.
        /// </summary>
        public List<TransferenciaCloud> ObtenerCompraPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // The procedure alone decides which rows come back for this pharmacy; no extra
                // condition is applied in this method.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_Compra", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }
        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_TRASLADOCAB. As in every read, errors are swallowed
        /// after logging and the method returns null.
        /// </summary>
        public List<TransferenciaCloud> ObtenerTRASLADOCABPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // The mapping for this category is the same six entries. A column added only in
                // this procedure would be ignored unless it is added to the dictionary above.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_TRASLADOCAB", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Supplier rows come from USP_CLD_CONTRANSFERENCIAS_PROVEEDOR.
        /// </summary>
        public List<TransferenciaCloud> ObtenerPROVEEDORPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // The list returned here is the one ExecuteReader built. The method adds nothing
                // to it and removes nothing from it.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PROVEEDOR", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads account rows from USP_CLD_CONTRANSFERENCIAS_CUENTAS. Callers must check for null
        /// before iterating, because a failed read returns null rather than an empty list.
        /// </summary>
        public List<TransferenciaCloud> ObtenerCUENTASPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_CUENTAS", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_SOBRESTOCKCADENA. The suffix is shared with the
        /// matching insert and audit procedures.
        /// </summary>
        public List<TransferenciaCloud> ObtenerSOBRESTOCKCADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_SOBRESTOCKCADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Header rows come from USP_CLD_CONTRANSFERENCIAS_DEVOLUCIONCAB. Detail rows are read
        /// separately by ObtenerDEVOLUCIONDETPorFarmacia, and nothing here joins the two results.
        /// </summary>
        public List<TransferenciaCloud> ObtenerDEVOLUCIONCABPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_DEVOLUCIONCAB", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_VENTASXFORMAPAGO_CADENA. The underscore before
        /// CADENA must be kept, as in the insert and audit names.
        /// </summary>
        public List<TransferenciaCloud> ObtenerVENTASXFORMAPAGO_CADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_VENTASXFORMAPAGO_CADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_RPTINVENTARIOFISCALCADENA with the six standard
        /// mapping entries.
        /// </summary>
        public List<TransferenciaCloud> ObtenerRPTINVENTARIOFISCALCADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                // A timeout or connection error here is logged and turned into null, so a caller
                // polling this method simply sees no result for that round.
                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_RPTINVENTARIOFISCALCADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_VENTASIGTFCADENA. The behaviour is the same as the
        /// other six-entry reads.
        /// </summary>
        public List<TransferenciaCloud> ObtenerVENTASIGTFCADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_VENTASIGTFCADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_DATOSCUADRECADENA. Like every read, it takes only
        /// the pharmacy id.
        /// </summary>
        public List<TransferenciaCloud> ObtenerDATOSCUADRECADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_DATOSCUADRECADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Detail rows come from USP_CLD_CONTRANSFERENCIAS_DEVOLUCIONDET. They are independent of
        /// the header read, so the two lists can disagree if data changes between the calls.
        /// </summary>
        public List<TransferenciaCloud> ObtenerDEVOLUCIONDETPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_DEVOLUCIONDET", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_PROMOCION, which is distinct from the PROMOALIADO
        /// read further down.
        /// </summary>
        public List<TransferenciaCloud> ObtenerPROMOCIONPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PROMOCION", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_PRECIOLISTACADENA with the standard mapping. A
        /// failure yields null.
        /// </summary>
        public List<TransferenciaCloud> ObtenerPRECIOLISTACADENAPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PRECIOLISTACADENA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_ORDENCOMPRA. Its insert and audit counterparts use
        /// the same uppercase suffix.
        /// </summary>
        public List<TransferenciaCloud> ObtenerOrdenCompraPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_ORDENCOMPRA", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_VARIACIONCICLICO. This is one of three reads whose
        /// mapping also fills FechaRegistro.
        /// </summary>
        public List<TransferenciaCloud> ObtenerVariacionCiclicloPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                // The seventh entry pairs FechaRegistro with DFECHAREGISTRO. Reads without this
                // entry leave that member at whatever TransferenciaCloud defaults to.
                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},
                    {"FechaRegistro", "DFECHAREGISTRO"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_VARIACIONCICLICO", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_MACROMEGASOFT, which is the procedure suffix shared
        /// with IncluirTransferenciasMacroMegasoft and AuditarEnvioTransferenciaMacroMegasoft.
        /// </summary>
        public List<TransferenciaCloud> ObtenerVentasMacroMegasoftPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                // This mapping includes FechaRegistro, like the cyclic-variation read. If the
                // procedure drops DFECHAREGISTRO, this dictionary must change with it.
                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},
                    {"FechaRegistro", "DFECHAREGISTRO"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_MACROMEGASOFT", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_COBROSMACROMEGASOFT. No insert or audit method in
        /// the class uses a COBROS procedure name.
        /// </summary>
        public List<TransferenciaCloud> ObtenerCobrosMacroMegasoftPorFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                // The seven-entry mapping here is identical to the two reads above, including
                // DFECHAREGISTRO.
                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},
                    {"FechaRegistro", "DFECHAREGISTRO"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_COBROSMACROMEGASOFT", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }
        #endregion

        #region "Auditar Envio de Transferencias"
        public int AuditarEnvioTransferencia(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            // ToXML serializes the public members that XmlSerializer handles on
            // TransferenciaCloud. The procedure receives all of them, and a null list throws here,
            // outside the try.
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                // The audit result is returned unchanged, so its meaning, like that of the insert
                // results, is defined by the procedure.
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_INV. This suffix is shorter than
        /// the INVENTARIO used by the matching insert and read procedures.
        /// </summary>
        public int AuditarEnvioTransferenciaInventario(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_INV", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PRODUCTO, in the singular, unlike
        /// the PRODUCTOS insert and read names.
        /// </summary>
        public int AuditarEnvioTransferenciaProducto(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PRODUCTO", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_MAESTROS. Three different
        /// spellings are used for this category across the insert, read and audit procedures.
        /// </summary>
        public int AuditarEnvioTransferenciaMaestro(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_MAESTROS", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Cliente. The mixed-case suffix
        /// differs from the uppercase CLIENTE used by the insert and read procedures.
        /// </summary>
        public int AuditarEnvioTransferenciaCliente(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Cliente", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits sales through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Venta. An empty list still
        /// sends a root element, so the procedure runs even with nothing to audit.
        /// </summary>
        public int AuditarEnvioTransferenciaVenta(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Venta", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits purchases through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Compra. A failure is
        /// logged, then rethrown.
        /// </summary>
        public int AuditarEnvioTransferenciaCompra(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_Compra", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }
        public int AuditarEnvioTransferenciaTRASLADOCAB(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_TRASLADOCAB", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROVEEDOR. The pharmacy id is sent
        /// as given, with no range check.
        /// </summary>
        public int AuditarEnvioTransferenciaPROVEEDOR(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROVEEDOR", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }
        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_CUENTAS. The rethrow means a
        /// caller looping over categories stops here unless it catches.
        /// </summary>
        public int AuditarEnvioTransferenciaCUENTAS(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_CUENTAS", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }
        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VARIACIONOCICLICO. Both the method
        /// name and the procedure name are spelled as written, and neither matches the insert's
        /// VARIACIONCONTEOCICLICO.
        /// </summary>
        public int AuditarEnvioTransferenciaVaracionConteo(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VARIACIONOCICLICO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_MACROMEGASOFT. One audit method
        /// covers this suffix, even though two read methods use MACROMEGASOFT procedures.
        /// </summary>
        public int AuditarEnvioTransferenciaMacroMegasoft(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_MACROMEGASOFT", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_SOBRESTOCKCADENA. Memory use grows
        /// with list size, because ToXML holds the whole batch as a string.
        /// </summary>
        public int AuditarEnvioTransferenciaSOBRESTOCKCADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_SOBRESTOCKCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits header records through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DEVOLUCIONCAB. This
        /// call is independent of the DEVOLUCIONDET audit.
        /// </summary>
        public int AuditarEnvioTransferenciaDEVOLUCIONCAB(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DEVOLUCIONCAB", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VENTASXFORMAPAGO_CADENA, keeping
        /// the underscore before CADENA.
        /// </summary>
        public int AuditarEnvioTransferenciaVENTASXFORMAPAGO_CADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VENTASXFORMAPAGO_CADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_RPTINVENTARIOFISCALCADENA. The
        /// flow is identical to the other audits.
        /// </summary>
        public int AuditarEnvioTransferenciaRPTINVENTARIOFISCALCADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_RPTINVENTARIOFISCALCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VENTASIGTFCADENA. The procedure's
        /// int result is passed back unchanged.
        /// </summary>
        public int AuditarEnvioTransferenciaVENTASIGTFCADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_VENTASIGTFCADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DATOSCUADRECADENA. A failure is
        /// logged before the rethrow.
        /// </summary>
        public int AuditarEnvioTransferenciaDATOSCUADRECADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DATOSCUADRECADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits detail records through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DEVOLUCIONDET. The
        /// order relative to the header audit is left to the caller.
        /// </summary>
        public int AuditarEnvioTransferenciaDEVOLUCIONDET(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_DEVOLUCIONDET", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROMOCION, which is separate from
        /// the PROMOALIADO audit.
        /// </summary>
        public int AuditarEnvioTransferenciaPROMOCION(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROMOCION", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PRECIOLISTACADENA. The parameter
        /// order is id first, then list.
        /// </summary>
        public int AuditarEnvioTransferenciaPRECIOLISTACADENA(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PRECIOLISTACADENA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ORDENCOMPRA, with the uppercase
        /// suffix shared by the insert and read procedures.
        /// </summary>
        public int AuditarEnvioTransferenciaOrdenCompra(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ORDENCOMPRA", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ORDENDESPACHO. This category has a
        /// read and an audit method here but no insert.
        /// </summary>
        public int AuditarEnvioTransferenciaOrdenDespacho(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ORDENDESPACHO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;

        }

        /// <summary>
        /// Inserts through USP_CLD_INCTRANSFERENCIACLOUD_ALIADOCOMERCIAL. It sits inside the audit
        /// region, but region blocks have no effect on behaviour, and it follows the same
        /// list-first insert pattern.
        /// </summary>
        public int IncluirTransferenciasAliadoComercial(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_ALIADOCOMERCIAL", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_ALIADOCOMERCIAL with the six-entry mapping. Note
        /// the lowercase "por" in the method name when searching for it.
        /// </summary>
        public List<TransferenciaCloud> ObtenerAliadoComercialporFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_ALIADOCOMERCIAL", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ALIADOCOMERCIAL, completing the
        /// insert, read and audit trio for this suffix.
        /// </summary>
        public int AuditarEnvioTransferenciaAliadoComercial(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_ALIADOCOMERCIAL", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }
        /// <summary>
        /// Inserts through USP_CLD_INCTRANSFERENCIACLOUD_EMPLEADOCOMERCIAL. The XML and the
        /// pharmacy id are built exactly as in the other list inserts.
        /// </summary>
        public int IncluirTransferenciasEmpleadoComercial(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_EMPLEADOCOMERCIAL", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_EMPLEADOCOMERCIAL. A failure returns null after
        /// logging.
        /// </summary>
        public List<TransferenciaCloud> ObtenerEmpleadoComercialporFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_EMPLEADOCOMERCIAL", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_EMPLEADOCOMERCIAL, with the id
        /// first and the list second.
        /// </summary>
        public int AuditarEnvioTransferenciaEmpleadoComercial(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_EMPLEADOCOMERCIAL", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Inserts through USP_CLD_INCTRANSFERENCIACLOUD_PROMOALIADO. A null list throws inside
        /// ToXML before any logging.
        /// </summary>
        public int IncluirTransferenciasPromoAliado(List<TransferenciaCloud> _ListaTransferencias, long IdFarmacia)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIACLOUD = ToXML(_ListaTransferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIACLOUD",XMLTRANSFERENCIACLOUD),

            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INCTRANSFERENCIACLOUD_PROMOALIADO", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        /// <summary>
        /// Reads from USP_CLD_CONTRANSFERENCIAS_PROMOALIADO with the standard six mapping entries
        /// and no FechaRegistro.
        /// </summary>
        public List<TransferenciaCloud> ObtenerPromoAliadoporFarmacia(long IdFarmacia)
        {
            try
            {
                List<TransferenciaCloud> lstTransferencias = new List<TransferenciaCloud>();
                DbParameter[] dbParameterArray = new DbParameter[]
                {
                    _db.CreateParameter("@IFARMACIA",IdFarmacia),

                };

                Dictionary<string, string> dicMapping = new Dictionary<string, string>
                {
                    {"ITransferencia", "ITRANSFERENCIA"},
                    {"Tabla", "VTABLA"},
                    {"xmlDatos", "XDATOS"},
                    {"Tipo", "VTIPO"},
                    {"Procesado", "BPROCESADO"},
                    {"IFarmaciaOrigen", "IFARMACIAORIGEN"},

                };

                lstTransferencias = _db.ExecuteReader<TransferenciaCloud>("USP_CLD_CONTRANSFERENCIAS_PROMOALIADO", dicMapping, dbParameterArray);
                return lstTransferencias;

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                return null;
            }
        }

        /// <summary>
        /// Audits through USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROMOALIADO, mirroring the other
        /// audit methods.
        /// </summary>
        public int AuditarEnvioTransferenciaPromoAliado(long IdFarmacia, List<TransferenciaCloud> transferencias)
        {
            int isSuccess = 0;
            string XMLTRANSFERENCIAS = ToXML(transferencias);
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
                _db.CreateParameter("@XMLTRANSFERENCIAS",XMLTRANSFERENCIAS),
            };

            try
            {
                isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_AUDITARENVIOTRANSFERENCIACLOUD_PROMOALIADO", dbParameterArray);

            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }

            return isSuccess;
        }

        public void IncluirCompraVentaInventario(long IdFarmacia)
        {
            DbParameter[] dbParameterArray = new DbParameter[]
            {
                _db.CreateParameter("@IFARMACIA",IdFarmacia),
            };

            try
            {
                int isSuccess = _db.ExecuteScalarReader<int>("USP_CLD_INC_COMPRA_VENTA_INV", dbParameterArray);
            }
            catch (Exception ex)
            {
                _log.AuditarError(ex);
                throw;
            }
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Implemented explicitly, so it can be called only through an IDisposable reference, such
        /// as a using statement, not as a plain instance call. It only drops the two references and
        /// calls nothing on them. Calling it twice just assigns null again.
        /// </summary>
        void IDisposable.Dispose()
        {
            _db = null; _log = null;
        }

        /// <summary>
        /// Serializes any object with an XmlSerializer built for its runtime type and returns the
        /// markup as one string. For a List&lt;TransferenciaCloud&gt; with two items, the default
        /// output is a root named ArrayOfTransferenciaCloud with two TransferenciaCloud children,
        /// unless XML attributes on the model rename them. A null argument throws at GetType.
        /// </summary>
        private string ToXML(Object oObject)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A new serializer is created on every call. The type comes from the object itself, so
            // the Object parameter does not limit what can be passed, but the type must be one
            // XmlSerializer supports, for example one with a public parameterless constructor.
            XmlSerializer xmlSerializer = new XmlSerializer(oObject.GetType());
            using (System.IO.MemoryStream xmlStream = new System.IO.MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, oObject);
                // Rewinding is required. After Serialize the position sits at the end of the
                // stream, and Load would find no content and throw instead of parsing.
                xmlStream.Position = 0;
                // XmlDocument keeps PreserveWhitespace false by default, so loading the output
                // here drops the indentation the serializer writes, and InnerXml yields compact
                // markup.
                xmlDoc.Load(xmlStream);
                // Returning inside the using block still disposes the MemoryStream: the string is
                // computed first, then the stream is closed as control leaves the block.
                return xmlDoc.InnerXml;
            }
        }
        #endregion
    }
}
