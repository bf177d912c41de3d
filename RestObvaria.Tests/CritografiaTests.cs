/*
 * Checks the Critografia helper in two ways: Encriptar and Desencriptar must undo each other, and
 * GenerarHash must equal an HMAC-SHA256 whose key is derived from a password and a salt.
 */
using System.Security.Cryptography;
using System.Text;
using Helpers;
using Xunit;

namespace RestObvaria.Tests
{
    public class CritografiaTests
    {
        [Fact]
        public void DesencriptarDevuelveElTextoEncriptado()
        {
            Critografia critografia = new Critografia();

            // The text has non-ASCII letters, so the round trip also covers how they are encoded.
            string encriptado = critografia.Encriptar("Farmacia Ñandú 123");

            Assert.NotEqual("Farmacia Ñandú 123", encriptado);
            Assert.Equal("Farmacia Ñandú 123", critografia.Desencriptar(encriptado));
        }

        [Fact]
        public void GenerarHashEsElHmacConLaLlaveDerivada()
        {
            Critografia critografia = new Critografia();
            // PBKDF2 through Rfc2898DeriveBytes, using its default iteration count, yields 32
            // bytes from the ASCII salt. GenerarHash gets the same password, salt and length.
            byte[] llave = new Rfc2898DeriveBytes("clave", Encoding.ASCII.GetBytes("sal-de-prueba")).GetBytes(32);

            byte[] hash = critografia.GenerarHash(BitHash.SHA256, "mensaje", "clave", "sal-de-prueba", 32);

            Assert.Equal(new HMACSHA256(llave).ComputeHash(Encoding.ASCII.GetBytes("mensaje")), hash);
            Assert.NotEqual(hash, critografia.GenerarHash(BitHash.SHA256, "otro mensaje", "clave", "sal-de-prueba", 32));
            // Under ASCII, both "í" and "é" become "?". Equal hashes here would therefore mean the
            // message lost its accents before hashing.
            Assert.NotEqual(critografia.GenerarHash(BitHash.SHA256, "sí", "clave", "sal-de-prueba", 32), critografia.GenerarHash(BitHash.SHA256, "sé", "clave", "sal-de-prueba", 32));
        }
    }
}
