/*
 * XORs data with a byte stream from System.Random seeded by the key. Because a byte x XORed twice
 * with the same stream byte r gives x back, decrypting repeats the same operation. The output is
 * always as long as the input, and the string overloads convert through ASCII.
 */
using System;
using System.Text;

public class CDNCrypt
{
	public static byte[] EncryptToBytes(byte[] sourceBytes, int key)
	{
		byte[] array = new byte[sourceBytes.Length];
		byte[] array2 = new byte[sourceBytes.Length];
		// Every call creates a new Random from the key, so the stream restarts and byte i always
		// meets the same stream byte for a given key; that is why DecryptToBytes can rebuild the
		// stream separately.
		Random random = new Random(key);
		random.NextBytes(array2);
		for (int i = 0; i < sourceBytes.Length; i++)
		{
			byte b = sourceBytes[i];
			byte b2 = array2[i];
			byte b3 = (byte)(b ^ b2);
			array[i] = b3;
		}
		return array;
	}

	public static byte[] EncryptToBytes(string text, int key)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		return EncryptToBytes(bytes, key);
	}

	public static string EncryptToString(byte[] bytes, int key)
	{
		byte[] bytes2 = EncryptToBytes(bytes, key);
		return Encoding.ASCII.GetString(bytes2);
	}

	public static string EncryptToString(string text, int key)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		return EncryptToString(bytes, key);
	}

	public static byte[] DecryptToBytes(byte[] bytes, int key)
	{
		Random random = new Random(key);
		byte[] array = new byte[bytes.Length];
		random.NextBytes(array);
		byte[] array2 = new byte[bytes.Length];
		for (int i = 0; i < bytes.Length; i++)
		{
			byte b = bytes[i];
			byte b2 = array[i];
			// Same XOR as encryption: for example 0x41 ^ 0x5C = 0x1D, and 0x1D ^ 0x5C = 0x41.
			byte b3 = (byte)(b2 ^ b);
			array2[i] = b3;
		}
		return array2;
	}

	public static byte[] DecryptToBytes(string text, int key)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		return DecryptToBytes(bytes, key);
	}

	public static string DecryptToString(byte[] bytes, int key)
	{
		byte[] bytes2 = DecryptToBytes(bytes, key);
		return Encoding.ASCII.GetString(bytes2);
	}

	public static string DecryptToString(string text, int key)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		return DecryptToString(bytes, key);
	}
}
