// Stand-in for the Facebook SDK's MiniJSON namespace, which ServerManager imports and never calls.
namespace Facebook.MiniJSON
{
	public static class Json
	{
	}
}
