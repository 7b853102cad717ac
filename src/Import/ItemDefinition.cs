/*
 * Holds four read-only strings that configure an ItemImport form: the target table, the export
 * file's base name, the browse dialog's file filter and the window title.
 */
using System;

namespace WeltaZo.Setup.Database.Import
{
	public class ItemDefinition
	{
		public readonly String TableName;
		public readonly String FriendlyName;
		public readonly String FileFilter;
		public readonly String Title;
		public ItemDefinition(string tableName, string friendlyName, string fileFilter, string title)
		{
			this.TableName = tableName;
			this.FriendlyName = friendlyName;
			this.FileFilter = fileFilter;
			this.Title = title;
		}
	}
}
