/*
 * Converts between strings and bytes as ASCII or UTF-8, and wraps CLZF2 compression; a compression
 * failure logs a warning and returns an empty array instead of throwing.
 */
using System;
using System.Text;
using UnityEngine;

public static class CDNUtils
{
	public static byte[] GetBytes(string text)
	{
		// ASCII encoding turns non-ASCII characters into '?', so Compress(string) loses them.
		return Encoding.ASCII.GetBytes(text);
	}

	public static byte[] GetBytesUTF8(string text)
	{
		return Encoding.UTF8.GetBytes(text);
	}

	public static string GetString(byte[] bytes)
	{
		return Encoding.ASCII.GetString(bytes);
	}

	public static string GetStringUTF8(byte[] bytes)
	{
		return Encoding.UTF8.GetString(bytes);
	}

	public static byte[] Compress(string text)
	{
		byte[] bytes = GetBytes(text);
		return Compress(bytes);
	}

	public static byte[] Compress(byte[] bytes)
	{
		try
		{
			return CLZF2.Compress(bytes);
		}
		catch (Exception ex)
		{
			Debug.LogWarningFormat("Error CLZF2 Compress. Message: {0}", ex);
			return new byte[0];
		}
	}

	public static byte[] Decompress(string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		return Decompress(bytes);
	}

	public static byte[] Decompress(byte[] bytes)
	{
		try
		{
			return CLZF2.Decompress(bytes, 20971520);
		}
		catch (Exception ex)
		{
			Debug.LogWarningFormat("Error CLZF2 Decompress. Message: {0}", ex);
			return new byte[0];
		}
	}

	public static string DecompressToString(string text)
	{
		byte[] bytes = GetBytes(text);
		return DecompressToString(bytes);
	}

	/// <summary>
	/// A failed decompression yields an empty string, because the empty array decodes to "".
	/// </summary>
	public static string DecompressToString(byte[] bytes)
	{
		bytes = Decompress(bytes);
		return GetString(bytes);
	}
}
