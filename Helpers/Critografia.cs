/*
 * Encrypts strings with AES, derives password-based keys and computes keyed hashes. Encriptar
 * makes a new AES key, encrypts the text, and CopiarClave packs key, IV and ciphertext into one
 * Base64 string. Desencriptar reverses this: ObtenerClave splits the same 32+16 byte header off
 * the decoded bytes. GenerarHash gets its HMAC key from GenerarLlave and picks the algorithm from
 * BitHash. The class has no fields, so its methods can be called in any order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Helpers
{
    /// <summary>
    /// Estructura que almacenará la clave, el IV y los datos encriptados
    /// </summary>
    public struct DatosEncriptacion
    {
        /// <summary>
        /// Must be 32 bytes, and IV 16, because CopiarClave and ObtenerClave copy those fixed
        /// counts; a shorter array makes the copy throw.
        /// </summary>
        public byte[] Key;
        public byte[] IV;
        public byte[] Data;
    }

    public class Critografia
    {
        public void ObtenerVector()
        {
            using (RijndaelManaged myRijndael = new RijndaelManaged())
            {
                myRijndael.GenerateIV();
                myRijndael.GenerateKey();
            }
        }

        /// <summary>
        /// Derives longitudLlave bytes from the password with Rfc2898DeriveBytes (PBKDF2 with its
        /// default iteration count), so the same clave, salt and length always give the same bytes.
        /// The salt is read as ASCII, so non-ASCII characters become '?'. It must be at least 8
        /// bytes, or the constructor throws.
        /// </summary>
        public byte[] GenerarLlave(string clave, string cadenaSalt, int longitudLlave)
        {
            // Alterar en los tamaños de bytes respetando la longitud del la llave
            byte[] Salt = Encoding.ASCII.GetBytes(cadenaSalt);
            Rfc2898DeriveBytes PasswordDeriveBytes = new Rfc2898DeriveBytes(clave, Salt);
            byte[] llaveEncriptacion = PasswordDeriveBytes.GetBytes(longitudLlave);
            return llaveEncriptacion;
        }

        /// <summary>
        /// Computes an HMAC over the UTF-8 bytes of mensaje. The output length depends only on the
        /// algorithm: SHA256 gives 32 bytes whether longitudLlave is 16 or 64. A BitHash value
        /// outside the six cases returns null.
        /// </summary>
        public byte[] GenerarHash(BitHash algoritmo, string mensaje, string clave, string cadenaSalt, int longitudLlave)
        {
            byte[] mensajeBytes = Encoding.UTF8.GetBytes(mensaje);
            byte[] llaveEncriptacion = GenerarLlave(clave, cadenaSalt, longitudLlave);
            byte[] hashValue = null;
            switch (algoritmo)
            {
                case BitHash.MD5:
                    HMACMD5 mACMD5 = new HMACMD5(llaveEncriptacion);
                    hashValue = mACMD5.ComputeHash(mensajeBytes);
                    break;
                case BitHash.RIPEMD160:
                    HMACRIPEMD160 mACRIPEMD160 = new HMACRIPEMD160(llaveEncriptacion);
                    hashValue = mACRIPEMD160.ComputeHash(mensajeBytes);
                    break;
                case BitHash.SHA1:
                    HMACSHA1 mACSHA1 = new HMACSHA1(llaveEncriptacion);
                    hashValue = mACSHA1.ComputeHash(mensajeBytes);
                    break;
                case BitHash.SHA256:
                    HMACSHA256 mACSHA256 = new HMACSHA256(llaveEncriptacion);
                    hashValue = mACSHA256.ComputeHash(mensajeBytes);
                    break;
                case BitHash.SHA384:
                    HMACSHA384 mACSHA384 = new HMACSHA384(llaveEncriptacion);
                    hashValue = mACSHA384.ComputeHash(mensajeBytes);
                    break;
                case BitHash.SHA512:
                    HMACSHA512 mACSHA512 = new HMACSHA512(llaveEncriptacion);
                    hashValue = mACSHA512.ComputeHash(mensajeBytes);
                    break;
            }
            return hashValue;
        }

        /// <summary>
        /// Layout is key at bytes 0-31, IV at 32-47 and ciphertext from 48 on. ObtenerClave reads
        /// exactly these offsets, so the two methods must change together.
        /// </summary>
        private byte[] CopiarClave(DatosEncriptacion datos)
        {
            byte[] Copiado = new byte[datos.Key.Length + datos.IV.Length + datos.Data.Length];

            int bytesEncriptadosLength = datos.Data.Length;

            System.Buffer.BlockCopy(datos.Key, 0, Copiado, 0, 32);
            System.Buffer.BlockCopy(datos.IV, 0, Copiado, 32, 16);
            System.Buffer.BlockCopy(datos.Data, 0, Copiado, 48, bytesEncriptadosLength);

            return Copiado;
        }

        /// <summary>
        /// Invalid Base64 throws FormatException. A decoded length under 48 makes the Data size
        /// negative, and that allocation throws OverflowException.
        /// </summary>
        private DatosEncriptacion ObtenerClave(string valor)
        {
            DatosEncriptacion encriptacion = new DatosEncriptacion();
            byte[] copiado = Convert.FromBase64String(valor);
            int bytesEncriptadosLength = copiado.Length - 48;
            encriptacion.Key = new byte[32];
            encriptacion.IV = new byte[16];
            encriptacion.Data = new byte[bytesEncriptadosLength];
            System.Buffer.BlockCopy(copiado, 0, encriptacion.Key, 0, 32);
            System.Buffer.BlockCopy(copiado, 32, encriptacion.IV, 0, 16);
            System.Buffer.BlockCopy(copiado, 48, encriptacion.Data, 0, bytesEncriptadosLength);
            return encriptacion;
        }

        /// <summary>
        /// The payload is self-contained, so Desencriptar needs nothing else. Example: 5 ASCII
        /// characters are 5 UTF-8 bytes, which the default CBC/PKCS7 mode pads to one 16-byte
        /// block. The payload is then 32+16+16 = 64 bytes, and the Base64 string is 88 characters.
        /// </summary>
        public string Encriptar(string valor)
        {
            string Encriptado = string.Empty;
            using (AesManaged myAes = new AesManaged())
            {
                //Este objeto contendrá el vector de inicialización
                byte[] iv = null;
                //Este objeto contendrá la llave de encriptación
                byte[] pK = null;
                //Este objeto contendrá los datos encriptados
                byte[] encrypted = null;
                //La salida del proceso
                byte[] enviar = null;
                //Estas dos propiedades no son necesarias asignarles valor
                //ya que el objeto lo genera por defecto en el constructor.
                myAes.GenerateKey();
                myAes.GenerateKey();

                iv = myAes.IV;
                pK = myAes.Key;

                // Creamos un encriptador de datos
                ICryptoTransform encryptor = myAes.CreateEncryptor(pK, iv);
                // Set up the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Escribimos todos los datos en el stream.
                            swEncrypt.Write(valor);
                        }
                        // Read only after the StreamWriter is disposed: disposing it closes the
                        // CryptoStream, which writes the final padded block. ToArray still works
                        // on the closed MemoryStream.
                        encrypted = msEncrypt.ToArray();
                        DatosEncriptacion encriptacion = new DatosEncriptacion();
                        encriptacion.Key = pK;
                        encriptacion.IV = iv;
                        encriptacion.Data = encrypted;
                        enviar = CopiarClave(encriptacion);
                    }
                }
                Encriptado = Convert.ToBase64String(enviar);
            }
            return Encriptado;
        }

        /// <summary>
        /// Key and IV come from the payload itself, and the defaults of Aes.Create (CBC, PKCS7)
        /// match those used by Encriptar. A damaged payload fails with CryptographicException when
        /// the padding is checked.
        /// </summary>
        public string Desencriptar(string valor)
        {
            DatosEncriptacion proceso = ObtenerClave(valor);
            string Desencriptado = string.Empty;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = proceso.Key;
                aesAlg.IV = proceso.IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(proceso.Data))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            Desencriptado = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return Desencriptado;
        }

        public string ToBase64String(byte[] valor)
        {
            return Convert.ToBase64String(valor);
        }

        /// <summary>
        /// Reads the decoded bytes as UTF-8 text, so it does not undo Encriptar, whose output is
        /// binary key and ciphertext.
        /// </summary>
        public string FromBase64String(string valor)
        {
            var bytes = Convert.FromBase64String(valor);
            return Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// Values are the HMAC output width in bits, except SHA1. Its width of 160 would equal
    /// RIPEMD160 and give GenerarHash two identical case labels, which does not compile.
    /// </summary>
    public enum BitHash
    {
        MD5 = 128,
        RIPEMD160 = 160,
        SHA1 = 161,
        SHA256 = 256,
        SHA384 = 384,
        SHA512 = 512
    }
}
