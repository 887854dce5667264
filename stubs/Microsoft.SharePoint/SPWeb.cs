// Stand-in for SharePoint, the host program, which cannot be had here: a site opened on a folder
// of this machine. Each subfolder is a document library and each file in it an item.
using System;
using System.Collections;
using System.IO;

namespace Microsoft.SharePoint
{
	/// <summary>
	/// Imitates SharePoint's site, list and item classes over a folder on this machine: each
	/// subfolder becomes a list, taken in ordinal name order, and each file in it becomes an item
	/// whose ID, Title, BaseName and FileLeafRef come from the file. Every list reports itself as a
	/// document library, unlike SharePoint, where BaseType follows the list's template.
	/// </summary>
	public enum SPBaseType
	{
		DocumentLibrary = 1
	}

	public class SPWeb
	{
		public SPWeb(string folder, string url)
		{
			this.Url = url;
			this.Lists = new SPListCollection(folder);
		}

		public string Url { get; private set; }

		public SPListCollection Lists { get; private set; }
	}

	public class SPListCollection : IEnumerable
	{
		private ArrayList lists = new ArrayList();

		internal SPListCollection(string folder)
		{
			string[] libraryFolders = Directory.GetDirectories(folder);
			Array.Sort(libraryFolders, StringComparer.Ordinal);
			foreach (string libraryFolder in libraryFolders)
			{
				this.lists.Add(new SPList(libraryFolder));
			}
		}

		public bool IncludeRootFolder { get; set; }

		public SPList this[int index]
		{
			get
			{
				return (SPList) this.lists[index];
			}
		}

		public SPList this[string title]
		{
			get
			{
				foreach (SPList list in this.lists)
				{
					if (list.Title == title)
					{
						return list;
					}
				}
				throw new ArgumentException("List '" + title + "' does not exist at this site.");
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.lists.GetEnumerator();
		}
	}

	public class SPList
	{
		private string folder;

		internal SPList(string folder)
		{
			this.folder = folder;
			this.Title = Path.GetFileName(folder);
			this.RootFolder = new SPFolder(this.Title);
		}

		public string Title { get; private set; }

		public SPBaseType BaseType
		{
			get
			{
				return SPBaseType.DocumentLibrary;
			}
		}

		// A library whose name starts with "_" holds the site's own files and cannot be deleted
		public bool AllowDeletion
		{
			get
			{
				return !this.Title.StartsWith("_");
			}
		}

		public SPFolder RootFolder { get; private set; }

		// Items are numbered in the order in which their files were last written
		public SPListItem[] Items
		{
			get
			{
				FileInfo[] files = new DirectoryInfo(this.folder).GetFiles();
				Array.Sort(files, delegate(FileInfo a, FileInfo b)
				{
					int order = a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc);
					return order != 0 ? order : string.CompareOrdinal(a.Name, b.Name);
				});
				SPListItem[] items = new SPListItem[files.Length];
				for (int i = 0; i < files.Length; i++)
				{
					Hashtable values = new Hashtable();
					values["ID"] = i + 1;
					values["Title"] = values["BaseName"] = Path.GetFileNameWithoutExtension(files[i].Name);
					values["FileLeafRef"] = files[i].Name;
					items[i] = new SPListItem(values, new SPFile(this.Title + "/" + files[i].Name));
				}
				return items;
			}
		}

		public SPField[] Fields
		{
			get
			{
				return new SPField[] { new SPField("ID"), new SPField("Title"), new SPField("BaseName"), new SPField("FileLeafRef") };
			}
		}
	}

	public class SPListItem
	{
		private Hashtable values;

		internal SPListItem(Hashtable values, SPFile file)
		{
			this.values = values;
			this.File = file;
		}

		public object this[string fieldName]
		{
			get
			{
				if (!this.values.ContainsKey(fieldName))
				{
					throw new ArgumentException("Column '" + fieldName + "' does not exist.");
				}
				return this.values[fieldName];
			}
		}

		public SPFile File { get; private set; }
	}

	public class SPFile
	{
		internal SPFile(string url)
		{
			this.Url = url;
		}

		public string Url { get; private set; }
	}

	public class SPFolder
	{
		internal SPFolder(string url)
		{
			this.Url = url;
		}

		public string Url { get; private set; }
	}

	public class SPField
	{
		internal SPField(string name)
		{
			this.Title = name;
			this.InternalName = name;
		}

		public string Title { get; private set; }

		public string InternalName { get; private set; }
	}
}
