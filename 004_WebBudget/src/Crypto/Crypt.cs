using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace Crypto
{
	/// <summary>
	/// Password-based symmetric encryption. Encrypt and InternalDecrypt must derive the key and IV
	/// the same way, or a round trip fails.
	/// </summary>
	public class Crypt
	{
		// Encrypt a byte array into a byte array using a key 
		public static byte[] Encrypt(byte[] data, string password)
		{
			SymmetricAlgorithm alg1 = Rijndael.Create();

			// Create a key from the password, the IV is zero-filled
			byte[] key = (new PasswordDeriveBytes(password, null)).GetBytes(128/8); //байты - 128 бытрейндал
			// 16 bytes matches the 128-bit Rijndael block. InternalDecrypt builds the same array,
			// and the two must stay identical.
			byte[] salt = new byte[16];
			ICryptoTransform transform = alg1.CreateEncryptor(key, salt);

			MemoryStream memStream = new MemoryStream();
			CryptoStream cs = new CryptoStream(memStream, transform, CryptoStreamMode.Write);
			cs.Write(data, 0, data.Length);
			// Writes the padded last block. Without it the output is cut short and cannot be
			// decrypted.
			cs.FlushFinalBlock();
			
			return memStream.ToArray();
		}

		// Encrypt a byte array into a string using a key
		public static string Encrypt(string data, string password)
		{
			// Output is Base64 of the UTF-8 bytes, which is exactly the form the string Decrypt
			// overload expects.
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), password));
		}

		// Decrypts a crytped data
		public static byte[] Decrypt(byte[] data, string password)
		{
			BinaryReader bin = new BinaryReader(InternalDecrypt(data, password));
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[4096];
			int read;
			// Copies in 4096-byte chunks until the decrypting stream reports end of data.
			while ((read = bin.Read(buffer, 0, buffer.Length)) > 0)
				result.Write(buffer, 0, read);
			return result.ToArray();
		}

        // Decrypts a crytped data
		public static string Decrypt(string data, string password)
		{
			CryptoStream cs = InternalDecrypt(System.Convert.FromBase64String(data), password);

			StreamReader rdr = new StreamReader(cs);
			return rdr.ReadToEnd();
		}

		/// <summary>
		/// Returns an unread stream over the ciphertext. Plaintext appears only as callers read
		/// from it.
		/// </summary>
		private static CryptoStream InternalDecrypt(byte[] data, string password)
		{
			SymmetricAlgorithm alg1 = Rijndael.Create();

			// Create a key from the password, the IV is zero-filled
			byte[] key = (new PasswordDeriveBytes(password, null)).GetBytes(128/8);
			byte[] salt = new byte[16];
			ICryptoTransform transform = alg1.CreateDecryptor(key, salt);

			MemoryStream memStream = new MemoryStream(data);
			return new CryptoStream(memStream, transform, CryptoStreamMode.Read);
		}
	}
}
