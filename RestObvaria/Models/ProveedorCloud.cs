/*
 * Three plain data classes: a shared supplier, its per-pharmacy entry with web and FTP connection
 * settings, and a transfer record. RepositorioComparaMejor serializes lists of TransferenciaCloud
 * to XML.
 */
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class ProveedorCloud
    {
        public long IProveedorCloud { get; set; }
        public string Nombre { get; set; }
        public string Rif { get; set; }
    };
    /// <summary>
    /// Links a long IProveedorCloud to a pharmacy's own int IProveedor and its long IFarmacia.
    /// </summary>
    public class ProveedorCadena
    {
        public long IProveedorCloud { get; set; }
        public int IProveedor { get; set; }
        public long IFarmacia { get; set; }
        public string NombreFarmacia { get; set; }
        public string Nombre { get; set; }
        public string Rif { get; set; }
        public string LoginWeb { get; set; }
        public string PasswordWeb { get; set; }
        public string UrlWeb { get; set; }
        public string ConexionCliente { get; set; }
        public string ConexionProveedor { get; set; }
        public string Comportamiento { get; set; }
        public string UrlServidorFtp { get; set; }
        public string LoginFtp { get; set; }
        public string PasswordFtp { get; set; }
        public string DestinoFTP { get; set; }
        public string ArchivoFtp { get; set; }
        public string CodClienteFtp { get; set; }
        public string SucursalFtp { get; set; }
        public DateTime FechaRegistro { get; set; }
    };
    public class TransferenciaCloud
    {
        public long ITransferencia { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string Tabla { get; set; }
        /// <summary>
        /// xmlDatos is plain text. When the parent list is serialized, XmlSerializer escapes its
        /// markup characters, so embedded XML arrives as escaped text rather than as child
        /// elements.
        /// </summary>
        public string xmlDatos { get; set; }
        public string Tipo { get; set; }
        public bool Procesado { get; set; }
        /// <summary>
        /// IFarmaciaDestino is an int while IFarmaciaOrigen is a long, so destination ids above
        /// Int32.MaxValue cannot be held.
        /// </summary>
        public int IFarmaciaDestino { get; set; }
        public long IFarmaciaOrigen { get; set; }
    };
}
