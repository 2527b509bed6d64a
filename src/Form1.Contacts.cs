/*
 * Copies one contact from an Aspose.Email MapiContact into an Exchange mailbox through the EWS
 * managed API, as part of the Form1 class. CopyContact first looks up the target folder id in the
 * shared ostData map, using the given offline-file path and folder path. It then fills a new EWS
 * Contact field by field, guarding each field on its own so that a missing source value drops only
 * that field. Attachments go through a temp folder: their bytes are written to disk, read back
 * into the contact, and the files are deleted after the save or in the failure paths. A failed
 * save is handled by its message text, which may trigger a wait, new credentials or a detour
 * through the Contacts folder, and is then retried once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Aspose.Email.Mapi;

using File = System.IO.File;
using MapiPropertyType = Microsoft.Exchange.WebServices.Data.MapiPropertyType;

namespace QuavaVex
{
	public partial class Form1 : Form
    {


        /// <summary>
        /// Maps an offline-file path to the folders recorded for it. CopyContact only reads it,
        /// matching ostpath against the keys and Folderpath against each entry's FolderPath to get
        /// the FolderId to save into.
        /// </summary>
        Dictionary<string, List<FolderInfoData>> ostData = new Dictionary<string, List<FolderInfoData>>();
        /// <summary>
        /// Returns true when the contact was saved directly, saved through the Contacts folder and
        /// moved, or saved on the single retry. Returns false when mapi is null or when the
        /// fallback or retry saves fail. The passed-in service is changed in place on the failure
        /// path: its credentials may be replaced and tracing is switched on.
        /// </summary>
        public bool CopyContact(Aspose.Email.Mapi.MapiContact mapi, ExchangeService service, string Folderpath, string ostpath)
        {
            LogManager.Logs("Inside Copy contact");
            // Stays null until the folder lookup finds a match; it is the folder every Save and
            // the fallback Move aim at.
            FolderId targetFolderId = null;
            Contact contact = new Contact(service);
            // Declared before the try blocks so that every exit path, including the catch handlers
            // at the end, can delete the temp files it lists.
            List<string> attachmentFilePaths = new List<string>();
            try
            {
                // Dictionary keys are unique, so at most one list is searched, and the break ends
                // the inner loop at the first entry whose FolderPath equals Folderpath. With no
                // match, targetFolderId stays null and is still passed to Save.
                foreach (var item in ostData)
                {
                    if (item.Key == ostpath)
                    {
                        foreach (var item2 in item.Value)
                        {
                            if (Folderpath.Equals(item2.FolderPath))
                            {
                                targetFolderId = item2.FolderId;
                                // Logged on a match, so the log shows which folder id the contact
                                // will be saved to.
                                LogManager.Logs($"Targetfolder Id : {targetFolderId}");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A lookup failure, such as a null Folderpath throwing on Equals, is only logged;
                // the copy goes on with whatever targetFolderId was set by then.
                LogManager.Logs(ex.Message);
            }

            try
            {
                MapiContact mapiOut = mapi;

                // Returning here happens before any property is mapped, so nothing is saved and no
                // temp files exist yet.
                if (mapiOut == null)
                {
                    return false;
                }
                // A default item class; the source message class replaces it further down whenever
                // that value is non-null.
                contact.ItemClass = "IPM.Contact";
                LogManager.Logs("Item class : IPM.Contact");


                // Each field has its own try, so an exception (for instance from a null NameInfo
                // or a value the EWS property rejects) drops only that one field and the rest of
                // the mapping goes on.
                try
                {
                    if (mapiOut.NameInfo.GivenName != null)
                    {
                        contact.GivenName = mapiOut.NameInfo.GivenName;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.NameInfo.Surname != null)
                    {
                        contact.Surname = mapiOut.NameInfo.Surname;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.NameInfo.DisplayName != null)
                    {
                        contact.DisplayName = mapiOut.NameInfo.DisplayName;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.NameInfo.Generation != null)
                    {
                        contact.Generation = mapiOut.NameInfo.Generation;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.NameInfo.MiddleName != null)
                    {
                        contact.MiddleName = mapiOut.NameInfo.MiddleName;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.NameInfo.Initials != null)
                    {
                        contact.Initials = mapiOut.NameInfo.Initials;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.PersonalInfo.SpouseName != null)
                    {
                        contact.SpouseName = mapiOut.PersonalInfo.SpouseName;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.Subject != null)
                    {
                        contact.Subject = mapiOut.Subject;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {

                    // Only year, month and day are kept, so the time of day is dropped: 1990-05-14
                    // 23:30 becomes 1990-05-14 00:00. Any exception from reading or building the
                    // date leaves WeddingAnniversary unset.
                    DateTime anniversary = mapiOut.Events.WeddingAnniversary;
                    contact.WeddingAnniversary = new DateTime(anniversary.Year, anniversary.Month, anniversary.Day);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Same date-only rule as the anniversary: the time part of the birthday is cut
                    // off before it is assigned.
                    DateTime birthday = mapiOut.Events.Birthday;
                    contact.Birthday = new DateTime(birthday.Year, birthday.Month, birthday.Day);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // The HTML form of the source body is what goes into Body; no plain-text body
                    // is read here.
                    if (mapiOut.BodyHtml != null)
                    {
                        contact.Body = mapiOut.BodyHtml;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Null entries are skipped, so categories { "Work", null, "VIP" } become a
                    // two-entry list. Errors in this and the following blocks go to the console
                    // rather than through LogManager.
                    if (mapiOut.Categories != null)
                    {
                        var stringList = new Microsoft.Exchange.WebServices.Data.StringList();
                        foreach (var category in mapiOut.Categories)
                        {
                            if (category != null)
                            {
                                stringList.Add(category);
                            }
                        }
                        contact.Categories = stringList;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error setting Categories: " + ex.Message);
                }

                try
                {
                    if (mapiOut.Mileage != null)
                    {
                        contact.Mileage = mapiOut.Mileage;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error setting Mileage: " + ex.Message);
                }

                try
                {
                    if (mapiOut.NameInfo.Nickname != null)
                    {
                        contact.NickName = mapiOut.NameInfo.Nickname;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error setting NickName: " + ex.Message);
                }

                // The three address kinds share one try, so an exception in one skips the ones
                // after it. Source StateOrProvince maps to State and Country to CountryOrRegion.
                // Post office boxes are not part of these entries; they are written as extended
                // properties further down.
                try
                {
                    // HomeAddress
                    if (mapiOut.PhysicalAddresses != null && mapiOut.PhysicalAddresses.HomeAddress != null)
                    {
                        var homeAddress = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry
                        {
                            Street = mapiOut.PhysicalAddresses.HomeAddress.Street,
                            City = mapiOut.PhysicalAddresses.HomeAddress.City,
                            State = mapiOut.PhysicalAddresses.HomeAddress.StateOrProvince,
                            CountryOrRegion = mapiOut.PhysicalAddresses.HomeAddress.Country,
                            PostalCode = mapiOut.PhysicalAddresses.HomeAddress.PostalCode
                        };
                        contact.PhysicalAddresses[PhysicalAddressKey.Home] = homeAddress;
                    }

                    // WorkAddress
                    if (mapiOut.PhysicalAddresses != null && mapiOut.PhysicalAddresses.WorkAddress != null)
                    {
                        // Same field mapping as the home address, but the source work address
                        // lands in the Business slot of the EWS contact.
                        var workAddress = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry
                        {
                            Street = mapiOut.PhysicalAddresses.WorkAddress.Street,
                            City = mapiOut.PhysicalAddresses.WorkAddress.City,
                            State = mapiOut.PhysicalAddresses.WorkAddress.StateOrProvince,
                            CountryOrRegion = mapiOut.PhysicalAddresses.WorkAddress.Country,
                            PostalCode = mapiOut.PhysicalAddresses.WorkAddress.PostalCode
                        };
                        contact.PhysicalAddresses[PhysicalAddressKey.Business] = workAddress;
                    }

                    // OtherAddress
                    if (mapiOut.PhysicalAddresses != null && mapiOut.PhysicalAddresses.OtherAddress != null)
                    {
                        // The Other slot takes the third source address with the same field
                        // mapping.
                        var otherAddress = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry
                        {
                            Street = mapiOut.PhysicalAddresses.OtherAddress.Street,
                            City = mapiOut.PhysicalAddresses.OtherAddress.City,
                            State = mapiOut.PhysicalAddresses.OtherAddress.StateOrProvince,
                            CountryOrRegion = mapiOut.PhysicalAddresses.OtherAddress.Country,
                            PostalCode = mapiOut.PhysicalAddresses.OtherAddress.PostalCode
                        };
                        contact.PhysicalAddresses[PhysicalAddressKey.Other] = otherAddress;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error assigning physical address: " + ex.Message);
                }
                try
                {
                    // The source Assistant value becomes the assistant's name on the contact; the
                    // assistant's number is handled in the telephone block.
                    if (mapiOut.ProfessionalInfo.Assistant != null)
                    {
                        contact.AssistantName = mapiOut.ProfessionalInfo.Assistant;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error setting AssistantName: " + ex.Message);
                }
                try
                {
                    // BusinessHomePage is read from the personal info section of the source, not
                    // from its professional info.
                    if (mapiOut.PersonalInfo.BusinessHomePage != null)
                    {
                        contact.BusinessHomePage = mapiOut.PersonalInfo.BusinessHomePage;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error setting BusinessHomePage: " + ex.Message);
                }
                try
                {
                    // Blank or whitespace-only names are dropped and the rest are trimmed: { " Ann
                    // ", "", "Tom" } gives { "Ann", "Tom" }.
                    if (mapiOut != null && mapiOut.PersonalInfo != null && mapiOut.PersonalInfo.Children != null)
                    {
                        var stringList = new Microsoft.Exchange.WebServices.Data.StringList();
                        foreach (var child in mapiOut.PersonalInfo.Children)
                        {
                            if (!string.IsNullOrWhiteSpace(child))
                            {
                                stringList.Add(child.Trim());
                            }
                        }
                        // An empty source list still assigns an empty list rather than leaving
                        // Children unset.
                        contact.Children = stringList;
                    }
                }
                catch (Exception ex)
                {
                }


                // Not inside a try, so it relies on the null and blank checks in its condition.
                // Only this one company name is ever put into the list.
                if (mapiOut != null && mapiOut.ProfessionalInfo != null && !string.IsNullOrWhiteSpace(mapiOut.ProfessionalInfo.CompanyName))
                {
                    // Initialize the Companies StringList
                    contact.Companies = new Microsoft.Exchange.WebServices.Data.StringList();

                    // Add the company name to the StringList
                    contact.Companies.Add(mapiOut.ProfessionalInfo.CompanyName);
                }



                try
                {

                    // Every number has its own inner try, so one rejected value leaves the other
                    // keys set. The outer try only catches a failure in reading Telephones itself.
                    if (mapiOut.Telephones != null)
                    {
                        try
                        {
                            if (mapiOut.Telephones.BusinessTelephoneNumber != null)
                            {
                                // An indexer assignment replaces whatever number the key held, so
                                // each source field fills exactly one EWS phone slot.
                                contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = mapiOut.Telephones.BusinessTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.Business2TelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = mapiOut.Telephones.Business2TelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.HomeTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.HomePhone] = mapiOut.Telephones.HomeTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.Home2TelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.HomePhone2] = mapiOut.Telephones.Home2TelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.MobileTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.MobilePhone] = mapiOut.Telephones.MobileTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.AssistantTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.AssistantPhone] = mapiOut.Telephones.AssistantTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.CallbackTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.Callback] = mapiOut.Telephones.CallbackTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.CarTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.CarPhone] = mapiOut.Telephones.CarTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.CompanyMainTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = mapiOut.Telephones.CompanyMainTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.OtherTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = mapiOut.Telephones.OtherTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.PagerTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.Pager] = mapiOut.Telephones.PagerTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.RadioTelephoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.RadioPhone] = mapiOut.Telephones.RadioTelephoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            if (mapiOut.Telephones.TtyTddPhoneNumber != null)
                            {
                                contact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = mapiOut.Telephones.TtyTddPhoneNumber;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handle any unexpected errors
                    Console.WriteLine("Error mapping phone numbers: " + ex.Message);
                }

                try
                {
                    if (mapiOut.ProfessionalInfo.Title != null)
                    {
                        contact.JobTitle = mapiOut.ProfessionalInfo.Title;
                    }
                }
                catch (Exception ex)
                {

                }

                // This item class also decides, in the attachment step below, whether attachments
                // are copied: only an exact, case-sensitive "IPM.Contact" lets them through.
                if (mapiOut.MessageClass != null)
                {
                    contact.ItemClass = mapiOut.MessageClass;
                }


                // Unlike the neighbouring fields, this one has no try of its own, so an exception
                // here goes to the outer catch and its save-and-retry handling.
                if (mapiOut.ProfessionalInfo.DepartmentName != null)
                {
                    contact.Department = mapiOut.ProfessionalInfo.DepartmentName;
                }

                try
                {
                    // Only the address string is copied, not the display name of the source entry.
                    // A missing Email1 entry throws here and is reported on the console.
                    string email1 = mapiOut.ElectronicAddresses.Email1.EmailAddress;
                    if (email1 != null)
                    {
                        contact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1] = new Microsoft.Exchange.WebServices.Data.EmailAddress(email1);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error assigning Email1: " + ex.Message);
                }

                try
                {
                    // Email2 and Email3 follow the same rule as Email1, each in its own try so
                    // that a missing entry does not block the others.
                    string email2 = mapiOut.ElectronicAddresses.Email2.EmailAddress;
                    if (email2 != null)
                    {
                        contact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2] = new Microsoft.Exchange.WebServices.Data.EmailAddress(email2);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error assigning Email2: " + ex.Message);
                }

                try
                {

                    string email3 = mapiOut.ElectronicAddresses.Email3.EmailAddress;
                    if (email3 != null)
                    {
                        contact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3] = new Microsoft.Exchange.WebServices.Data.EmailAddress(email3);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error assigning Email3: " + ex.Message);
                }

                try
                {

                    if (mapiOut.ProfessionalInfo.OfficeLocation != null)
                    {
                        contact.OfficeLocation = mapiOut.ProfessionalInfo.OfficeLocation;
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    if (mapiOut.ProfessionalInfo.OfficeLocation != null)
                    {
                        contact.OfficeLocation = mapiOut.ProfessionalInfo.OfficeLocation;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.ProfessionalInfo.Profession != null)
                    {
                        contact.Profession = mapiOut.ProfessionalInfo.Profession;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Every copied contact gets the reminder flag set, whatever the source item
                    // holds.
                    contact.IsReminderSet = true;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (mapiOut.PersonalInfo.InstantMessagingAddress != null)
                    {
                        // The one source address goes into the first IM slot only.
                        contact.ImAddresses[ImAddressKey.ImAddress1] = mapiOut.PersonalInfo.InstantMessagingAddress;
                    }
                }
                catch (Exception ex)
                {

                }


                // All extended properties below share one try, so the first exception (such as
                // from a null PersonalInfo or PhysicalAddresses) skips every property after it.
                // Each value is written as a string property only when the source value is
                // non-null.
                try
                {
                    // Check if Language property is not null before setting
                    if (mapiOut.PersonalInfo.Language != null)
                    {
                        ExtendedPropertyDefinition languageProp = new ExtendedPropertyDefinition(0x3A0C, MapiPropertyType.String); // 0x3A0C is the property ID for PR_LANGUAGE
                        contact.SetExtendedProperty(languageProp, mapiOut.PersonalInfo.Language);
                    }

                    // Check if PersonalHomePage property is not null before setting
                    if (mapiOut.PersonalInfo.PersonalHomePage != null)
                    {
                        ExtendedPropertyDefinition personalHomePageProp = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String); // 0x3A50 is the property ID for PR_PERSONAL_HOME_PAGE
                        contact.SetExtendedProperty(personalHomePageProp, mapiOut.PersonalInfo.PersonalHomePage);
                    }

                    // Check if Account property is not null before setting
                    if (mapiOut.PersonalInfo.Account != null)
                    {
                        ExtendedPropertyDefinition accountProp = new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String); // 0x3A00 is the property ID for PR_ACCOUNT.
                        contact.SetExtendedProperty(accountProp, mapiOut.PersonalInfo.Account);
                    }

                    // Check if CustomerId property is not null before setting
                    if (mapiOut.PersonalInfo.CustomerId != null)
                    {
                        ExtendedPropertyDefinition customerIdProp = new ExtendedPropertyDefinition(0x3A4A, MapiPropertyType.String); // 0x3A4A is the property ID for PR_CUSTOMER_ID
                        contact.SetExtendedProperty(customerIdProp, mapiOut.PersonalInfo.CustomerId);
                    }

                    // An address the contact lacks is null and is skipped here.
                    if (mapiOut.PhysicalAddresses.WorkAddress?.PostOfficeBox != null)
                    {
                        // Unlike the other post office boxes, the work box is written as a named
                        // property in the Address property set rather than under a plain tag id.
                        ExtendedPropertyDefinition workPostOfficeBoxProp = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x804A, MapiPropertyType.String);
                        contact.SetExtendedProperty(workPostOfficeBoxProp, mapiOut.PhysicalAddresses.WorkAddress.PostOfficeBox);
                    }

                    if (mapiOut.PhysicalAddresses.HomeAddress?.PostOfficeBox != null)
                    {
                        ExtendedPropertyDefinition homePostOfficeBoxProp = new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String); // 0x3A5E is the property ID for PR_HOME_ADDRESS_POST_OFFICE_BOX
                        contact.SetExtendedProperty(homePostOfficeBoxProp, mapiOut.PhysicalAddresses.HomeAddress.PostOfficeBox);
                    }

                    if (mapiOut.PhysicalAddresses.OtherAddress?.PostOfficeBox != null)
                    {
                        ExtendedPropertyDefinition otherPostOfficeBoxProp = new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String); // 0x3A64 is the property ID for PR_OTHER_ADDRESS_POST_OFFICE_BOX
                        contact.SetExtendedProperty(otherPostOfficeBoxProp, mapiOut.PhysicalAddresses.OtherAddress.PostOfficeBox);
                    }


                    if (mapiOut.PersonalInfo.GovernmentIdNumber != null)
                    {
                        // The ids from here to FtpSite are given in decimal rather than hex. Each
                        // is still a string property, written only for a non-null source value.
                        ExtendedPropertyDefinition governmentIdProp = new ExtendedPropertyDefinition(14855, MapiPropertyType.String);
                        contact.SetExtendedProperty(governmentIdProp, mapiOut.PersonalInfo.GovernmentIdNumber);
                    }

                    if (mapiOut.PersonalInfo.OrganizationalIdNumber != null)
                    {
                        ExtendedPropertyDefinition organizationalIdProp = new ExtendedPropertyDefinition(14864, MapiPropertyType.String);
                        contact.SetExtendedProperty(organizationalIdProp, mapiOut.PersonalInfo.OrganizationalIdNumber);
                    }

                    if (mapiOut.PersonalInfo.ReferredByName != null)
                    {
                        ExtendedPropertyDefinition referredByProp = new ExtendedPropertyDefinition(14919, MapiPropertyType.String);
                        contact.SetExtendedProperty(referredByProp, mapiOut.PersonalInfo.ReferredByName);
                    }

                    if (mapiOut.PersonalInfo.Hobbies != null)
                    {
                        ExtendedPropertyDefinition hobbiesProp = new ExtendedPropertyDefinition(14915, MapiPropertyType.String);
                        contact.SetExtendedProperty(hobbiesProp, mapiOut.PersonalInfo.Hobbies);
                    }

                    if (mapiOut.PersonalInfo.Location != null)
                    {
                        ExtendedPropertyDefinition locationProp = new ExtendedPropertyDefinition(14861, MapiPropertyType.String);
                        contact.SetExtendedProperty(locationProp, mapiOut.PersonalInfo.Location);
                    }

                    if (mapiOut.PersonalInfo.ComputerNetworkName != null)
                    {
                        ExtendedPropertyDefinition computerNetworkNameProp = new ExtendedPropertyDefinition(14921, MapiPropertyType.String);
                        contact.SetExtendedProperty(computerNetworkNameProp, mapiOut.PersonalInfo.ComputerNetworkName);
                    }

                    if (mapiOut.PersonalInfo.FtpSite != null)
                    {
                        ExtendedPropertyDefinition ftpSiteProp = new ExtendedPropertyDefinition(14924, MapiPropertyType.String);
                        contact.SetExtendedProperty(ftpSiteProp, mapiOut.PersonalInfo.FtpSite);
                    }

                }
                catch (Exception ex)
                {
                }
                // Everything from here to the end of the attachment loop shares this try. An
                // exception from these three phone assignments or the timestamps therefore skips
                // the attachment copy, while the save after the try still runs. Unlike the earlier
                // phone block, these three are assigned without a null check.
                try
                {
                    contact.PhoneNumbers[PhoneNumberKey.Isdn] = mapiOut.Telephones.IsdnNumber;
                    contact.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = mapiOut.Telephones.PrimaryTelephoneNumber;
                    contact.PhoneNumbers[PhoneNumberKey.Telex] = mapiOut.Telephones.TelexNumber;

                    // Set CreationTime if available
                    System.DateTime? creationTime = mapiOut.GetPropertyDateTime(MapiPropertyTag.PR_CREATION_TIME);
                    // The time read under PR_CREATION_TIME is written to the contact as extended
                    // property 0x3007 of type SystemTime; nothing is set when the source has no
                    // value.
                    if (creationTime.HasValue)
                    {
                        contact.SetExtendedProperty(
                            new ExtendedPropertyDefinition(0x3007, MapiPropertyType.SystemTime),
                            creationTime.Value);
                    }

                    // Set LastModificationTime if available
                    System.DateTime? lastModTime = mapiOut.GetPropertyDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME);
                    // Same rule for the last modification time, which is written to 0x3008.
                    if (lastModTime.HasValue)
                    {
                        contact.SetExtendedProperty(
                            new ExtendedPropertyDefinition(0x3008, MapiPropertyType.SystemTime),
                            lastModTime.Value);
                    }
					// Define the output folder in the temp directory
					string tempFolderPath = Path.GetTempPath();
					// The same folder under the user's temp path is reused across calls. Each call
					// deletes its own files after the save, and the unique names built below keep
					// files from different contacts apart.
					string attachmentOutputFolder = Path.Combine(tempFolderPath, "SMO");

					// Ensure the output folder exists
					if (!Directory.Exists(attachmentOutputFolder))
					{
						Directory.CreateDirectory(attachmentOutputFolder);
					}

					if (mapiOut != null && mapiOut.MessageClass.Equals("IPM.Contact"))
					{
						// Items that are not MapiAttachment become null through the as cast.
						foreach (System.Object item in mapiOut.Attachments)
						{
							var attachment = item as MapiAttachment;
							if (item != null)
							{
								MapiAttachment ma = attachment;
								try
								{
									// The name falls back from LongFileName to FileName to a new
									// GUID with a .bin extension. Path.GetFileName strips any
									// directory part, so "..\docs\report.pdf" becomes
									// "report.pdf".
									string fileName = Path.GetFileName(ma.LongFileName ?? ma.FileName ?? Guid.NewGuid().ToString() + ".bin");
									// An empty result or a bare "." or ".." cannot serve as a file
									// name, so it is replaced with a new GUID name.
									if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
									{
										fileName = Guid.NewGuid().ToString() + ".bin";
									}
									// A GUID before the name keeps two attachments of one name apart.
									string filePath = Path.Combine(attachmentOutputFolder, Guid.NewGuid().ToString("N") + "_" + fileName);
									// The root ends in exactly one separator so that a sibling
									// folder whose name merely starts with "SMO", such as "SMO2",
									// does not pass the prefix test below.
									string outputRoot = Path.GetFullPath(attachmentOutputFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

									// A file is written only when its full path resolves inside
									// the output folder and there are bytes to write. An empty or
									// null attachment is skipped, with no file and no list entry.
									if (Path.GetFullPath(filePath).StartsWith(outputRoot, StringComparison.OrdinalIgnoreCase) && ma.BinaryData != null && ma.BinaryData.Length > 0)
									{
										// Write attachment data to file
										File.WriteAllBytes(filePath, ma.BinaryData);

										// Add file path to the list
										attachmentFilePaths.Add(filePath);
									}
								}
								catch (Exception ex)
								{
								}
							}
						}
					}
					else
					{
						// A message class other than "IPM.Contact" lands here; the contact is
						// still saved, just without attachments.
						Console.WriteLine("Not a valid MapiContact.");
					}

					// Attach the files (if any exist)
					foreach (string filePath in attachmentFilePaths)
					{
						try
						{
							// Only files still present are read and attached, and a file that
							// fails to read is skipped without affecting the others.
							if (File.Exists(filePath))
							{
								byte[] fileData = File.ReadAllBytes(filePath); // Read file into byte array
								// The "N" format GUID contains no underscore, so splitting at the
								// first underscore removes exactly the prefix:
								// "3f2a…c9_report_v2.pdf" gives "report_v2.pdf".
								contact.Attachments.AddFileAttachment(Path.GetFileName(filePath).Split(new[] { '_' }, 2)[1], fileData); // Add file as attachment, named without its GUID
							}
						}
						catch (Exception ex)
						{
						}
					}
				}
                catch (Exception e)
                {
                }
                // An exception from Save goes to the catch below with the temp files still on
                // disk; each branch there deletes them.
                contact.Save(targetFolderId);
				// After a successful save the temp copies are no longer needed; File.Exists skips
				// any that are already gone.
				foreach (string filePath in attachmentFilePaths)
				{
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}
				}
				return true;
            }
            catch (Exception ex)
            {
                // The handler chooses its branch by the start of the exception message, so these
                // literal strings must match the server text exactly for a branch to run.
                LogManager.Logs("Exception in Copy Contact in file : " + ostpath + ", Exception : " + ex.Message);
                if (contact != null)
                {
                    if (ex.Message.StartsWith("Cannot create a contact in a non-contact folder."))
                    {
                        try
                        {
                            LogManager.Logs("Exception : Cannot create a contact item in a non-contact folder. \n creating it in using other method");
                            // The contact is first created in the well-known Contacts folder, then
                            // moved to the target folder after a one-second pause. The temp files
                            // are deleted whether or not this works.
                            contact.Save(WellKnownFolderName.Contacts);
                            System.Threading.Thread.Sleep(1000);
                            // Move uses the same targetFolderId found by the lookup at the start.
                            contact.Move(targetFolderId);
							foreach (string filePath in attachmentFilePaths)
							{
								if (File.Exists(filePath))
								{
									LogManager.Logs("Attachments Present, Removing Attachment file");
									File.Delete(filePath);
									LogManager.Logs("Attachments Removed successfully ");
								}
							}
							// Returning here also skips the generic retry below.
							return true;
                        }
                        catch (Exception e)
                        {
                            foreach (string filePath in attachmentFilePaths)
                            {
                                if (File.Exists(filePath))
                                {
                                    LogManager.Logs("Attachments Present, Removing Attachment file");
                                    File.Delete(filePath);
                                    LogManager.Logs("Attachments Removed successfully ");
                                }
                            }
                            LogManager.Logs("Exception : While creating using other method  : " + e.Message);
                            Console.WriteLine(ex.Message);
							foreach (string filePath in attachmentFilePaths)
							{
								if (File.Exists(filePath))
								{
									LogManager.Logs("Attachments Present, Removing Attachment file");
									File.Delete(filePath);
									LogManager.Logs("Attachments Removed successfully ");
								}
							}
							LogManager.Logs("Error: " + ex.Message);
                            // Returns false without the generic retry below, which only runs for
                            // the other branches.
                            return false;
                        }
                    }
                    else if (ex.Message.StartsWith("The request failed. The remote server returned an error: (401) Unauthorized"))
                    {
                        // On 401, waits 5 seconds, builds a new service for this offline file and
                        // gives its credentials to the service the contact is bound to, then waits
                        // 3 more seconds before the retry.
                        Thread.Sleep(5000);
                        service.Credentials = RecreateService(ostpath).Credentials;
                        Thread.Sleep(3000);
                    }
                    else if (ex.Message.StartsWith("The server cannot service this request right now. Try again later."))
                    {
                        // A busy server gets a 15-second wait before the retry below. Any message
                        // that matches no branch falls through to the retry with no wait.
                        Thread.Sleep(15000);
                    }
                    // Tracing is switched on for the passed-in service object, so it stays on for
                    // later calls that use the same service.
                    service.TraceEnabled = true;
                    service.TraceFlags = TraceFlags.All;
                    // The attachment bytes are already in the contact, so its temp files go now.
                    foreach (string filePath in attachmentFilePaths)
                    {
                        File.Delete(filePath);
                    }
                    try
                    {
                        // Logs which class the retry saves under: the source message class or the
                        // default set at the start.
                        LogManager.Logs("Itemclass:  " + contact.ItemClass.ToString());

                        if (service == null)
                        {
                            LogManager.Logs("Service null catch");
                        }
                        LogManager.Logs("Saving contact again");
                        // The retry is a single attempt into the same target folder; the 401, busy
                        // and unmatched cases all end here.
                        contact.Save(targetFolderId);
                        LogManager.Logs("contact saved returing true");
						return true;
                    }
                    catch (Exception e)
                    {
                        // After a failed retry the method waits 10 seconds before returning false,
                        // so the caller is held up for that time.
                        Thread.Sleep(10000);
                        LogManager.Logs("Exception in saving mail using other method : " + e.Message);
						return false;
                    }
                }

            }

            return false;
        }
	}
}
