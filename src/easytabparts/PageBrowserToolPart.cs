using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace EasyTabParts
{
	//Page Browser ToolPart
	public class PageBrowserToolPart : Microsoft.SharePoint.WebPartPages.ToolPart
	{
		private Label selectorLabel;
		private DropDownList docLibSelector;
		private Label sortSelectorLabel;
		private DropDownList sortColumnSelector;
		private Label checkBoxPrefixLabel;
		private CheckBox showHomeCheckBox;
		private Label homeTitleLabel;
		private TextBox homeTitleTextBox;
		private Label styleLabel;
		private RadioButtonList navStyleRBList;
		private Label orientationLabel;
		private RadioButtonList navOrientationRBList;
		private Label queryStringLabel;
		private TextBox queryStringTextBox;


		public PageBrowserToolPart()
		{
			this.Title = "Page Browser Settings";
		}

		// Called when the user clicks on the OK or Apply buttons of the tool pane
		public override void ApplyChanges()				
		{	
			// ApplyChanges writes nothing unless the selected part is a PageBrowser. This must
			// match the check in CreateChildControls, because the controls read below are only
			// created when that check passes.
			PageBrowser pageBrowser = this.ParentToolPane.SelectedWebPart as PageBrowser;
			if (pageBrowser != null)
			{	
				// get the new document library to be displayed
				string newDocLibName = docLibSelector.SelectedValue;
				// store the value in the web part
				pageBrowser.DocumentLibrary = newDocLibName;
				// same for sort column selection
				pageBrowser.SortColumn = sortColumnSelector.SelectedValue;
				// show home check box
				pageBrowser.ShowHome = showHomeCheckBox.Checked;
				// home page title
				pageBrowser.ShowHomeTitle = homeTitleTextBox.Text;
				// query string
				pageBrowser.QueryString = queryStringTextBox.Text;
				// nav style
				if(navStyleRBList.SelectedValue == "links")
					pageBrowser.NavStyle = EasyTabParts.PageBrowser.WPStyle.Links;
				else
					pageBrowser.NavStyle = EasyTabParts.PageBrowser.WPStyle.Tabs;
				// nav orientation
				if(navOrientationRBList.SelectedValue == "horizontal")
					pageBrowser.NavOrientation = EasyTabParts.PageBrowser.WPOrientation.Horizontal;
				else
					pageBrowser.NavOrientation = EasyTabParts.PageBrowser.WPOrientation.Vertical;
			}
		}

		// called when the tool pane is opened	
		public override void SyncChanges()
		{
		}

		// called when the user clicks on the Cancel button of the tool pane
		public override void CancelChanges()
		{
		}

		// Called when the ToolPart is initially displayed –or- 
		// reset after each post back.
		protected override void CreateChildControls()
		{
			// Always call the base class method.
			base.CreateChildControls();
			
			// Controls are built only for a PageBrowser, so for any other part the tool part stays
			// empty apart from what the base class adds.
			PageBrowser pageBrowser = this.ParentToolPane.SelectedWebPart as PageBrowser;
			if (pageBrowser != null)
			{
				// Add message label controls.
				selectorLabel = new Label();
				// Label text is rendered without HTML encoding, so the leading "<br>" acts as a
				// line break between controls.
				selectorLabel.Text = "<br>Document Library: ";
				Controls.Add(selectorLabel);
				
				// Add label and dropdownlist for document library
				docLibSelector = new DropDownList();
				SPWeb web = SPControl.GetContextWeb(Context);
				// This is a fallback so the Fields loop below always has a list. If no deletable
				// document library exists, the sort columns come from this first list, which may
				// not appear in the library drop-down.
				SPList docLibToSort = web.Lists[0];
				// Get a list of document libraries for the drop down selector.
				foreach (SPList docLib in web.Lists)
				{
					if (docLib.BaseType == SPBaseType.DocumentLibrary)
					{
						// Excluding any doc lib that we can't modify (delete),
						// which leaves out the system libraries.
						if (docLib.AllowDeletion == true) 
						{
							string docLibTitle = docLib.Title;
							// The title serves as both the display text and the value, so
							// DocumentLibrary stores a library title, not an ID or URL.
							ListItem docLibItem = new ListItem(docLibTitle, docLibTitle);
							docLibSelector.Items.Add(docLibItem);
							// Until the part's own library is reached, the first one listed is shown selected
							if (docLibSelector.Items.Count == 1)
							{
								docLibToSort = docLib;
							}
							if(docLibItem.Value == pageBrowser.DocumentLibrary)
							{  
								docLibItem.Selected=true;
								// This looks the library up again by title, so the sort columns
								// follow the library currently stored in the part.
								docLibToSort = web.Lists[docLibItem.Value];
							}
						}
					}
				}
				Controls.Add(docLibSelector);
			
				// Add label and dropdownlist for sort column.
				sortSelectorLabel = new Label();
				sortSelectorLabel.Text = "<br>Sort Column: ";
				Controls.Add(sortSelectorLabel);
				
				sortColumnSelector = new DropDownList();
				// get a list of columns to display in the sort column drop down selector
				foreach (SPField field in docLibToSort.Fields)
				{
					// exempt some internal fields and system fields that no one wants to see.
					if (!IsHiddenField(field))
					{
						string sortColumnTitle = field.Title;
						string sortColumnValue = field.InternalName;
						// The value is the internal name, so SortColumn stores internal names such
						// as "Title", not display titles.
						ListItem sortColumnItem = new ListItem(sortColumnTitle, sortColumnValue);
						sortColumnSelector.Items.Add(sortColumnItem);
						// If the stored column is not listed, the drop-down shows its first item,
						// and that item is saved on the next Apply.
						if(sortColumnItem.Value == pageBrowser.SortColumn)
						{  	
							sortColumnItem.Selected=true;
						}
					}
				}
				Controls.Add(sortColumnSelector);
				
				// Add label and checkbox for show home
				checkBoxPrefixLabel = new Label();
				checkBoxPrefixLabel.Text = "<br>";
				Controls.Add(checkBoxPrefixLabel);
				
				showHomeCheckBox = new CheckBox();
				showHomeCheckBox.Text = "Show Link to Main Page";
				showHomeCheckBox.Checked = pageBrowser.ShowHome;
				Controls.Add(showHomeCheckBox);
				
				// Add label and textbox for home title
				homeTitleLabel = new Label();
				homeTitleLabel.Text = "<br>Title for Main Page: ";
				Controls.Add(homeTitleLabel);
				
				homeTitleTextBox = new TextBox();
				homeTitleTextBox.Text = pageBrowser.ShowHomeTitle;
				Controls.Add(homeTitleTextBox);
				
				//Radiobutton list for nav style
				styleLabel = new Label();
				styleLabel.Text = "Navigation Style";
				Controls.Add(styleLabel);
				
				navStyleRBList = new RadioButtonList();
				// The values "links" and "horizontal" must match the string tests in ApplyChanges.
				// Any other value is saved as Tabs or Vertical.
				navStyleRBList.Items.Add(new ListItem("Links","links"));
				navStyleRBList.Items.Add(new ListItem("Tabs","tabs"));
				if(pageBrowser.NavStyle == PageBrowser.WPStyle.Links)
					navStyleRBList.SelectedIndex = 0;
				else
					navStyleRBList.SelectedIndex = 1;
				Controls.Add(navStyleRBList);
				
				//Radiobutton list for orientation
				orientationLabel = new Label();
				orientationLabel.Text = "Orientation";
				Controls.Add(orientationLabel);
				
				navOrientationRBList = new RadioButtonList();
				navOrientationRBList.Items.Add(new ListItem("Horizontal","horizontal"));
				navOrientationRBList.Items.Add(new ListItem("Vertical","vertical"));
				if(pageBrowser.NavOrientation == PageBrowser.WPOrientation.Horizontal)
					navOrientationRBList.SelectedIndex = 0;
				else
					navOrientationRBList.SelectedIndex = 1;
				Controls.Add(navOrientationRBList);
				
				queryStringLabel = new Label();
				queryStringLabel.Text = "Query String for Connected Data:<br>";
				Controls.Add(queryStringLabel);
				
				queryStringTextBox = new TextBox();
				queryStringTextBox.Text = pageBrowser.QueryString;
				Controls.Add(queryStringTextBox);
				
				
			} // end of pagebrowser if
		} //end of createchildcontrols

		//This is needed above (in CreateChildControls) in order to filter a certain number of
		//internal fields and system fields from the list of sort columns.
		private bool IsHiddenField(SPField field)
		{
			// Entries are compared exactly and case-sensitively against InternalName. "_x0020_" is
			// how SharePoint encodes a space in internal names.
			string[] exemptLabelArray = {
							"Created",
							"Author",
							"Modified",
							"Editor",
							"_ModerationStatus",
							"_ModerationComments",
							"FileRef",
							"FileDirRef",
							"Last_x0020_Modified",
							"Created_x0020_Date",
							"File_x0020_Size",
							"FSObjType",
							"CheckedOutUserId",
							"FileLeafRef",
							"VirusStatus",
							"CheckedOutTitle",
							"LinkCheckedOutTitle",
							"Modified_x0020_By",
							"Created_x0020_By",
							"owshiddenversion",
							"File_x0020_Type",
							"HTML_x0020_File_x0020_Type",
							"_SourceUrl",
							"_SharedFileIndex",
							"EncodedAbsUrl",
							"LinkFilenameNoMenu",
							"LinkFilename",
							"SelectTitle",
							"SelectFilename",
							"Edit",
							"DocIcon",
							"ServerUrl",
							"EncodeAbsUrl",
							"BaseName",
							"FileSizeDisplay",
							"InstanceID",
							"Order"
						};

			string fieldInternalName = field.InternalName;
			for (int i = exemptLabelArray.GetLowerBound(0); i <= exemptLabelArray.GetUpperBound(0); i++)
			{
				if (fieldInternalName == exemptLabelArray[i])
				{
					return true;
				}
			}
			return false;
		}
	}//end PageBrowserToolPart
}
