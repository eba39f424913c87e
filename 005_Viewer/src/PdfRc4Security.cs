/*
 * Derives RC4 keys with MD5 for the standard PDF security handler. ComputeEncryptionKey hashes the
 * padded password, owner entry, permissions and document id, then rehashes 50 times.
 * ComputeObjectKey extends that key with object and generation bytes to get a per-object key.
 * DecryptOwnerEntry runs 20 RC4 passes with XOR-altered keys. All of them read the key, keyLength
 * and encryptMetadata fields.
 */
using System;
using System.Security.Cryptography;

/** Implements the RC4 based standard security handler for PDF. */
internal class PdfRc4Security : SecurityHandlerBase
{
	private byte[] key;
	private int keyLength;
	private bool encryptMetadata;

	private static Rc4Cipher rc4 = new Rc4Cipher();

	private bool CompareFirst16Bytes(byte[] first, byte[] second)
	{
		for (int i = 0; i < 16; i++)
		{
			if (first[i] != second[i])
				return false;
		}
		return true;
	}

	/** Computes the key of a single object from its object and generation number. */
	internal override byte[] ComputeObjectKey(int objectNumber, int generation)
	{
		MD5 md5 = new MD5CryptoServiceProvider();
		// Appends the low 3 bytes of objectNumber and low 2 of generation in BitConverter's
		// machine byte order. The hash is cut to min(keyLength+5, 16): a 5-byte key gives 10
		// bytes, a 16-byte key gives 16.
		int length = keyLength + 5;
		byte[] input = new byte[length];
		key.CopyTo(input, 0);
		Array.Copy(BitConverter.GetBytes(objectNumber), 0, input, keyLength, 3);
		Array.Copy(BitConverter.GetBytes(generation), 0, input, keyLength + 3, 2);
		byte[] hash = md5.ComputeHash(input);
		md5.Dispose();
		if (length > 16)
			length = 16;
		byte[] objectKey = new byte[length];
		Array.Copy(hash, 0, objectKey, 0, length);
		return objectKey;
	}

	private byte[] DecryptOwnerEntry(MD5 md5, byte[] ownerPassword, byte[] ownerEntry)
	{
		byte[] hash = md5.ComputeHash(ownerPassword);
		// The password hash is rehashed 50 times, and its first keyLength bytes form the base RC4
		// key.
		for (int i = 0; i < 50; i++)
			hash = md5.ComputeHash(hash);
		byte[] ownerKey = new byte[keyLength];
		Array.Copy(hash, ownerKey, keyLength);
		byte[] result = new byte[32];
		ownerEntry.CopyTo(result, 0);
		// Applies 20 RC4 passes over a 32-byte copy of ownerEntry, with the key XORed by 19 down
		// to 0.
		for (int i = 19; i >= 0; i--)
		{
			byte[] roundKey = XorKey(ownerKey, (byte)i);
			rc4.Encrypt(result, roundKey);
		}
		return result;
	}

	private byte[] ComputeEncryptionKey(MD5 md5, byte[] paddedPassword, byte[] documentId, byte[] ownerEntry, int permissions)
	{
		int length = keyLength;
		if (length > 16)
			length = 16;
		byte[] encryptionKey = new byte[length];
		byte[] input;
		// The 84 bytes are 32 password, 32 owner entry, 4 permissions and 16 id. Four 0xFF bytes
		// are added when metadata is not encrypted.
		if (!encryptMetadata)
			input = new byte[88];
		else
			input = new byte[84];
		Array.Copy(paddedPassword, 0, input, 0, 32);
		Array.Copy(ownerEntry, 0, input, 32, 32);
		Array.Copy(BitConverter.GetBytes(permissions), 0, input, 64, 4);
		Array.Copy(documentId, 0, input, 68, 16);
		if (!encryptMetadata)
			Array.Copy(new byte[] { 255, 255, 255, 255 }, 0, input, 84, 4);
		byte[] hash = md5.ComputeHash(input);
		// Each round rehashes only the first length bytes of the previous hash.
		for (int i = 0; i < 50; i++)
			hash = md5.ComputeHash(hash, 0, length);
		Array.Copy(hash, 0, encryptionKey, 0, length);
		return encryptionKey;
	}

	private byte[] XorKey(byte[] source, byte value)
	{
		byte[] result = new byte[source.Length];
		source.CopyTo(result, 0);
		for (int i = 0; i < source.Length; i++)
			result[i] = (byte)(result[i] ^ value);
		return result;
	}

	internal override bool EncryptMetadata
	{
		get
		{
			return encryptMetadata;
		}
	}
}
