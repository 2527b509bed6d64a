using System;
using System.Windows.Forms;

namespace QuavaVex
{
	public partial class JobForm : Form
	{
		/// <summary>
		/// Holds one mapping row. Counts and dates are kept as strings, so any arithmetic or date
		/// ordering must parse them first.
		/// </summary>
		public class MailboxMappingRow
		{
			public string mJob_Name { get; set; }
			public int Priority { get; set; }
			public string SourceFilePath { get; set; }
			public string TargetMailbox { get; set; }
			public string MailboxType { get; set; }
			public string Editcolumn { get; set; }
			public string DestinationPath { get; set; }
			public string OutputPSTName { get; set; }
			public string Remove { get; set; }
			public string Action { get; set; }
			public string PublicFolder { get; set; }
			public string ExportingTo { get; set; }
			public string MoveToFolder { get; set; }
			public string bMigrationStatus { get; set; }
			public string btotalItems { get; set; }
			public string bMigrationProcess { get; set; }
			public string bmigratedItems { get; set; }
			public string bfailedItems { get; set; }
			public string bfilteredItems { get; set; }
			public string balreadyMigrated { get; set; }
			public string bStartDate { get; set; }
			public string bEndDate { get; set; }
			public string bMigrationState { get; set; }
			public string mailboxGuid { get; set; }
		}
	}

	public class LogManager
	{
		public static void Logs(string text)
		{
			// The "hh" and "tt" give a 12-hour clock with AM/PM, so sorting lines as text does not
			// follow time order.
			string sMSG = DateTime.Now.ToString("[MM/dd/yyyy hh:mm:ss tt] - ") + text;
			GlobalApp.mLogHandle.WriteLine(sMSG);
			// Flushing after each line keeps the log file current if the process ends abruptly.
			GlobalApp.mLogHandle.Flush();
		}
	}
}
