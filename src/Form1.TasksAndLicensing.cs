/*
 * Copies an Aspose MapiTask from an OST source into an Exchange mailbox over EWS, and also holds
 * the form's login, logout and close handlers, along with helpers for machine identity,
 * connectivity checks, hex and AES string encoding, and signed license requests. CopyTasks looks
 * up the target folder in the shared ostData map, maps the task's fields, recurrence and priority
 * onto an EWS Task, stages attachments as temp files, saves, and on failure picks a retry by the
 * text of the error. LicenseAvailable sends an optionally encrypted, HMAC-signed request and
 * writes the matching license count and group key into GlobalApp, whose token the login handler
 * also reads and clears. The hex helpers pair with AesEncrypt and AesDecrypt, so EncryptAndEncode
 * and DecodeAndDecrypt round-trip a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Aspose.Email.Mapi;

using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;

using Newtonsoft.Json;



namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Copies a task into the target folder of the mailbox
        /// </summary>
        public bool CopyTasks(MapiTask mapi, ExchangeService service, string Folderpath, string ostpath)
        {
            // Stays null unless ostData has an entry keyed exactly by ostpath whose list holds a
            // FolderInfoData with a FolderPath equal to Folderpath. Both the normal save and the
            // retries below use this value.
            FolderId targetFolderId = null;
            // Full paths of attachment files staged in the temp folder. The success path and the
            // non-task-folder fallback delete them again after saving.
            List<string> savedAttachments = new List<string>();
            LogManager.Logs("Inside CopyTasks");
            // Created before the try so that the catch block can retry saving this same item after
            // an error.
            Microsoft.Exchange.WebServices.Data.Task microsoftTask = new Microsoft.Exchange.WebServices.Data.Task(service);
            try
            {
                // Iterate through the keys and lists in the dictionary
                foreach (KeyValuePair<string, List<FolderInfoData>> entry in ostData)
                {
                    // Only the entry whose key equals ostpath is searched. The inner break stops
                    // at the first matching folder path, and string.Equals is ordinal and
                    // case-sensitive.
                    if (entry.Key == ostpath)
                    {
                        foreach (FolderInfoData item in entry.Value)
                        {
                            if (Folderpath.Equals(item.FolderPath))
                            {
                                targetFolderId = item.FolderId;
                                LogManager.Logs(string.Format("TargetFolderId: {0}", targetFolderId));

                                break;
                            }
                        }

                    }
                }

                MapiTask mapitask = mapi;
                // A null task returns false before any EWS or file work is done.
                if (mapitask == null) return false;
                if (mapitask.Subject != null)
                {
                    microsoftTask.Subject = mapitask.Subject;
                }

                if (mapitask.Body != null)
                {
                    microsoftTask.Body = new MessageBody(mapitask.Body);
                }

                microsoftTask.StartDate = mapitask.StartDate;

                microsoftTask.DueDate = mapitask.DueDate;

                // Runs after the plain-text body is set, so when BodyHtml is present the HTML body
                // replaces the plain one.
                if (mapitask.BodyHtml != null)
                {
                    microsoftTask.Body = new MessageBody(BodyType.HTML, mapitask.BodyHtml);
                }

                bool isReminderSet;
                bool reminderSet = mapitask.ReminderSet;
                // ReminderSet is already a bool. Its ToString gives True or False, which TryParse
                // reads back, so the flag is copied unchanged.
                if (bool.TryParse(reminderSet.ToString(), out isReminderSet))
                {
                    microsoftTask.IsReminderSet = isReminderSet;
                }
                else
                {
                    Console.WriteLine("Failed to parse ReminderSet value.");
                    microsoftTask.IsReminderSet = false;
                }


                if (mapitask.Mileage != null)
                {
                    microsoftTask.Mileage = (mapitask.Mileage);
                }

                if (mapitask.Categories != null)
                {
                    // Categories already on the new task are not added again, so duplicates in the
                    // source list collapse to one entry.
                    foreach (string category in mapitask.Categories)
                    {
                        if (!microsoftTask.Categories.Contains(category))
                        {
                            microsoftTask.Categories.Add(category);
                        }
                    }
                }


                if (mapitask.Billing != null)
                {
                    microsoftTask.BillingInformation = (mapitask.Billing);
                }


                if (mapitask.Companies != null)
                {
                    // EWS takes companies as a StringList, so the source collection is copied into
                    // one item by item.
                    StringList stringList = new StringList();
                    foreach (string company in mapitask.Companies)
                    {
                        stringList.Add(company);
                    }

                    microsoftTask.Companies = stringList;
                }

                // The owner has no built-in task field here. It is stored as a string extended
                // property named CustomTaskOwner in the PublicStrings set, and is skipped when
                // Users is null or Owner is empty.
                if (mapitask.Users != null && !string.IsNullOrEmpty(mapitask.Users.Owner))
                {
                    ExtendedPropertyDefinition taskOwner =
                        new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "CustomTaskOwner",
                            Microsoft.Exchange.WebServices.Data.MapiPropertyType.String);
                    microsoftTask.SetExtendedProperty(taskOwner, mapitask.Users.Owner);
                }


                if (mapitask.Recurrence != null)
                {
                    // Convert Aspose MapiCalendarRecurrencePattern to EWS RecurrencePattern
                    MapiCalendarRecurrencePattern asposeRecurrencePattern = mapitask.Recurrence;
                    // Every recurrence pattern built below starts on the task's StartDate, not on
                    // a start date taken from the source pattern.
                    DateTime dateTime = mapitask.StartDate;

                    if (asposeRecurrencePattern is MapiCalendarDailyRecurrencePattern)
                    {
                        MapiCalendarDailyRecurrencePattern dailyPattern =
                            asposeRecurrencePattern as MapiCalendarDailyRecurrencePattern;

                        // Period becomes the EWS interval. For example, a Period of 2 gives a
                        // pattern that recurs every second day from StartDate.
                        microsoftTask.Recurrence =
                            new Recurrence.DailyPattern(dateTime,

                                Convert.ToInt32(dailyPattern.Period));
                        // DateTime.MinValue marks a pattern with no end, so EndDate is only set
                        // when a real value is present. Each branch below applies the same rule.
                        if (dailyPattern.EndDate != DateTime.MinValue)
                        {
                            microsoftTask.Recurrence.EndDate = dailyPattern.EndDate;
                        }
                    }
                    else if (asposeRecurrencePattern is MapiCalendarWeeklyRecurrencePattern)
                    {
                        MapiCalendarWeeklyRecurrencePattern weeklyPattern =
                            asposeRecurrencePattern as MapiCalendarWeeklyRecurrencePattern;
                        // The cast carries the numeric day value from one enum to the other, so
                        // the resulting day depends on how both enums number their days.
                        DayOfTheWeek dayOfTheWeek = (DayOfTheWeek)weeklyPattern.DayOfWeek;
                        microsoftTask.Recurrence =
                            new Recurrence.WeeklyPattern(dateTime,
                                Convert.ToInt32(weeklyPattern.Period),
                                dayOfTheWeek);
                        if (weeklyPattern.EndDate != DateTime.MinValue)
                        {
                            microsoftTask.Recurrence.EndDate = weeklyPattern.EndDate;
                        }
                    }
                    else if (asposeRecurrencePattern is MapiCalendarMonthlyRecurrencePattern)
                    {
                        MapiCalendarMonthlyRecurrencePattern monthlyPattern =
                            asposeRecurrencePattern as MapiCalendarMonthlyRecurrencePattern;

                        // Day is the day of the month and Period the interval in months. For
                        // example, Day 15 with Period 1 recurs on the 15th of every month.
                        microsoftTask.Recurrence =
                            new Recurrence.MonthlyPattern(dateTime,
                                Convert.ToInt32(monthlyPattern.Day),
                                Convert.ToInt32(monthlyPattern.Period));
                        if (monthlyPattern.EndDate != DateTime.MinValue)
                        {
                            microsoftTask.Recurrence.EndDate = monthlyPattern.EndDate;
                        }
                    }
                    else if (asposeRecurrencePattern is MapiCalendarRecurrencePattern)
                    {
                        // Daily, Weekly and Monthly are tested first, and this test matches any
                        // remaining non-null pattern. Every other kind therefore becomes a yearly
                        // recurrence built from the StartDate's month and day; for example, month
                        // 3 and day 12 yield a yearly pattern on that month and day.
                        MapiCalendarRecurrencePattern yearlyPattern = asposeRecurrencePattern;
                        microsoftTask.Recurrence =
                            new Recurrence.YearlyPattern(dateTime, (Month)dateTime.Month,
                                Convert.ToInt32(dateTime.Day));
                        if (yearlyPattern.EndDate != DateTime.MinValue)
                        {
                            microsoftTask.Recurrence.EndDate = yearlyPattern.EndDate;
                        }
                    }
                }

                // High maps to High and Normal to Normal. A raw value of -1 maps to Low, and any
                // other value falls back to Normal.
                if (mapitask.Priority == MapiTaskPriority.High)
                {
                    microsoftTask.Importance = Importance.High;
                }
                else if (mapitask.Priority == MapiTaskPriority.Normal)
                {
                    microsoftTask.Importance = Importance.Normal;
                }
                else if ((int)mapitask.Priority == -1)
                {
                    microsoftTask.Importance = Importance.Low;
                }
                else
                {
                    microsoftTask.Importance = Importance.Normal;
                }


                // Actual effort and percent complete are copied from the source task without
                // conversion.
                microsoftTask.ActualWork = mapitask.ActualEffort;

                microsoftTask.PercentComplete = mapitask.PercentComplete;

                // Attachments are staged as files in an SMO folder under the user's temp path. The
                // folder is created on first use and reused by later calls.
                string tempDirectory = Path.GetTempPath(); // Get temp directory path
                string folderName = "SMO"; // Folder name
                string attachmentFolder = Path.Combine(tempDirectory, folderName); // Combine paths

                // Create the new directory if it doesn't exist
                if (!Directory.Exists(attachmentFolder))
                {
                    Directory.CreateDirectory(attachmentFolder);
                }


                // Attachments are only staged when MessageClass is exactly IPM.Task, compared
                // ordinally and case-sensitively. Any other class logs a message, and the task is
                // saved without attachments.
                if (mapitask != null && mapitask.MessageClass.Equals("IPM.Task"))
                {
                    // Save attachments to temp folder
                    foreach (var attachment in mapitask.Attachments as List<MapiAttachment>)
                    {
                        if (attachment != null)
                        {
                            var mapiAttachment = attachment;
                            try
                            {
                                // Path.GetFileName strips any directory parts from the stored
                                // name. LongFileName is preferred, then FileName, then a random
                                // GUID name ending in .bin.
                                string attachmentFileName = Path.GetFileName(mapiAttachment.LongFileName ??
                                                                             mapiAttachment.FileName ??
                                                                             Guid.NewGuid().ToString() + ".bin");
                                // Names that reduce to empty, . or .. would not give a usable file
                                // name, so they are replaced with a fresh GUID name.
                                if (string.IsNullOrEmpty(attachmentFileName) || attachmentFileName == "." ||
                                    attachmentFileName == "..")
                                {
                                    attachmentFileName = Guid.NewGuid().ToString() + ".bin";
                                }

                                // A GUID before the name keeps two attachments of one name apart.
                                string filePath = Path.Combine(attachmentFolder, Guid.NewGuid().ToString("N") + "_" + attachmentFileName);
                                // baseFolder ends with exactly one separator, so the prefix test
                                // cannot match a sibling folder such as SMO2. Any path that
                                // resolves outside the staging folder is skipped.
                                string baseFolder = Path.GetFullPath(attachmentFolder)
                                                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                                                    Path.DirectorySeparatorChar;
                                if (!Path.GetFullPath(filePath).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                                {
                                    Console.WriteLine("Skipped attachment: " + attachmentFileName);
                                    continue;
                                }

                                // Attachments with null or zero-length data never reach
                                // savedAttachments, so they are not attached to the new task.
                                if (mapiAttachment.BinaryData != null && mapiAttachment.BinaryData.Length > 0)
                                {
                                    // Save only if the attachment has content
                                    File.WriteAllBytes(filePath, mapiAttachment.BinaryData);
                                    savedAttachments.Add(filePath);
                                    Console.WriteLine("Attachment saved: " + filePath);
                                }
                                else
                                {
                                    Console.WriteLine("Skipped empty attachment: " + attachmentFileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one attachment is logged, and the loop moves on to
                                // the next.
                                Console.WriteLine("Error saving attachment: " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Not a valid MapiTask.");
                }

                // Add attachments to Microsoft Task
                foreach (string filePath in savedAttachments)
                {
                    // A staged file that cannot be read or attached is left out without any log
                    // entry.
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            byte[] fileBytes = File.ReadAllBytes(filePath);
                            // Staged files are named GUID_originalName. The GUID in N format has
                            // no underscore, so splitting at the first underscore restores the
                            // original name; for example, GUID_report_v2.pdf gives report_v2.pdf.
                            microsoftTask.Attachments.AddFileAttachment(Path.GetFileName(filePath).Split(new[] { '_' }, 2)[1], fileBytes);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Saving to targetFolderId creates the item on the server. The staged files are
                // deleted only after this call returns.
                microsoftTask.Save(targetFolderId);


                // Delete failures are swallowed, so cleanup does not turn a completed save into a
                // false result.
                foreach (string file in savedAttachments)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The handling below is chosen by the start of the exception message, so each
                // branch fires only when the error text begins with exactly that wording.
                LogManager.Logs("Exception : " + e.Message);
                if (microsoftTask != null)
                {
                    // When EWS refuses a task in a non-task folder, the item is first created in
                    // the mailbox's Tasks folder and then moved to targetFolderId.
                    if (e.Message.StartsWith("Cannot create a task in a non-task Folder."))
                    {
                        try
                        {
                            LogManager.Logs(
                                "Exception : Cannot create a task item in a non-task folder. \n creating it in using other method");
                            microsoftTask.Save(WellKnownFolderName.Tasks);

                            Thread.Sleep(1000);

                            microsoftTask.Move(targetFolderId);
                            foreach (var file in savedAttachments)
                            {
                                if (File.Exists(file))
                                {
                                    LogManager.Logs("Attachments Present, Removing Attachment file");
                                    File.Delete(file);
                                    LogManager.Logs("Attachments Removed successfully ");
                                }
                            }

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // If the create-then-move fallback throws, the staged files are
                            // deleted, the error is logged and false is returned.
                            foreach (var file in savedAttachments)
                            {
                                if (File.Exists(file))
                                {
                                    LogManager.Logs("Attachments Present, Removing Attachment file");
                                    File.Delete(file);
                                    LogManager.Logs("Attachments Removed successfully ");
                                }
                            }

                            LogManager.Logs("Exception : While creating using other method  : " + ex.Message);
                            foreach (string file in savedAttachments)
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch
                                {
                                }
                            }

                            return false;
                        }
                    }


                    // On a 401 reply, the existing service object takes the credentials of a
                    // service that RecreateService builds for the same ostpath. It then waits
                    // three seconds before the retry below.
                    if (e.Message.StartsWith(
                            "The request failed. The remote server returned an error: (401) Unauthorized"))
                    {
                        // microsoftTask stays bound to its service, which takes the rebuilt one's credentials.
                        service.Credentials = RecreateService(ostpath).Credentials;
                        Thread.Sleep(3000);
                    }
                    else if (e.Message.StartsWith("The server cannot service this request right now. Try again later."))
                    {
                        // A server-busy reply waits 15 seconds. Any other error waits one second
                        // before the single retry.
                        Thread.Sleep(15000);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }


                    // Full EWS tracing is switched on for this service before the retry. This
                    // method does not switch it off again.
                    service.TraceEnabled = true;
                    service.TraceFlags = TraceFlags.All;

                    try
                    {
                        LogManager.Logs("Itemclass:  " + microsoftTask.ItemClass.ToString());
                        if (service == null)
                        {
                            LogManager.Logs("Service null catch");
                        }

                        LogManager.Logs("Saving task again");
                        // This is the only retry. If it throws, the method waits ten seconds, logs
                        // the message and returns false.
                        microsoftTask.Save(targetFolderId);
                        LogManager.Logs("task saved returing true");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Thread.Sleep(10000);
                        LogManager.Logs("Exception in saving mail using other method : " + ex.Message);
                        return false;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Opens the About window as a modal dialog.
        /// </summary>
        private void AboutButton_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void SubLoginButton_Click(object sender, EventArgs e)
        {
            // The button's caption holds the login state. Login opens the activation dialog, and
            // Logout asks whether to end the session.
            if (SubLoginButton.Text == "Login")
            {
                // Create instance of Activation
                Activation form1 = new Activation();

                // Show form1 as dialog
                form1.ShowDialog(this);
                // After the dialog closes, the caption follows GlobalApp._authToken. A non-blank
                // token means a login took place.
                if (string.IsNullOrWhiteSpace(GlobalApp._authToken))
                {
                    SubLoginButton.Text = "Login";
                }
                else
                {
                    SubLoginButton.Text = "Logout";
                }
            }
            else
            {
                if (SubLoginButton.Text == "Logout")
                {
                    StartStop ifrm = new StartStop(1, "Logout ",
                        "You will be disconnected from the licensing server." + "\r\n" + "Do you want to proceed?");
                    DialogResult dialogResult = ifrm.ShowDialog(this);
                    // Both Yes and OK count as confirmation. Any other result leaves the session
                    // as it is.
                    if (dialogResult == DialogResult.Yes || dialogResult == DialogResult.OK)
                    {
                        try
                        {
                            // The GlobalApp.subkey key under HKEY_LOCAL_MACHINE is opened for
                            // writing, or created if it is missing. Then autologin is set to 0.
                            RegistryKey store =
                                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GlobalApp.subkey, true);
                            if (store == null)
                            {
                                store = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(GlobalApp.subkey, true);
                            }

                            store.SetValue("autologin", 0);

                            // Clearing the stored pass value has its own try. A failure there is
                            // logged, and the in-memory token and password are still cleared
                            // below.
                            try
                            {
                                RegistryKey lastLoginTime =
                                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GlobalApp.subkey, true);
                                if (lastLoginTime == null)
                                {
                                    lastLoginTime = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
                                        GlobalApp.subkey,
                                        true);
                                }

                                lastLoginTime.SetValue("pass", "");
                                lastLoginTime.Close();
                            }
                            catch (Exception ex)
                            {
                                LogManager.Logs("Error to get registry on Login Button First: " + ex.Message);
                            }

                            GlobalApp._authToken = "";
                            GlobalApp._authPass = "";

                            // The caption returns to Login only after the registry writes and the
                            // clearing succeed. An exception in the outer block leaves it showing
                            // Logout.
                            store.Close();
                            SubLoginButton.Text = "Login";
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logs("Error to get registry on Login Button second: " + ex.Message);
                        }
                    }
                }
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled while GlobalApp.isjobRunning is set, and the user is told to
            // stop the job first.
            if (GlobalApp.isjobRunning)
            {
                // DisplayMessage
                MessageForm errorform;

                errorform = new MessageForm(2, "Job Running", "Job is still running. Kindly stop and then close the application");

                errorform.ShowDialog();
                e.Cancel = true;
            }
            else
            {
                StartStop ifrm = new StartStop(1, "Exit", "Are you sure you want to close the application?");
                DialogResult dialogResult = ifrm.ShowDialog(this);
                // Yes or OK lets the close go ahead, and No or Cancel cancels it. Any other dialog
                // result also lets the form close, because e.Cancel is left untouched.
                if (dialogResult == DialogResult.Yes || dialogResult == DialogResult.OK)
                {
                }
                else if (dialogResult == DialogResult.No || dialogResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Returns the physical address of the fastest interface that is up and is Ethernet or
        /// Wi-Fi, as hex digits with no separators.
        /// </summary>
        public string GetMacAddress()
        {
            try
            {
                String firstMacAddress = string.Empty;

                // Starts at -1 so that the first qualifying interface is taken even if it reports
                // a speed of 0.
                long currentSpeed = -1;

                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                            networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            string macAddress = networkInterface.GetPhysicalAddress().ToString();

                            // Strict greater-than keeps the earlier interface on a tie. For
                            // example, a 1000000000 bps Ethernet adapter beats a 300000000 bps
                            // Wi-Fi one. The length test drops addresses shorter than 12 hex
                            // digits, which is six bytes.
                            if (networkInterface.Speed > currentSpeed &&
                                !String.IsNullOrEmpty(macAddress) && macAddress.Length >= 12)
                            {
                                currentSpeed = networkInterface.Speed;

                                firstMacAddress = macAddress;
                            }
                        }
                    }
                }

                // Empty when no interface qualifies. Any exception also yields an empty string.
                return firstMacAddress;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses EncryptAndEncode: the hex text becomes bytes, which are then AES-decrypted back
        /// to a string.
        /// </summary>
        public static string DecodeAndDecrypt(string cipherText)
        {
            return AesDecrypt(StringToByteArray(cipherText));
        }

        /// <summary>
        /// Encrypts the text's UTF-8 bytes and writes the result as uppercase hex, two characters
        /// per byte.
        /// </summary>
        public static string EncryptAndEncode(string plaintext)
        {
            return ByteArrayToHexString(AesEncrypt(plaintext));
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Takes two hex digits at each even index. For example, 0AFF gives the bytes 0x0A and
            // 0xFF. Digits may be upper or lower case, and an odd-length string throws on its last
            // Substring.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public static string ByteArrayToHexString(byte[] ba)
        {
            // BitConverter writes 0x0A, 0xFF as 0A-FF, and removing the dashes gives 0AFF.
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// Decrypt AES encrypted bytes and return the plain text.
        /// </summary>
        /// <param name="inputBytes">AES encrypted bytes</param>
        /// <returns>Decrypted plain text</returns>
        public static string AesDecrypt(byte[] inputBytes)
        {
            byte[] bytes = inputBytes;
            var returnvalue = string.Empty;
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                // The same keyAndIvBytes array serves as both key and IV. With a 128-bit block the
                // IV must be 16 bytes, so that array must be 16 bytes long. Padding is stripped as
                // the stream is read.
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
                           GetCryptoAlgorithm().CreateDecryptor(keyAndIvBytes, keyAndIvBytes),
                           CryptoStreamMode.Read))
                {
                    using (StreamReader streamReader = new StreamReader(cryptoStream))
                    {
                        // StreamReader decodes the plain text as UTF-8, matching AesEncrypt,
                        // unless a byte-order mark says otherwise.
                        returnvalue = streamReader.ReadToEnd();
                    }
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Encode plain text as UTF8 bytes then encrypt using AES.
        /// </summary>
        /// <param name="inputText">text to encrypt</param>
        /// <returns>AES encrypted bytes</returns>
        public static byte[] AesEncrypt(string inputText)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inputText);


            byte[] cryptBytes = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
                           GetCryptoAlgorithm().CreateEncryptor(keyAndIvBytes, keyAndIvBytes), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // FlushFinalBlock writes the last PKCS7-padded block, and ToArray is taken
                    // after it so the output is complete. The output is always a whole number of
                    // 16-byte blocks; for example, 5 input bytes give 16 and 16 input bytes give
                    // 32.
                    cryptoStream.FlushFinalBlock();
                    cryptBytes = memoryStream.ToArray();
                }
            }

            return cryptBytes;
        }

        private static RijndaelManaged GetCryptoAlgorithm()
        {
            // Each call builds a new instance with a 128-bit block, a 128-bit key size, CBC mode
            // and PKCS7 padding. AesEncrypt and AesDecrypt both use it, so their settings always
            // agree.
            RijndaelManaged algorithm = new RijndaelManaged();
            //set the mode, padding and block size
            algorithm.Padding = PaddingMode.PKCS7;
            algorithm.Mode = CipherMode.CBC;
            algorithm.KeySize = 128;
            algorithm.BlockSize = 128;
            return algorithm;
        }

        public bool CheckConnection()
        {
            try
            {
                // Any exception from the check is turned into false.
                if (CheckForInternetConnection())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CheckForInternetConnection()
        {
            bool connectionStatus = false;
            try
            {
                // Tries the HTTP download first and falls back to a ping only when the download
                // fails. Success from either one returns true.
                connectionStatus = Method2WebClient();
                if (!connectionStatus)
                {
                    connectionStatus = Method1Ping();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("(Enter CheckForInternetConnection Function)(Crash)" + ex.Message.ToString());
                return false;
            }

            return connectionStatus;
        }

        public bool Method2WebClient()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Succeeds when the download from the InternetCheckUrl app setting completes,
                    // and the content is discarded. Any exception, including one from a missing
                    // setting, gives false.
                    client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["InternetCheckUrl"]);
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation("(Enter Method2WebClient Function)(crash)" + e.Message.ToString());
                Console.WriteLine("No Internet");
                return false;
            }

            return true;
        }

        public bool Method1Ping()
        {
            try
            {
                // Sends one 32-byte echo to the InternetCheckHost app setting and waits up to 7000
                // ms. Only IPStatus.Success counts as connected.
                Ping pingClient = new Ping();
                string hostNameOrIpAddress = System.Configuration.ConfigurationManager.AppSettings["InternetCheckHost"];
                byte[] buffer = new byte[32];
                int timeout = 7000; // 7 seconds
                PingOptions pingOptions = new PingOptions();
                PingReply reply = pingClient.Send(hostNameOrIpAddress, timeout, buffer, pingOptions);
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }

                reply.Status.ToString();
                return false;
            }
            catch (Exception e)
            {
                Trace.TraceInformation("(Enter Method1Ping Function)(Crash)" + e.Message.ToString());
                return false;
            }
        }

        public void LicenseAvailable(string endpoint, HttpMethod method = null)
        {
            try
            {
                var client = new HttpClient();
                // Defaults to POST when no method is passed.
                if (method == null)
                {
                    method = HttpMethod.Post;
                }

                // Determine if endpoint is a full URI or relative
                Uri requestUri;
                // An absolute, non-file URI is used as given. Anything else is resolved against
                // GlobalApp.baseURL by Uri rules, where a trailing slash matters: with a base path
                // of /v1/, the endpoint lic resolves to /v1/lic, but with /v1 and no slash it
                // resolves to /lic.
                if (Uri.TryCreate(endpoint, UriKind.Absolute, out Uri absoluteUri) && !absoluteUri.IsFile)
                {
                    requestUri = absoluteUri;
                }
                else
                {
                    requestUri = new Uri(new Uri(GlobalApp.baseURL), endpoint);
                }

                var request = new HttpRequestMessage(method, requestUri);

                // Authentication
                if (!string.IsNullOrWhiteSpace(GlobalApp._authToken))
                {
                    // The bearer header is added only when a non-blank token is held.
                    request.Headers.Add("Authorization", "Bearer " + GlobalApp._authToken);
                }

                // Encryption logic
                string payload = null;
                // payload is still null at this point, so the encrypted payload covers an empty
                // string. The request carries a fresh GUID and a five-minute UTC expiry, and
                // GenerateSignature signs those fields.
                if (GlobalApp.useEncryption)
                {
                    var secureRequest = new SecureRequest
                    {
                        EncryptedPayload = AesGcmEncryption.Encrypt(payload ?? "", GlobalApp.encryptionKey),
                        EncryptionMethod = EncryptionMethods.AES256,
                        UniqueId = Guid.NewGuid().ToString(),
                        ValidUntil = DateTime.UtcNow.AddMinutes(5)
                    };
                    secureRequest.Signature = GenerateSignature(secureRequest, GlobalApp.encryptionKey);

                    // For GET, the whole secure request is serialized to JSON in a secureToken
                    // query parameter. Other methods send it as a JSON body instead.
                    if (method == HttpMethod.Get)
                    {
                        var uriBuilder = new UriBuilder(requestUri);
                        var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                        query["secureToken"] = JsonConvert.SerializeObject(secureRequest);
                        uriBuilder.Query = query.ToString();
                        request.RequestUri = uriBuilder.Uri;
                    }
                    else
                    {
                        payload = JsonConvert.SerializeObject(secureRequest);
                        request.Content = new StringContent(payload, Encoding.UTF8, "application/json");
                    }
                }

                // The request is run synchronously by waiting on the task. A wait error is logged
                // here, and reading Result afterwards rethrows it into the outer catch.
                Task<HttpResponseMessage> response = client.SendAsync(request);
                try
                {
                    while (!response.IsCompleted)
                    {
                        response.Wait();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logs("Error(apiLicenseAvailable): " + ex.Message.ToString());
                }

                var responseString = response.Result.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // An encrypted reply is accepted only if its signature matches and its ValidUntil
                // has not passed. Otherwise a SecurityException goes to the outer catch and no
                // global is updated. The decrypted payload then replaces responseString.
                if (GlobalApp.useEncryption)
                {
                    var secureResponse = JsonConvert.DeserializeObject<SecureResponse>(responseString);
                    if (!VerifySignature(secureResponse, GlobalApp.encryptionKey))
                    {
                        throw new SecurityException("Invalid signature in response");
                    }

                    if (DateTime.UtcNow > secureResponse.ValidUntil)
                    {
                        throw new SecurityException("Response has expired");
                    }

                    responseString = AesGcmEncryption.Decrypt(secureResponse.EncryptedPayload, GlobalApp.encryptionKey);
                }

                var serializer = new JsonSerializer();
                using (JsonTextReader reader = new JsonTextReader(new StringReader(responseString)))
                {
                    ApiResponse<List<GroupedAvailableLicenseDto>>
                        deserializedObj = serializer.Deserialize<ApiResponse<List<GroupedAvailableLicenseDto>>>(reader);

                    // Success is detected by a case-insensitive search for "success" in Message.
                    // Each Transactional entry with the app's product code then sets the license
                    // count and group key, so the last match wins, and with no match the globals
                    // keep their old values.
                    if (deserializedObj.Message.ToLower().Contains("success"))
                    {
                        foreach (var license in deserializedObj.Data)
                        {
                            if (license.UsageType == "Transactional" &&
                                license.ProductCode == GlobalApp.PRODUCT_CODE)
                            {
                                GlobalApp._authLicense = license.AvailableCount;
                                GlobalApp._authGroupKey = license.GroupKey;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends up here and is only logged. The method then returns normally.
                LogManager.Logs("Error(apiLicenseAvailable): " + ex.Message.ToString());
            }
        }

        internal static string GenerateSignature(SecureRequest request, string _encryptionKey)
        {
            // Joins EncryptedPayload, UniqueId and ValidUntil in that order. ValidUntil is written
            // to whole seconds with a literal T and Z, so fractions of a second are not signed.
            string concatenated = string.Format("{0}{1}{2:yyyy-MM-ddTHH:mm:ssZ}",
                request.EncryptedPayload, request.UniqueId, request.ValidUntil);

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_encryptionKey)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(concatenated));
                // HMAC-SHA256 keyed with the UTF-8 bytes of the key, returned as 64 lowercase hex
                // characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        internal static bool VerifySignature(SecureResponse response, string _encryptionKey)
        {
            // Rebuilds the string in the same order and format that GenerateSignature uses, so
            // both sides must agree on every field down to the second.
            string concatenated = response.EncryptedPayload + response.UniqueId +
                                  response.ValidUntil.ToString("yyyy-MM-ddTHH:mm:ssZ");

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_encryptionKey)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(concatenated));
                var computedSignature = BitConverter.ToString(hash).Replace("-", "").ToLower();
                // The comparison is exact and case-sensitive, so the response's Signature must be
                // lowercase hex to match.
                return computedSignature == response.Signature;
            }
        }
    }
}
