// Stand-in for the game's server: answers /login/, /sns/, /save/, /friends/stage/, /heart/send/
// and /heart/receive/ on 127.0.0.1. Each request's dat is decrypted and its signature checked as
// the client's HttpRequester.DecodeUrl does; one that fails is refused with 403, and a request the
// server cannot serve gets _sys.result 0 with the error. What each uuid
// saved, the facebook_id it connected and the hearts sent are kept in memory, and the replies are
// made from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BlowFishCS;
using SimpleJSON;

public class GameServer
{
	// The key the client's HttpRequester signs with.
	const string cBlowFishKey = "YOUR_BLOWFISH_KEY";

	class Player
	{
		public string facebookId = "";
		public int clearStage;
		public bool isClear;
		public readonly List<Dictionary<string, string>> saves = new List<Dictionary<string, string>>();
	}

	readonly HttpListener mListener = new HttpListener();
	readonly Dictionary<string, Player> mPlayers = new Dictionary<string, Player>();
	// Hearts sent and not yet received: "sender>receiver" -> count.
	readonly Dictionary<string, int> mHearts = new Dictionary<string, int>();
	Thread mThread;

	public int port { get; private set; }

	public void Start(int listen_port)
	{
		port = listen_port;
		mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		mListener.Start();
		mThread = new Thread(Serve) { IsBackground = true };
		mThread.Start();
	}

	// What the player of that uuid has saved, oldest first.
	public List<Dictionary<string, string>> SavesOf(string uuid)
	{
		lock (mPlayers)
		{
			Player player;
			return mPlayers.TryGetValue(uuid, out player) ? new List<Dictionary<string, string>>(player.saves) : new List<Dictionary<string, string>>();
		}
	}

	public void Stop()
	{
		mListener.Close();
	}

	void Serve()
	{
		while (mListener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = mListener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			int status = 200;
			string body;
			lock (mPlayers)
			{
				try
				{
					body = Answer(context.Request).ToString();
				}
				catch (UnauthorizedAccessException e)
				{
					status = 403;
					body = Error(e.Message).ToString();
				}
				catch (Exception e)
				{
					body = Error(e.Message).ToString();
				}
			}
			Console.WriteLine("GameServer: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + status + " " + body);
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	static string MD5Hex(string s)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
	}

	// The parameters of a signed request; refused ("InvalidSignature") when the check fails.
	public static Dictionary<string, string> Decode(string method, string path, string key, string dat)
	{
		if (key == null || key.Length != 49 || dat == null)
		{
			throw new UnauthorizedAccessException("InvalidSignature");
		}
		BlowFish blowfish = new BlowFish(cBlowFishKey);
		blowfish.SetHexIV(key.Substring(0, 16));
		string plain;
		try
		{
			plain = Encoding.UTF8.GetString(blowfish.Decrypt_CBC(Convert.FromBase64String(dat.Replace('-', '+').Replace('_', '/').Replace('.', '='))));
		}
		catch (Exception)
		{
			throw new UnauthorizedAccessException("InvalidSignature");
		}
		string md5 = key.Substring(17);
		if (plain.Length < 32 || plain.Substring(0, 32) != md5 || MD5Hex(method + path + plain.Substring(32)) != md5)
		{
			throw new UnauthorizedAccessException("InvalidSignature");
		}
		Dictionary<string, string> query = new Dictionary<string, string>();
		foreach (string pair in plain.Substring(32).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			query[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
		}
		return query;
	}

	static JSONClass Result(int result)
	{
		JSONClass sys = new JSONClass();
		sys["result"] = result.ToString();
		JSONClass node = new JSONClass();
		node["_sys"] = sys;
		return node;
	}

	static JSONClass Error(string error)
	{
		JSONClass node = Result(0);
		node["_sys"]["error"] = error;
		return node;
	}

	Player GetPlayer(Dictionary<string, string> query)
	{
		string uuid;
		if (!query.TryGetValue("uuid", out uuid) || uuid.Length == 0)
		{
			throw new ArgumentException("NoUUID");
		}
		Player player;
		if (!mPlayers.TryGetValue(uuid, out player))
		{
			player = new Player();
			mPlayers[uuid] = player;
		}
		return player;
	}

	Player FindByFacebookId(string facebook_id)
	{
		foreach (Player p in mPlayers.Values)
		{
			if (p.facebookId.Length > 0 && p.facebookId == facebook_id) { return p; }
		}
		return null;
	}

	static string[] Ids(Dictionary<string, string> query, string name)
	{
		string ids;
		return query.TryGetValue(name, out ids) ? ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
	}

	int PendingFor(string receiver)
	{
		int count = 0;
		foreach (KeyValuePair<string, int> pair in mHearts)
		{
			if (pair.Key.EndsWith(">" + receiver)) { count += pair.Value; }
		}
		return count;
	}

	JSONNode Answer(HttpListenerRequest request)
	{
		string dat = request.QueryString["dat"];
		if (request.HttpMethod == "POST")
		{
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			dat = body.StartsWith("dat=") ? body.Substring(4) : null;
		}
		string path = request.Url.AbsolutePath;
		Dictionary<string, string> query = Decode(request.HttpMethod, path, request.QueryString["key"], dat);
		Player player = GetPlayer(query);
		JSONClass reply = Result(1);
		switch (path)
		{
			case "/login/":
				reply["_sys"]["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				break;
			case "/sns/":
				if (query["facebook_id"].Length == 0)
				{
					return Error("NoFacebookID");
				}
				player.facebookId = query["facebook_id"];
				break;
			case "/save/":
				player.saves.Add(query);
				string stage;
				if (query.TryGetValue("stage", out stage))
				{
					// Cleared areas come as "3:<area>:<stars>"; the player has reached the next one.
					foreach (string entry in stage.Split(','))
					{
						string[] v = entry.Split(':');
						if (v.Length == 3 && v[0] == "3") { player.clearStage = Math.Max(player.clearStage, int.Parse(v[1]) + 1); }
					}
				}
				player.isClear = query["clear"] == "1";
				break;
			case "/friends/stage/":
				reply["my_clear_stage"] = player.clearStage.ToString();
				reply["receive_heart_count"] = PendingFor(player.facebookId).ToString();
				reply["is_clear"] = player.isClear ? "1" : "0";
				JSONArray friends = new JSONArray();
				foreach (string id in Ids(query, "facebook_id"))
				{
					Player friend = FindByFacebookId(id);
					if (friend == null) { continue; }
					JSONClass f = new JSONClass();
					f["facebook_id"] = id;
					f["clear_stage"] = friend.clearStage.ToString();
					f["is_heart_send"] = mHearts.ContainsKey(id + ">" + player.facebookId) ? "true" : "false";
					f["is_clear"] = friend.isClear ? "1" : "0";
					friends.Add("", f);
				}
				reply["friend_stage"] = friends;
				break;
			case "/heart/send/":
				foreach (string id in Ids(query, "receive_facebook_id"))
				{
					string k = query["send_facebook_id"] + ">" + id;
					mHearts[k] = (mHearts.ContainsKey(k) ? mHearts[k] : 0) + 1;
				}
				break;
			case "/heart/receive/":
				string sent = query["send_facebook_id"] + ">" + query["receive_facebook_id"];
				if (mHearts.ContainsKey(sent) && --mHearts[sent] == 0) { mHearts.Remove(sent); }
				reply["receive_heart_count"] = PendingFor(query["receive_facebook_id"]).ToString();
				break;
			default:
				return Error("NoSuchAPI");
		}
		return reply;
	}
}
