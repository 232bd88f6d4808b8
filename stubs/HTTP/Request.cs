// Stand-in for UnityHTTP's HTTP.Request: real HTTP through System.Net.Http; Send() is yielded in a coroutine until done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public string method;
		public Uri uri;
		public byte[] bytes;
		public Dictionary<string, string> headers = new Dictionary<string, string>();
		public Response response = new Response();
		public Exception exception;
		volatile bool m_Done;

		public bool isDone
		{
			get { return m_Done; }
		}

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = new Uri(uri);
		}

		public Request(string method, string uri, UnityEngine.WWWForm form) : this(method, uri)
		{
			bytes = form.data;
			foreach (var header in form.headers)
			{
				headers[header.Key] = header.Value;
			}
		}

		public IEnumerator Send()
		{
			Task.Run(SendAsync);
			while (!m_Done)
			{
				yield return null;
			}
		}

		async Task SendAsync()
		{
			try
			{
				var message = new HttpRequestMessage(new HttpMethod(method), uri);
				if (bytes != null)
				{
					message.Content = new ByteArrayContent(bytes);
				}
				foreach (var header in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				using (HttpResponseMessage reply = await s_Client.SendAsync(message))
				{
					var r = new Response { status = (int)reply.StatusCode, bytes = await reply.Content.ReadAsByteArrayAsync() };
					response = r;
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			m_Done = true;
		}
	}

	public class Response
	{
		public int status;
		public byte[] bytes;

		public string Text
		{
			get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); }
		}
	}
}
