/*
 * Checks whether a string parses as an absolute URI whose scheme is HTTP or HTTPS.
 */
using System;

namespace VideoDownloader
{
	public static class StringUtilities
	{
		public static bool IsValidUrl(string uriName)
		{
			return Uri.TryCreate(uriName, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}
	}
}
