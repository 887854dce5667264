// Stand-in for SharePoint, the host program, which cannot be had here: web parts, their storage
// attributes and the tool pane. The host connects parts through the interfaces they register.
using System;
using System.Collections;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage
	{
		Personal = 1,
		Shared = 2
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
			this.Storage = storage;
		}

		public Storage Storage { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string friendlyName)
		{
			this.FriendlyName = friendlyName;
		}

		public string FriendlyName { get; private set; }
	}

	public abstract class WebPart : Control
	{
		private ArrayList registeredInterfaces = new ArrayList();

		public string DetailLink { get; set; }

		// The names of the interfaces that the part registered, for the host to connect
		public ArrayList RegisteredInterfaces
		{
			get
			{
				return this.registeredInterfaces;
			}
		}

		public virtual void EnsureInterfaces()
		{
		}

		public virtual ConnectionRunAt CanRunAt()
		{
			return ConnectionRunAt.Server;
		}

		public virtual void PartCommunicationConnect(string interfaceName, WebPart connectedPart, string connectedInterfaceName, ConnectionRunAt runAt)
		{
		}

		public virtual void PartCommunicationInit()
		{
		}

		public virtual InitEventArgs GetInitEventArgs(string interfaceName)
		{
			return null;
		}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[0];
		}

		protected void RegisterInterface(string interfaceName, string interfaceType, int maxConnections, ConnectionRunAt runAtOptions,
			object interfaceObject, string interfaceClientReference, string menuLabel, string description)
		{
			// Only the name is kept; SharePoint also uses the other arguments to offer and limit
			// connections.
			this.registeredInterfaces.Add(interfaceName);
		}

		// The part's chrome, with a link to DetailLink where one is set, around its own content
		protected override void Render(HtmlTextWriter output)
		{
			output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-WPBody");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			if (!string.IsNullOrEmpty(this.DetailLink))
			{
				output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-WPTitle");
				output.AddAttribute(HtmlTextWriterAttribute.Href, this.DetailLink);
				output.RenderBeginTag(HtmlTextWriterTag.A);
				output.WriteEncodedText(this.GetType().Name);
				output.RenderEndTag();
			}
			this.RenderWebPart(output);
			output.RenderEndTag();
		}

		// Renders the part's child controls
		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
			this.RenderChildren(output);
		}
	}

	public abstract class ToolPart : Control
	{
		public string Title { get; set; }

		public ToolPane ParentToolPane
		{
			get
			{
				return this.Parent as ToolPane;
			}
		}

		public virtual void ApplyChanges()
		{
		}

		public virtual void SyncChanges()
		{
		}

		public virtual void CancelChanges()
		{
		}
	}

	// SharePoint's own panes for a part's common and custom properties
	public class WebPartToolPart : ToolPart
	{
	}

	public class CustomPropertyToolPart : ToolPart
	{
	}

	public class ToolPane : Control
	{
		public WebPart SelectedWebPart { get; set; }
	}
}
