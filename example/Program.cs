// Does SharePoint's part for EasyTabParts, on ASP.NET's own runtime: opens a site folder, serves one
// page holding a PageBrowser and its tool pane, posts the tool pane's values, connects a cell
// provider and prints the page's HTML.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace EasyTabParts.Example
{
	/// <summary>
	/// CreateApplicationHost builds this in the application's domain and returns a proxy, so Serve
	/// runs there.
	/// </summary>
	public class Program : MarshalByRefObject
	{
		public static int Main(string[] args)
		{
			// Exits 2 on bad usage, 1 when the request fails, 0 after printing.
			if (args.Length < 2 || !Directory.Exists(args[0]))
			{
				Console.Error.WriteLine("usage: EasyTabParts.Example.exe <site folder> <page> [--cell VALUE] [tool pane values ...]");
				return 2;
			}
			// ASP.NET loads this program from <physical dir>/bin: the folder above the one it runs from
			string physicalDir = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
			Program host = (Program) ApplicationHost.CreateApplicationHost(typeof(Program), "/", physicalDir);
			return host.Serve(Path.GetFullPath(args[0]), args);
		}

		// Serves args[1] (a page with an optional query string) within the application's domain
		public int Serve(string siteFolder, string[] args)
		{
			// Only the first '?' splits: "a?x=1?y" gives "a" and "x=1?y".
			string[] page = args[1].Split(new char[] { '?' }, 2);
			string cell = null;
			int firstValue = 2;
			// --cell counts only as args[2] with a value after it; otherwise all later arguments
			// are tool pane values.
			if (args.Length > 3 && args[2] == "--cell")
			{
				cell = args[3];
				firstValue = 4;
			}

			StringWriter html = new StringWriter();
			HttpContext context = new HttpContext(new LocalRequest(page[0], page.Length > 1 ? page[1] : "", html));
			HttpContext.Current = context;
			context.Items[typeof(SPWeb)] = new SPWeb(siteFolder, context.Request.Url.GetLeftPart(UriPartial.Authority));

			Page host = new Page();
			// The values come from the command line, not from a form that this page rendered
			host.EnableEventValidation = false;
			HtmlForm form = new HtmlForm();
			PageBrowser part = new PageBrowser();
			// The tool pane in edit mode, holding the part's tool parts
			ToolPane pane = new ToolPane();
			pane.SelectedWebPart = part;
			foreach (ToolPart toolPart in part.GetToolParts())
			{
				pane.Controls.Add(toolPart);
			}
			CellProvider provider = new CellProvider();
			// Added at Init so they catch up with the page's lifecycle; they render in this order.
			host.Init += delegate
			{
				host.Controls.Add(form);
				form.Controls.Add(pane);
				form.Controls.Add(part);
				form.Controls.Add(provider);
			};
			host.Load += delegate
			{
				if (args.Length > firstValue)
				{
					PostToolPane(pane, args, firstValue);
				}
				// RegisteredInterfaces[0] below needs at least one registered interface.
				part.EnsureInterfaces();
				if (cell != null)
				{
					// Subscribed before PartCommunicationInit, so the provider gets the field name
					// before CellReady.
					part.CellConsumerInit += provider.CellConsumerInit;
					part.PartCommunicationConnect((string) part.RegisteredInterfaces[0], provider, "CellProvider_WPQ_", ConnectionRunAt.Server);
					part.PartCommunicationInit();
					part.CellReady(provider, new CellReadyEventArgs { Cell = cell });
				}
			};
			try
			{
				host.ProcessRequest(context);
			}
			catch (HttpException e)
			{
				Console.Error.WriteLine(e.GetBaseException());
				return 1;
			}
			// Moves the response into html before it is printed.
			context.Response.Flush();
			Console.WriteLine(html.ToString());
			return 0;
		}

		// Posts the values into the tool pane's fields in the order it shows them, as a form is
		// delivered, then the pane's OK applies them. A check box is posted only when "on".
		static void PostToolPane(ToolPane pane, string[] args, int next)
		{
			NameValueCollection posted = new NameValueCollection();
			foreach (Control toolPart in pane.Controls)
			{
				// FindControl builds the tool part's fields, as it does for a postback
				toolPart.FindControl("");
				foreach (Control field in toolPart.Controls)
				{
					// Each field takes one value, checked or not; surplus values are ignored, and
					// fields left without one are not loaded.
					if (field is IPostBackDataHandler && next < args.Length)
					{
						if (!(field is CheckBox) || args[next] == "on")
						{
							posted[field.UniqueID] = args[next];
						}
						((IPostBackDataHandler) field).LoadPostData(field.UniqueID, posted);
						next++;
					}
				}
			}
			foreach (ToolPart toolPart in pane.Controls)
			{
				toolPart.ApplyChanges();
			}
		}
	}

	// A request from this machine, to the site at http://localhost
	class LocalRequest : SimpleWorkerRequest
	{
		public LocalRequest(string page, string query, TextWriter output) : base(page, query, output)
		{
		}

		public override string GetServerName()
		{
			return "localhost";
		}
	}

	// A cell provider part on the same page: shows the field name that the consumer asks for
	class CellProvider : WebPart
	{
		string fieldName = "";

		public void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitArgs)
		{
			this.fieldName = cellConsumerInitArgs.FieldName;
		}

		protected override void RenderWebPart(HtmlTextWriter output)
		{
			output.Write(SPEncode.HtmlEncode(this.fieldName));
		}
	}
}
