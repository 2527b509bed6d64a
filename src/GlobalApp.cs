/*
 * Gathers the program's shared static state in one place: the settings of a migration job, the
 * per-mailbox and per-folder counts sent to the licence server, imported CSV mapping rows, counted
 * source folders, thread control flags, the licence session and values read from App.config. The
 * job struct is held twice, once for the forms and once for the running threads. LogManager writes
 * timestamped lines through the shared trace listener. That listener must be assigned before the
 * first log call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;

namespace QuavaVex
{
	public partial class JobForm : Form
	{
		/// <summary>
		/// Holds one mailbox's mapping and progress, with every value except Priority kept as a
		/// string, so counts and dates arrive here already formatted as text.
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

	/// <summary>
	/// State shared by the forms and the migration threads: the selected job, the job the threads run,
	/// the licence session and the values of the vendor that App.config holds.
	/// </summary>
	public static class GlobalApp
	{
		public struct structjob
		{
			public string job_name, targetType, sourceType, ExEmail, EncryptPassEX, ExIP, ConnType, M365Email, ClientId, TenantId,
				EncryptSecretM365, M365MannualRegistration, M365AutoRegistration, GlobalServiceToken, IndividualServiceToken,
				JobState, JobGUID, CreateDate, lastjobId, chksourceadmin, TargetLocation, MoveToFolder;
			public int MaxConcourncey, CurrentJobId;
			public byte AutoSplit, InputTypeCSV, DateFilter, EmailFilter, ContactFilter, CalenderFilter, TaskFilter, NotesFilter,
				JournalFilter, JunkEmailFilter, DeletedFilter, DraftFilter;
			public DateTime StartDate, EndDate;
		}

		/// <summary>What one mailbox, and the folder in work, report to the licence server.</summary>
		public class structCloudData
		{
			public int iJobid, iMailboxTotal, iMailboxMigrated, iMailboxFailed, iMailboxFilter, iMailboxAlreadyMigrated,
				iFolderTotal, iFolderMigrated, iFolderFailed, iFolderFilter, iFolderAlreadyMigrated;
			public byte bFailed, bTargetServerType;
			public string sJobGuid, sJobName, sMailboxMigrationGuid, sFolderGuid, sFolderPath, sourceFilePath, targetEmail,
				targetMailboxType, sStatus, startDate, endDate;
		}

		/// <summary>One row of an imported mapping CSV; mapError is "" while the row is valid.</summary>
		public struct structMappedCSV
		{
			private string _mapError;
			public string sourceFilePath, targetMailboxEmail, targetMailboxType;
			/// <summary>
			/// A default structMappedCSV has a null _mapError, and the getter turns that into "",
			/// so a row that has never been assigned an error still reads as valid.
			/// </summary>
			public string mapError { get { return _mapError ?? ""; } set { _mapError = value; } }
		}

		/// <summary>A source folder counted by GetTotalItemCount, keyed by its entry id in FolderMap.</summary>
		public class FolderInfoDataAspose
		{
			public string EntryID, Name, DisplayName;
			public int TotalItems;
		}

		public static structjob mCurrentJob;
		/// <summary>
		/// structjob is a value type, so assigning mCurrentJob to mThreadJob copies every field,
		/// and later edits to the selected job do not reach the copy the threads use.
		/// </summary>
		public static structjob mThreadJob;
		public static Dictionary<string, FolderInfoDataAspose> FolderMap = new Dictionary<string, FolderInfoDataAspose>();
		public static List<structMappedCSV> mappedCSVList = new List<structMappedCSV>();

		public static TextWriterTraceListener mLogHandle;
		/// <summary>
		/// These flags are volatile so that a value written on one thread is read fresh on another,
		/// not taken from a cached copy.
		/// </summary>
		public static volatile bool stopThread;
		public static volatile bool isjobRunning;
		public static bool bPartialComplete;
		public static bool bDemo;
		public static DateTime CurrentdateTime, JobEndDateTime;
		public static string sLoadingFormTitle = "", sLoadingFormText = "", sTextJobComplete = "";
		public static string MachineHash = "";

		public static string _authToken = "", _authUser = "", _authPass = "", _authGroupKey = "";
		public static int _authLicense;

		public static string Auto_SourceAppEmailID = "", Auto_SourceappId = "", Auto_SourcetenantId = "", Auto_SourceclientSecretValue = "";
		public static bool IsSource_AutoAppValidate;

		/// <summary>
		/// These initializers run once, when GlobalApp is first used, and AppSettings returns null
		/// for any key that is not present.
		/// </summary>
		public static string baseURL = ConfigurationManager.AppSettings["baseURL"];
		public static string PRODUCT_CODE = ConfigurationManager.AppSettings["ProductCode"];
		public static string APPLICATION_ID = ConfigurationManager.AppSettings["ApplicationId"];
		public static string subkey = ConfigurationManager.AppSettings["RegistrySubkey"];
		public static string sProductName = ConfigurationManager.AppSettings["ProductName"];
		public static string encryptionKey = ConfigurationManager.AppSettings["EncryptionKey"];
		/// <summary>
		/// The comparison is exact and case-sensitive, so "True", "1" or a missing key all leave
		/// encryption off.
		/// </summary>
		public static bool useEncryption = ConfigurationManager.AppSettings["UseEncryption"] == "true";
	}

	public class LogManager
	{
		/// <summary>
		/// Adds a 12-hour timestamp with an AM/PM marker and a " - " separator before the text. It
		/// flushes after every line so the log is complete even if the process stops soon after. It
		/// throws NullReferenceException if mLogHandle has not been assigned.
		/// </summary>
		public static void Logs(string text)
		{
			string sMSG = DateTime.Now.ToString("[MM/dd/yyyy hh:mm:ss tt] - ") + text;
			GlobalApp.mLogHandle.WriteLine(sMSG);
			GlobalApp.mLogHandle.Flush();
		}
	}
}
