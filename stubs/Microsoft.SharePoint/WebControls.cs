// Stand-in for SharePoint, the host program, which cannot be had here.
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
	public class SPControl : Control
	{
		// The SPWeb that the host opened for this request, kept on the HttpContext under typeof(SPWeb)
		public static SPWeb GetContextWeb(HttpContext context)
		{
			return (SPWeb) context.Items[typeof(SPWeb)];
		}
	}
}
