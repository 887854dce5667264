using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace EasyTabParts
{
	/// <summary>
	/// Abstract base for web parts that take one string value from a connected cell provider. The
	/// value stays empty until a provider calls CellReady.
	/// </summary>
	public abstract class EasyStringConsumer: Microsoft.SharePoint.WebPartPages.WebPart, ICellConsumer
	{
		private string receivedValue = "";
		private int _cellConnectedCount = 0;
		private string _cellName = "Cell Data";
		private bool errorSet = false;
		private string errorMessage = "";

		protected string GetInputString()
		{
			return this.receivedValue;
		}

		public event CellConsumerInitEventHandler CellConsumerInit;	//Event handler (from consumer to provider	this)
		public override void EnsureInterfaces()
		{
			// register ways to talk to this web part
			try 
			{
		        	// The interface name must match the strings checked in
		        	// PartCommunicationConnect and GetInitEventArgs, or connections are neither
		        	// counted nor answered.
		        	base.RegisterInterface("CellConsumer_WPQ_", "ICellConsumer", -1, ConnectionRunAt.Server, this, "CellConsumer_WPQ_", "Cell Consumer", "Consumes a cell of data" );
			} 
			catch ( System.Security.SecurityException se)
			{
				// The security failure is recorded, not rethrown, so RenderWebPart shows the
				// encoded message in place of the part.
				this.HandleError(se.Message);
			}
		}

		// This web part can only run on the server.
		public override ConnectionRunAt CanRunAt()
		{
			return ConnectionRunAt.Server;
		}

		// Indicates that a consumer can receive data from a cell provider.
		public override void PartCommunicationConnect(String interfaceName, Microsoft.SharePoint.WebPartPages.WebPart connectedPart,
		String connectedInterfaceName, ConnectionRunAt runAt)
		{
			this.EnsureChildControls();
			if ( interfaceName == "CellConsumer_WPQ_")
			{
				// CellConsumerInit is raised in PartCommunicationInit only when at least one
				// connection was counted here.
				this._cellConnectedCount++;
			}
		}


		// Called when web parts are being connected - tells them to talk to each other
		public override void PartCommunicationInit()
		{
			// Verify that this instance is a consumer for cell data.
			if ((this._cellConnectedCount > 0) && (this.CellConsumerInit != null))
			{
				// Create the event arguments.
				CellConsumerInitEventArgs cellConsumerInitArgs = new CellConsumerInitEventArgs();
				// Specify the field name as an event argument.
				cellConsumerInitArgs.FieldName = this._cellName;
				// Call CellProviderInit to pass the field name.
				this.CellConsumerInit(this, cellConsumerInitArgs);
			}
		}


		// Pass the cell field name to connected cell providers.
		public override InitEventArgs GetInitEventArgs(string interfaceName)
		{
			if (interfaceName == "CellConsumer_WPQ_")
			{
				this.EnsureChildControls();

				CellConsumerInitEventArgs cellConsumerInitArgs = new CellConsumerInitEventArgs();
				cellConsumerInitArgs.FieldName = this._cellName;
				return cellConsumerInitArgs;
			}
			return null;
		}

		// Called by a provider to trigger cell field name verification
		public void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitArgs)
		{
		}

		// Called by a cell provider to send a cell.
		public void CellReady(object sender,  CellReadyEventArgs cellReadyArgs)
		{
			if (cellReadyArgs.Cell != null)
			{
				// A null cell keeps the previous value, which starts as an empty string.
				this.receivedValue = cellReadyArgs.Cell.ToString();
			}
		}

		protected void HandleError(string message)
		{
			this.errorSet = true;
			this.errorMessage = message;

		}

		// Called when it's time for the Web Part to render its content.
		protected override void RenderWebPart(HtmlTextWriter output)
		{
			// An error replaces the whole part. The message is HTML-encoded because it can come
			// from exception text.
			if (!this.errorSet)
				base.RenderWebPart(output);
			else
				output.Write(SPEncode.HtmlEncode(this.errorMessage));
		}

	}
}
