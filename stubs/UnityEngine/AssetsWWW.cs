// Stand-in for Unity's engine: WWW, a real HTTP GET (3 s timeout) or file:// read done in the background,
// yieldable in a coroutine until done. URLs are rewritten by the GAME_URL_MAP setting ("fromPrefix=toPrefix;...").
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private volatile bool done;
		private byte[] data;
		private string m_Error;

		/// <summary>The URL as asked for (the request goes to its GAME_URL_MAP rewrite).</summary>
		public string url { get; private set; }
		public bool isDone { get { return done; } }
		/// <summary>Null on success; otherwise what failed ("404 Not Found", a timeout, a missing file...).</summary>
		public string error { get { return done ? m_Error : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		/// <summary>A new texture decoded from the downloaded bytes (as Unity, a new object on each call).</summary>
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public override bool keepWaiting { get { return !done; } }

		public WWW(string url)
		{
			this.url = url;
			string target = MapUrl(url);
			CancellationToken token = cancel.Token;
			Task.Run(() => Fetch(target, token));
		}

		/// <summary>Rewrites the URL by the first matching prefix of GAME_URL_MAP ("fromPrefix=toPrefix;...").</summary>
		private static string MapUrl(string url)
		{
			string map = Environment.GetEnvironmentVariable("GAME_URL_MAP");
			if (string.IsNullOrEmpty(map) || url == null) return url;
			foreach (string entry in map.Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq <= 0) continue;
				string from = entry.Substring(0, eq).Trim();
				if (url.StartsWith(from, StringComparison.Ordinal)) return entry.Substring(eq + 1).Trim() + url.Substring(from.Length);
			}
			return url;
		}

		private async Task Fetch(string target, CancellationToken token)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(target, UriKind.Absolute, out uri)) throw new ArgumentException("Invalid URL: " + target);
				if (uri.IsFile)
				{
					data = await File.ReadAllBytesAsync(uri.LocalPath, token).ConfigureAwait(false);
				}
				else
				{
					using (HttpResponseMessage response = await client.GetAsync(uri, token).ConfigureAwait(false))
					{
						data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
						if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (TaskCanceledException) when (!token.IsCancellationRequested)
			{
				m_Error = "Request timeout";
			}
			catch (Exception e)
			{
				m_Error = token.IsCancellationRequested ? "Aborted" : e.GetBaseException().Message;
				if (string.IsNullOrEmpty(m_Error)) m_Error = e.GetType().Name;
			}
			finally
			{
				done = true;
			}
		}

		/// <summary>Aborts a request still running (it then ends with the error "Aborted").</summary>
		public void Dispose()
		{
			if (!done) cancel.Cancel();
		}
	}
}
