using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// AES with one static key and IV shared by every call. The key must be 16, 24 or 32 bytes and the
/// IV 16 bytes, or assigning them throws CryptographicException.
/// </summary>
public class IWEncrypting {

    // Placeholder values; supply the real 32-byte key and 16-byte IV.
    private static byte[] key = new byte[32];
    private static byte[] vector = new byte[16];

    public static byte[] EncryptString(string inputString)
    {
        byte[] data = EncryptStringToBytes_Aes(inputString, key, vector);
        return data;
    }

    public static string DecryptString(byte[] inputString)
    {
        string data = DecryptStringFromBytes_Aes(inputString, key, vector);
        return data;
    }

    static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
    {
        byte[] encrypted;
        // Create an Aes object 
        // with the specified key and IV. 
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption. 
            using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                    {

                        swEncrypt.Write(plainText);
                    }
                    // The buffer is read only after the StreamWriter is disposed. Disposing it
                    // closes the CryptoStream, which writes the final padded block; reading
                    // earlier would drop that block.
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        // Return the encrypted bytes from the memory stream.
        return encrypted;
    }

    /// <summary>
    /// Bytes not produced with the same key and IV normally fail the padding check and throw
    /// CryptographicException.
    /// </summary>
    static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
    {
        // Declare the string used to hold 
        // the decrypted text. 
        string plaintext = null;

        // Create an Aes object 
        // with the specified key and IV. 
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            // Create a decrytor to perform the stream transform.
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for decryption. 
            using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    // StreamWriter writes UTF-8 by default and StreamReader reads it back, so both
                    // sides must keep those defaults.
                    using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                    {

                        // Read the decrypted bytes from the decrypting stream 
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
        }

        return plaintext;

    }

    /// <summary>
    /// Maps a name to the decimal text of its absolute hash. Different names can collide, and a
    /// hash of int.MinValue makes Mathf.Abs throw OverflowException.
    /// </summary>
    public static string EncodeString(string fileName)
    {
        return Mathf.Abs(fileName.GetHashCode()).ToString();
    }


}
