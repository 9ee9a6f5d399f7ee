// Part of the UnityEngine stand-in: maps web URLs to local files under QUANENO_WEB_ROOT (https://host/path -> <root>/host/path); without it every request fails as offline. No socket is ever opened.
using System;
using System.IO;

namespace UnityEngine.Networking
{
	internal static class WebRoot
	{
		internal const string OfflineError = "Cannot resolve destination host";

		// The bytes the URL names, or null (with the error text) when it can't be had.
		internal static byte[] Fetch(string url, out string error, out long code)
		{
			error = null;
			code = 0;
			var root = Environment.GetEnvironmentVariable("QUANENO_WEB_ROOT");
			if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(root) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
			{
				error = OfflineError;
				return null;
			}
			string file = uri.IsFile ? uri.LocalPath : Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
			if (!File.Exists(file))
			{
				error = "HTTP/1.1 404 Not Found";
				code = 404;
				return null;
			}
			code = 200;
			return File.ReadAllBytes(file);
		}
	}
}
