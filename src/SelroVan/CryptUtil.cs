/*
 * Verifies an RSA PKCS #1 v1.5 signature over the SHA-1 hash of some data. The RSA public key is
 * built from fixed byte ranges of a raw key blob.
 */
using System.Security.Cryptography;

namespace SelroVan
{
	public static class CryptUtil
	{
		/// <summary>
		/// Copies 256 bytes from offset 33 as the modulus and 3 bytes from offset 291 as the
		/// exponent. The blob must therefore hold at least 294 bytes, or indexing throws.
		/// </summary>
		public static RSAParameters GetRsaParameters_2048_Bit_PKCS1_v1_5 (byte[] publicKey)
		{
			RSAParameters rsaParams = new RSAParameters ();
			int modulusIndexStart = 33;
			int modulusLength = 256;
			int exponentIndexStart = 291;
			int exponentLength = 3;
			byte [] modulus = new byte[modulusLength];
			for (int i = 0; i < modulusLength; i++) {
				modulus [i] = publicKey [modulusIndexStart + i];
			}
			byte [] exponent = new byte[exponentLength];
			for (int i = 0; i < exponentLength; i++) {
				exponent [i] = publicKey [exponentIndexStart + i]; 
			}
			rsaParams.Modulus = modulus;
			rsaParams.Exponent = exponent;
			return rsaParams;
		}

		public static bool VerifySignature_2048_Bit_PKCS1_v1_5 (byte[] data, byte[] signature, byte[] publicKey)
		{
			SHA1 sha1 = SHA1.Create ();
			byte [] dataHash = sha1.ComputeHash (data);
			RSAParameters rsaParams = GetRsaParameters_2048_Bit_PKCS1_v1_5 (publicKey);
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider (2048); // 2048 key length
			rsa.ImportParameters (rsaParams);
			RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter (rsa);
			rsaDeformatter.SetHashAlgorithm ("SHA1");
			// A signature that does not match gives false rather than an exception.
			return rsaDeformatter.VerifySignature (dataHash, signature);
		}
	}
}
