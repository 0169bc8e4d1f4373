using System;
using System.Text;

/// <summary>
/// Turns a line stored by the read statistics recorder back into its JSON text. The recorder
/// stores each record as its UTF-8 bytes in Base64, one record per line.
/// </summary>
public static class Crypto
{
	public static string Decrypt(string encryptedStr)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedStr));
	}
}
