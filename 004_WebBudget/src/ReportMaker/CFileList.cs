/*
 * Keeps an ordered list of FileRec values (path, name, content) in an ArrayList. Callers add
 * records and read each field back by zero-based position.
 */
using System;
using System.Collections;
using System.Web;

namespace ReportMaker 
{
	[Serializable]
	public class CFileList 
	{
		private ArrayList items;

		public CFileList() {
			items = new ArrayList();
		}

		public void add(FileRec file) {
			items.Add(file);
		}

		public int count() {
			return items.Count;
		}

		public string getFileRecName(int number) {
			// The index must be below count(), and the stored item must be a FileRec, or the
			// access or the cast throws.
			return ((FileRec)items[number]).name;
		}

		public string getFileRecPath(int number) {
			return ((FileRec)items[number]).path;
		}

		public string getFileRecContent(int number) {
			return ((FileRec)items[number]).content;
		}
  
		public struct FileRec {
			public string path;
			public string name;
			public string content;
		}
	}
}
