// Stand-in for Unity's UnityEngine.Networking web requests: the game server's requests are answered in process by the game-server stand-in on the next frame; textures are never fetched.
using System;
using System.Collections.Generic;
using GameServerStandIn;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Only the answer text is modelled here; there is no response data, headers or status code as
	/// in Unity.
	/// </summary>
	public class DownloadHandler
	{
		public string text { get; internal set; }
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		internal Texture2D texture;

		public static Texture2D GetContent(UnityWebRequest www)
		{
			return ((DownloadHandlerTexture)www.downloadHandler).texture;
		}
	}

	public class UnityWebRequest : IDisposable
	{
		readonly string url;
		readonly IDictionary<string, string> form;
		readonly AsyncOperation operation = new AsyncOperation();

		UnityWebRequest(string url, IDictionary<string, string> form, DownloadHandler handler)
		{
			this.url = url;
			this.form = form;
			downloadHandler = handler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, null, new DownloadHandler()); }
		public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData.fields, new DownloadHandler()); }
		public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, null, new DownloadHandlerTexture()); }

		public DownloadHandler downloadHandler { get; private set; }
		public string error { get; private set; }
		public bool isError { get { return error != null; } }

		public AsyncOperation Send()
		{
			PlayerLoop.Tick += Answer;
			return operation;
		}

		void Answer()
		{
			PlayerLoop.Tick -= Answer;
			var texture = downloadHandler as DownloadHandlerTexture;
			if (texture != null) texture.texture = new Texture2D(1, 1);
			else if (GameServer.Offline) error = "Cannot resolve destination host";
			else if (GameServer.Error != null) error = GameServer.Error;
			else
			{
				try { downloadHandler.text = GameServer.Handle(url, form); }
				catch (Exception e)
				{
					Debug.LogWarning("Game server stand-in failed: " + e.Message);
					error = "Cannot connect to destination host";
				}
			}
			operation.isDone = true;
		}

		/// <summary>
		/// This body is empty here; Unity's Dispose releases the request's native resources.
		/// </summary>
		public void Dispose() { }
	}
}
