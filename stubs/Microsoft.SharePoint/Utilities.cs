// Stand-in for SharePoint, the host program, which cannot be had here: encoding hands on to System.Web.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
	public sealed class SPEncode
	{
		public static string HtmlEncode(string text)
		{
			return HttpUtility.HtmlEncode(text);
		}

		public static string UrlEncode(string text)
		{
			return HttpUtility.UrlEncode(text);
		}
	}
}
