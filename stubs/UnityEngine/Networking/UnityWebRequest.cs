// Stand-in for UnityEngine.Networking's UnityWebRequest and handlers: answers from the local web folder (see WebRoot), completing on the next frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbDELETE = "DELETE";
		public const string kHttpVerbHEAD = "HEAD";

		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
		UnityWebRequestAsyncOperation op;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}
		public UnityWebRequest(Uri uri) : this(uri.ToString()) { }

		public string url { get; set; }
		public Uri uri { get => new Uri(url); set => url = value.ToString(); }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		public int redirectLimit { get; set; } = 32;
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;
		public Result result { get; private set; }
		/// <summary>
		/// Jumps from 0 to 1 at completion; Unity reports partial progress while downloading.
		/// </summary>
		public float downloadProgress => isDone ? 1f : 0f;
		public float uploadProgress => isDone ? 1f : 0f;
		public ulong downloadedBytes { get; private set; }
		/// <summary>
		/// Always 0, as no body is sent.
		/// </summary>
		public ulong uploadedBytes => 0;
		public bool isModifiable => op == null;

		public void SetRequestHeader(string name, string value) => headers[name] = value;
		public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;
		public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var v) ? v : null;
		public Dictionary<string, string> GetResponseHeaders() => isDone && error == null ? new Dictionary<string, string>(responseHeaders) : null;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (op != null) return op;
			op = new UnityWebRequestAsyncOperation { webRequest = this };
			Engine.Later(Finish);
			return op;
		}
		[Obsolete] public UnityWebRequestAsyncOperation Send() => SendWebRequest();

		void Finish()
		{
			// Only the URL is used: method, request headers, upload body, timeout and redirect
			// limit do not affect the answer here, unlike Unity, which sends them.
			var data = WebRoot.Fetch(url, out var err, out var code);
			responseCode = code;
			if (data == null)
			{
				error = err;
				result = code == 0 ? Result.ConnectionError : Result.ProtocolError;
			}
			else
			{
				result = Result.Success;
				downloadedBytes = (ulong)data.Length;
				// Content-Length is the only response header set here.
				responseHeaders["Content-Length"] = data.Length.ToString();
				downloadHandler?.Receive(data, url);
			}
			isDone = true;
			op.Complete();
		}

		public void Abort()
		{
			if (isDone) return;
			error = "Request aborted";
			result = Result.ConnectionError;
		}

		/// <summary>
		/// Empty body: Unity's Dispose also disposes the download and upload handlers when the
		/// dispose flags are set.
		/// </summary>
		public void Dispose() { }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Post(string uri, string postData)
			=> new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
		public static UnityWebRequest Post(string uri, WWWForm formData)
			=> new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData?.data ?? new byte[0]));
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var form = new WWWForm();
			foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
			return Post(uri, form);
		}
		public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public abstract partial class DownloadHandler : IDisposable
	{
		protected byte[] received;
		public bool isDone { get; private set; }
		public byte[] data => GetData();
		public string text => GetText();
		public string error { get; protected set; }
		protected virtual byte[] GetData() => received;
		protected virtual string GetText() => received == null ? null : Encoding.UTF8.GetString(received);
		internal virtual void Receive(byte[] bytes, string url)
		{
			received = bytes;
			isDone = true;
			CompleteContent();
		}
		protected virtual void CompleteContent() { }
		public virtual void Dispose() { }
	}

	public sealed partial class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
	}

	public sealed partial class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D tex;
		public DownloadHandlerTexture() { }
		public DownloadHandlerTexture(bool readable) { }
		public Texture2D texture => tex;
		protected override void CompleteContent()
		{
			tex = new Texture2D(2, 2);
			tex.LoadImage(received);
		}
		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public sealed partial class DownloadHandlerAssetBundle : DownloadHandler
	{
		AssetBundle bundle;
		readonly string url;
		/// <summary>
		/// crc, version and hash are ignored, so no check is made; Unity fails the download on a
		/// crc mismatch.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint crc) { this.url = url; }
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) { this.url = url; }
		public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { this.url = url; }
		public AssetBundle assetBundle => bundle;
		protected override void CompleteContent() => bundle = AssetBundle.LoadFromMemory(received);
		public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
	}

	public sealed partial class DownloadHandlerFile : DownloadHandler
	{
		readonly string path;
		public DownloadHandlerFile(string path) { this.path = path; }
		public bool removeFileOnAbort { get; set; }
		protected override void CompleteContent() => System.IO.File.WriteAllBytes(path, received);
	}

	public abstract partial class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public float progress => 1f;
		public virtual void Dispose() { }
	}

	public sealed partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}
}

namespace UnityEngine
{
	public partial struct Hash128
	{
		readonly string value;
		Hash128(string value) { this.value = value; }
		public bool isValid => !string.IsNullOrEmpty(value);
		public static Hash128 Parse(string hashString) => new Hash128(hashString);
		/// <summary>
		/// Gives the text passed to Parse unchanged; Unity's Hash128 holds a 128-bit value and
		/// prints it as 32 hex digits.
		/// </summary>
		public override string ToString() => value ?? "00000000000000000000000000000000";
	}
}
