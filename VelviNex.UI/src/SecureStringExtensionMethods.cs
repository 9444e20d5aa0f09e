using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VelviNex.UI
{
	public static class SecureStringExtensionMethods
	{
		/// <summary>
		/// Appends the characters of a <see cref="string"/> to a <see cref="SecureString"/>.
		/// </summary>
		public static void AppendUnsecureString(this SecureString secureString, string text)
		{
			if (secureString == null)
			{
				throw new ArgumentNullException(nameof(secureString));
			}
			// Null or empty text leaves the SecureString unchanged.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			foreach (char ch in text)
			{
				secureString.AppendChar(ch);
			}
		}

		/// <summary>
		/// Converts a <see cref="string"/> from a <see cref="SecureString"/>.
		/// </summary> 
		/// <remarks>https://docs.microsoft.com/en-us/dotnet/api/system.security.securestring?view=net-5.0</remarks>
		public static string? ConvertToUnsecureString(this SecureString secureString)
		{
			if (secureString == null)
			{
				throw new ArgumentNullException(nameof(secureString));
			}

			var unmanagedString = IntPtr.Zero;
			try
			{
				// The unmanaged copy is zeroed and freed in finally, even if reading it fails.
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
				return Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				// Freeing IntPtr.Zero does nothing when the marshal call throws first.
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}
	}
}
