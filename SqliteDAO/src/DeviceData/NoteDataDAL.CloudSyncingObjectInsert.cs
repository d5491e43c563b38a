/*
 * Copies one ZICCLOUDSYNCINGOBJECT row, chosen by its source Z_PK, from the source SQLite store
 * into the target store. The SELECT and INSERT column lists are chosen from the major versions in
 * _sourceVersion and _iosVersion, and each target parameter is filled either from the source row
 * or from a fixed value. Before inserting, the method looks for a target row with the same
 * identifier and reuses that row's key rather than inserting a duplicate. Shared dictionaries on
 * the class (noteIDList, sourceAttachNoteIDList, mediaLists, _zpkList, attachementImgs,
 * NoteAttachmentDic) record key mappings and file paths across calls. Because of them, links
 * between notes and attachments, and between attachments and media, are fixed whichever row is
 * copied first. After the row is written, helper methods copy note data, cloud state and
 * version-specific side records.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using SqliteDAO.Interface;
using SqliteDAO.Utility;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {

        /// <summary>
        /// Returns the target Z_PK for source row item. That is either the key of a newly inserted
        /// row or the key of an existing target row with the same identifier, or -1 when nothing
        /// was written or matched. attachementImgs is changed in place when an attachment is
        /// copied. Both commands are reused for several statements, so the CommandText and
        /// parameters set here are replaced along the way.
        /// </summary>
        private int InsertZICCLOUDSYNCINGOBJECTRecords(int item, Dictionary<int, List<int>> attachementImgs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Starts at -1 so a missing or filtered-out source row is told apart from a real key.
            // The check near the end only lets positive keys through that block.
            int attachPK = -1;
            // Set when the identifier lookup finds an existing target row. Despite its name, that
            // row is then reused, and only the note steps in the final else branch run for it.
            bool needInsertAttach = false;
            // Holds the ZMARKEDFORDELETION value of the matched target row, or -1 when no row
            // matched or the flag is NULL. Only the value 1 triggers the revive step at the end.
            int markDeleted = -1;
            // Set once an attachment's ZNOTE is rewritten to the key of an already copied target
            // note, and it stays true for the rest of the call. It decides whether the attachment
            // must be queued so that its note can fix the link later.
            bool isNoteImported = false;
            // Ends up naming the single source column that every mergeable-data parameter is read
            // from. ZMERGEABLEDATA is the fallback when no candidate column holds data.
            string columnName = "ZMERGEABLEDATA";
            List<string> zmergeDatas = new List<string>();
            // Candidate source columns for the mergeable data, as returned by MatchLikeColumnNames
            // on the source connection. They are appended to the SELECT list below, so each one
            // must exist in the source table.
            List<string> mergeColumns = MatchLikeColumnNames(sourceConnection, "ZICCLOUDSYNCINGOBJECT", "ZMERGEABLEDATA");

            foreach (string columnObj in mergeColumns)
            {
                // Picks the first candidate that has at least one non-null value anywhere in the
                // source table; ExecuteScalar gives null when the query returns no rows. For
                // example, with candidates ZMERGEABLEDATA and ZMERGEABLEDATA1 where only the
                // second holds data, columnName becomes ZMERGEABLEDATA1.
                sourceCmd.CommandText = "select * from ZICCLOUDSYNCINGOBJECT where " + columnObj + " NOT NULL";
                object coutObj = sourceCmd.ExecuteScalar();
                if (coutObj != null)
                {
                    columnName = columnObj;
                    break;
                }
            }

            // zmergeDatas lists the target columns to write. When both major versions are equal,
            // the chosen source name is reused as it is. Otherwise the target's own matching
            // columns are looked up on dbConnection, and each of them is later filled from the one
            // source column held in columnName.
            if (_sourceVersion.Major == _iosVersion.Major)
            {
                zmergeDatas.Add(columnName);
            }
            else
            {
                zmergeDatas = MatchLikeColumnNames(dbConnection, "ZICCLOUDSYNCINGOBJECT", "ZMERGEABLEDATA");
            }

            // querySql is the SELECT column list, picked by the source major version. Every column
            // read from sreader below must be in the list for that version, or the reader's name
            // indexer throws for that row.
            StringBuilder querySql = new StringBuilder();
            // The list for major 27 and above omits ZISHIDDENNOTECONTAINER, which is why that
            // column is read only when the source is below 27. Both this list and the major-17
            // list carry the generation, fallback, replica, metadata and widget columns that are
            // read when the source is 17 or above.
            if (_sourceVersion.Major >= 27)
            {
                querySql.Append("Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR," +
                   "ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT," +
                   "ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE," +
                   "ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION," +
                   "ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER," +
                   "ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZLASTVIEWEDTIMESTAMPDATA,ZGENERATION,ZGENERATION1,ZFALLBACKIMAGEGENERATION,ZFALLBACKPDFGENERATION,ZREPLICAIDTONOTESVERSIONDATA,ZMETADATADATA,ZWIDGETSNIPPET");
            } else if (_sourceVersion.Major >= 17)
            {
                querySql.Append("Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR," +
                    "ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR," +
                "ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT," +
                "ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE," +
                "ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZLASTVIEWEDTIMESTAMPDATA,ZGENERATION,ZGENERATION1,ZFALLBACKIMAGEGENERATION,ZFALLBACKPDFGENERATION,ZREPLICAIDTONOTESVERSIONDATA,ZMETADATADATA,ZWIDGETSNIPPET");
            } else if (_sourceVersion.Major >= 10)
            {

                // From source major 10 the list adds the crypto and password columns and
                // ZLASTVIEWEDTIMESTAMPDATA, which are read only when both sides are 10 or above.
                // It also reads ZCREATIONDATE1 and ZIDENTIFIER, and it drops ZLEGACYNOTEINTEGERID.
                querySql.Append("Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR," +
                    "ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT," +
                    "ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE," +
                    "ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE," +
                    "ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING," +
                    "ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING," +
                    "ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZLASTVIEWEDTIMESTAMPDATA");
            }
            else if (_sourceVersion.Major >= 9)
            {
                // Major 9 reads ZIDENTIFIER4 in place of ZIDENTIFIER. This matches the major-9
                // check used later when the identifier is read.
                querySql.Append("Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1," +
                    "ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA," +
                    "ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE," +
                    "ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER4,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING," +
                    "ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,"
                    + "ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA");
            }
            else
            {
                // Below 9 the list matches the major-9 list except that it reads ZIDENTIFIER. Both
                // keep ZCREATIONDATE and ZLEGACYNOTEINTEGERID and have no crypto columns.
                querySql.Append("Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1," +
                    "ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA," +
                    "ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE," +
                    "ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING," +
                    "ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING," +
                    "ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA");
            }


            // Adds the candidate mergeable columns to the SELECT. When none matched,
            // ZMERGEABLEDATA is selected by its plain name, so columnName still resolves in the
            // reader.
            if (mergeColumns.Count() > 0)
            {
                foreach (string columName in mergeColumns)
                {
                    querySql.Append("," + columName);
                }
            }
            else
            {
                querySql.Append(",ZMERGEABLEDATA");
            }

            // The filter drops rows with a NULL ZCLOUDSTATE and rows marked for deletion. In SQL,
            // NULL != 1 is not true, so a row whose ZMARKEDFORDELETION is NULL is dropped as well.
            // A dropped row leaves the reader empty, and the method returns -1.
            string selectRowSql = SqlCreater.CreateSql(SqlType.Select, "ZICCLOUDSYNCINGOBJECT", querySql) + " where Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL and ZMARKEDFORDELETION!=1";
            StringBuilder insertSql = new StringBuilder();
            // The INSERT column list follows the target schema. Every column listed here must get
            // a matching @parameter on targetCmd before insertRowSql runs, or the insert fails.
            if (_iosVersion.Major >= 27)
            {
                // The major-27 target list is the major-17 list without ZISHIDDENNOTECONTAINER. No
                // parameter for that column is added when the target is 27 or above.
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE," +
                "ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE," +
                "ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,"
                + "ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZLASTVIEWEDTIMESTAMPDATA,ZGENERATION,ZGENERATION1,ZFALLBACKIMAGEGENERATION,ZFALLBACKPDFGENERATION,ZREPLICAIDTONOTESVERSIONDATA,ZMETADATADATA,ZWIDGETSNIPPET");
            }
            else if (_iosVersion.Major >= 17)
            {
                // From target 17 the list adds ZGENERATION, ZGENERATION1, the two fallback
                // generation columns, ZREPLICAIDTONOTESVERSIONDATA, ZMETADATADATA and
                // ZWIDGETSNIPPET. Their parameters are bound in the try block further down: from
                // the source when it is also 17 or above, and as NULL otherwise.
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION," +
                "ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,"
                + "ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZLASTVIEWEDTIMESTAMPDATA,ZGENERATION,ZGENERATION1,ZFALLBACKIMAGEGENERATION,ZFALLBACKPDFGENERATION,ZREPLICAIDTONOTESVERSIONDATA,ZMETADATADATA,ZWIDGETSNIPPET");
            }
            else if (_iosVersion.Major >= 11)
            {
                // From target 11 the list adds ZISPINNED, ZPAPERSTYLETYPE and ZFOLDER. These match
                // the parameters set in the major-11 block for note and non-note rows.
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE," +
                      "ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC," +
                      "ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,"
                      + "ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZLASTVIEWEDTIMESTAMPDATA");
            }
            else if (_iosVersion.Major >= 10)
            {
                // From target 10 the list drops ZLEGACYNOTEINTEGERID and uses ZCREATIONDATE1 and
                // ZIDENTIFIER. It adds the view-type, user-record, minimum-version, ZATTACHMENT,
                // crypto and last-viewed columns.
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE," +
                    "ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC," +
                    "ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,"
                    + "ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA,ZATTACHMENT,ZISPASSWORDPROTECTED,ZCRYPTOSALT,ZCRYPTOWRAPPEDKEY,ZCRYPTOINITIALIZATIONVECTOR,ZCRYPTOTAG,ZASSETCRYPTOINITIALIZATIONVECTOR,ZASSETCRYPTOTAG,ZPASSWORDHINT,ZCRYPTOITERATIONCOUNT,ZCRYPTOVERIFIER,ZLASTVIEWEDTIMESTAMPDATA");
            }
            else if (_iosVersion.Major >= 9)
            {
                // Major 9 writes the identifier into ZIDENTIFIER4. This matches the @ZIDENTIFIER4
                // parameter and the ZIDENTIFIER4 duplicate lookup used for this target version.
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING" +
                    ",ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE," +
                    "ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER4" +
                    ",ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA");
            }
            else
            {
                insertSql.Append("Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING" +
                    ",ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE," +
                    "ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER" +
                    ",ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZMETADATA");
            }


            // Each name appended here gets a parameter of the same name further down. With no
            // target match, the plain ZMERGEABLEDATA column is used.
            if (zmergeDatas.Count() > 0)
            {
                foreach (string columName in zmergeDatas)
                {
                    insertSql.Append("," + columName);
                }
            }
            else
            {
                insertSql.Append(",ZMERGEABLEDATA");
            }
            // The insert text is built once here but assigned to targetCmd only just before it
            // runs, because targetCmd first runs the identifier lookup.
            string insertRowSql = SqlCreater.CreateSql(SqlType.Insert, "ZICCLOUDSYNCINGOBJECT", insertSql);



            sourceCmd.CommandText = selectRowSql;
            // Binds the source key. The reader below returns no rows when item does not exist or
            // fails the filter.
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);
            // targetZENT records which known kind the row is. It holds the source-side entity
            // value (noteZENT, attachZENT, mediaZENT or preViewZENT), or 0 for any other kind.
            // targetzent is the value actually written to the target Z_ENT and passed to
            // InsertCommonICloudState.
            int targetZENT = 0;
            // The source ZMEDIA key of an attachment, later used to link the attachment with its
            // media row through mediaLists. A value of 0 means none was read.
            int mediaID = 0;
            int zenttype = 0;
            int targetzent = 0;
            using (SQLiteDataReader sreader = sourceCmd.ExecuteReader())
            {
                // Each returned row is copied in turn. The continue statements in the preview and
                // media branches jump to the next row, skipping the lookup and insert for the
                // current one.
                while (sreader.Read())
                {
                    // Known kinds are mapped through the fields that pair each source entity value
                    // with its target value. An unknown kind is written with its source number
                    // unchanged and leaves targetZENT at 0, so none of the kind-specific steps
                    // after the loop apply to it.
                    zenttype = Convert.ToInt32(sreader["Z_ENT"]);
                    if (zenttype == noteZENT)
                    {
                        targetzent = noteTargetZENT;
                        targetZENT = noteZENT;
                        // Counts copied notes. The catch at the end of the loop body subtracts one
                        // whenever the code inside the try throws, whatever kind the row is.
                        SuccessCount++;
                    }
                    else if (zenttype == attachZENT)
                    {
                        targetzent = attachTargetZENT;
                        targetZENT = attachZENT;
                    }
                    else if (zenttype == mediaZENT)
                    {
                        targetzent = mediaTargetZENT;
                        targetZENT = mediaZENT;
                    }
                    else if (zenttype == preViewZENT)
                    {
                        targetzent = preViewTargetZENT;
                        targetZENT = preViewZENT;
                    }
                    else
                    {
                        targetzent = zenttype;
                    }
                    // Parameters are added in the order the source values are read, not in the
                    // INSERT column order. Binding is by name, so only the set of names has to
                    // match the list chosen above.
                    targetCmd.Parameters.AddWithValue("@Z_ENT", targetzent);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", sreader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", sreader["ZMARKEDFORDELETION"]);
                    targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", sreader["ZNEEDSINITIALFETCHFROMCLOUD"]);
                    targetCmd.Parameters.AddWithValue("@ZNEEDSTOBEFETCHEDFROMCLOUD", sreader["ZNEEDSTOBEFETCHEDFROMCLOUD"]);
                    targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", sreader["ZCLOUDSTATE"]);
                    targetCmd.Parameters.AddWithValue("@ZCHECKEDFORLOCATION", sreader["ZCHECKEDFORLOCATION"]);
                    targetCmd.Parameters.AddWithValue("@ZFILESIZE", sreader["ZFILESIZE"]);
                    targetCmd.Parameters.AddWithValue("@ZORIENTATION", sreader["ZORIENTATION"]);
                    targetCmd.Parameters.AddWithValue("@ZSECTION", sreader["ZSECTION"]);
                    targetCmd.Parameters.AddWithValue("@ZLOCATION", sreader["ZLOCATION"]);
                    // The source note key an attachment points to. It stays -1 for non-attachment
                    // rows and becomes 0 when the attachment's ZNOTE is NULL.
                    int notzpk = -1;
                    if (zenttype == attachZENT)
                    {
                        // A NULL or empty ZMEDIA leaves mediaID at 0 and writes NULL. Otherwise
                        // the source media key is written for now and replaced with the target
                        // media key after the insert, once mediaLists knows it.
                        if (sreader["ZMEDIA"] != DBNull.Value && !string.IsNullOrEmpty(sreader["ZMEDIA"].ToString()))
                        {
                            mediaID = Convert.ToInt32(sreader["ZMEDIA"]);
                            targetCmd.Parameters.AddWithValue("@ZMEDIA", mediaID);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZMEDIA", DBNull.Value);
                        }

                        if (sreader["ZNOTE"] != DBNull.Value)
                        {
                            notzpk = Convert.ToInt32(sreader["ZNOTE"]);
                        }
                        else
                        {
                            notzpk = 0;
                        }
                        // When noteIDList has entries but none matches, the source ZNOTE is
                        // written here, as when the list is empty.
                        if (noteIDList.Count > 0)
                        {
                            // noteIDList maps source keys to the target keys of rows already
                            // copied. Example: if source note 12 was copied as target 230, an
                            // attachment with ZNOTE 12 gets ZNOTE 230 here.
                            foreach (KeyValuePair<int, int> kv in noteIDList)
                            {
                                if (kv.Key == notzpk)
                                {
                                    isNoteImported = true;
                                    targetCmd.Parameters.AddWithValue("@ZNOTE", kv.Value);
                                    break;
                                }
                            }
                            if (!isNoteImported)
                            {
                                // When the note is not found, the source key is written now, and
                                // the pair is stored in sourceAttachNoteIDList after the insert so
                                // that the note can rewrite it when it is copied.
                                targetCmd.Parameters.AddWithValue("@ZNOTE", sreader["ZNOTE"]);
                            }
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZNOTE", sreader["ZNOTE"]);
                        }
                    }
                    else
                    {
                        // Notes, media rows and other kinds copy ZMEDIA and ZNOTE without
                        // remapping.
                        targetCmd.Parameters.AddWithValue("@ZMEDIA", sreader["ZMEDIA"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTE", sreader["ZNOTE"]);
                    }



                    // Date columns that appear in both the SELECT and INSERT lists for every
                    // version. Each name is used both as the reader column and as the parameter
                    // name.
                    List<string> dateList = new List<string>()
                    {
                        "ZMODIFICATIONDATE",
                        "ZPREVIEWUPDATEDATE",
                        "ZMODIFIEDDATE",
                        "ZSTATEMODIFICATIONDATE",
                        "ZMODIFICATIONDATEATIMPORT",
                        "ZLEGACYMODIFICATIONDATEATIMPORT",
                        "ZMODIFICATIONDATE1",
                        "ZDATEFORLASTTITLEMODIFICATION",
                        "ZPARENTMODIFICATIONDATE"
                    };
                    // The creation-date name follows the target version, and the same name is read
                    // from the source row.
                    if (_iosVersion.Major >= 10)
                    {
                        dateList.Add("ZCREATIONDATE1");
                    }
                    else
                    {
                        dateList.Add("ZCREATIONDATE");
                    }
                    foreach (string date in dateList)
                    {
                        // The value from GetDoubleValue is kept only when it is above 0.01;
                        // anything at or below that is written as NULL. Example: 0 becomes NULL,
                        // while 700000000.5 is copied as is.
                        double dbValue = sreader.GetDoubleValue(date);
                        if (dbValue > 0.01)
                        {
                            targetCmd.Parameters.AddWithValue("@" + date, dbValue);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@" + date, DBNull.Value);
                        }
                    }
                    // These three columns exist only from target major 10. A note gets view type
                    // 0, user-record flag 1 and minimum version 0; any other kind gets NULL, NULL
                    // and 0. Below 10 none is bound, because the columns are not in the INSERT
                    // list.
                    if (_iosVersion.Major >= 10 && zenttype == noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                        targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", 1);
                        targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                    }
                    else if (_iosVersion.Major >= 10 && zenttype != noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                    }
                    targetCmd.Parameters.AddWithValue("@ZSCALEWHENDRAWING", sreader["ZSCALEWHENDRAWING"]);
                    if (_iosVersion.Major >= 10)
                    {
                        // ZATTACHMENT starts as NULL for every kind. A preview's link to its
                        // attachment is written after the insert through UpdateZATTACHMENT.
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENT", DBNull.Value);
                    }
                    targetCmd.Parameters.AddWithValue("@ZSTATE", sreader["ZSTATE"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT", sreader["ZACCOUNT"]);
                    targetCmd.Parameters.AddWithValue("@ZTYPE", sreader["ZTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT1", sreader["ZACCOUNT1"]);
                    // Below target 10 the legacy integer id is not copied from the source: notes
                    // get 0 and other kinds get NULL.
                    if (_iosVersion.Major < 10)
                    {
                        if (zenttype == noteZENT)
                        {
                            targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", 0);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", DBNull.Value);
                        }
                    }
                    targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEWASPLAINTEXT", sreader["ZLEGACYNOTEWASPLAINTEXT"]);
                    targetCmd.Parameters.AddWithValue("@ZNOTEHASCHANGES", sreader["ZNOTEHASCHANGES"]);
                    // A note is placed under the account held in localAccountID instead of its
                    // source account; other kinds get NULL.
                    if (zenttype == noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZACCOUNT2", localAccountID);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZACCOUNT2", DBNull.Value);
                    }

                    // From target 11 a note gets paper style 1, the folder in defaultfolderID, and
                    // pinned set to 0. Other kinds get NULL in all three columns.
                    if (_iosVersion.Major >= 11)
                    {
                        if (zenttype == noteZENT)
                        {
                            targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", 1);
                            targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                            targetCmd.Parameters.AddWithValue("@ZISPINNED", 0);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@ZFOLDER", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@ZISPINNED", DBNull.Value);
                        }
                    }
                    targetCmd.Parameters.AddWithValue("@ZNOTEDATA", sreader["ZNOTEDATA"]);
                    targetCmd.Parameters.AddWithValue("@ZSORTORDER", sreader["ZSORTORDER"]);
                    targetCmd.Parameters.AddWithValue("@ZOWNER", sreader["ZOWNER"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", sreader["ZACCOUNTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZDIDCHOOSETOMIGRATE", sreader["ZDIDCHOOSETOMIGRATE"]);
                    targetCmd.Parameters.AddWithValue("@ZDIDFINISHMIGRATION", sreader["ZDIDFINISHMIGRATION"]);
                    targetCmd.Parameters.AddWithValue("@ZDIDMIGRATEONMAC", sreader["ZDIDMIGRATEONMAC"]);
                    targetCmd.Parameters.AddWithValue("@ZFOLDERTYPE", sreader["ZFOLDERTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZIMPORTEDFROMLEGACY", sreader["ZIMPORTEDFROMLEGACY"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT3", sreader["ZACCOUNT3"]);
                    targetCmd.Parameters.AddWithValue("@ZPARENT", sreader["ZPARENT"]);
                    targetCmd.Parameters.AddWithValue("@ZDURATION", sreader["ZDURATION"]);
                    targetCmd.Parameters.AddWithValue("@ZORIGINX", sreader["ZORIGINX"]);
                    targetCmd.Parameters.AddWithValue("@ZORIGINY", sreader["ZORIGINY"]);
                    targetCmd.Parameters.AddWithValue("@ZSIZEHEIGHT", sreader["ZSIZEHEIGHT"]);
                    targetCmd.Parameters.AddWithValue("@ZSIZEWIDTH", sreader["ZSIZEWIDTH"]);
                    targetCmd.Parameters.AddWithValue("@ZHEIGHT", sreader["ZHEIGHT"]);
                    targetCmd.Parameters.AddWithValue("@ZSCALE", sreader["ZSCALE"]);
                    targetCmd.Parameters.AddWithValue("@ZWIDTH", sreader["ZWIDTH"]);
                    // ZISHIDDENNOTECONTAINER is in the source SELECT only below 27 and in the
                    // target INSERT only below 27. It is therefore copied when both sides are
                    // below 27, set to NULL when only the target is, and not bound at all when the
                    // target is 27 or above.
                    if (_iosVersion.Major < 27 && _sourceVersion.Major < 27)
                    {
                        targetCmd.Parameters.AddWithValue("@ZISHIDDENNOTECONTAINER", sreader["ZISHIDDENNOTECONTAINER"]);
                    }
                    else if(_iosVersion.Major < 27)
                    {
                        targetCmd.Parameters.AddWithValue("@ZISHIDDENNOTECONTAINER", DBNull.Value);
                    }

                        // The raw identifier value. It is written to the target, used in the
                        // preview and media file paths, and used as the file name of media rows
                        // that have no ZFILENAME.
                        object sourIDObj = null;
                        // Major 9 uses ZIDENTIFIER4, matching the major-9 SELECT list. Other
                        // versions read ZIDENTIFIER.
                        if (_sourceVersion.Major == 9)
                        {
                            sourIDObj = sreader["ZIDENTIFIER4"];
                        }
                        else
                        {
                            sourIDObj = sreader["ZIDENTIFIER"];
                        }

                        // The parameter name follows the target version, independent of which
                        // column the source used. Example: a major-9 source with a major-10 target
                        // reads ZIDENTIFIER4 and writes @ZIDENTIFIER.
                        if (_iosVersion.Major == 9)
                        {
                            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER4", sourIDObj);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", sourIDObj);
                        }


                        targetCmd.Parameters.AddWithValue("@ZSUMMARY", sreader["ZSUMMARY"]);
                        targetCmd.Parameters.AddWithValue("@ZTITLE", sreader["ZTITLE"]);
                        targetCmd.Parameters.AddWithValue("@ZTYPEUTI", sreader["ZTYPEUTI"]);
                        targetCmd.Parameters.AddWithValue("@ZURLSTRING", sreader["ZURLSTRING"]);
                        targetCmd.Parameters.AddWithValue("@ZDEVICEIDENTIFIER", sreader["ZDEVICEIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTENTHASHATIMPORT", sreader["ZCONTENTHASHATIMPORT"]);
                        // The password, crypto and last-viewed columns are copied only when both
                        // stores are major 10 or above.
                        if (_iosVersion.Major >= 10 && _sourceVersion.Major >= 10)
                        {
                            try
                            {
                                targetCmd.Parameters.AddWithValue("@ZLASTVIEWEDTIMESTAMPDATA", sreader["ZLASTVIEWEDTIMESTAMPDATA"]);
                                targetCmd.Parameters.AddWithValue("@ZISPASSWORDPROTECTED", sreader["ZISPASSWORDPROTECTED"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOSALT", sreader["ZCRYPTOSALT"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOWRAPPEDKEY", sreader["ZCRYPTOWRAPPEDKEY"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOINITIALIZATIONVECTOR", sreader["ZCRYPTOINITIALIZATIONVECTOR"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOTAG", sreader["ZCRYPTOTAG"]);
                                targetCmd.Parameters.AddWithValue("@ZASSETCRYPTOINITIALIZATIONVECTOR", sreader["ZASSETCRYPTOINITIALIZATIONVECTOR"]);
                                targetCmd.Parameters.AddWithValue("@ZASSETCRYPTOTAG", sreader["ZASSETCRYPTOTAG"]);
                                targetCmd.Parameters.AddWithValue("@ZPASSWORDHINT", sreader["ZPASSWORDHINT"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOITERATIONCOUNT", sreader["ZCRYPTOITERATIONCOUNT"]);
                                targetCmd.Parameters.AddWithValue("@ZCRYPTOVERIFIER", sreader["ZCRYPTOVERIFIER"]);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // Kept in a variable because media rows with a NULL file name have it
                        // replaced by the identifier when their file paths are built.
                        object sourZFILENAMEObj;
                            sourZFILENAMEObj = sreader["ZFILENAME"];
                        targetCmd.Parameters.AddWithValue("@ZFILENAME", sourZFILENAMEObj);
                        targetCmd.Parameters.AddWithValue("@ZLEGACYCONTENTHASHATIMPORT", sreader["ZLEGACYCONTENTHASHATIMPORT"]);
                        targetCmd.Parameters.AddWithValue("@ZLEGACYIMPORTDEVICEIDENTIFIER", sreader["ZLEGACYIMPORTDEVICEIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue("@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION", sreader["ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION"]);
                        targetCmd.Parameters.AddWithValue("@ZSNIPPET", sreader["ZSNIPPET"]);
                        targetCmd.Parameters.AddWithValue("@ZTHUMBNAILATTACHMENTIDENTIFIER", sreader["ZTHUMBNAILATTACHMENTIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue("@ZTITLE1", sreader["ZTITLE1"]);
                        targetCmd.Parameters.AddWithValue("@ZACCOUNTNAMEFORACCOUNTLISTSORTING", sreader["ZACCOUNTNAMEFORACCOUNTLISTSORTING"]);
                        targetCmd.Parameters.AddWithValue("@ZNESTEDTITLEFORSORTING", sreader["ZNESTEDTITLEFORSORTING"]);
                        targetCmd.Parameters.AddWithValue("@ZNAME", sreader["ZNAME"]);
                        targetCmd.Parameters.AddWithValue("@ZUSERRECORDNAME", sreader["ZUSERRECORDNAME"]);
                        targetCmd.Parameters.AddWithValue("@ZTITLE2", sreader["ZTITLE2"]);
                        targetCmd.Parameters.AddWithValue("@ZMETADATA", sreader["ZMETADATA"]);
                        // Each target mergeable column receives the value of the one source column
                        // chosen at the start. Example: target columns ZMERGEABLEDATA and
                        // ZMERGEABLEDATA1, with ZMERGEABLEDATA1 as the chosen source column, both
                        // get that column's value.
                        if (zmergeDatas.Count() > 0)
                        {
                            foreach (string columName in zmergeDatas)
                            {
                                targetCmd.Parameters.AddWithValue("@" + columName, sreader[columnName]);
                            }
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZMERGEABLEDATA", sreader[columnName]);
                        }
                        // Everything from here through the insert runs inside this try. An
                        // exception skips the rest of the row, is logged, and leaves attachPK as
                        // it was.
                        try
                        {
                            // A NULL type gives an empty string, which matches neither case of the
                            // fallback switch below, so no fallback name is passed.
                            string attachType = sreader["ZTYPEUTI"] != DBNull.Value ? sreader["ZTYPEUTI"].ToString() : "";
                            string sourceId = "";
                            string sql = "";
                            // sourceId is the string form of the identifier, read from the same
                            // column as sourIDObj, and it is the value used for the duplicate
                            // lookup.
                            if (_sourceVersion.Major == 9)
                            {
                                sourceId = sreader["ZIDENTIFIER4"].ToString();
                            }
                            else
                            {
                                sourceId = sreader["ZIDENTIFIER"].ToString();
                            }
                            string generationStr = "";
                            string generationStr1 = "";
                            string zfallbackgenerationStr = "";
                            string zfallbackpdfStr = "";
                            // When both sides are 17 or above, the four generation strings are
                            // copied, with an empty string written as NULL, and the three newer
                            // columns are copied as read.
                            if (_iosVersion.Major >= 17 && _sourceVersion.Major >= 17)
                            {
                                generationStr = sreader["ZGENERATION"] != DBNull.Value ? sreader["ZGENERATION"].ToString() : "";
                                if (!string.IsNullOrEmpty(generationStr))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZGENERATION", generationStr);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZGENERATION", DBNull.Value);
                                }

                                generationStr1 = sreader["ZGENERATION1"] != DBNull.Value ? sreader["ZGENERATION1"].ToString() : "";

                                if (!string.IsNullOrEmpty(generationStr1))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZGENERATION1", generationStr1);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZGENERATION1", DBNull.Value);
                                }

                                zfallbackgenerationStr = sreader["ZFALLBACKIMAGEGENERATION"] != DBNull.Value ? sreader["ZFALLBACKIMAGEGENERATION"].ToString() : "";

                                if (!string.IsNullOrEmpty(zfallbackgenerationStr))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZFALLBACKIMAGEGENERATION", zfallbackgenerationStr);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZFALLBACKIMAGEGENERATION", DBNull.Value);
                                }

                                zfallbackpdfStr = sreader["ZFALLBACKPDFGENERATION"] != DBNull.Value ? sreader["ZFALLBACKPDFGENERATION"].ToString() : "";
                                if (!string.IsNullOrEmpty(zfallbackpdfStr))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZFALLBACKPDFGENERATION", zfallbackpdfStr);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZFALLBACKPDFGENERATION", DBNull.Value);
                                }

                                targetCmd.Parameters.AddWithValue("@ZREPLICAIDTONOTESVERSIONDATA", sreader["ZREPLICAIDTONOTESVERSIONDATA"]);
                                targetCmd.Parameters.AddWithValue("@ZMETADATADATA", sreader["ZMETADATADATA"]);
                                targetCmd.Parameters.AddWithValue("@ZWIDGETSNIPPET", sreader["ZWIDGETSNIPPET"]);
                            }
                            else if (_iosVersion.Major >= 17)
                            {
                                targetCmd.Parameters.AddWithValue("@ZGENERATION", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZGENERATION1", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZFALLBACKIMAGEGENERATION", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZFALLBACKPDFGENERATION", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZREPLICAIDTONOTESVERSIONDATA", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZMETADATADATA", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZWIDGETSNIPPET", DBNull.Value);
                            }
                            else if (_sourceVersion.Major >= 17)
                            {
                                generationStr = sreader["ZGENERATION"] != DBNull.Value ? sreader["ZGENERATION"].ToString() : "";
                                generationStr1 = sreader["ZGENERATION1"] != DBNull.Value ? sreader["ZGENERATION1"].ToString() : "";
                                zfallbackgenerationStr = sreader["ZFALLBACKIMAGEGENERATION"] != DBNull.Value ? sreader["ZFALLBACKIMAGEGENERATION"].ToString() : "";

                                zfallbackpdfStr = sreader["ZFALLBACKPDFGENERATION"] != DBNull.Value ? sreader["ZFALLBACKPDFGENERATION"].ToString() : "";
                            }
                            // Previews, media and attachments register file paths in
                            // NoteAttachmentDic, which maps a target-relative path to the
                            // source-relative path to copy from. Each target path is also appended
                            // to attachmentIdentifierList, even when it is already known.
                            if (zenttype == preViewZENT)
                            {
                                string attachpath = "";
                                string attachsourpath = "";
                                // With a generation, newer stores nest the file: identifier AB
                                // with generation G1 gives Previews/AB/G1/Preview.png, and without
                                // one, or below 17, the path is Previews/AB.jpg. Target and source
                                // paths are each chosen by their own version. So a major-17 source
                                // with a major-16 target maps Previews/AB.jpg to
                                // Previews/AB/G1/Preview.png.
                                if (_iosVersion.Major >= 17 && !string.IsNullOrEmpty(generationStr))
                                {
                                    attachpath = string.Format("Previews/{0}/{1}/Preview.png", sourIDObj, generationStr);
                                }
                                else
                                {
                                    attachpath = string.Format("Previews/{0}.jpg", sourIDObj);
                                }
                                attachmentIdentifierList.Add(attachpath);
                                // A target path that is already registered means an earlier row
                                // produced the same file. The continue skips this row entirely, so
                                // it is neither matched nor inserted, and with no other row read
                                // the method returns -1.
                                if (NoteAttachmentDic.ContainsKey(attachpath))
                                {
                                    continue;
                                }
                                if (_sourceVersion.Major >= 17 && !string.IsNullOrEmpty(generationStr))
                                {
                                    attachsourpath = string.Format("Previews/{0}/{1}/Preview.png", sourIDObj, generationStr);
                                }
                                else
                                {
                                    attachsourpath = string.Format("Previews/{0}.jpg", sourIDObj);
                                }
                                NoteAttachmentDic[attachpath] = attachsourpath;
                            }
                            else if (zenttype == mediaZENT)
                            {
                                // A media row without a file name uses its identifier as the file
                                // name. sourZFILENAMEObj was already bound for the insert, so only
                                // the paths use the substitute.
                                if(sourZFILENAMEObj==DBNull.Value)
                                {
                                    sourZFILENAMEObj = sourIDObj;
                                }
                                string attachpath = "";
                                string attachsourpath = "";
                                    // Media paths use ZGENERATION1, not ZGENERATION. Identifier
                                    // AB, generation G2 and file photo.jpg give
                                    // Media/AB/G2/photo.jpg, or Media/AB/photo.jpg without a
                                    // generation or below major 17.
                                    if (_iosVersion.Major >= 17 && !string.IsNullOrEmpty(generationStr1))
                                    {
                                        attachpath = string.Format("Media/{0}/{1}/{2}", sourIDObj, generationStr1, sourZFILENAMEObj);
                                    }
                                    else
                                    {
                                        attachpath = string.Format("Media/{0}/{1}", sourIDObj, sourZFILENAMEObj);
                                    }
                                    attachmentIdentifierList.Add(attachpath);
                                    // Same skip as for previews: a media path that is already
                                    // registered stops this row before the lookup and insert.
                                    if (NoteAttachmentDic.ContainsKey(attachpath))
                                    {
                                        continue;
                                    }
                                    if (_sourceVersion.Major >= 17 && !string.IsNullOrEmpty(generationStr1))
                                    {
                                        attachsourpath = string.Format("Media/{0}/{1}/{2}", sourIDObj, generationStr1, sourZFILENAMEObj);
                                    }
                                    else
                                    {
                                        attachsourpath = string.Format("Media/{0}/{1}", sourIDObj, sourZFILENAMEObj);
                                    }
                                    NoteAttachmentDic[attachpath] = attachsourpath;
                                
                            }
                            else if (zenttype == attachZENT)
                            {
                                // Only the two type strings below take a fallback name: the first
                                // uses the fallback PDF generation and the second the fallback
                                // image generation. Every other type passes an empty name, and
                                // both strings are empty unless the source is major 17 or above.
                                string fallbackFileName = string.Empty;
                                switch (attachType)
                                {
                                    case "com.apple.paper.doc.scan":
                                        fallbackFileName = zfallbackpdfStr;
                                        break;
                                    case "com.apple.paper":
                                        fallbackFileName = zfallbackgenerationStr;
                                        break;
                                }
                                UpdateNoteAttachmentDic(attachType, sourIDObj, fallbackFileName);
                            }
                            // The duplicate lookup matches on the identifier column of the target
                            // version. Setting this CommandText replaces the previous one, which
                            // is why insertRowSql is assigned again just before the insert.
                            if (_iosVersion.Major == 9)
                            {
                                sql = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER4 = @SOURCEIDENTIFIER";
                                targetCmd.CommandText = sql;
                            }
                            else
                            {
                                sql = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = @SOURCEIDENTIFIER";
                                targetCmd.CommandText = sql;
                            }
                            targetCmd.Parameters.AddWithValue("@SOURCEIDENTIFIER", sourceId);
                            // Despite its name, count holds the z_pk of the matching target row,
                            // or 0 when none is found. With several matches, the last row read
                            // wins for both the key and the deletion flag.
                            int count = 0;
                            using (SQLiteDataReader reader = targetCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    markDeleted = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
                                    count = reader.GetInt32(0);
                                }
                            }
                            // A match reuses that row: its key is returned and no insert happens,
                            // so copying the same identifier twice yields one target row.
                            if (count > 0)
                            {
                                needInsertAttach = true;
                                attachPK = count;
                            }
                            else
                            {
                                targetCmd.CommandText = insertRowSql;

                                // The new key is read with LAST_INSERT_ROWID only when the insert
                                // reported an affected row; otherwise attachPK stays -1.
                                if (targetCmd.ExecuteNonQuery() > 0)
                                {
                                    targetCmd.CommandText = "select LAST_INSERT_ROWID()";

                                    object pkObj = targetCmd.ExecuteScalar();

                                    if (pkObj != null)
                                    {
                                        attachPK = Convert.ToInt32(pkObj);
                                        // An attachment whose note was not yet in noteIDList is
                                        // queued as a pair of target attachment key and source
                                        // note key. When that note is later copied, the block
                                        // after the loop rewrites the attachment's ZNOTE.
                                        if (zenttype == attachZENT)
                                        {
                                            if (!isNoteImported)
                                            {
                                                if (!sourceAttachNoteIDList.ContainsKey(attachPK))
                                                {
                                                    sourceAttachNoteIDList.Add(attachPK, notzpk);
                                                }
                                            }
                                        }
                                        // _zpkList maps each inserted target key back to its
                                        // source key; the first mapping for a key is kept.
                                        if (!_zpkList.ContainsKey(attachPK))
                                        {
                                            _zpkList.Add(attachPK, item);
                                        }
                                        // Writes the new row's key as Z_MAX of the
                                        // ICCloudSyncingObject row in Z_PRIMARYKEY, keeping that
                                        // counter level with the rows inserted here.
                                        targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                        targetCmd.Parameters.AddWithValue("@Z_MAX", attachPK);
                                        targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudSyncingObject");
                                        targetCmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        // Logs the stack trace and message. The row is not retried, and attachPK
                        // keeps whatever value it had before the failure.
                        SuccessCount--;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("ZICCLOUDSYNCINGOBJECT Exception StackTrace:" + ex.StackTrace + "\r\n Message:" + ex.Message);

                    }
                    
                }
            }

            // Runs for a new insert and for an existing match alike, but not when attachPK is
            // still -1.
            if (attachPK > 0)
            {
                // noteIDList gets an entry for every copied or matched row of any kind, keyed by
                // source key. The attachment step uses it to resolve ZNOTE.
                if (!noteIDList.ContainsKey(item))
                {
                    noteIDList.Add(item, attachPK);
                }

                // Only newly inserted rows get cloud state, note data and link updates. A matched
                // existing row goes to the else branch, which acts only on notes.
                if (!needInsertAttach)
                {
                    // usm, the value returned by InsertCommonICloudState, is passed on to
                    // InsertZICNOTEDATARecords for notes and to UpdateZICLOUDSTATE for other
                    // kinds.
                    int usm = InsertCommonICloudState(targetCmd, attachPK,zenttype,targetzent);
                    if (targetZENT == noteZENT)
                    {
                        // isNoteImported is set only while handling an attachment, so for a note
                        // this check always passes and every queued attachment that points at this
                        // source note is updated. Example: the queued pair 105 to 12, with note 12
                        // inserted as 230, calls UpdateAttachNoteCloumn(105, 230, targetCmd).
                        if (!isNoteImported)
                        {
                            if (sourceAttachNoteIDList.Count > 0)
                            {
                                foreach (KeyValuePair<int, int> kv in sourceAttachNoteIDList)
                                {
                                    if (kv.Value == item)
                                    {
                                        UpdateAttachNoteCloumn(kv.Key, attachPK, targetCmd);
                                    }
                                }
                            }
                        }
                        // Note data follows the note row. Below target 11, Insert12NOTESRecord
                        // also writes an extra record for the note.
                        InsertZICNOTEDATARecords(item, attachPK, usm, sourceCmd, targetCmd);
                        if (_iosVersion.Major < 11)
                        {
                            Insert12NOTESRecord(attachPK, targetCmd);
                        }
                    }
                    else
                    {
                        if (targetZENT == attachZENT)
                        {
                            // The lists in attachementImgs hold keys that preview rows look up by
                            // their own source key. This step moves the list from the source
                            // attachment key to the new target key, appending to any list already
                            // stored there. Example: {40: [41, 42]} with attachment 40 inserted as
                            // 105 becomes {105: [41, 42]}.
                            if (attachementImgs.Keys.Contains(item))
                            {
                                List<int> idList = attachementImgs[item];
                                attachementImgs.Remove(item);
                                if (attachementImgs.Keys.Contains(attachPK))
                                {
                                    attachementImgs[attachPK].AddRange(idList);
                                }
                                else
                                {
                                    attachementImgs.Add(attachPK, idList);
                                }
                            }

                            //media内容不为空的时候，需要给它更新参数
                            if (mediaID != 0 && mediaLists.ContainsKey(mediaID))
                            {
                                // mediaLists is keyed by source media key. If the media row was
                                // copied first, the stored value is its target key, and the
                                // attachment's ZMEDIA is rewritten to it. Example: media 50 copied
                                // as 120, then attachment 40 with ZMEDIA 50 inserted as 105, gives
                                // row 105 ZMEDIA 120.
                                int targetMedia = mediaLists[mediaID];
                                if(targetMedia!=0)
                                {
                                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMEDIA=@ZMEDIA where rowid=@ROWID";
                                    targetCmd.Parameters.AddWithValue("@ZMEDIA", targetMedia);
                                    targetCmd.Parameters.AddWithValue("@ROWID", attachPK);
                                    targetCmd.ExecuteNonQuery();

                                }
                            }
                            // If the attachment comes first, it stores its own target key under
                            // the source media key, so the media row copied later can find the
                            // attachment and update it.
                            if (!mediaLists.ContainsKey(mediaID))
                            {
                                mediaLists.Add(mediaID, attachPK);
                            }

                        }
                        else if(targetZENT==mediaZENT)
                        {

                            // This is the counterpart of the attachment step. An existing entry
                            // holds the target key of an attachment already copied, and that
                            // attachment's ZMEDIA is set to this media row's new key. Example:
                            // attachment 40 copied as 105 stored 50 to 105, so media 50 inserted
                            // as 120 sets row 105's ZMEDIA to 120. Otherwise the media row records
                            // its own target key for an attachment copied later.
                            if (mediaLists.ContainsKey(item))
                            {
                                int targetAttachPK = mediaLists[item];
                                if(targetAttachPK!=0)
                                {
                                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMEDIA=@ZMEDIA where rowid=@ROWID";
                                    targetCmd.Parameters.AddWithValue("@ZMEDIA", attachPK);
                                    targetCmd.Parameters.AddWithValue("@ROWID", targetAttachPK);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                if(!mediaLists.ContainsKey(item))
                                {
                                    mediaLists.Add(item, attachPK);
                                }
                            }
                        }
                        else if (targetZENT == preViewZENT && attachementImgs.Count != 0)
                        {
                            // A preview is linked to the attachment whose list contains the
                            // preview's source key. The key found is the attachment's target key
                            // once that attachment has been copied. Targets at major 10 and above
                            // write the link with UpdateZATTACHMENT; older targets add a record
                            // with Insert4PREVIEWIMAGESRecord.
                            int atachId = 0;
                            foreach (KeyValuePair<int, List<int>> kv in attachementImgs)
                            {
                                if (kv.Value.Contains(item))
                                {
                                    atachId = kv.Key;
                                    break;
                                }
                            }
                            if (atachId > 0)
                            {
                                if (_iosVersion.Major >= 10)
                                {
                                    UpdateZATTACHMENT(atachId, attachPK, targetCmd);
                                }
                                else
                                {
                                    Insert4PREVIEWIMAGESRecord(atachId, attachPK, targetCmd);
                                }
                            }
                        }
                        // Every new non-note row, including kinds not recognised above, ends with
                        // UpdateZICLOUDSTATE using usm.
                        UpdateZICLOUDSTATE(attachPK, usm, targetCmd);
                    }
                }
                else
                {
                    if (targetZENT == noteZENT)
                    {
                        // An existing target note that was marked for deletion is revived: its
                        // flag is cleared and, from target 11, it is moved to defaultfolderID.
                        // Non-note rows that matched an existing row get no further change.
                        if (markDeleted == 1)
                        {
                            if(_iosVersion.Major>=11)
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION, ZFOLDER=@ZFOLDER where rowid=@ROWID";
                            }
                            else
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION where rowid=@ROWID";
                            }
                            targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
                            if (_iosVersion.Major >= 11)
                            {
                                targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                            }
                            targetCmd.Parameters.AddWithValue("@ROWID", attachPK);
                            targetCmd.ExecuteNonQuery();
                        }
                        // For an existing note, the version-specific record and the note data are
                        // updated rather than inserted.
                        if (_iosVersion.Major < 11)
                        {
                            Update12NOTESRecord(attachPK, targetCmd);
                        }
                        UpdateZICNOTEDATARecords(item, attachPK, sourceCmd, targetCmd);
                    }
                }
            }
            // A value of -1 means nothing was written or matched for item; any positive value is a
            // target Z_PK.
            return attachPK;
        }
}
}
