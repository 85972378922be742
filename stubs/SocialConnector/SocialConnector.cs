// Stand-in for the SocialConnector share plug-in: nothing is shared; the text and image are logged.
using UnityEngine;

public static class SocialConnector
{
	public static void Share(string text, string url, string textureUrl)
	{
		Debug.Log("SocialConnector: share \"" + text + "\" " + url + " " + textureUrl);
	}
}
