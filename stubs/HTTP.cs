// Stand-in for UnityHTTP (namespace HTTP): real requests through HttpClient, but only to hosts that KNIGHTSPP_HOSTS maps to this machine; any other host fails at once.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		readonly string method;
		readonly string uri;
		public Response response;
		public volatile bool isDone;
		public Exception exception;

		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		// Runs the request on a task; isDone becomes true when it has ended (exception set when it failed).
		public void Send()
		{
			string error;
			Uri local = LocalHosts.Map(uri, out error);
			if (local == null)
			{
				exception = new Exception(error);
				isDone = true;
				return;
			}
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage message = await LocalHosts.Send(method, local, null, headers);
					response = new Response(await message.Content.ReadAsByteArrayAsync());
				}
				catch (Exception e)
				{
					exception = e;
				}
				isDone = true;
			});
		}
	}

	public class Response
	{
		readonly byte[] bytes;

		public Response(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public string Text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}

	// The host mapping shared with UnityEngine.WWW. KNIGHTSPP_HOSTS = "hostname=127.0.0.1:port;other=127.0.0.1:port2".
	internal static class LocalHosts
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });   // this machine only

		// The same path and query on the mapped local address (http), or null and the error text Unity gives offline.
		internal static Uri Map(string url, out string error)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				error = "Malformed URL: " + url;
				return null;
			}
			foreach (string pair in (Environment.GetEnvironmentVariable("KNIGHTSPP_HOSTS") ?? "").Split(';'))
			{
				int eq = pair.IndexOf('=');
				Uri local;
				if (eq > 0 && string.Equals(pair.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)
					&& Uri.TryCreate("http://" + pair.Substring(eq + 1).Trim() + uri.PathAndQuery, UriKind.Absolute, out local)
					&& local.IsLoopback)
				{
					error = null;
					return local;
				}
			}
			error = "Could not resolve host: " + uri.Host + " (offline)";
			return null;
		}

		internal static Task<HttpResponseMessage> Send(string method, Uri uri, byte[] body, IEnumerable<KeyValuePair<string, string>> headers)
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri);
			if (body != null)
				message.Content = new ByteArrayContent(body);
			foreach (KeyValuePair<string, string> header in headers)
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			return client.SendAsync(message);
		}
	}
}
