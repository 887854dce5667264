/*
 * Builds a navigation bar of hyperlinks to the pages in a chosen document library on the current
 * site, rendered as tabs or plain links, laid out horizontally or vertically, with an optional
 * home link first. CreateChildControls reads the library, sorts its items by a chosen column and
 * builds pageTable. When QueryString is set, each link ends in a "?name=%connectedValue%" marker.
 * At render the marker is replaced with a value from a connected cell provider or the current
 * request, or cut off when there is none. Any exception while building is stored and rendered as
 * encoded text instead of the table.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Utilities;

namespace EasyTabParts
{
	/// <summary>
	/// XmlRoot sets the XML namespace under which this web part's stored property values are
	/// serialized.
	/// </summary>
	[DefaultProperty("ShowHome")]
	[ToolboxData("<{0}:PageBrowser runat=server></{0}:PageBrowser>")]
	[XmlRoot(Namespace="TestLib")]
	public class PageBrowser : EasyStringConsumer
	{

		/// <summary>
		/// The defaults are shared by the field initializers and the DefaultValue attributes, so
		/// the two stay in step.
		/// </summary>
		const string defaultDocumentLibrary = "";
		const string defaultSortColumn = "ID";
		const bool defaultShowHome = false;
		const string defaultShowHomeTitle = "";
		const WPStyle defaultNavStyle = WPStyle.Tabs;
		const WPOrientation defaultNavOrientation = WPOrientation.Horizontal;
		const string defaultQueryString = "";
		const bool defaultLeaveEmptySpace = true;
		const string defaultSelectedTabCss = "ms-tabselected";
		const string defaultUnselectedTabCss = "ms-tabinactive";
		const string defaultTabBarCss = "ms-tabselected";

       		string documentLibrary = defaultDocumentLibrary;
        	string sortColumn = defaultSortColumn;
        	bool showHome = defaultShowHome;
        	string showHomeTitle = defaultShowHomeTitle;
        	WPStyle navStyle = defaultNavStyle;
        	WPOrientation navOrientation = defaultNavOrientation;
        	string queryString = defaultQueryString;

		bool leaveEmptySpace = defaultLeaveEmptySpace;
		string selectedTabCss = defaultSelectedTabCss;
		string unselectedTabCss = defaultUnselectedTabCss;
		string tabBarCss = defaultTabBarCss;

		/// <summary>
		/// pageTable is built in CreateChildControls and its link URLs are rewritten in
		/// RenderWebPart. haveError and errorMessage record a build failure so that rendering can
		/// report it instead.
		/// </summary>
		Table pageTable;
		bool haveError = false;
		string errorMessage = "";

		// Default constructor
        	public PageBrowser() : base()
        	{
        	}


        /// <summary>
        /// Shared storage makes this value the same for all users. Browsable(false) keeps it out of
        /// the generic property grid.
        /// </summary>
        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Document Library"),
        Category("Miscellaneous"),
        DefaultValue(defaultDocumentLibrary),
        Description("Document Library containing pages"),
        Browsable(false)
        ]

        public string DocumentLibrary
		{
			get
			{
				return this.documentLibrary;
			}
			set
			{
				this.documentLibrary = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Sort Column"),
        Category("Miscellaneous"),
        DefaultValue(defaultSortColumn),
        Description("Column to Sort By"),
        Browsable(false)
        ]

		public string SortColumn
		{
			get
			{
				return this.sortColumn;
			}
			set
			{
				this.sortColumn = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Show Home"),
        Category("Miscellaneous"),
        DefaultValue(defaultShowHome),
        Description("Enables link to main site page"),
        Browsable(false)
        ]

		public bool ShowHome 
		{
			get
			{
				return this.showHome;
			}
			set
			{
				this.showHome = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Show Home Title"),
        Category("Miscellaneous"),
        DefaultValue(defaultShowHomeTitle),
        Description("Title for link to main page"),
        Browsable(false)
        ]

		public string ShowHomeTitle
		{
			get
			{
				return this.showHomeTitle;
			}
			set
			{
				this.showHomeTitle = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Web Part Style"),
        Category("Miscellaneous"),
        DefaultValue(defaultNavStyle),
        Description("Controls style for rendering"),
        Browsable(false)
        ]

		public WPStyle NavStyle
		{
			get
			{
				return this.navStyle;
			}
			set
			{
				this.navStyle = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Web Part Orientation"),
        Category("Miscellaneous"),
        DefaultValue(defaultNavOrientation),
        Description("Controls vertical or horizontal orientation"),
        Browsable(false)
        ]

		public WPOrientation NavOrientation
		{
			get
			{
				return this.navOrientation;
			}
			set
			{
				this.navOrientation = value;
			}
		}

        [
        WebPartStorage(Storage.Shared),
        FriendlyName("Query String"),
        Category("Miscellaneous"),
        DefaultValue(defaultQueryString),
        Description("Query string to append to page references"),
        Browsable(false)
        ]

		public string QueryString
		{
			get
			{
				return this.queryString;
			}
			set
			{
				this.queryString = value;
			}
		}

		/// <summary>
		/// The custom tool part comes first, then the standard web part settings, then the generic
		/// custom-property part.
		/// </summary>
		public override ToolPart[] GetToolParts()
		{

			ToolPart[] toolParts = new ToolPart[3];

			PageBrowserToolPart customToolPart = new PageBrowserToolPart();
		        WebPartToolPart wptp = new WebPartToolPart(); 
		        CustomPropertyToolPart custom = new CustomPropertyToolPart();
	
			toolParts[0] = customToolPart;
		        toolParts[1] = wptp;
		        toolParts[2] = custom;
 
			return toolParts;
		}

		// Leave empty space to the right of the last tab
        	[
        	WebPartStorage(Storage.Personal),
        	FriendlyName("Leave Empty Space"),
        	Category("Miscellaneous"),
        	DefaultValue(defaultLeaveEmptySpace),
        	Description("Leaves empty space to the right of the last tab"),
        	Browsable(false)
        	]

		public bool LeaveEmptySpace
		{
			get
			{
				return this.leaveEmptySpace;
			}
			set
			{
				this.leaveEmptySpace = value;
			}
		}

        	/// <summary>
        	/// Personal storage lets each user keep their own CSS class names, unlike the shared
        	/// navigation settings above.
        	/// </summary>
        	[
        	WebPartStorage(Storage.Personal),
        	FriendlyName("Selected Tab CSS"),
        	Category("Miscellaneous"),
        	DefaultValue(defaultSelectedTabCss),
        	Description("CSS class for selected tabs"),
        	Browsable(false)
        	]

		public string SelectedTabCss
		{
			get
			{
				return this.selectedTabCss;
			}
			set
			{
				this.selectedTabCss = value;
			}
		}

        	[
        	WebPartStorage(Storage.Personal),
        	FriendlyName("Un-selected Tab CSS"),
        	Category("Miscellaneous"),
        	DefaultValue(defaultUnselectedTabCss),
        	Description("CSS class for inactive tabs"),
        	Browsable(false)
        	]

		public string UnselectedTabCss
		{
			get
			{
				return this.unselectedTabCss;
			}
			set
			{
				this.unselectedTabCss = value;
			}
		}

        	[
        	WebPartStorage(Storage.Personal),
        	FriendlyName("Tab Bar CSS"),
        	Category("Miscellaneous"),
        	DefaultValue(defaultTabBarCss),
        	Description("CSS class bars above and below the tabs"),
        	Browsable(false)
        	]

		public string TabBarCss
		{
			get
			{
				return this.tabBarCss;
			}
			set
			{
				this.tabBarCss = value;
			}
		}

		/// <summary>
		/// This overload takes an Exception and sets this class's own flag, not the base class's
		/// string-based error state.
		/// </summary>
		void HandleError(Exception ex)
		{
			this.haveError = true;
			this.errorMessage = ex.Message;
		}

		/// <summary>
		/// Writing the message and returning true lets RenderWebPart stop before touching
		/// pageTable, which may never have been assigned if building failed early.
		/// </summary>
		bool HaveError(HtmlTextWriter output)
		{
			if (this.haveError)
			{
				output.Write(SPEncode.HtmlEncode(this.errorMessage));
				return true;
			}

			return false;
		}

		// Gathers the page items, puts them in a sorted array list
		private class PageItem: IComparable
		{
			public string BaseName;
			public string Url;
			public object SortKey;

			/// <summary>
			/// The SortKey values are compared with Comparer.Default, so a null key sorts first.
			/// Values that cannot be compared make the sort throw, and CreateChildControls catches
			/// that and shows it as the error.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (!(obj is PageItem))
				{
					throw( new ArgumentException("Attempt to compare PageItem with incompatible class"));
				}

				PageItem op2 = (PageItem) obj;

				return(Comparer.Default.Compare(this.SortKey, op2.SortKey));
			}
		}
		
		/// <summary>
		/// Each library item is copied into a PageItem holding its display name, file URL and the
		/// raw value of SortColumn. The list is then sorted ascending by that value. ArrayList.Sort
		/// is not stable, so items with equal keys may come out in any order.
		/// </summary>
		ArrayList GetSortedPageItems(SPList pageLibrary)
		{
			ArrayList pageItems = new ArrayList();

			foreach(SPListItem pi in pageLibrary.Items)
			{
				PageItem item = new PageItem();
				SPFile file = pi.File;
				// A null BaseName throws here, and that surfaces as the web part's error message.
				item.BaseName = pi["BaseName"].ToString();
				item.Url = file.Url;
				item.SortKey = pi[SortColumn];
				
				pageItems.Add(item);
			}

			pageItems.Sort();

			return pageItems;
		}

		public enum WPStyle
		{
        		Links=0,
        		Tabs=1
		}

        	public enum WPOrientation
		{
        		Horizontal = 0,
        		Vertical = 1
		}

		/// <summary>
		/// The table shape depends on orientation. Horizontal puts every cell in one row that is
		/// added once at the end. Vertical puts each link in its own row, added as soon as the link
		/// is built. For example, vertical with the home link and 3 pages gives 4 rows of 1 cell;
		/// horizontal gives 1 row of 4 cells.
		/// </summary>
		protected override void CreateChildControls()
		{
			try
			{

			base.CreateChildControls();

        		// An unset library is the normal first-run state, so this message tells the user
        		// what to configure and is shown in place of the links.
        		if ( documentLibrary == "")
            			throw new Exception("Please modify this web part and select a document library  containing the pages you wish to navigate.");

			// The web part has some context, where it's been deployed.
			SPWeb web = SPControl.GetContextWeb(Context);

			// Get the URL of the site on which the web part is deployed.
			string siteUrl = web.Url;

			// Ensure that the web part builds its collection of lists based on the root folder.
			web.Lists.IncludeRootFolder = true;

			// Query the collection for the list designated by the user.
			SPList pageLibrary = web.Lists[this.documentLibrary];

			// set the <detaillink> so people can go directly to the library to manage the html
			this.DetailLink = siteUrl + "/" + pageLibrary.RootFolder.Url;


			pageTable = new Table();

			int cellCount = 0;

			TableRow tableRow = new TableRow();

			if (this.showHome)
			{
				TableCell linkCell = new TableCell();

				HyperLink link = new HyperLink();
				link.Text = showHomeTitle;
				// The home link points at the site's default page. Passing "default.aspx" to
				// DecorateCell means any request URL containing that text marks it as current.
				string navigateUrl = siteUrl + "/default.aspx";
				if (queryString != null && queryString !="")
				{
					// %connectedValue% is a placeholder that RenderWebPart later replaces or
					// strips. For QueryString "id" the link ends in "?id=%connectedValue%".
					navigateUrl = navigateUrl + "?" + queryString + "=%connectedValue%";
				}
				link.NavigateUrl = navigateUrl;

				DecorateCell(linkCell, "default.aspx");
				
				linkCell.Controls.Add(link);
				tableRow.Controls.Add(linkCell);


				cellCount++;
				if (this.navOrientation == WPOrientation.Vertical)
				{
					pageTable.Controls.Add(tableRow);
				}
			}

			ArrayList links = GetSortedPageItems(pageLibrary);

			foreach(object linkObj in links)
			{
				PageItem link = linkObj as PageItem;
				if (link != null)
				{
					// In horizontal mode the same row keeps collecting cells, so it already holds
					// the home cell if there is one.
					if (this.navOrientation == WPOrientation.Vertical)
					{
						tableRow = new TableRow();
					}

					TableCell linkCell = new TableCell();

					HyperLink lnk = new HyperLink();
					lnk.Text = link.BaseName;

					// file.Url is relative to the site, so joining it to siteUrl with "/" gives an
					// absolute link to the page.
					string navigateUrl = siteUrl + "/" + link.Url;
					if (queryString != null && queryString !="")
					{
						navigateUrl = navigateUrl + "?" + queryString + "=%connectedValue%";
					}

					lnk.NavigateUrl = navigateUrl;

					DecorateCell(linkCell, link.Url);
				
					linkCell.Controls.Add(lnk);
					tableRow.Cells.Add(linkCell);

					cellCount++;

					if (this.navOrientation == WPOrientation.Vertical)
					{
						pageTable.Controls.Add(tableRow);
					}
				}
			}

			// This runs even with no links, so Rows[0] always exists when DecorateTable indexes it
			// in horizontal mode.
			if (this.navOrientation == WPOrientation.Horizontal)
			{
				pageTable.Controls.Add(tableRow);
			}


			DecorateTable(pageTable);
			this.Controls.Add(pageTable);

			}
			catch(Exception ex)
			{
				// Storing the exception rather than rethrowing lets the page load, and the message
				// is shown in place of the navigation.
				HandleError(ex);
			}
		}

		/// <summary>
		/// A cell counts as current when the request URL contains pageUrl as a substring. For
		/// example, a request for ".../Pages/Intro.aspx?x=1" matches "Pages/Intro.aspx". Links
		/// style marks the current cell with an icon; Tabs style swaps between the selected and
		/// unselected CSS classes.
		/// </summary>
		private void DecorateCell(TableCell cell, string pageUrl)
		{
			if (navStyle == WPStyle.Links)
			{
 	            cell.Style.Add("display", "block");
                cell.Style.Add("padding-left", "8px");
                if (Page.Request.Url.ToString().IndexOf(pageUrl) >= 0)
                {
                    cell.Style.Add("background-image", "url(/_layouts/images/CURVIEW.GIF)");
                    cell.Style.Add("background-repeat", "no-repeat");
                    cell.Style.Add("background-position", "left center");
                }
			}
			else
			{
				// Tabs get a fixed 25px height. They are centered when side by side and
				// left-aligned when stacked.
				cell.Height = Unit.Pixel(25);
				if (navOrientation == WPOrientation.Horizontal)
				{
					cell.HorizontalAlign = HorizontalAlign.Center;
				}
				else
				{
					cell.HorizontalAlign = HorizontalAlign.Left;
				}

                if (Page.Request.Url.ToString().IndexOf(pageUrl) >= 0)
                {
                    cell.CssClass = selectedTabCss;
                }
                else
                {
                    cell.CssClass = unselectedTabCss;
                }

			}
		}

		/// <summary>
		/// Horizontal tabs split the full width evenly. For example, 4 cells each get 25%. With
		/// zero cells the double division gives infinity, but the loop then sets nothing.
		/// </summary>
		private void DecorateTable(Table pageTable)
		{
			pageTable.Width = Unit.Percentage(100.0);
			if (this.navStyle == WPStyle.Tabs)
			{
				pageTable.CellSpacing = 3;
				pageTable.CellPadding = 3;

				if (this.navOrientation == WPOrientation.Horizontal)
				{
					double cellWidth = 100.0 / pageTable.Rows[0].Cells.Count;

					foreach(TableCell cell in pageTable.Rows[0].Cells)
					{
						cell.Width = Unit.Percentage(cellWidth);
					}
				}
			}
		}



		protected override void  RenderWebPart(HtmlTextWriter output)
		{
			if (this.HaveError(output))
			{
				return;
			}

			try
			{
				// A value from a connected provider takes priority. Only when none has arrived is
				// the page's own query string parameter, named by QueryString, used instead. That
				// parameter may be missing, which gives null.
				string inputString = GetInputString();

				if (inputString == "")
				{
					// if no connected query string, see if we got one on this page
					if (queryString != "")
					{
						inputString = this.Page.Request.QueryString[queryString];
					}
				}

				// The value is URL-encoded before substitution, so characters such as spaces or
				// "&" cannot break the link's query string.
				if (inputString != null && inputString !="")
				{
					// replace all %connectedValue% markers with our input value
					foreach(TableRow row in this.pageTable.Rows)
					{
						foreach(TableCell cell in row.Cells)
						{
							// Every cell built here holds its hyperlink as its only child control,
							// so index 0 is the link.
							HyperLink link = cell.Controls[0] as HyperLink;
							if (link != null)
							{
								string url = link.NavigateUrl;
								link.NavigateUrl = url.Replace("%connectedValue%", SPEncode.UrlEncode(inputString));
							}
						}
					}
				}
				else
				{
					// replace all markers and following characters with nothing
					foreach(TableRow row in this.pageTable.Rows)
					{
						foreach(TableCell cell in row.Cells)
						{
							HyperLink link = cell.Controls[0] as HyperLink;
							if (link != null)
							{
								string url = link.NavigateUrl;
								// Only one "?" is ever appended after the page path, so cutting at
								// the first one removes the whole "name=%connectedValue%" part and
								// leaves the bare page URL.
								int markerPos = url.IndexOf("?");

								if (markerPos >= 0)
								{
									url = url.Substring(0, markerPos);
									link.NavigateUrl = url;
								}
							}
						}
					}

				}


				// Render web part header and footer, and call CreateChildControls.
				base.RenderWebPart(output);
				// The RenderWebPart method does not implement RenderContents.
				// Therefore, WebPart.RenderContents will be called and will
				// automatically render all child controls. 
			}
			catch(Exception ex)
			{
				// Exceptions during rendering are written as encoded text so that one failing part
				// does not break the rest of the page.
				output.Write(SPEncode.HtmlEncode(ex.Message));
			}
		}
    }
}
