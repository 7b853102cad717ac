/*
 * Event arguments that carry a finished command's outcome, error and details.
 */
using System;
using System.Data.OleDb;

namespace WeltaZo.Setup.Database.Import
{
	public class CommandEventArgs : EventArgs
	{		
		public Exception Error;
		public bool Success;
		public string LastAction;
		public string ConnectionString;
	}
}
