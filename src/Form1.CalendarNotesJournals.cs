/*
 * Copies one calendar entry, sticky note or journal entry, read as a MAPI object from an offline
 * store, into a folder of an Exchange mailbox through EWS. Each copy method first finds the target
 * folder by matching the store path against the keys of the shared ostData collection and the
 * folder path against the folders listed under that key. It then builds a new EWS item from the
 * source fields and saves it there. Attachments are staged as temp files and deleted once the item
 * is saved. On failure, the start of the exception message picks the recovery: create in the
 * default folder and move, rebuild credentials, wait, or try one more save.
 */
using Aspose.Email.Mapi;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using File = System.IO.File;
using MapiPropertyType = Microsoft.Exchange.WebServices.Data.MapiPropertyType;



namespace QuavaVex
{

    public partial class Form1 : Form
    {

        #region Calendar

        /// <summary>
        /// Returns true when an appointment was saved and false when mapi is null or every recovery
        /// failed. myApp is created before the try so that the catch can still reach it for a
        /// retry. If no folder matches, TargetCalendar stays null and is passed to Save as it is.
        /// </summary>
        public bool CopyCalendar(MapiCalendar mapi, ExchangeService service, string Folderpath, string ostpath)
        {
            LogManager.Logs("Inside Copy calendar");
            Microsoft.Exchange.WebServices.Data.FolderId TargetCalendar = null;
            Appointment myApp = new Appointment(service);

            List<string> attachmentPaths = new List<string>();
            try
            {

                // ostData is walked in full. Only entries whose key equals ostpath are searched,
                // and within them only folders whose path equals Folderpath exactly, with case
                // counting.
                foreach (var folder in ostData)
                {

                    if (folder.Key == ostpath)
                    {
                        foreach (var f in folder.Value)
                        {

                            // The inner loop has no break, so if two folders share the path, the
                            // last one listed becomes the target.
                            if (Folderpath.Equals(f.FolderPath))
                            {

                                TargetCalendar = f.FolderId;
                            }

                        }


                    }
                }


                var calendarItem = mapi;

                // The null check comes after the folder lookup, so a null mapi still walks ostData
                // before returning false.
                if (calendarItem == null)
                    return false;

                // A null subject, location or body becomes an empty string, so the EWS properties
                // are always given a value and never null.
                myApp.Subject = calendarItem.Subject ?? string.Empty;
                myApp.Location = calendarItem.Location ?? string.Empty;
                myApp.Body = new MessageBody(calendarItem.Body ?? string.Empty);
                myApp.IsAllDayEvent = calendarItem.IsAllDay;
                myApp.Start = calendarItem.StartDate;
                myApp.End = calendarItem.EndDate;

                // The sensitivity is matched by enum name, ignoring case. A name that the EWS enum
                // lacks makes TryParse fail, which leaves sensitivityValue at its default, Normal.
                var sensitivity = calendarItem.Sensitivity;
                Sensitivity sensitivityValue;
                Enum.TryParse(sensitivity.ToString(), true, out sensitivityValue);
                myApp.Sensitivity = sensitivityValue;

                if (calendarItem.Categories != null && calendarItem.Categories.Length > 0)
                    myApp.Categories.AddRange(calendarItem.Categories);

                myApp.IsReminderSet = calendarItem.ReminderSet;
                myApp.ReminderMinutesBeforeStart = calendarItem.ReminderDelta;


                // The busy status is cast by its number, so each source value becomes the EWS
                // LegacyFreeBusyStatus member with the same number.
                myApp.LegacyFreeBusyStatus = (LegacyFreeBusyStatus)calendarItem.BusyStatus;

                if (calendarItem.Recipients != null)
                {
                    foreach (var recipient in calendarItem.Recipients)
                    {
                        // To recipients become required attendees, CC recipients become optional
                        // attendees and BCC recipients become resources. Any other recipient type
                        // is skipped.
                        switch (recipient.RecipientType)
                        {
                            case MapiRecipientType.MAPI_TO:
                                myApp.RequiredAttendees.Add(recipient.EmailAddress);
                                break;
                            case MapiRecipientType.MAPI_CC:
                                myApp.OptionalAttendees.Add(recipient.EmailAddress);
                                break;
                            case MapiRecipientType.MAPI_BCC:
                                myApp.Resources.Add(recipient.EmailAddress);
                                break;
                        }
                    }
                }

                // Only a daily pattern is carried over, with its interval taken from Period and
                // its end date kept. An item with any other pattern is saved as a single
                // occurrence.
                if (calendarItem.Recurrence != null)
                {
                    if (calendarItem.Recurrence.RecurrencePattern is MapiCalendarDailyRecurrencePattern dailyrecur)
                    {
                        myApp.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern(
                            myApp.Start,
                            (short)dailyrecur.Period)
                        {
                            EndDate = dailyrecur.EndDate
                        };
                    }
                }


                // All calendar attachments are staged under one shared folder in the user's temp
                // path. The folder is created on first use and never removed here.
                string tempDirectory = Path.Combine(Path.GetTempPath(), "CalendarAttachments");
                if (!Directory.Exists(tempDirectory))
                {
                    Directory.CreateDirectory(tempDirectory);
                }

                foreach (MapiAttachment attachment in calendarItem.Attachments)
                {

                    if (attachment != null)
                    {

                        // Each attachment is named by its long name, then its short name, then a
                        // new GUID. Its temp file gets a GUID before that name, so two attachments
                        // with the same name keep apart.
                        string LongFileName = AttachmentFileName(attachment.LongFileName ?? attachment.FileName ?? Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

                        // Format "N" gives 32 hex digits without hyphens or underscores. That
                        // makes the first underscore a reliable separator between the GUID and the
                        // attachment name.
                        string TempFilepath = Path.Combine(tempDirectory, Guid.NewGuid().ToString("N") + "_" + LongFileName);


                        var data = attachment.BinaryData;

                        // An attachment with null or zero-length data gets no temp file and so is
                        // left off the appointment.
                        if (data != null && data.Length > 0)
                        {
                            File.WriteAllBytes(TempFilepath, data);

                            attachmentPaths.Add(TempFilepath);

                        }

                    }
                }

                foreach (var file in attachmentPaths)
                {
                    if (File.Exists(file))
                    {
                        // Splitting on the first underscore only gives the name back even when the
                        // name itself has underscores. For example "<32 hex digits>_q3_report.pdf"
                        // yields "q3_report.pdf". The file path is passed, so the file has to
                        // exist until Save has sent the attachment.
                        myApp.Attachments.AddFileAttachment(Path.GetFileName(file).Split(new[] { '_' }, 2)[1], file);
                    }
                }


                Console.WriteLine($"Migrated calendar item: {myApp.Subject} from folder: {Folderpath}");

                // SendToNone saves the appointment without mailing invitations to the attendees
                // added above. Update with AlwaysOverwrite then writes the item again, overwriting
                // server-side changes.
                myApp.Save(TargetCalendar, SendInvitationsMode.SendToNone);
                myApp.Update(ConflictResolutionMode.AlwaysOverwrite);



                // The temp files are removed only after both calls succeed. If either call throws,
                // cleanup falls to the branch in the catch that handles it.
                foreach (var file in attachmentPaths)
                {
                    if (File.Exists(file))
                    {

                        File.Delete(file);
                    }
                }


                return true;
            }


            catch (Exception ex)
            {

                // myApp is created before the try, so it is set whenever this catch runs. The
                // recovery is chosen by the leading text of the exception message, so a message
                // worded differently falls to the generic retry.
                LogManager.Logs($"Exception in file : {ostpath}, Exception :  {ex.Message}");


                if (myApp != null)
                {

                    // When the target folder will not take a calendar item, the appointment is
                    // created in the mailbox's default Calendar and then moved to the target
                    // folder.
                    if (ex.Message.StartsWith("Cannot create a calendar item in a non-calendar folder."))
                    {

                        LogManager.Logs($"Exception : Cannot create a calendar in a non-calendar Folder. \n creating it in using other method");
                        try
                        {
                            LogManager.Logs($"Exception : Cannot create a calendar item in a non-calendar folder. \n creating it in using other method");

                            myApp.Save(WellKnownFolderName.Calendar);

                            // The one-second pause separates the create call from the move call on
                            // the server.
                            Thread.Sleep(1000);

                            myApp.Move(TargetCalendar);

                            // The temp files are deleted whether or not the save and move work, so
                            // no staged attachment outlives this branch.
                            foreach (var file in attachmentPaths)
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
                        catch (Exception e)
                        {

                            foreach (var file in attachmentPaths)
                            {

                                if (File.Exists(file))
                                {

                                    LogManager.Logs("Attachments Present, Removing Attachment file");

                                    File.Delete(file);

                                    LogManager.Logs("Attachments Removed successfully ");
                                }

                            }

                            LogManager.Logs($"Exception : While creating using other method  : {e.Message}");
                            return false;
                        }


                    }
                    else if (ex.Message.StartsWith("The request failed. The remote server returned an error: (401) Unauthorized"))
                    {
                        // The service is rebuilt after waiting. myApp keeps the service it was
                        // built with, so that service takes the rebuilt one's credentials for the
                        // later Save.
                        Thread.Sleep(5000);
                        service.Credentials = RecreateService(ostpath).Credentials;

                        Thread.Sleep(3000);
                    }
                    else if (ex.Message.StartsWith("The server cannot service this request right now. Try again later."))
                    {

                        // A busy server gets a fifteen-second wait before the single resave below.
                        System.Threading.Thread.Sleep(15000);
                    }
                    else
                    {
                        // Unlike the other branches, this one returns in both of its outcomes. The
                        // shared resave below is therefore reached only after the 401 and
                        // busy-server branches.
                        System.Threading.Thread.Sleep(1000);

                        try
                        {
                            var calendarItem = mapi;

                            if (calendarItem == null)
                                return false;

                            // The core fields are copied again onto the same myApp. Attendees,
                            // recurrence and attachments set earlier stay on it.
                            myApp.Subject = calendarItem.Subject ?? string.Empty;
                            myApp.Location = calendarItem.Location ?? string.Empty;
                            myApp.Body = new MessageBody(calendarItem.Body ?? string.Empty);
                            myApp.IsAllDayEvent = calendarItem.IsAllDay;
                            myApp.Start = calendarItem.StartDate;
                            myApp.End = calendarItem.EndDate;

                            // This save uses the default invitation mode for the appointment, not
                            // the SendToNone used in the first attempt.
                            myApp.Save(TargetCalendar);
                            foreach (var file in attachmentPaths)
                            {
                                if (File.Exists(file))
                                {

                                    File.Delete(file);
                                }

                            }
                            return true;
                        }
                        catch (Exception Exce)
                        {
                            Console.WriteLine(Exce.Message);

                            foreach (var file in attachmentPaths)
                            {

                                if (File.Exists(file))
                                {

                                    File.Delete(file);
                                }

                            }
                            return false;
                        }


                    }

                    // Tracing is turned on before the resave. If RecreateService returned null,
                    // the 401 branch above throws inside the catch, before the null check below
                    // runs, and the exception leaves the method.
                    service.TraceEnabled = true;
                    service.TraceFlags = TraceFlags.All;
                    try
                    {
                        LogManager.Logs("Itemclass:  " + myApp.ItemClass.ToString());

                        if (service == null)

                        {
                            LogManager.Logs("Service null catch");

                        }

                        LogManager.Logs("Saving Appointment again");


                        // This is the only further attempt. Success returns true; a second failure
                        // waits ten seconds and returns false, with no more retries.
                        myApp.Save(TargetCalendar);



                        LogManager.Logs("appointment saved returing true");
                        return true;


                    }
                    catch (Exception ee)
                    {

                        System.Threading.Thread.Sleep(10000);

                        LogManager.Logs($"Exception in saving mail using other method : {ee.Message}");
                        return false;
                    }



                }


                else
                {
                    return false;

                }
            }
        }


        #endregion


        #region Sticky notes
        /// <summary>
        /// Creates the note as an EWS EmailMessage whose item class is taken from the source note.
        /// Color, size and creation date are stored as named properties in the PublicStrings set.
        /// Returns true on a save and false on a null note or a failed recovery.
        /// </summary>
        public bool CopyStickyNote(MapiNote mapi, ExchangeService service, string Folderpath, string ostpath)
        {
            FolderId TargetNotes = null;
            LogManager.Logs($"Inside copy notes");

            EmailMessage myMsg = new EmailMessage(service);
            try
            {
                foreach (var folder in ostData)
                {

                    if (folder.Key == ostpath)
                    {
                        foreach (var f in folder.Value)
                        {

                            if (Folderpath.Equals(f.FolderPath))
                            {

                                TargetNotes = f.FolderId;
                                LogManager.Logs($"target folder id: {TargetNotes}");
                                // The break leaves only the inner loop, so the first matching
                                // folder under a key wins. The outer loop still checks the
                                // remaining keys.
                                break;
                            }

                        }


                    }
                }


                var notesItem = mapi;
                if (notesItem == null)
                    return false;

                // Each field is copied in its own try with an empty catch. A field that throws is
                // left off the note, and the remaining fields and the save still go ahead.
                try
                {
                    if (notesItem.Subject != null)
                        myMsg.Subject = notesItem.Subject;
                }
                catch (Exception subjex) { }

                try
                {
                    if (notesItem.Body != null)
                        myMsg.Body = new MessageBody(notesItem.Body);
                }
                catch (Exception Bodyex) { }

                try
                {
                    // The color goes in as the text of its enum value, not as a number, under the
                    // string property NoteColor.
                    var color = mapi.Color;
                    var colorProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "NoteColor", MapiPropertyType.String);
                    myMsg.SetExtendedProperty(colorProperty, color.ToString());

                }

                catch (Exception Colorex)
                {

                }


                try
                {

                    var NoteHeight = mapi.Height;
                    var heightProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "NoteHeight", MapiPropertyType.Integer);
                    // Height and width are stored as integer properties NoteHeight and NoteWidth,
                    // with their source values unchanged.
                    myMsg.SetExtendedProperty(heightProperty, NoteHeight);
                }

                catch (Exception Heightex)
                {

                }

                try
                {
                    var NoteWidth = mapi.Width;
                    var widthProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "NoteWidth", MapiPropertyType.Integer);
                    myMsg.SetExtendedProperty(widthProperty, NoteWidth);
                }
                catch (Exception Widthex) { }

                try
                {
                    // The creation date recorded is the UTC time of the migration, not a date read
                    // from the source note.
                    var noteCreationDate = DateTime.UtcNow;
                    var creationProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "NoteCreationDate", MapiPropertyType.SystemTime);
                    myMsg.SetExtendedProperty(creationProperty, noteCreationDate);
                }
                catch (Exception Dateex) { }

                try
                {
                    if (notesItem.Categories != null)
                    {
                        foreach (var category in notesItem.Categories)
                        {
                            myMsg.Categories.Add(category);
                        }
                    }
                }
                catch (Exception categoryex) { }

                // The item class is set last, just before the save, so the server stores the
                // message under the note's own class rather than as an ordinary mail item. This
                // line is outside the per-field try blocks, so a failure here goes to the outer
                // catch.
                myMsg.ItemClass = notesItem.MessageClass;
                myMsg.Save(TargetNotes);


                return true;
            }
            catch (Exception e)
            {
                LogManager.Logs(e.Message);

                if (myMsg != null)
                {
                    // The message text is matched exactly at its start. On a match, the note is
                    // created in the default Notes folder and then moved to the target after a
                    // one-second pause. Both outcomes return at once.
                    if (e.Message.StartsWith("Cannot create a notes in a non-notes folder."))
                    {
                        try
                        {
                            LogManager.Logs($"Exception : Cannot create a Notes item in a non-Notes folder. \n creating it in using other method");

                            myMsg.Save(WellKnownFolderName.Notes);

                            Thread.Sleep(1000);

                            myMsg.Move(TargetNotes);



                            return true;
                        }

                        catch (Exception ex)
                        {
                            LogManager.Logs($"Exception : While creating using other method  : {ex.Message}");
                            return false;
                        }


                    }

                    else if (e.Message.StartsWith("The request failed. The remote server returned an error: (401) Unauthorized"))
                    {

                        // The service is rebuilt for a retry. myMsg was created with the earlier
                        // service, so that service takes the new one's credentials for the resave.
                        service.Credentials = RecreateService(ostpath).Credentials;

                        // After the credential rebuild, the wait gives the new credentials time
                        // before the shared resave below.
                        Thread.Sleep(3000);



                    }

                    else if (e.Message.StartsWith("The server cannot service this request right now. Try again later."))
                    {

                        // A busy-server message gets a fifteen-second wait before the resave.
                        Thread.Sleep(15000);
                    }

                    else
                    {

                        // Any other message waits one second and falls through to the same single
                        // resave. This differs from the calendar method, whose generic branch
                        // returns on its own.
                        System.Threading.Thread.Sleep(1000);

                    }

                    service.TraceEnabled = true;
                    service.TraceFlags = TraceFlags.All;
                    try
                    {
                        LogManager.Logs("Itemclass:  " + myMsg.ItemClass.ToString());

                        if (service == null)

                        {
                            LogManager.Logs("Service null catch");

                        }

                        LogManager.Logs("Saving Notes again");


                        // The same myMsg, with the fields it already holds, is saved again to the
                        // same target. Failure is final after a ten-second wait.
                        myMsg.Save(TargetNotes);




                        LogManager.Logs("Notes saved returing true");
                        return true;


                    }
                    catch (Exception ex)
                    {

                        System.Threading.Thread.Sleep(10000);

                        LogManager.Logs($"Exception in saving mail using other method : {ex.Message}");
                        return false;
                    }


                }


                else
                {
                    return false;

                }
            }
        }


        #endregion

        #region Journals
        /// <summary>
        /// Creates the journal entry as an EWS EmailMessage with item class IPM.Activity. It copies
        /// body, categories, subject, flag, sensitivity, importance, attachments and the To, CC and
        /// BCC display lists. Attachments are staged in a temp folder, read back into memory, and
        /// their files deleted after the save. Returns false on a null entry or when every recovery
        /// fails.
        /// </summary>
        public bool CopyJournal(MapiJournal mapi, ExchangeService service, string Folderpath, string ostpath)
        {
            Microsoft.Exchange.WebServices.Data.FolderId TargetJournal = null;

            List<string> attachmentPaths = new List<string>();
            LogManager.Logs($"Inside Copy jouurnal ");



            EmailMessage myMsg = new EmailMessage(service);
            try
            {
                foreach (var folder in ostData)
                {

                    if (folder.Key == ostpath)
                    {
                        foreach (var f in folder.Value)
                        {

                            if (Folderpath.Equals(f.FolderPath))
                            {

                                TargetJournal = f.FolderId;
                                LogManager.Logs($"Targetfolderid: {TargetJournal}");
                                break;
                            }

                        }


                    }
                }


                var journalItem = mapi;
                if (journalItem == null)
                    return false;




                // The class is fixed to IPM.Activity whatever class the source carries, so the
                // item is stored as a journal entry.
                myMsg.ItemClass = "IPM.Activity";

                try
                {
                    // The body string is converted to a MessageBody implicitly.
                    if (journalItem.Body != null)
                        myMsg.Body = journalItem.Body;
                }
                catch (Exception Bodyex) { }

                try
                {
                    if (journalItem.Categories != null)
                    {
                        // A fresh StringList replaces the message's category list before the
                        // source categories are added.
                        myMsg.Categories = new StringList();

                        myMsg.Categories.AddRange(journalItem.Categories);
                    }
                }
                catch (Exception categoryex) { }

                try
                {
                    if (journalItem.Subject != null)
                        myMsg.Subject = journalItem.Subject;
                }
                catch (Exception subjex) { }

                try
                {

                    // A flag status of 1 (complete) is mapped to Complete and 2 (flagged) to
                    // Flagged; an unflagged entry gets no flag. The status is read from the
                    // property's 32-bit value. The dates are set to the migration time, not to
                    // dates from the source.
                    var flagStatus = journalItem.Properties[Aspose.Email.Mapi.MapiPropertyTag.PR_FLAG_STATUS];
                    // The flag is read from the first four bytes of the property data. A missing
                    // property or any other value, such as 0, leaves the message with no flag.
                    if (flagStatus != null && BitConverter.ToInt32(flagStatus.Data, 0) == 1)
                    {
                        myMsg.Flag = new Flag
                        {
                            FlagStatus = ItemFlagStatus.Complete,
                            CompleteDate = DateTime.UtcNow,
                            StartDate = DateTime.UtcNow,
                            DueDate = DateTime.UtcNow
                        };
                    }
                    else if (flagStatus != null && BitConverter.ToInt32(flagStatus.Data, 0) == 2)
                    {
                        myMsg.Flag = new Flag
                        {
                            FlagStatus = ItemFlagStatus.Flagged,
                            StartDate = DateTime.UtcNow,
                            DueDate = DateTime.UtcNow
                        };
                    }
                }
                catch (Exception flagex) { }

                try
                {
                    // Enum.Parse throws when the name has no match. The empty catch then leaves
                    // the message's sensitivity unset, unlike the calendar method, which falls
                    // back to Normal.
                    myMsg.Sensitivity = (Sensitivity)Enum.Parse(typeof(Sensitivity), journalItem.Sensitivity.ToString(), true);

                }
                catch (Exception sensex) { }


                try
                {
                    if (mapi.Properties.ContainsKey(MapiPropertyTag.PR_IMPORTANCE))
                    {
                        // The importance is read as a 32-bit value from the property's data. 0
                        // maps to Low, 1 to Normal and 2 to High, and any other number, or a
                        // missing property, gives Normal.
                        int importance = BitConverter.ToInt32(mapi.Properties[MapiPropertyTag.PR_IMPORTANCE].Data, 0);
                        switch (importance)
                        {
                            case 0:
                                myMsg.Importance = Importance.Low;
                                break;

                            case 1:
                                myMsg.Importance = Importance.Normal;
                                break;
                            case 2:
                                myMsg.Importance = Importance.High;
                                break;
                            default:
                                myMsg.Importance = Importance.Normal;
                                break;
                        }

                    }
                    else
                    {
                        myMsg.Importance = Importance.Normal;
                    }
                }
                catch (Exception ex) { }






                // Journal attachments are staged in their own temp folder, which is kept between
                // calls.
                string baseDirectory = System.IO.Path.GetTempPath();

                string folderName = "SMO";

                string DirectoryPath = System.IO.Path.Combine(baseDirectory, folderName);


                if (!Directory.Exists(DirectoryPath))
                {
                    Directory.CreateDirectory(DirectoryPath);
                }

                // The class check is an exact, case-sensitive compare, so an entry with any other
                // message class is saved with no attachments.
                if (mapi != null && mapi.MessageClass.Equals("IPM.Activity"))
                {
                    foreach (var item in mapi.Attachments)
                    {

                        if (item != null)
                        {
                            var attachment = item;

                            try
                            {

                                // In this method the fallback name is a new GUID with ".bin"
                                // added, so an attachment with no usable name still gets a file
                                // extension.
                                string LongFileName = AttachmentFileName(attachment.LongFileName ?? attachment.FileName ?? Guid.NewGuid().ToString() + ".bin", Guid.NewGuid().ToString() + ".bin");

                                var FilePath = System.IO.Path.Combine(DirectoryPath, Guid.NewGuid().ToString("N") + "_" + LongFileName);


                                var data = attachment.BinaryData;

                                // Data that is null or empty is reported on the console and
                                // skipped. A write error skips only that attachment.
                                if (data != null && data.Length > 0)
                                {
                                    File.WriteAllBytes(FilePath, data);

                                    attachmentPaths.Add(FilePath);

                                }
                                else
                                {
                                    Console.WriteLine($"Skipped empty attachment: {LongFileName}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error saving attachment: " + ex.Message);
                            }
                        }
                    }



                }
                else
                {
                    Console.WriteLine("Not a valid MapiJournal.");
                }



                foreach (var file in attachmentPaths)
                {
                    try
                    {
                        if (File.Exists(file))
                        {
                            byte[] mydata = File.ReadAllBytes(file);
                            // The file is read into memory and added by content, so the attachment
                            // no longer depends on the temp file. The name is recovered by
                            // splitting off the GUID prefix at the first underscore.
                            myMsg.Attachments.AddFileAttachment(System.IO.Path.GetFileName(file).Split(new[] { '_' }, 2)[1], mydata);
                        }
                    }
                    catch (Exception ex) { }

                }

                try
                {
                    // The display list is split on semicolons, with empty pieces dropped and
                    // spaces trimmed. For example "Ann; Bob;" adds "Ann" and "Bob" as To
                    // recipients.
                    string toRecipients = mapi.GetPropertyString(MapiPropertyTag.PR_DISPLAY_TO);
                    if (!string.IsNullOrEmpty(toRecipients))
                    {
                        var addresses = toRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var address in addresses)
                        {
                            myMsg.ToRecipients.Add(address.Trim());
                        }
                    }
                }
                catch (Exception ex) { }

                try
                {
                    string ccRecipients = mapi.GetPropertyString(MapiPropertyTag.PR_DISPLAY_CC);
                    if (!string.IsNullOrEmpty(ccRecipients))
                    {
                        var addresses = ccRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var address in addresses)
                        {
                            myMsg.CcRecipients.Add(address.Trim());
                        }
                    }
                }
                catch (Exception ex) { }

                try
                {
                    string bccRecipients = mapi.GetPropertyString(MapiPropertyTag.PR_DISPLAY_BCC);
                    if (!string.IsNullOrEmpty(bccRecipients))
                    {
                        var addresses = bccRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var address in addresses)
                        {
                            myMsg.BccRecipients.Add(address.Trim());
                        }
                    }
                }
                catch (Exception ex) { }

                try
                {
                    if (mapi.Properties.ContainsKey(MapiPropertyTag.PR_CONVERSATION_INDEX))
                    {
                        var conversationIndexProperty = mapi.Properties[MapiPropertyTag.PR_CONVERSATION_INDEX];
                        if (conversationIndexProperty != null)
                        {
                            byte[] conversationIndexBytes = conversationIndexProperty.Data;
                            if (conversationIndexBytes != null)
                            {
                                string base64ConversationIndex = Convert.ToBase64String(conversationIndexBytes);
                            }
                        }
                    }
                }
                catch (Exception ex) { }

                // This save sits outside any inner try, so a failure here goes straight to the
                // catch below.
                myMsg.Save(TargetJournal);

                // Each temp file is deleted in its own try, so one file that cannot be deleted
                // does not stop the rest or change the result.
                foreach (var file in attachmentPaths)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Logs($"Exception in file {ostpath}, Exception :  {ex.Message}");
                if (myMsg != null)
                {

                    // When the target folder will not take a journal item, the entry is created in
                    // the default Journal folder, moved to the target after one second, and the
                    // temp files are deleted on both outcomes.
                    if (ex.Message.StartsWith("Cannot create a journal in a non-journal folder."))
                    {
                        try
                        {
                            LogManager.Logs($"Exception : Cannot create a journal item in a non-journal folder. \n creating it in using other method");

                            myMsg.Save(WellKnownFolderName.Journal);

                            Thread.Sleep(1000);

                            myMsg.Move(TargetJournal);

                            foreach (var file in attachmentPaths)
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
                        catch (Exception e)
                        {

                            foreach (var file in attachmentPaths)
                            {

                                if (File.Exists(file))
                                {

                                    LogManager.Logs("Attachments Present, Removing Attachment file");

                                    File.Delete(file);

                                    LogManager.Logs("Attachments Removed successfully ");
                                }

                            }

                            LogManager.Logs($"Exception : While creating using other method  : {e.Message}");
                            return false;
                        }


                    }
                    else if (ex.Message.StartsWith("The request failed. The remote server returned an error: (401) Unauthorized"))
                    {

                        // myMsg stays bound to its service, which takes the rebuilt one's credentials.
                        service.Credentials = RecreateService(ostpath).Credentials;

                        Thread.Sleep(3000);



                    }
                    else if (ex.Message.StartsWith("The server cannot service this request right now. Try again later."))
                    {

                        System.Threading.Thread.Sleep(15000);
                    }
                    else
                    {

                        System.Threading.Thread.Sleep(1000);
                    }

                    // The resave is reached from the 401, busy-server and generic branches, all of
                    // which only wait and fall through.
                    service.TraceEnabled = true;
                    service.TraceFlags = TraceFlags.All;
                    try
                    {
                        LogManager.Logs("Itemclass:  " + myMsg.ItemClass.ToString());

                        if (service == null)

                        {
                            LogManager.Logs("Service null catch");

                        }

                        LogManager.Logs("Saving journal again");


                        myMsg.Save(TargetJournal);



                        LogManager.Logs("journal saved returing true");
                        return true;


                    }
                    catch (Exception ee)
                    {

                        System.Threading.Thread.Sleep(10000);

                        LogManager.Logs($"Exception in saving mail using other method : {ee.Message}");
                        return false;
                    }


                }


                else
                {
                    // This branch logs the failure and returns false without trying again.
                    LogManager.Logs($"Error in creating Journal: {ex.Message}");
                    return false;

                }
            }
        }
        #endregion

        /// <summary>
        /// Reduces an attachment name to its last path part and returns fallback when that part is
        /// empty, whitespace, "." or "..". A stored name can therefore never point into another
        /// folder once it is joined to the temp path.
        /// </summary>
        private static string AttachmentFileName(string name, string fallback)
        {
            // GetFileName keeps only the text after the last separator. For example
            // "docs\\plan.txt" gives "plan.txt", "a/b/" gives an empty string, which is replaced
            // by the fallback, and "x/.." gives "..", which is rejected.
            string fileName = Path.GetFileName(name);
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                return fallback;
            return fileName;
        }





    }
}
