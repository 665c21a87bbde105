// Stand-in for Unity's WWW: real requests through HttpClient, but only to hosts that KNIGHTSPP_HOSTS maps to this machine; any other host fails at once.
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using HTTP;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		volatile bool done;
		string body = "";
		string errorText;

		public WWW(string url) : this(url, null, null)
		{
		}

		// With postData it is a POST (form-urlencoded unless the headers say otherwise), as in Unity.
		public WWW(string url, byte[] postData, Hashtable headers)
		{
			System.Uri local = LocalHosts.Map(url, out errorText);
			if (local == null)
			{
				done = true;
				return;
			}
			Dictionary<string, string> all = new Dictionary<string, string>();
			if (postData != null)
				all["Content-Type"] = "application/x-www-form-urlencoded";
			if (headers != null)
				foreach (DictionaryEntry entry in headers)
					all[entry.Key.ToString()] = entry.Value.ToString();
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage message = await LocalHosts.Send(postData != null ? "POST" : "GET", local, postData, all);
					body = await message.Content.ReadAsStringAsync();
					if (!message.IsSuccessStatusCode)
						errorText = (int)message.StatusCode + " " + message.ReasonPhrase;
				}
				catch (System.Exception e)
				{
					errorText = e.Message;
				}
				done = true;
			});
		}

		bool isDone
		{
			get { return done; }
		}

		public string text
		{
			get { return done ? body : ""; }
		}

		// null when the request succeeded.
		public string error
		{
			get { return errorText; }
		}

		public override bool keepWaiting
		{
			get { return !done; }
		}
	}
}
