/*
 * Turns a logical command name into the command string the data layer runs, by way of one
 * exact-match switch in Command. Most names become "call" strings that join a resolved assembly
 * path, a stored-procedure class name and a method name, with typed parameter tokens appended. A
 * few become literal SELECT statements. The job custom log names become SELECTs against a PJL_LOG_
 * table found at runtime. To find those tables, GetCustomLogTableName opens its own connection on
 * first use, lists the tables and reads each PJL_LOG_ table's field definitions to see which LnJID
 * label column it holds. The label-to-table map is static and shared by every instance, filled by
 * one scan and kept until EraseCustomLogTableNamesDictionary empties it.
 */
using System;
using System.Collections.Generic;

using Sage.Data.CRE;

namespace Sage.CRE.PJMoveJobsData
{
    /// <summary>
    /// Holds no per-instance state beyond two readonly strings. Two instances therefore return
    /// identical command strings, and they share one custom log cache because that cache is static.
    /// </summary>
    public class CommandProvider : Sage.Data.AOF.IDbCommands
    {
        /// <summary>
        /// This is a tsPath URL, not a file path. It only becomes usable through DefaultAssembly,
        /// which resolves it, and the result fills the {0} slot of every "call" string that Command
        /// builds.
        /// </summary>
        private readonly string _defaultAssembly = @"tsPath://Shared/Sage.CRE.PJMoveJobsStoredProcedures.dll";
        /// <summary>
        /// A fully qualified class name that fills the {1} slot of every "call" string. Command
        /// places a stored-procedure method name such as spCreatePJM after a second semicolon, so
        /// the resulting format is "call assembly;type;method".
        /// </summary>
        private readonly string _defaultType = @"Sage.CRE.PJMoveJobsData.StoredProcedures";

        /// <summary>
        /// Empty the internal dictionary of custom log table names.
        /// This should be done whenever the CompanyDataFolderConnection instance
        /// property is set by a data provider in case the new connection points to
        /// a company data folder that has different table names.
        /// </summary>
        public static void EraseCustomLogTableNamesDictionary()
        {
            // Emptying the map sets Count to 0, which is the exact condition GetCustomLogTableName
            // tests before it scans. The next custom log command after this call therefore
            // triggers a full table scan over whatever connection the CRE session holds at that
            // moment.
            CustomLogTableNames.Clear();
        }

        private string DefaultAssembly
        {
            // Resolution runs on every read and nothing is cached. Each "call" case reads this
            // once while formatting, so every returned command reflects the registrar's mapping at
            // the time Command ran.
            get { return Sage.Configuration.PathRegistrar.ResolveUrl(_defaultAssembly); }
        }

        private string DefaultType
        {
            get { return _defaultType;  }
        }

        /// <summary>
        /// Keys are column labels such as "L9JID", and values are the PJL_LOG_ table found to hold
        /// that column. An empty map means no scan has succeeded yet. A non-empty map, even a
        /// partial one, is treated as final until it is erased.
        /// </summary>
        private static Dictionary<string, string> _customLogTableNameCollection = new Dictionary<string, string>();

        private static Dictionary<string, string> CustomLogTableNames
        {
            get { return _customLogTableNameCollection; }
        }

        /// <summary>
        /// Returns a string built purely from commandName and, for custom log names, the cached
        /// table map. An unmatched or null name falls through the switch and returns string.Empty
        /// without throwing, so callers see an empty string rather than an error. The custom log
        /// cases are the only ones that can throw, because their table lookup raises
        /// ApplicationException when a label has no table, or passes on a failure from the scan.
        /// </summary>
        public string Command(string commandName)
        {
            // Stays empty when no case matches. That empty value is the only "not found" signal
            // this method gives.
            string command = string.Empty;

            // A C# string switch compares ordinally and case-sensitively. "createpjm" or
            // "CreatePJM " (with a trailing space) match nothing and return an empty string.
            switch (commandName)
            {
                #region Copy Job

                // Worked trace: "CreatePJM" formats to "call " + resolved assembly path +
                // ";Sage.CRE.PJMoveJobsData.StoredProcedures;spCreatePJM". The six Create cases
                // differ only in the final method name and take no parameter tokens.
                case "CreatePJM":
                    command = string.Format("call {0};{1};spCreatePJM", DefaultAssembly, DefaultType);
                    break;
                case "CreatePJD":
                    command = string.Format("call {0};{1};spCreatePJD", DefaultAssembly, DefaultType);
                    break;
                case "CreatePJV":
                    command = string.Format("call {0};{1};spCreatePJV", DefaultAssembly, DefaultType);
                    break;
                case "CreatePJC":
                    command = string.Format("call {0};{1};spCreatePJC", DefaultAssembly, DefaultType);
                    break;
                case "CreatePJL":
                    command = string.Format("call {0};{1};spCreatePJL", DefaultAssembly, DefaultType);
                    break;
                case "CreatePJF":
                    command = string.Format("call {0};{1};spCreatePJF", DefaultAssembly, DefaultType);
                    break;
                #endregion

                case "FileLocations":
                    command = string.Format("call {0};{1};spFileLocations", DefaultAssembly, DefaultType);
                    break;
                case "Sections":
                    // The bracketed token is copied into the string verbatim. Before the colon it
                    // names a type and after the colon a parameter name. This is the only case
                    // that declares a UInt16 parameter.
                    command = string.Format("call {0};{1};spSections [!UInt16:@code]", DefaultAssembly, DefaultType);
                    break;

                #region Job Setup

                case "PJ_Job":
                    // The paired cases below follow one rule: a name ending in ForJob (or For
                    // another parent) appends one typed id token, while the plain name calls the
                    // matching spAll method with no tokens.
                    command = string.Format("call {0};{1};spAllJobs", DefaultAssembly, DefaultType);
                    break;                
                case "PJ_OneJob":
                    // The job id travels as a Double token here and in most other ForJob cases.
                    // The custom log and field report cases use String tokens instead.
                    command = string.Format("call {0};{1};spOneJob [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;                
                case "PJM_Settings":
                    command = string.Format("call {0};{1};spPJMSettings", DefaultAssembly, DefaultType);
                    break;
                case "PJM_Processing":
                    command = string.Format("call {0};{1};spPJMProcessing", DefaultAssembly, DefaultType);
                    break;
                case "PJM_KeyFactory":
                    command = string.Format("call {0};{1};spPJMKeyFactory", DefaultAssembly, DefaultType);
                    break;                
                case "JobContactListForJob":
                    command = string.Format("call {0};{1};spContactsForJob  [!Double:@jobID]",DefaultAssembly,DefaultType);
                    break;
                case "JobContactList":
                    command = string.Format("call {0};{1};spAllContacts",DefaultAssembly,DefaultType);
                    break;
                case "JobCustomFieldsForJob":
                    command = string.Format("call {0};{1};spJobCustomFieldsForJob  [!Double:@jobID]",DefaultAssembly,DefaultType);
                    break;
                case "JobCustomFields":
                    // A literal SELECT with no "call" prefix, so DefaultAssembly is never read and
                    // no path resolution happens for this name. The other three *CustomFields
                    // cases follow the same pattern.
                    command = @"Select * from PJM_MASTER_JOB_CUSTOM_FIELDS";
                    break;
                case "JobCustomFieldsSchema":
                    command = string.Format("call {0};{1};spJobCustomFieldsSchema", DefaultAssembly, DefaultType);
                    break;
                case "JobSpecSectionsForJob":
                    command = string.Format("call {0};{1};spJobSpecSectionsForJob  [!Double:@jobID]",DefaultAssembly,DefaultType);
                    break;
                case "JobSpecSections":
                    command = string.Format("call {0};{1};spAllJobSpecSections",DefaultAssembly,DefaultType);
                    break;
                case "PJSelectTaskToLock":
                    // Two Byte tokens are placed side by side with no separator, in the order
                    // mainID then subID. PJLockTask below uses the same pair in the same order.
                    command = string.Format("call {0};{1};spPJTaskToLock  [!Byte:@mainID][!Byte:@subID]", DefaultAssembly, DefaultType);
                    break;
                case "PJLockTask":
                    command = string.Format("call {0};{1};spPJLockTask  [!Byte:@mainID][!Byte:@subID]", DefaultAssembly, DefaultType);
                    break;
                case "PJUnlockTask":
                    // Unlike the select and lock commands above it, the unlock command carries no
                    // tokens.
                    command = string.Format("call {0};{1};spPJUnlockTask", DefaultAssembly, DefaultType);
                    break;
                #endregion

                #region Document Control

                // Each document type in this region comes as a ForJob or ForParent variant with a
                // Double id token and an unfiltered variant. Child lists such as transmittal items
                // are keyed by the parent's id rather than the job id.
                case "TransmittalsForJob":
                    command = string.Format("call {0};{1};spTransmittalsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "Transmittals":
                    command = string.Format("call {0};{1};spAllTransmittals", DefaultAssembly, DefaultType);
                    break;
                case "TransmittalsItemsForTransmittal":
                    command = string.Format("call {0};{1};spTransmittalItemsForTransmittal  [!Double:@transmittalID]", DefaultAssembly, DefaultType);
                    break;
                case "TransmittalItems":
                    command = string.Format("call {0};{1};spAllTransmittalItems", DefaultAssembly, DefaultType);
                    break;
                case "TransmittalCustomFieldsForTransmittal":
                    command = string.Format("call {0};{1};spTransmittalCustomFieldsForTransmittal  [!Double:@transmittalID]", DefaultAssembly, DefaultType);
                    break;
                case "TransmittalCustomFields":
                    command = @"Select * from PJD_DOCUMENT_TRANSMITTAL_CUSTOM_FIELDS";
                    break;
                case "TransmittalCustomFieldsSchema":
                    command = string.Format("call {0};{1};spTransmittalCustomFieldsSchema", DefaultAssembly, DefaultType);
                    break;
                case "RFIsForJob":
                    command = string.Format("call {0};{1};spRFIsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "RFIs":
                    command = string.Format("call {0};{1};spAllRFIs", DefaultAssembly, DefaultType);
                    break;
                case "RFICustomFieldsForRFI":
                    command = string.Format("call {0};{1};spRFICustomFieldsForRFI  [!Double:@RFIID]", DefaultAssembly, DefaultType);
                    break;
                case "RFICustomFields":
                    command = @"Select * from PJD_DOCUMENT_RFI_CUSTOM_FIELDS";
                    break;
                case "RFICustomFieldsSchema":
                    command = string.Format("call {0};{1};spRFICustomFieldsSchema", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalsForJob":
                    command = string.Format("call {0};{1};spSubmittalsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "Submittals":
                    command = string.Format("call {0};{1};spAllSubmittals", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalRevisionsForSubmittal":
                    command = string.Format("call {0};{1};spSubmittalRevisionsForSubmittal  [!Double:@submittalID]", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalRevisions":
                    command = string.Format("call {0};{1};spAllSubmittalRevisions", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalTotalsByJobForJob":
                    command = string.Format("call {0};{1};spSubmittalTotalsByJobForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalTotalsByJob":
                    command = string.Format("call {0};{1};spAllSubmittalTotalsByJob", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalBySpecSectionForJob":
                    command = string.Format("call {0};{1};spSubmittalBySpecSectionForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalBySpecSection":
                    command = string.Format("call {0};{1};spAllSubmittalBySpecSection", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalCustomFieldsForSubmittal":
                    command = string.Format("call {0};{1};spSubmittalCustomFieldsForSubmittal  [!Double:@submittalID]", DefaultAssembly, DefaultType);
                    break;
                case "SubmittalCustomFields":
                    command = @"Select * from PJD_DOCUMENT_SUBMITTAL_CUSTOM_FIELDS";
                    break;
                case "SubmittalCustomFieldsSchema":
                    command = string.Format("call {0};{1};spSubmittalCustomFieldsSchema", DefaultAssembly, DefaultType);
                    break;
                case "DocumentContactsForJob":
                    command = string.Format("call {0};{1};spDocumentContactsForJob [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "DocumentContacts":
                    command = string.Format("call {0};{1};spAllDocumentContacts", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesForJob":
                    command = string.Format("call {0};{1};spMeetingMinutesForJob [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutes":
                    command = string.Format("call {0};{1};spAllMeetingMinutes", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesItemsForMeetingMinutes":
                    command = string.Format("call {0};{1};spMeetingMinutesItemsForMeetingMinutes [!Double:@meetingMinutesID]", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesItems":
                    command = string.Format("call {0};{1};spAllMeetingMinutesItems", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesAttendeesForMeetingMinutes":
                    command = string.Format("call {0};{1};spMeetingMinutesAttendeesForMeetingMinutes [!Double:@meetingMinutesID]", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesAttendees":
                    command = string.Format("call {0};{1};spAllMeetingMinutesAttendees", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesCustomFieldsForMeetingMinutes":
                    command = string.Format("call {0};{1};spMeetingMinutesCustomFieldsForMeetingMinutes  [!Double:@meetingMinutesID]", DefaultAssembly, DefaultType);
                    break;
                // For meeting minutes, the Schema case comes before the literal table SELECT. The
                // switch order has no effect on matching, since each case label is unique.
                case "MeetingMinutesCustomFieldsSchema":
                    command = string.Format("call {0};{1};spMeetingMinutesCustomFieldsSchema", DefaultAssembly, DefaultType);
                    break;
                case "MeetingMinutesCustomFields":
                    command = @"Select * from PJD_DOCUMENT_MEETING_MINUTES_CUSTOM_FIELDS";
                    break;
                case "MostRecentMeetingMinutesForMeetingMinutes":
                    command = string.Format("call {0};{1};spMostRecentMeetingMinutesForMeetingMinutes [!Double:@meetingMinutesID]", DefaultAssembly, DefaultType);
                    break;
                case "MostRecentMeetingMinutes":
                    command = string.Format("call {0};{1};spAllMostRecentMeetingMinutes", DefaultAssembly, DefaultType);
                    break;
                case "DrawingsForJob":
                    command = string.Format("call {0};{1};spDrawingsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "Drawings":
                    command = string.Format("call {0};{1};spAllDrawings", DefaultAssembly, DefaultType);
                    break;
                #endregion

                #region Project Costs

                // Change request children (detail, add-ons, totals) are keyed by @changeRequestID.
                // Change order totals are keyed by @changeOrderID.
                case "ChangeRequestsForJob":
                    command = string.Format("call {0};{1};spChangeRequestsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "ChangeRequests":
                    command = string.Format("call {0};{1};spAllChangeRequests", DefaultAssembly, DefaultType);
                    break;
                case "ChangeRequestDetailForChangeRequest":
                    command = string.Format("call {0};{1};spChangeRequestsForChangeRequest  [!Double:@changeRequestID]", DefaultAssembly, DefaultType);
                    break;
                case "ChangeRequestDetail":
                    command = string.Format("call {0};{1};spAllChangeRequestDetail", DefaultAssembly, DefaultType);
                    break;
                case "AddOnsForChangeRequest":
                    command = string.Format("call {0};{1};spAddOnsForChangeRequest  [!Double:@changeRequestID]", DefaultAssembly, DefaultType);
                    break;
                case "AddOns":
                    command = string.Format("call {0};{1};spAllAddOns", DefaultAssembly, DefaultType);
                    break;
                case "ChangeRequestTotalForChangeRequest":
                    command = string.Format("call {0};{1};spChangeRequestTotalForChangeRequest  [!Double:@changeRequestID]", DefaultAssembly, DefaultType);
                    break;
                case "ChangeRequestTotals":
                    command = string.Format("call {0};{1};spAllChangeRequestTotals", DefaultAssembly, DefaultType);
                    break;
                case "ChangeOrdersForJob":
                    command = string.Format("call {0};{1};spChangeOrdersForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "ChangeOrders":
                    command = string.Format("call {0};{1};spAllChangeOrders", DefaultAssembly, DefaultType);
                    break;
                case "ChangeOrderTotalForChangeOrder":
                    command = string.Format("call {0};{1};spChangeOrderTotalForChangeOrder  [!Double:@changeOrderID]", DefaultAssembly, DefaultType);
                    break;
                case "ChangeOrderTotals":
                    command = string.Format("call {0};{1};spAllChangeOrderTotals", DefaultAssembly, DefaultType);
                    break;
                // Commitment change orders can be fetched by their own id or by job id. The detail
                // rows offer both keys as well, plus an unfiltered variant.
                case "CommitmentCOForCommitmentCOID":
                    command = string.Format("call {0};{1};spCommitmentCOForCommitmentCOID  [!Double:@commitmentCOID]", DefaultAssembly, DefaultType);
                    break;
                case "CommitmentCOForJobID":
                    command = string.Format("call {0};{1};spCommitmentCOForJobID  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "CommitmentCOs":
                    command = string.Format("call {0};{1};spAllCommitmentCOs", DefaultAssembly, DefaultType);
                    break;
                case "CommitmentCODetailForJobID":
                    command = string.Format("call {0};{1};spCommitmentCODetailForJobID  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "CommitmentCODetailForCommitmentCO":
                    command = string.Format("call {0};{1};spCommitmentCODetailForCommitmentCO  [!Double:@commitmentCOID]", DefaultAssembly, DefaultType);
                    break;
                case "CommitmentCODetails":
                    command = string.Format("call {0};{1};spAllCommitmentCODetails", DefaultAssembly, DefaultType);
                    break;

                #endregion

                #region Correspondence Log

                // This region has only one pair: a job-filtered call with a Double @jobID and an
                // unfiltered spAll call.
                case "CorrespondenceLogsForJob":
                    command = string.Format("call {0};{1};spCorrespondenceLogsForJob  [!Double:@jobID]", DefaultAssembly, DefaultType);
                    break;
                case "CorrespondenceLogs":
                    command = string.Format("call {0};{1};spAllCorrespondenceLogs", DefaultAssembly, DefaultType);
                    break;

                #endregion

                #region Job custom logs
                
                // Worked trace: if the scan found L1JID in a table named PJL_LOG_3, this returns
                // "Select * from PJL_LOG_3 Where L1JID=[!String:@jobID]". The table name is
                // spliced in as raw text, and the job id token is typed String here. The first
                // custom log request on an empty cache opens a connection and scans the tables
                // before this string is built.
                case "JobCustomLogs1ForJob":
                    string tableName1 = GetCustomLogTableName("L1JID");
                    command = string.Format("Select * from {0} Where L1JID=[!String:@jobID]", tableName1);
                    break;
                // Uses the same label lookup as the ForJob case but omits the filter, returning
                // every row of that log table.
                case "JobCustomLogTable1":
                    string tableName1a = GetCustomLogTableName("L1JID");
                    command = string.Format("Select * from {0}", tableName1a);
                    break;
                case "JobCustomLogs2ForJob":
                    string tableName2 = GetCustomLogTableName("L2JID");
                    command = string.Format("Select * from {0} Where L2JID=[!String:@jobID]", tableName2);
                    break;
                case "JobCustomLogTable2":
                    string tableName2a = GetCustomLogTableName("L2JID");
                    command = string.Format("Select * from {0}", tableName2a);
                    break;
                case "JobCustomLogs3ForJob":
                    string tableName3 = GetCustomLogTableName("L3JID");
                    command = string.Format("Select * from {0} Where L3JID=[!String:@jobID]", tableName3);
                    break;
                case "JobCustomLogTable3":
                    string tableName3a = GetCustomLogTableName("L3JID");
                    command = string.Format("Select * from {0}", tableName3a);
                    break;
                case "JobCustomLogs4ForJob":
                    string tableName4 = GetCustomLogTableName("L4JID");
                    command = string.Format("Select * from {0} Where L4JID=[!String:@jobID]", tableName4);
                    break;
                case "JobCustomLogTable4":
                    string tableName4a = GetCustomLogTableName("L4JID");
                    command = string.Format("Select * from {0}", tableName4a);
                    break;
                case "JobCustomLogs5ForJob":
                    string tableName5 = GetCustomLogTableName("L5JID");
                    command = string.Format("Select * from {0} Where L5JID=[!String:@jobID]", tableName5);
                    break;
                case "JobCustomLogTable5":
                    string tableName5a = GetCustomLogTableName("L5JID");
                    command = string.Format("Select * from {0}", tableName5a);
                    break;
                case "JobCustomLogs6ForJob":
                    string tableName6 = GetCustomLogTableName("L6JID");
                    command = string.Format("Select * from {0} Where L6JID=[!String:@jobID]", tableName6);
                    break;
                case "JobCustomLogTable6":
                    string tableName6a = GetCustomLogTableName("L6JID");
                    command = string.Format("Select * from {0}", tableName6a);
                    break;
                case "JobCustomLogs7ForJob":
                    string tableName7 = GetCustomLogTableName("L7JID");
                    command = string.Format("Select * from {0} Where L7JID=[!String:@jobID]", tableName7);
                    break;
                case "JobCustomLogTable7":
                    string tableName7a = GetCustomLogTableName("L7JID");
                    command = string.Format("Select * from {0}", tableName7a);
                    break;
                case "JobCustomLogs8ForJob":
                    string tableName8 = GetCustomLogTableName("L8JID");
                    command = string.Format("Select * from {0} Where L8JID=[!String:@jobID]", tableName8);
                    break;
                case "JobCustomLogTable8":
                    string tableName8a = GetCustomLogTableName("L8JID");
                    command = string.Format("Select * from {0}", tableName8a);
                    break;
                case "JobCustomLogs9ForJob":
                    string tableName9 = GetCustomLogTableName("L9JID");
                    command = string.Format("Select * from {0} Where L9JID=[!String:@jobID]", tableName9);
                    break;
                case "JobCustomLogTable9":
                    string tableName9a = GetCustomLogTableName("L9JID");
                    command = string.Format("Select * from {0}", tableName9a);
                    break;
                // The labels grow to two digits from here on. The lookup compares whole strings,
                // so "L1JID" and "L10JID" stay distinct keys.
                case "JobCustomLogs10ForJob":
                    string tableName10 = GetCustomLogTableName("L10JID");
                    command = string.Format("Select * from {0} Where L10JID=[!String:@jobID]", tableName10);
                    break;
                case "JobCustomLogTable10":
                    string tableName10a = GetCustomLogTableName("L10JID");
                    command = string.Format("Select * from {0}", tableName10a);
                    break;
                case "JobCustomLogs11ForJob":
                    string tableName11 = GetCustomLogTableName("L11JID");
                    command = string.Format("Select * from {0} Where L11JID=[!String:@jobID]", tableName11);
                    break;
                case "JobCustomLogTable11":
                    string tableName11a = GetCustomLogTableName("L11JID");
                    command = string.Format("Select * from {0}", tableName11a);
                    break;
                case "JobCustomLogs12ForJob":
                    string tableName12 = GetCustomLogTableName("L12JID");
                    command = string.Format("Select * from {0} Where L12JID=[!String:@jobID]", tableName12);
                    break;
                case "JobCustomLogTable12":
                    string tableName12a = GetCustomLogTableName("L12JID");
                    command = string.Format("Select * from {0}", tableName12a);
                    break;
                case "JobCustomLogs13ForJob":
                    string tableName13 = GetCustomLogTableName("L13JID");
                    command = string.Format("Select * from {0} Where L13JID=[!String:@jobID]", tableName13);
                    break;
                case "JobCustomLogTable13":
                    string tableName13a = GetCustomLogTableName("L13JID");
                    command = string.Format("Select * from {0}", tableName13a);
                    break;
                case "JobCustomLogs14ForJob":
                    string tableName14 = GetCustomLogTableName("L14JID");
                    command = string.Format("Select * from {0} Where L14JID=[!String:@jobID]", tableName14);
                    break;
                case "JobCustomLogTable14":
                    string tableName14a = GetCustomLogTableName("L14JID");
                    command = string.Format("Select * from {0}", tableName14a);
                    break;
                case "JobCustomLogs15ForJob":
                    string tableName15 = GetCustomLogTableName("L15JID");
                    command = string.Format("Select * from {0} Where L15JID=[!String:@jobID]", tableName15);
                    break;
                case "JobCustomLogTable15":
                    string tableName15a = GetCustomLogTableName("L15JID");
                    command = string.Format("Select * from {0}", tableName15a);
                    break;
                case "JobCustomLogs16ForJob":
                    string tableName16 = GetCustomLogTableName("L16JID");
                    command = string.Format("Select * from {0} Where L16JID=[!String:@jobID]", tableName16);
                    break;
                case "JobCustomLogTable16":
                    string tableName16a = GetCustomLogTableName("L16JID");
                    command = string.Format("Select * from {0}", tableName16a);
                    break;
                case "JobCustomLogs17ForJob":
                    string tableName17 = GetCustomLogTableName("L17JID");
                    command = string.Format("Select * from {0} Where L17JID=[!String:@jobID]", tableName17);
                    break;
                case "JobCustomLogTable17":
                    string tableName17a = GetCustomLogTableName("L17JID");
                    command = string.Format("Select * from {0}", tableName17a);
                    break;
                case "JobCustomLogs18ForJob":
                    string tableName18 = GetCustomLogTableName("L18JID");
                    command = string.Format("Select * from {0} Where L18JID=[!String:@jobID]", tableName18);
                    break;
                case "JobCustomLogTable18":
                    string tableName18a = GetCustomLogTableName("L18JID");
                    command = string.Format("Select * from {0}", tableName18a);
                    break;
                case "JobCustomLogs19ForJob":
                    string tableName19 = GetCustomLogTableName("L19JID");
                    command = string.Format("Select * from {0} Where L19JID=[!String:@jobID]", tableName19);
                    break;
                case "JobCustomLogTable19":
                    string tableName19a = GetCustomLogTableName("L19JID");
                    command = string.Format("Select * from {0}", tableName19a);
                    break;
                // Cases run from 1 to 20 and mirror the colLabel array. A label used here but
                // missing from that array never enters the map, so its lookup throws
                // ApplicationException.
                case "JobCustomLogs20ForJob":
                    string tableName20 = GetCustomLogTableName("L20JID");
                    command = string.Format("Select * from {0} Where L20JID=[!String:@jobID]", tableName20);
                    break;
                case "JobCustomLogTable20":
                    string tableName20a = GetCustomLogTableName("L20JID");
                    command = string.Format("Select * from {0}", tableName20a);
                    break;

                #endregion

                #region Field Report

                // This is the only field report case keyed by a job, and it passes a String token
                // named @jobNum rather than a Double @jobID.
                case "FieldReportsForJob":
                    command = string.Format("call {0};{1};spFieldReportsForJob  [!String:@jobNum]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReports":
                    command = string.Format("call {0};{1};spAllFieldReports", DefaultAssembly, DefaultType);
                    break;
                case "EquipmentForFieldReport":
                    // Field report child rows are keyed by the Double @fieldReportIndex, and each
                    // child type also has an unfiltered FieldReports* variant.
                    command = string.Format("call {0};{1};spEquipmentForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsEquipment":
                    command = string.Format("call {0};{1};spAllFieldReportsEquipment", DefaultAssembly, DefaultType);
                    break;
                case "EventsForFieldReport":
                    command = string.Format("call {0};{1};spEventsForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsEvents":
                    command = string.Format("call {0};{1};spAllFieldReportsEvents", DefaultAssembly, DefaultType);
                    break;
                case "ExtrasForFieldReport":
                    command = string.Format("call {0};{1};spExtrasForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsExtras":
                    command = string.Format("call {0};{1};spAllFieldReportsExtras", DefaultAssembly, DefaultType);
                    break;
                case "JournalEntriesForFieldReport":
                    command = string.Format("call {0};{1};spJournalEntriesForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsJournalEntries":
                    command = string.Format("call {0};{1};spAllFieldReportsJournalEntries", DefaultAssembly, DefaultType);
                    break;
                case "LaborForFieldReport":
                    command = string.Format("call {0};{1};spLaborForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsLabor":
                    command = string.Format("call {0};{1};spAllFieldReportsLabor", DefaultAssembly, DefaultType);
                    break;
                case "MaterialForFieldReport":
                    command = string.Format("call {0};{1};spMaterialForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsMaterial":
                    command = string.Format("call {0};{1};spAllFieldReportsMaterial", DefaultAssembly, DefaultType);
                    break;
                case "SubcontractorsForFieldReport":
                    command = string.Format("call {0};{1};spSubcontractorsForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsSubcontractors":
                    command = string.Format("call {0};{1};spAllFieldReportsSubcontractor", DefaultAssembly, DefaultType);
                    break;
                case "SubcontractorHoursWorkedForSubcontractor":
                    // Hours worked hang one level lower, under a subcontractor row. They are keyed
                    // by @subcontractorIndex, not by the field report index.
                    command = string.Format("call {0};{1};spSubcontractorsHoursWorkedForSubcontractor  [!Double:@subcontractorIndex]", DefaultAssembly, DefaultType);
                    break;
                case "SubcontractorSubcontractorHoursWorked":
                    command = string.Format("call {0};{1};spAllSubcontractorSubcontractorHoursWorked", DefaultAssembly, DefaultType);
                    break;
                case "VisitorsForFieldReport":
                    command = string.Format("call {0};{1};spVisitorsForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsVisitors":
                    command = string.Format("call {0};{1};spAllFieldReportsVisitor", DefaultAssembly, DefaultType);
                    break;
                case "WeatherSiteConditionsForFieldReport":
                    command = string.Format("call {0};{1};spWeatherSiteConditionsForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsWeatherSiteConditions":
                    command = string.Format("call {0};{1};spAllFieldReportsWeatherSiteConditions", DefaultAssembly, DefaultType);
                    break;
                case "WorkActivitiesForFieldReport":
                    command = string.Format("call {0};{1};spWorkActivitiesForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsWorkActivities":
                    command = string.Format("call {0};{1};spAllFieldReportsWorkActivities", DefaultAssembly, DefaultType);
                    break;
                case "PayrollTimeForFieldReport":
                    command = string.Format("call {0};{1};spPayrollTimeForFieldReport  [!Double:@fieldReportIndex]", DefaultAssembly, DefaultType);
                    break;
                case "FieldReportsPayrollTime":
                    command = string.Format("call {0};{1};spAllFieldReportsPayrollTime", DefaultAssembly, DefaultType);
                    break;
                #endregion


            }

            // Either the string built by the matched case or the initial empty string.
            return command;
        }

        /// <summary>
        /// While the PJL_LOG_# tables are can be created by the user, fulfilling the 
        /// need for "custom" log tables, they are really not so "custom" because 
        /// their schema has fixed elements that must exist in every table.
        /// This looks for a column named sJobColumnName (e.g., L9JID) in 
        /// any log table that is named PJL_LOG_# to determine which PJL_LOG_# is the 
        /// "custom" table for this data object/data provider. 
        /// </summary>
        /// <param name="sJobColumnName"></param>
        /// <returns></returns>
        private static string GetCustomLogTableName(string sJobColumnName)
        {
            // The value assigned during the scan is always replaced by the read from the map
            // below. The method either returns a table name or throws, and never returns this
            // empty default.
            string tableName = string.Empty;

            // A scan runs only when the map is empty. After any successful scan, even one that
            // mapped fewer than twenty labels, later calls skip this block and go straight to the
            // lookup.
            if (CustomLogTableNames.Count == 0) // We don't already know the log table names
            {
                // The order matters. For each table, the inner loop tests labels in this order and
                // keeps the first match, so a table holding both L1JID and L2JID is filed under
                // L1JID only. The array length of 20 also serves as the "all found" count that
                // ends the scan early.
                string[] colLabel = new string[] { "L1JID", "L2JID", "L3JID", "L4JID", "L5JID",
                    "L6JID", "L7JID", "L8JID", "L9JID", "L10JID",
                    "L11JID", "L12JID", "L13JID", "L14JID", "L15JID",
                    "L16JID", "L17JID", "L18JID", "L19JID", "L20JID"};


                // The connection string comes from the session's company data folder connection.
                // The scan therefore sees the tables of whichever company folder that connection
                // points at when the scan runs.
                CRESession cre = CRESessionFactory.GetCRESession();
                // NOTE: DO NOT USE THE PARENT (DataProvider) CONNECTION, AS IT IS BUSY WITH THREADS!
                tsDbConnection conn = new tsDbConnection();
                conn.ConnectionString = cre.CompanyDataFolderConnection.ConnectionString;
                // Open runs before the try block. If it fails, the exception propagates straight
                // out with the map still empty and the finally block never reached.
                conn.Open();


                try
                {
                    // Tables come from a stored procedure rather than a text query, and Execute
                    // returns an object that is cast to a DataSet.
                    tsDbCommand cmdTables = conn.CreateCommand();
                    cmdTables.CommandText = "sp_getTableNames";
                    cmdTables.CommandType = System.Data.CommandType.StoredProcedure;
                    System.Data.DataSet dstTableNames;
                    int returnValue;

                    dstTableNames = (System.Data.DataSet)cmdTables.Execute(out returnValue);

                    // The result must contain a table named "TableNames" with a TABLE_NAME column.
                    // If it does not, the indexer yields null and the Rows access throws, which
                    // the catch block turns into an emptied map and a rethrow.
                    System.Data.DataTable tableNameTable = dstTableNames.Tables["TableNames"];

                    foreach (System.Data.DataRow tableNameRow in tableNameTable.Rows)
                    {
                        // A DBNull value converts to an empty string, which fails the prefix test
                        // and is skipped.
                        string tableNameCurr = tableNameRow["TABLE_NAME"].ToString();

                        // Only PJL_LOG_ tables trigger the second stored-procedure call, so other
                        // tables cost just one string comparison each.
                        if (IsTableNamePJLCustomLogTable(tableNameCurr))
                        {
                            // Get the field names
                            tsDbCommand fieldCmd = conn.CreateCommand();
                            fieldCmd.CommandText = "sp_getFieldDefinitions";
                            fieldCmd.CommandType = System.Data.CommandType.StoredProcedure;
                            // The field query receives the table name as a real parameter, not
                            // spliced into text, unlike the SELECT strings that Command later
                            // builds from the result.
                            fieldCmd.Parameters.Add(new tsDbDataParameter("@TableName", tableNameCurr));
                            System.Data.DataSet dstFields;

                            dstFields = (System.Data.DataSet)fieldCmd.Execute(out returnValue);
                            // Takes the first table of the result. Each row is expected to
                            // describe one field, with its column name in "Name".
                            System.Data.DataTable fieldTable = dstFields.Tables[0];


                            // Determine the columns label
                            foreach (string columnLabelCurr in colLabel)
                            {
                                // Labels are tested against this table's fields one at a time. A
                                // table with none of the twenty labels adds nothing to the map.
                                if (TableContainsCustomFieldColumn(columnLabelCurr, fieldTable))
                                {
                                    tableName = tableNameCurr; // return this
                                    // Dictionary.Add throws ArgumentException if the label is
                                    // already a key, which happens when two PJL_LOG_ tables share
                                    // the same first-matching label. The catch then empties the
                                    // map and rethrows, and each later call rescans and hits the
                                    // same exception for as long as the tables stay that way.
                                    CustomLogTableNames.Add(columnLabelCurr, tableName); // add to list to be used later without the table name search
                                    break; // out of inner foreach labels
                                }
                            }

                            // Checked after each log table. The map started empty, so reaching 20
                            // means every label has a table and the remaining rows need no field
                            // queries. Otherwise the loop runs through every table.
                            if (CustomLogTableNames.Count == colLabel.Length)
                            {
                                // We have them all - stop looking through the log tables
                                break; // out of foreach tables
                            }

                        }
                    } // foreach tables
                }
                catch
                {
                    // A scan that fails part way leaves no labels behind, so the next request scans again.
                    CustomLogTableNames.Clear();
                    // A bare throw rethrows the original exception with its stack trace, after the
                    // map has been emptied.
                    throw;
                }
                finally
                {
                    // The connection opened here is private to this lookup and is closed once the scan
                    // finishes or fails.
                    conn.Close();
                }
            }

            // This lookup serves both paths: the map just filled by the scan and the map left by
            // an earlier scan.
            if (CustomLogTableNames.ContainsKey(sJobColumnName))
            {
                tableName = CustomLogTableNames[sJobColumnName];
            }
            else
            {
                // Reached when the label is not a key in the map. This happens when no PJL_LOG_
                // table holds that column, or when the label is not in colLabel at all. Because a
                // non-empty map suppresses rescans, a label missed by the first scan keeps
                // throwing until EraseCustomLogTableNamesDictionary is called.
                throw new ApplicationException(
                    string.Format("Invalid custom log column name. Cannot determine PJ custom log table name for column {0}",
                    sJobColumnName));
            }


            return tableName;
        }

        /// <summary>
        /// Scans the field rows linearly and stops at the first match. An empty field table returns
        /// false, so that table is left unmapped for the label being tested.
        /// </summary>
        private static bool TableContainsCustomFieldColumn(string sColumnName, System.Data.DataTable fieldNamesTable)
        {
            bool result = false;

            foreach (System.Data.DataRow row in fieldNamesTable.Rows)
            {

                // string.Equals here is ordinal and case-sensitive, so "l9jid" would not match
                // "L9JID". A DBNull name converts to an empty string and never matches.
                if (row["Name"].ToString().Equals(sColumnName))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The prefix test is case-sensitive. "PJL_LOG_7" and even "PJL_LOG_" alone pass, while
        /// "pjl_log_7" and "PJL_LOGS" fail.
        /// </summary>
        private static bool IsTableNamePJLCustomLogTable(string sTableName)
        {
            return sTableName.StartsWith(@"PJL_LOG_");
        }
    } // class CommandProvider
}
