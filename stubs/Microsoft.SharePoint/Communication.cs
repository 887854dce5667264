// Stand-in for SharePoint, the host program, which cannot be had here: the types of web part connections.
using System;

namespace Microsoft.SharePoint.WebPartPages.Communication
{
	public enum ConnectionRunAt
	{
		Server = 1
	}

	public delegate void CellConsumerInitEventHandler(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);

	public class InitEventArgs : EventArgs
	{
	}

	public class CellConsumerInitEventArgs : InitEventArgs
	{
		public string FieldName { get; set; }
	}

	public class CellProviderInitEventArgs : InitEventArgs
	{
	}

	public class CellReadyEventArgs : EventArgs
	{
		public object Cell { get; set; }
	}

	public interface ICellConsumer
	{
		event CellConsumerInitEventHandler CellConsumerInit;

		void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitArgs);

		void CellReady(object sender, CellReadyEventArgs cellReadyArgs);
	}
}
