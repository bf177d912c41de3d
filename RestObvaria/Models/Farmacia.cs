/*
 * Pharmacy record. The JsonIgnore members Login, Password, Key and ISeguro are left out when
 * Json.NET writes or reads it, though code can still set them. Every other property appears in the
 * JSON, including _bfarmaciasuscriptor under that exact name.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace RestObvaria.Models
{
    public class Farmacia
    {
        public Int64 IdFarmacia { get; set; }
        public string Descripcion { get; set; }
        public string Rif { get; set; }
        public string CodigoNena { get; set; }
        public string Direccion { get; set; }
        public string Correo { get; set; }
        public string Telefono { get; set; }
        [JsonIgnore]
        public string Login { get; set; }
        [JsonIgnore]
        public string Password { get; set; }
        [JsonIgnore]
        public string Key { get; set; }

        public DateTime FechaRegistro { get; set; }
        public Int64 ICadena { get; set; }
        public string DescripcionCadena { get; set; }
        public string VEstado { get; set; }
        public string VCiudad { get; set; }
        public Int64 ICorporacion { get; set; }
        public string DescripcionCorporacion { get; set; }
        public bool _bfarmaciasuscriptor { get; set; }
        [JsonIgnore]
        public Int64 ISeguro { get; set; }
    }
}
