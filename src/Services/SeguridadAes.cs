/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, carrying the ciphertext as
 * Base64. The esTiempos flag chooses one of two static keys, and both directions share a single
 * static IV. Each key is forced to 16 bytes, which gives AES-128.
 */
using System.Security.Cryptography;
using System.Text;

namespace TiemposMaui.Services;

public sealed class SeguridadAes : ISeguridadService
{
    private static readonly byte[] ClaveTiempos = AjustarClave(Encoding.ASCII.GetBytes("CLAVE_TIEMPOS"));
    private static readonly byte[] ClaveParley = AjustarClave(Encoding.ASCII.GetBytes("CLAVE_PARLEY"));
    private static readonly byte[] VectorInicializacion = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

    /// <summary>
    /// A shorter input is padded with zero bytes and a longer one is cut off. For example, 10 bytes
    /// get 6 zeros appended, and 20 bytes keep only their first 16.
    /// </summary>
    private static byte[] AjustarClave(byte[] claveOriginal)
    {
        var clave = new byte[16];
        Array.Copy(claveOriginal, clave, Math.Min(claveOriginal.Length, clave.Length));
        return clave;
    }

    public string Encriptar(string cadena, bool esTiempos)
    {
        ArgumentNullException.ThrowIfNull(cadena);
        var claveSimetrica = esTiempos ? ClaveTiempos : ClaveParley;
        // ASCII encoding turns every non-ASCII character into '?' before encryption.
        var datos = Encoding.ASCII.GetBytes(cadena);

        using var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var encryptor = aes.CreateEncryptor(claveSimetrica, VectorInicializacion);
        using var ms = new MemoryStream();
        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
        {
            cs.Write(datos, 0, datos.Length);
            // FlushFinalBlock writes the padded last block before the stream is read. ToArray
            // still returns the bytes after the CryptoStream has closed the MemoryStream.
            cs.FlushFinalBlock();
        }

        return Convert.ToBase64String(ms.ToArray());
    }

    public string Desencriptar(string cadena, bool esTiempos)
    {
        ArgumentNullException.ThrowIfNull(cadena);
        var claveSimetrica = esTiempos ? ClaveTiempos : ClaveParley;
        // Input that is not valid Base64 throws FormatException here. A wrong key or damaged
        // ciphertext fails with a padding error while the stream is being read.
        var datos = Convert.FromBase64String(cadena);

        using var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var decryptor = aes.CreateDecryptor(claveSimetrica, VectorInicializacion);
        using var ms = new MemoryStream(datos);
        using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
        using var reader = new StreamReader(cs, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }
}
