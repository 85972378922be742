// Stand-in for the Facebook SDK (FB, FBResult, FacebookDelegate, Facebook.HttpMethod): no sign-in
// service. Login signs in the user named in Facebook/facebook_user.json beside the build (an id,
// a name and friends), and the Graph API queries the game makes (/me, /me/friends and the
// pictures) are answered from that file, on the next frame. Pictures are a blank local image.
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
	}
}

public delegate void InitDelegate();
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	readonly string mText;
	public FBResult(string text) { mText = text; }
	public string Text { get { return mText; } }
}

public static class FB
{
	static JSONNode sUser;

	public static bool IsLoggedIn { get { return sUser != null; } }
	public static string UserId { get { return sUser != null ? sUser["id"].Value : string.Empty; } }

	static string Dir { get { return Path.Combine(AppContext.BaseDirectory, "Facebook"); } }

	static void Answer(FacebookDelegate callback, string text)
	{
		if (callback != null) { EngineRunner.Post(() => callback(new FBResult(text))); }
	}

	public static void Init(InitDelegate onInitComplete) { EngineRunner.Post(() => onInitComplete()); }

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		sUser = JSON.Parse(File.ReadAllText(Path.Combine(Dir, "facebook_user.json")));
		Debug.Log("Facebook: logged in as " + sUser["name"].Value);
		Answer(callback, "{\"access_token\":\"stand-in\"}");
	}

	public static void Logout()
	{
		sUser = null;
		Debug.Log("Facebook: logged out");
	}

	// Answers /me, /me/friends and /<id>/picture for the signed-in user; empty when signed out.
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null)
	{
		string path = query.Split('?')[0];
		string text = string.Empty;
		if (sUser != null && path.EndsWith("/me"))
		{
			text = "{\"id\":\"" + sUser["id"].Value + "\",\"name\":\"" + sUser["name"].Value + "\"}";
		}
		else if (sUser != null && path.EndsWith("/me/friends"))
		{
			text = "{\"data\":" + sUser["friends"].ToString() + "}";
		}
		else if (sUser != null && path.EndsWith("/picture"))
		{
			text = "{\"data\":{\"url\":\"" + new Uri(Path.Combine(Dir, "picture.png")).AbsoluteUri + "\"}}";
		}
		Answer(callback, text);
	}

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Debug.Log("Facebook: app request \"" + title + "\" " + message);
		Answer(callback, "{\"request\":\"stand-in\"}");
	}
}
