// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine), over HttpClient: the request is
// made when the WWW is made, so isDone is true at the first check. A refused connection or an
// HTTP error status gives WWW.error. file:// URLs are read from disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's WWWForm, but this form holds no fields and gives only a fixed urlencoded
	/// Content-Type header.
	/// </summary>
	public class WWWForm
	{
		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		byte[] mBytes = new byte[0];
		string mError;
		readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					mBytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					if (headers != null)
					{
						foreach (DictionaryEntry h in headers)
						{
							request.Content.Headers.Remove((string)h.Key);
							request.Content.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
						}
					}
				}
				using (HttpResponseMessage response = sClient.Send(request))
				{
					mBytes = response.Content.ReadAsByteArrayAsync().Result;
					mHeaders["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
					{
						mHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					if (!response.IsSuccessStatusCode)
					{
						mError = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				mError = "Request timeout";
			}
			catch (Exception e)
			{
				mError = e is HttpRequestException || e is IOException ? "Couldn't connect to server" : e.Message;
			}
		}

		/// <summary>
		/// The version is ignored and nothing is cached, while Unity keeps downloads in a versioned
		/// cache.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return mError; } }
		public byte[] bytes { get { return mBytes; } }
		public string text { get { return new UTF8Encoding(false).GetString(mBytes); } }
		public Dictionary<string, string> responseHeaders { get { return mHeaders; } }
		public Texture2D texture { get { return Texture2D.FromPng(mBytes); } }
		public Texture2D textureNonReadable { get { return texture; } }
		/// <summary>
		/// Always null here, while Unity builds the bundle from the downloaded bytes.
		/// </summary>
		public AssetBundle assetBundle { get { return null; } }
		public ThreadPriority threadPriority { get; set; }

		public void Dispose() { }
	}
}
