// Stand-in for the Facebook SDK for Unity: no login can be had here, and Feed prints the post on the console.
using System;
using System.Collections.Generic;

public static class FB {
	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return string.Empty; } }
	
	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource,
		string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, Action<object> callback) {
		Console.WriteLine("Feed post: " + link + "\n" + linkName + "\n" + linkCaption);
	}
}
