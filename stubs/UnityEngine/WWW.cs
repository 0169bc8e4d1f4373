// Part of the stand-in of the Unity engine: WWW, fetching file:// and http(s):// for real on a background thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		readonly string m_url;
		volatile bool m_done;
		byte[] m_bytes;
		string m_error;

		static WWW()
		{
			// The server stand-in uses a self-signed certificate.
			ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => true;
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		}

		public WWW(string url)
		{
			m_url = url;
			new Thread(Fetch) { IsBackground = true, Name = "WWW " + url }.Start();
		}

		void Fetch()
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(m_url, UriKind.Absolute, out uri)) throw new IOException("unsupported URL " + m_url);
				if (uri.IsFile)
				{
					if (!File.Exists(uri.LocalPath)) throw new IOException("Couldn't open file " + uri.LocalPath);
					m_bytes = File.ReadAllBytes(uri.LocalPath);
				}
				else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				{
					var request = (HttpWebRequest)WebRequest.Create(uri);
					try
					{
						using (var response = (HttpWebResponse)request.GetResponse())
							m_bytes = ReadAll(response.GetResponseStream());
					}
					catch (WebException e) when (e.Response is HttpWebResponse r)
					{
						m_bytes = ReadAll(r.GetResponseStream());
						m_error = (int)r.StatusCode + " " + r.StatusDescription;
					}
				}
				else throw new IOException("unsupported URL " + m_url);
			}
			catch (Exception e)
			{
				m_error = e.Message;
				m_bytes = m_bytes ?? new byte[0];
			}
			m_done = true;
		}

		static byte[] ReadAll(Stream s)
		{
			using (s)
			using (var ms = new MemoryStream())
			{
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_done; } }
		/// <summary>
		/// Jumps straight from 0 to 1 when the fetch ends, where Unity's WWW reports fractional
		/// progress while the data arrives.
		/// </summary>
		public float progress { get { return m_done ? 1f : 0f; } }
		public string error { get { return m_done ? m_error : null; } }
		public int size { get { return bytes.Length; } }

		public byte[] bytes
		{
			get
			{
				if (!m_done) { Debug.LogError("WWW is not ready downloading yet"); return new byte[0]; }
				return m_bytes;
			}
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		/// <summary>A new texture decoded from the data each time it is read.</summary>
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				LoadImageIntoTexture(t);
				return t;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public AudioClip audioClip { get { return GetAudioClip(true); } }
		public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
		/// <summary>A clip as long as the WAV or Ogg Vorbis data says (its samples are not decoded).</summary>
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			byte[] b = bytes;
			int channels = 1, rate = 44100, bits = 16, samples = 0;
			if (b.Length >= 44 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF")
			{
				for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4) + (BitConverter.ToInt32(b, i + 4) & 1))
				{
					string id = Encoding.ASCII.GetString(b, i, 4);
					if (id == "fmt " && i + 24 <= b.Length)
					{
						channels = BitConverter.ToInt16(b, i + 10); rate = BitConverter.ToInt32(b, i + 12); bits = BitConverter.ToInt16(b, i + 22);
					}
					else if (id == "data")
					{
						samples = Math.Min(BitConverter.ToInt32(b, i + 4), b.Length - i - 8) / Math.Max(1, channels * bits / 8);
						break;
					}
				}
			}
			else if (b.Length >= 58 && Encoding.ASCII.GetString(b, 0, 4) == "OggS")
			{
				channels = b[39];
				rate = BitConverter.ToInt32(b, 40);
				for (int i = b.Length - 14; i >= 0; i--)
					if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S') { samples = (int)BitConverter.ToInt64(b, i + 6); break; }
			}
			return AudioClip.Create(Path.GetFileNameWithoutExtension(m_url), Math.Max(samples, 0), Math.Max(channels, 1), rate > 0 ? rate : 44100, threeD, stream);
		}

		/// <summary>A bundle (holding nothing) when the download succeeded.</summary>
		public AssetBundle assetBundle { get { return m_done && m_error == null ? new AssetBundle() : null; } }

		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}
}
