/*
 * Runs the example program under mono as a separate process on a fresh temporary site for each
 * call, and checks the HTML it prints. Run builds the site and finds the built program by climbing
 * from the test's base directory. It passes the program the page, an optional --cell value and the
 * tool pane values in the pane's field order, and it fails unless the program exits with 0. Part,
 * Links and Count pick the part's table, its anchors and counts of literal text out of that HTML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EasyTabParts.Tests
{
	// Runs the example on a site of two libraries: Pages (Welcome, News, About, then Page4 and on,
	// written in that order) and _catalogs, the site's own files.
	public class PageBrowserTests
	{
		static string Run(params string[] args)
		{
			return Run(3, args);
		}

		static string Run(int pageCount, params string[] args)
		{
			// A new folder for each run, so runs share no files; it is deleted once the program
			// has exited, before the exit code is checked.
			string site = Path.Combine(Path.GetTempPath(), "easytabparts-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(site, "_catalogs"));
			string[] pages = { "Welcome.aspx", "News.aspx", "About.aspx" };
			for (int i = 0; i < pageCount; i++)
			{
				string page = Path.Combine(site, "Pages", i < pages.Length ? pages[i] : "Page" + (i + 1) + ".aspx");
				Directory.CreateDirectory(Path.GetDirectoryName(page));
				File.WriteAllText(page, "");
				// Write times are one minute apart in page order because the site numbers items by
				// last write: Welcome gets ID 1, News 2, About 3 and Page4 ID 4.
				File.SetLastWriteTimeUtc(page, new DateTime(2026, 1, 1).AddMinutes(i));
			}

			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs parent folders until one holds example/bin/EasyTabParts.Example.exe; if no
			// folder does, GetDirectoryName reaches null and Path.Combine throws.
			while (!File.Exists(Path.Combine(dir, "example", "bin", "EasyTabParts.Example.exe")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			// Every argument is quoted, so an empty tool pane value stays an argument of its own
			// and the values after it keep their positions.
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(dir, "example", "bin", "EasyTabParts.Example.exe") + "\" \"" + site + "\" \"" + string.Join("\" \"", args) + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process example = Process.Start(start))
			{
				string html = example.StandardOutput.ReadToEnd();
				example.WaitForExit();
				Directory.Delete(site, true);
				Assert.Equal(0, example.ExitCode);
				return html;
			}
		}

		// The PageBrowser part's own table
		static string Part(string html)
		{
			int start = html.IndexOf("class=\"ms-WPTitle\"");
			return html.Substring(start, html.IndexOf("</table>", start) - start);
		}

		static string[] Links(string part)
		{
			return Regex.Matches(part, "<a href=\"([^\"]*)\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
		}

		static int Count(string text, string what)
		{
			return Regex.Matches(text, Regex.Escape(what)).Count;
		}

		[Fact]
		public void ShowsTheLibrarysPagesInSortOrderAsTabsAcrossOrLinksDown()
		{
			// With the box checked, "Home" adds a link to default.aspx ahead of the pages, so four
			// tabs share the row at 25% width each.
			string tabs = Part(Run("Pages/News.aspx", "Pages", "ID", "on", "Home", "tabs", "horizontal", ""));
			Assert.Equal(new[] { "Home http://localhost/default.aspx", "Welcome http://localhost/Pages/Welcome.aspx",
				"News http://localhost/Pages/News.aspx", "About http://localhost/Pages/About.aspx" }, Links(tabs));
			Assert.Equal(1, Count(tabs, "<tr>"));
			Assert.Equal(1, Count(tabs, "class=\"ms-tabselected\""));
			Assert.Contains("class=\"ms-tabselected\" align=\"center\" style=\"height:25px;width:25%;\"><a href=\"http://localhost/Pages/News.aspx\"", tabs);
			Assert.Equal(3, Count(tabs, "class=\"ms-tabinactive\""));

			// Sorting by Title gives About, News, Welcome; with the box left empty, no Home link
			// appears even though "Home" is given.
			string links = Part(Run("Pages/News.aspx", "Pages", "Title", "", "Home", "links", "vertical", ""));
			Assert.Equal(new[] { "About", "News", "Welcome" }, Links(links).Select(l => l.Split(' ')[0]));
			Assert.Equal(3, Count(links, "<tr>"));
			Assert.Equal(1, Count(links, "CURVIEW.GIF"));
			Assert.Contains("CURVIEW.GIF);background-repeat:no-repeat;background-position:left center;\"><a href=\"http://localhost/Pages/News.aspx\"", links);
			Assert.DoesNotContain("class=", links.Substring(links.IndexOf("<table")));

			// Ten pages sorted by ID end with Page10, where ordinal name order would put it before
			// Page4.
			string ten = Part(Run(10, "Pages/News.aspx", "Pages", "ID", "", "", "links", "vertical", ""));
			Assert.Equal(new[] { "Welcome", "News", "About", "Page4", "Page5", "Page6", "Page7", "Page8", "Page9", "Page10" },
				Links(ten).Select(l => l.Split(' ')[0]));
		}

		[Fact]
		public void PassesTheConnectedValueOrThePagesOwnAlongEveryLink()
		{
			string[] settings = { "Pages", "ID", "on", "Home", "links", "horizontal", "item" };
			// --cell connects the provider, so its value replaces the query's item=42 and is
			// URL-encoded, "a b&c" becoming a+b%26c; the provider prints the field name the part
			// asked for.
			string connected = Run(new[] { "Pages/News.aspx?item=42", "--cell", "a b&c" }.Concat(settings).ToArray());
			Assert.All(Links(Part(connected)), l => Assert.EndsWith(".aspx?item=a+b%26c", l));
			Assert.Matches(">\\s*Cell Data\\s*</div>", connected);

			// When nothing is connected, each link carries only the page's own item value and
			// drops other=1; without item in the query, links get no query at all.
			string own = Run(new[] { "Pages/News.aspx?item=42&other=1" }.Concat(settings).ToArray());
			Assert.All(Links(Part(own)), l => Assert.EndsWith(".aspx?item=42", l));
			Assert.DoesNotMatch("Cell Data", own);
			Assert.All(Links(Part(Run(new[] { "Pages/News.aspx?other=1" }.Concat(settings).ToArray()))), l => Assert.EndsWith(".aspx", l));
		}

		[Fact]
		public void SettingsPaneListsDeletableLibrariesAndVisibleColumnsWithThePartsValues()
		{
			// With no pane values the pane shows the part's defaults; _catalogs is left out
			// because its name starts with "_", and of the four fields only ID and Title are
			// offered.
			string html = Run("Pages/News.aspx");
			Assert.Matches("<select name=\"ctl\\d+\">\\s*<option value=\"Pages\">Pages</option>\\s*</select>", html);
			Assert.Matches("<select name=\"ctl\\d+\">\\s*<option selected=\"selected\" value=\"ID\">ID</option>\\s*<option value=\"Title\">Title</option>\\s*</select>", html);
			Assert.Matches("value=\"tabs\" checked=\"checked\"", html);
			Assert.Matches("value=\"horizontal\" checked=\"checked\"", html);
			Assert.DoesNotMatch("type=\"checkbox\"[^>]*checked", html);
		}

		[Fact]
		public void AskForALibraryUntilTheSettingsAreApplied()
		{
			// Until a library is applied, the part shows this prompt, double space included.
			Assert.Contains("Please modify this web part and select a document library  containing the pages you wish to navigate.", Run("Pages/News.aspx"));
		}
	}
}
