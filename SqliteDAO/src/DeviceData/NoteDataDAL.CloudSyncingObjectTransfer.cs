/*
 * Copies every row of ZICCLOUDSYNCINGOBJECT from a source SQLite database into a target database
 * whose schema may belong to a different Notes version. It first reads both sides' Z_ENT numbers
 * from Z_PRIMARYKEY into instance fields. It then picks a SELECT by _sourceVersion and an INSERT
 * by _iosVersion, and streams the source rows through one reused target command inside a single
 * transaction. Per row it remaps Z_ENT, writes near-zero dates as NULL, fills columns one side
 * lacks with fixed values, and links preview images to attachments in whichever form each version
 * stores them. It also adds file keys built from identifiers and file names to the instance's
 * attachmentIdentifierList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using SqliteDAO.Interface;
using System.Data.Common;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Copies the table. sourceCmd must read the source database and targetCmd must write the
        /// target, each on an open connection. The method overwrites both commands' CommandText,
        /// and targetCmd's parameters, so a caller cannot rely on their earlier contents
        /// afterwards. Errors inside the row copy are logged and rethrown. Errors in the lookups
        /// and map building before it leave the method without the catch at the end.
        /// </summary>
        private void TransferZICCLOUDSYNCINGOBJECTTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZICCLOUDSYNCINGOBJECT table");
            // Rows are inserted with their source Z_PK unchanged, so the target table goes through
            // ClearTable first. This runs before the transaction below opens, so a later rollback
            // of the copy does not undo it.
            ClearTable(targetCmd, "ZICCLOUDSYNCINGOBJECT");

            // Z_PRIMARYKEY maps each entity name to its Z_ENT number, and the number for a name
            // can differ between the two databases. Convert.ToInt32 turns the null that
            // ExecuteScalar returns for a missing name into 0, while a NULL Z_ENT value would
            // throw.
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAttachmentPreviewImage'";
            // The target numbers are kept on the instance. The row loop compares each row against
            // the source set and writes the matching target number from this set.
            this.preViewTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICMedia'";
            this.mediaTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNote'";
            this.noteTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAttachment'";
            this.attachTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAccount'";
            this.acountTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICFolder'";
            this.folderTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICLegacyTombstone'";
            this.legacyTargetZENT = Convert.ToInt32(targetCmd.ExecuteScalar());

            //Zent values for notes in source device
            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAttachmentPreviewImage'";
            // Source numbers for the same seven names, looked up the same way. The loop uses them
            // to tell what kind of object each source row holds.
            this.preViewZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICMedia'";
            this.mediaZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICNote'";
            this.noteZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAttachment'";
            this.attachZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAccount'";
            this.acountZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICFolder'";
            this.folderZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());

            sourceCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICLegacyTombstone'";
            this.legacyZENT = Convert.ToInt32(sourceCmd.ExecuteScalar());
            
            bool isTargetExistVersionColumn = false;
            // The flag from CheckAttachmentViewTypeExist matters only for targets below 10. Their
            // iOS 9 insert names ZATTACHMENTVIEWTYPE only when it is true, while the iOS 10 and 11
            // inserts always name that column.
            isTargetExistVersionColumn = CheckAttachmentViewTypeExist(targetCmd);

            // All four SELECTs share their first thirteen columns in the same order, Z_PK through
            // ZPARENTMODIFICATIONDATE, because the date handling in the loop reads indexes 3 to 12
            // by position. Index 8 is ZCREATIONDATE1 in this select and the iOS 10 one, but
            // ZCREATIONDATE in both iOS 9 selects. Only this select reads ZISPINNED,
            // ZPAPERSTYLETYPE and ZFOLDER.
            StringBuilder iOS11Builder = new StringBuilder();
            iOS11Builder.Append(@"SELECT Z_PK,Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,
ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZINTEGERID,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZSERVERRECORD,ZREMOTEFILEURL,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE FROM ZICCLOUDSYNCINGOBJECT");

            // The iOS 11 select without ZISPINNED, ZPAPERSTYLETYPE and ZFOLDER. The loop reads
            // those three only when the source is 11 or later, so this text is never asked for
            // them.
            StringBuilder iOS10Builder = new StringBuilder();
            iOS10Builder.Append(@"SELECT Z_PK,Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,
ZCREATIONDATE1,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZINTEGERID,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,ZSERVERRECORD,ZREMOTEFILEURL,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT,ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE FROM ZICCLOUDSYNCINGOBJECT");

            // Used only for a source of exactly 9.0.0. It reads ZIDENTIFIER4 under the alias
            // ZIDENTIFIER, so reader["ZIDENTIFIER"] works the same for every source. It has no
            // ZATTACHMENT, which the loop reads only for sources 10 and later.
            StringBuilder iOS9MoreBuilder = new StringBuilder();
            iOS9MoreBuilder.Append(@"SELECT Z_PK,Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,
            ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZINTEGERID,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,
ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER4 AS ZIDENTIFIER,ZSUMMARY,
ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,
ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,
ZUSERRECORDNAME,ZTITLE2,ZSERVERRECORD,ZREMOTEFILEURL,ZMERGEABLEDATA,ZMETADATA FROM ZICCLOUDSYNCINGOBJECT");

            // Used for every other source below 10. This includes a version written as 9.0 without
            // a build number, because Version("9.0") has Build -1 and so does not equal
            // Version("9.0.0").
            StringBuilder iOS9Builder = new StringBuilder();
            iOS9Builder.Append(@"SELECT Z_PK,Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,ZINTEGERID,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,
ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,
ZUSERRECORDNAME,ZTITLE2,ZSERVERRECORD,ZREMOTEFILEURL,ZMERGEABLEDATA,ZMETADATA FROM ZICCLOUDSYNCINGOBJECT");

            // Insert for targets 11 and later. The column list and the VALUES list pair up by
            // position, so they must keep the same length and order. Each @name in it must be
            // bound in the loop for every row that runs this text.
            StringBuilder iOS11InsertBuilder = new StringBuilder();
            iOS11InsertBuilder.Append(@"insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT)values(@Z_PK, @Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,
@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZATTACHMENTVIEWTYPE,@ZCLOUDSTATE,
@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZISPINNED,@ZPAPERSTYLETYPE,@ZACCOUNT2,@ZFOLDER,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,
@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,
@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,
@ZCREATIONDATE1,@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,
@ZIDENTIFIER,@ZSUMMARY,@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,
@ZLEGACYIMPORTDEVICEIDENTIFIER,@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,
@ZNESTEDTITLEFORSORTING,@ZNAME,@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA,@ZATTACHMENT)");

            // Insert for targets at major 10: the iOS 11 insert without ZISPINNED, ZPAPERSTYLETYPE
            // and ZFOLDER, which the loop binds only for targets 11 and later.
            StringBuilder iOS10InsertBuilder = new StringBuilder();
            iOS10InsertBuilder.Append(@"insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT)values(@Z_PK, @Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,
@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZATTACHMENTVIEWTYPE,@ZCLOUDSTATE,
@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZACCOUNT2,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,
@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,
@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,
@ZCREATIONDATE1,@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,
@ZIDENTIFIER,@ZSUMMARY,@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,
@ZLEGACYIMPORTDEVICEIDENTIFIER,@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,
@ZNESTEDTITLEFORSORTING,@ZNAME,@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA,@ZATTACHMENT)");

            // Insert for targets below 10. It writes ZCREATIONDATE instead of ZCREATIONDATE1 and
            // includes ZLEGACYNOTEINTEGERID. It has no ZATTACHMENT, ZNEEDSTOSAVEUSERSPECIFICRECORD
            // or ZMINIMUMSUPPORTEDNOTESVERSION. It is built in parts so ZATTACHMENTVIEWTYPE can be
            // added at the end of both lists.
            StringBuilder iOS9InsertBuilder = new StringBuilder();
            iOS9InsertBuilder.Append(@"insert into ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA");
            // The column and its parameter are appended under the same flag, so the two lists keep
            // equal length either way.
            if (isTargetExistVersionColumn)
            {
                iOS9InsertBuilder.Append(",ZATTACHMENTVIEWTYPE");
            }
            iOS9InsertBuilder.Append(")");
            iOS9InsertBuilder.Append(@"values(@Z_PK, @Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,
@ZCLOUDSTATE,@ZCHECKEDFORLOCATION,
@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,@ZLEGACYNOTEINTEGERID,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZACCOUNT2,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,
@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,@ZORIGINX,@ZORIGINY,
@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,@ZCREATIONDATE,
@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,@ZIDENTIFIER,@ZSUMMARY,
@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,@ZLEGACYIMPORTDEVICEIDENTIFIER,
@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,@ZNESTEDTITLEFORSORTING,@ZNAME,
@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA");
            // Matches the append to the column list above. For targets below 10, the loop binds
            // @ZATTACHMENTVIEWTYPE only under this same flag.
            if (isTargetExistVersionColumn)
            {
                iOS9InsertBuilder.Append(",@ZATTACHMENTVIEWTYPE");
            }
            iOS9InsertBuilder.Append(")");

            // Maps a preview row's Z_PK to the Z_PK of its attachment. For the pair attachment 12
            // and preview 40, the entry is key 40 with value 12. When a preview occurs twice, the
            // first pair read is kept and later ones are skipped by ContainsKey.
            Dictionary<int, int> attachDict = new Dictionary<int, int>();
            // The branch follows the source version because it decides where the
            // preview-to-attachment link can be read from.
            if (_sourceVersion.Major < 10) //如果数据库小于10，需要先建立一个以pK为key的Dictionary
            {
                // Sources below 10 keep the link in the join table Z_4PREVIEWIMAGES, one row per
                // attachment and preview pair.
                sourceCmd.CommandText = "SELECT Z_4ATTACHMENTS, Z_5PREVIEWIMAGES FROM Z_4PREVIEWIMAGES";
                try
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is the attachment and column 1 the preview, so the key
                            // comes from index 1. An exception from either read ends the loop and
                            // reaches the catch below, keeping the pairs already stored.
                            int attachPK = reader.GetInt32(0);
                            int previewPK = reader.GetInt32(1);
                            if (!attachDict.ContainsKey(previewPK))
                            {
                                attachDict.Add(previewPK, attachPK);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed read of the join table is only logged. The map stays partial or
                    // empty, and the preview rows concerned then get a NULL ZATTACHMENT.
                    LogMessager.WriteInfo(ex.ToString());
                }
            }
            else  //针对第一级的key建立一个完整的字典表
            {
                // Sources 10 and later hold the link on the preview row itself in ZATTACHMENT. The
                // map is built from preview rows not marked for deletion, and the subquery finds
                // the preview entity number as preViewZENT was found. This read has no catch, so a
                // failure leaves the method before the transaction opens.
                sourceCmd.CommandText = "select Z_PK,ZATTACHMENT FROM ZICCLOUDSYNCINGOBJECT WHERE ZMARKEDFORDELETION==0 AND Z_ENT=(select Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='ICAttachmentPreviewImage')";
                using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The column order is the reverse of the join-table query, so the
                        // attachment comes from index 1 and the preview from index 0.
                        int attachPK = reader.GetInt32(1);
                        int previewPK = reader.GetInt32(0);
                        if (!attachDict.ContainsKey(previewPK))
                        {
                            attachDict.Add(previewPK, attachPK);
                        }
                    }
                }
            }

            //处理查询命令
            if (_sourceVersion == new Version("9.0.0"))
            {
                // The checks run from the narrowest case down: exactly 9.0.0, then 11 and up, then
                // 10, then anything else. Version equality compares all four parts.
                LogMessager.WriteInfo("here is 9.0 source device");
                sourceCmd.CommandText = iOS9MoreBuilder.ToString();
            }
            else if (_sourceVersion.Major >= 11)
            {
                sourceCmd.CommandText = iOS11Builder.ToString();
            }
            else if (_sourceVersion.Major >= 10)
            {
                sourceCmd.CommandText = iOS10Builder.ToString();
            }
            else
            {
                sourceCmd.CommandText = iOS9Builder.ToString();
            }

            try
            {
                // All inserts run in one transaction, which avoids a commit per row. An exception
                // anywhere in the loop skips Commit, and disposing the uncommitted transaction
                // rolls back every row inserted so far. The outer catch logs it and throws it on,
                // so the caller does not go on as if the notes were copied.
                using (SQLiteTransaction tran = targetCmd.Connection.BeginTransaction()) //开启事务以提升速度
                {
                    using (SQLiteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        // An empty source table skips the loop. The commit then writes nothing,
                        // and the target table stays as ClearTable left it.
                        while(reader.Read())
                        {
                            // The source Z_PK becomes the target Z_PK. References such as ZNOTE,
                            // ZMEDIA, ZFOLDER and ZATTACHMENT are copied as plain numbers, and
                            // they still point at the right rows only because every row keeps its
                            // key.
                            int legacyPK = reader.GetInt32(0);
                            // Each row starts from an empty parameter set. Without this,
                            // AddWithValue would keep adding to the previous row's parameters.
                            targetCmd.Parameters.Clear();

                            #region 赋值基本参数
                            
                            targetCmd.Parameters.AddWithValue("@Z_PK", legacyPK);
                            
                            //因为noteEntVlaue的值，可能和ios10 不一样，所以这里做个逻辑判断，用ios10的值
                            int tmpnoteEntValue = reader.GetInt32(1);

                            // Example: if ICNote is 8 in the source and 9 in the target, a row
                            // with Z_ENT 8 is written with 9. The chain is tested in a fixed
                            // order. If two source numbers coincide, for instance two missing
                            // names both read as 0, the earlier branch wins. A number matching
                            // none of the seven names is copied unchanged.
                            if (tmpnoteEntValue == this.noteZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.noteTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.mediaZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.mediaTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.attachZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.attachTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.preViewZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.preViewTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.folderZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.folderTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.acountZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.acountTargetZENT);
                            }
                            else if (tmpnoteEntValue == this.legacyZENT)
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", this.legacyTargetZENT);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@Z_ENT", tmpnoteEntValue);
                            }

                            // Plain columns are passed through as object values from the reader. A
                            // NULL arrives as DBNull.Value and is written back as NULL.
                            targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                            targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", reader["ZMARKEDFORDELETION"]);
                            targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", reader["ZNEEDSINITIALFETCHFROMCLOUD"]);
                            targetCmd.Parameters.AddWithValue("@ZNEEDSTOBEFETCHEDFROMCLOUD", reader["ZNEEDSTOBEFETCHEDFROMCLOUD"]);
                            targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", reader["ZCLOUDSTATE"]);
                            targetCmd.Parameters.AddWithValue("@ZCHECKEDFORLOCATION", reader["ZCHECKEDFORLOCATION"]);
                            targetCmd.Parameters.AddWithValue("@ZFILESIZE", reader["ZFILESIZE"]);
                            targetCmd.Parameters.AddWithValue("@ZORIENTATION", reader["ZORIENTATION"]);
                            targetCmd.Parameters.AddWithValue("@ZSECTION", reader["ZSECTION"]);
                            targetCmd.Parameters.AddWithValue("@ZLOCATION", reader["ZLOCATION"]);

                            targetCmd.Parameters.AddWithValue("@ZMEDIA", reader["ZMEDIA"]);

                            targetCmd.Parameters.AddWithValue("@ZNOTE", reader["ZNOTE"]);
                            targetCmd.Parameters.AddWithValue("@ZSCALEWHENDRAWING", reader["ZSCALEWHENDRAWING"]);
                            targetCmd.Parameters.AddWithValue("@ZSTATE", reader["ZSTATE"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNT", reader["ZACCOUNT"]);
                            targetCmd.Parameters.AddWithValue("@ZTYPE", reader["ZTYPE"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNT1", reader["ZACCOUNT1"]);
				
				            // Only the iOS 9 insert names ZLEGACYNOTEINTEGERID, so it is bound
				            // only for targets below 10. Note rows get 0 and every other row gets
				            // NULL; the source value is not used.
				            if(_iosVersion.Major < 10)
            		        {
                            	if(tmpnoteEntValue == this.noteZENT)
				                {
				            	    targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", 0);
				                }
				                else
				                {
				            	    targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", DBNull.Value);
				                }
            		        }
                            targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEWASPLAINTEXT", reader["ZLEGACYNOTEWASPLAINTEXT"]);
                            targetCmd.Parameters.AddWithValue("@ZNOTEHASCHANGES", reader["ZNOTEHASCHANGES"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNT2", reader["ZACCOUNT2"]);
				
				            // Both sides 11 or later: the three columns are copied. A target below
				            // 11 binds none of them, and the inserts it uses have no such columns.
				            if(_iosVersion.Major>=11 && _sourceVersion.Major>=11)
           		            {
				                targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", reader["ZPAPERSTYLETYPE"]);
                                targetCmd.Parameters.AddWithValue("@ZFOLDER", reader["ZFOLDER"]);
                                targetCmd.Parameters.AddWithValue("@ZISPINNED", reader["ZISPINNED"]);
			                }
				            else if(_iosVersion.Major>=11 && _sourceVersion.Major<11)
				            {
				                // A source below 11 has no such columns, so fixed values fill
				                // them: paper style 1, the instance's defaultfolderID as the
				                // folder, and not pinned.
				                targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", 1);
                                targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
				                targetCmd.Parameters.AddWithValue("@ZISPINNED", 0);
				            }
                            targetCmd.Parameters.AddWithValue("@ZNOTEDATA", reader["ZNOTEDATA"]);
                            targetCmd.Parameters.AddWithValue("@ZSORTORDER", reader["ZSORTORDER"]);
                            targetCmd.Parameters.AddWithValue("@ZISHIDDENNOTECONTAINER", reader["ZISHIDDENNOTECONTAINER"]);
                            targetCmd.Parameters.AddWithValue("@ZOWNER", reader["ZOWNER"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", reader["ZACCOUNTTYPE"]);
                            targetCmd.Parameters.AddWithValue("@ZDIDCHOOSETOMIGRATE", reader["ZDIDCHOOSETOMIGRATE"]);
                            targetCmd.Parameters.AddWithValue("@ZDIDFINISHMIGRATION", reader["ZDIDFINISHMIGRATION"]);
                            targetCmd.Parameters.AddWithValue("@ZDIDMIGRATEONMAC", reader["ZDIDMIGRATEONMAC"]);
                            targetCmd.Parameters.AddWithValue("@ZFOLDERTYPE", reader["ZFOLDERTYPE"]);

                            targetCmd.Parameters.AddWithValue("@ZIMPORTEDFROMLEGACY", reader["ZIMPORTEDFROMLEGACY"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNT3", reader["ZACCOUNT3"]);
                            targetCmd.Parameters.AddWithValue("@ZPARENT", reader["ZPARENT"]);
                            targetCmd.Parameters.AddWithValue("@ZDURATION", reader["ZDURATION"]);
                            
                            // Dates are read by position as doubles, and NULL reads as 0. A value
                            // at or below 0.01 is written as NULL, so 0.005 becomes NULL while
                            // 500000000.0 is copied. The state modification and creation dates
                            // below use 0 as the threshold instead.
                            double value = 0;
                            try
                            {
                                value = reader.IsDBNull(3) ? 0 : reader.GetDouble(3);
                            }
                            catch { }
                            if(value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", System.DBNull.Value);
                            }
                            
                            try
                            {
                                value = reader.IsDBNull(5) ? 0 : reader.GetDouble(5);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZPREVIEWUPDATEDATE", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZPREVIEWUPDATEDATE", System.DBNull.Value);
                            }
                            
                            try
                            {
                                value = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFIEDDATE", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFIEDDATE", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(6) ? 0 : reader.GetDouble(6);
                            }
                            catch { }
                            // The threshold here is 0.00, so 0.005 is kept, unlike under the 0.01
                            // used for most dates.
                            if (value > 0.00)
                            {
                                targetCmd.Parameters.AddWithValue("@ZSTATEMODIFICATIONDATE", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZSTATEMODIFICATIONDATE", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(7) ? 0 : reader.GetDouble(7);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATEATIMPORT", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATEATIMPORT", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(8) ? 0 : reader.GetDouble(8);
                            }
                            catch { }
                            // Index 8 holds the source creation date, whichever of ZCREATIONDATE
                            // or ZCREATIONDATE1 the select read. The parameter name follows the
                            // target, matching the chosen insert: ZCREATIONDATE1 for 10 and later,
                            // ZCREATIONDATE below. A value of 0 or less, NULL included, becomes
                            // Tools.ConvertCurrentToHightTime() rather than NULL, so every copied
                            // row gets a creation date.
                            if (value > 0.00)
                            {
                                if (_iosVersion.Major >= 10)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", value);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", value);
                                }
                                
                            }
                            else
                            {
                                if (_iosVersion.Major >= 10)
                                {
                                    targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", Tools.ConvertCurrentToHightTime());
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", Tools.ConvertCurrentToHightTime());
                                }
                            }

                            try
                            {
                                value = reader.IsDBNull(9) ? 0 : reader.GetDouble(9);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZLEGACYMODIFICATIONDATEATIMPORT", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZLEGACYMODIFICATIONDATEATIMPORT", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(10) ? 0 : reader.GetDouble(10);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(11) ? 0 : reader.GetDouble(11);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZDATEFORLASTTITLEMODIFICATION", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZDATEFORLASTTITLEMODIFICATION", System.DBNull.Value);
                            }

                            try
                            {
                                value = reader.IsDBNull(12) ? 0 : reader.GetDouble(12);
                            }
                            catch { }
                            if (value > 0.01)
                            {
                                targetCmd.Parameters.AddWithValue("@ZPARENTMODIFICATIONDATE", value);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZPARENTMODIFICATIONDATE", System.DBNull.Value);
                            }

                            targetCmd.Parameters.AddWithValue("@ZORIGINX", reader["ZORIGINX"]);
                            targetCmd.Parameters.AddWithValue("@ZORIGINY", reader["ZORIGINY"]);
                            targetCmd.Parameters.AddWithValue("@ZSIZEHEIGHT", reader["ZSIZEHEIGHT"]);
                            targetCmd.Parameters.AddWithValue("@ZSIZEWIDTH", reader["ZSIZEWIDTH"]);
                            targetCmd.Parameters.AddWithValue("@ZHEIGHT", reader["ZHEIGHT"]);
                            targetCmd.Parameters.AddWithValue("@ZSCALE", reader["ZSCALE"]);
                            targetCmd.Parameters.AddWithValue("@ZWIDTH", reader["ZWIDTH"]);

                            // ZIDENTIFIER is kept in preViewID, and ZFILENAME below in attachID,
                            // for the file-key step. Both are object values, and DBNull.Value when
                            // the column is NULL.
                            object preViewID = reader["ZIDENTIFIER"];
                            targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", preViewID);
                            targetCmd.Parameters.AddWithValue("@ZSUMMARY", reader["ZSUMMARY"]);
                            targetCmd.Parameters.AddWithValue("@ZTITLE", reader["ZTITLE"]);
                            targetCmd.Parameters.AddWithValue("@ZTYPEUTI", reader["ZTYPEUTI"]);
                            targetCmd.Parameters.AddWithValue("@ZURLSTRING", reader["ZURLSTRING"]);
                            targetCmd.Parameters.AddWithValue("@ZDEVICEIDENTIFIER", reader["ZDEVICEIDENTIFIER"]);
                            targetCmd.Parameters.AddWithValue("@ZCONTENTHASHATIMPORT", reader["ZCONTENTHASHATIMPORT"]);
                            object attachID = reader["ZFILENAME"];
                            targetCmd.Parameters.AddWithValue("@ZFILENAME", attachID);

                            //记录附件的id，方便后期拷贝
                            if (tmpnoteEntValue == this.preViewZENT)
                            {
                                // A preview row with identifier P gives the key Previews/P.png.
                                string key = string.Format("Previews/{0}.png", preViewID);
                                this.attachmentIdentifierList.Add(key);
                            }
                            else if (tmpnoteEntValue == this.mediaZENT)
                            {
                                // A media row with identifier M and file name f.jpg gives the key
                                // Media/M/f.jpg. This branch and the preview branch add their key
                                // without checking for a duplicate.
                                string key = string.Format("Media/{0}/{1}", preViewID, attachID);
                                this.attachmentIdentifierList.Add(key);
                            }
                            else if (tmpnoteEntValue == this.attachZENT)
                            {
                                // The reader returns DBNull.Value rather than null for NULL, and
                                // DBNull.ToString() is an empty string. IsNullOrEmpty is what
                                // drops attachment rows missing either value.
                                string strAttachID = attachID != null ? attachID.ToString() : null;
                                string strPreviewID = preViewID != null ? preViewID.ToString() : null;
                                if (!string.IsNullOrEmpty(strAttachID) && !string.IsNullOrEmpty(strPreviewID))
                                {
                                    string key = string.Format("Media/{0}/{1}", strPreviewID, strAttachID);
                                    // An attachment whose identifier and file name match a key
                                    // already listed, for instance from a media row, is not added
                                    // a second time.
                                    if (!this.attachmentIdentifierList.Contains(key))
                                    {
                                        this.attachmentIdentifierList.Add(key);
                                    }
                                }
                            }

                            targetCmd.Parameters.AddWithValue("@ZLEGACYCONTENTHASHATIMPORT", reader["ZLEGACYCONTENTHASHATIMPORT"]);
                            targetCmd.Parameters.AddWithValue("@ZLEGACYIMPORTDEVICEIDENTIFIER", reader["ZLEGACYIMPORTDEVICEIDENTIFIER"]);
                            targetCmd.Parameters.AddWithValue("@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION", reader["ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION"]);
                            targetCmd.Parameters.AddWithValue("@ZSNIPPET", reader["ZSNIPPET"]);
                            targetCmd.Parameters.AddWithValue("@ZTHUMBNAILATTACHMENTIDENTIFIER", reader["ZTHUMBNAILATTACHMENTIDENTIFIER"]);
                            targetCmd.Parameters.AddWithValue("@ZTITLE1", reader["ZTITLE1"]);
                            targetCmd.Parameters.AddWithValue("@ZACCOUNTNAMEFORACCOUNTLISTSORTING", reader["ZACCOUNTNAMEFORACCOUNTLISTSORTING"]);
                            targetCmd.Parameters.AddWithValue("@ZNESTEDTITLEFORSORTING", reader["ZNESTEDTITLEFORSORTING"]);
                            targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                            targetCmd.Parameters.AddWithValue("@ZUSERRECORDNAME", reader["ZUSERRECORDNAME"]);
                            targetCmd.Parameters.AddWithValue("@ZTITLE2", reader["ZTITLE2"]);
                            targetCmd.Parameters.AddWithValue("@ZMERGEABLEDATA", reader["ZMERGEABLEDATA"]);
                            targetCmd.Parameters.AddWithValue("@ZMETADATA", reader["ZMETADATA"]);
                            // Both sides 10 or later: ZATTACHMENT is copied as is. With both sides
                            // below 10, no branch runs, and the iOS 9 insert has no ZATTACHMENT to
                            // bind.
                            if (_sourceVersion.Major >= 10 && _iosVersion.Major >= 10)
                            {
                                targetCmd.Parameters.AddWithValue("@ZATTACHMENT", reader["ZATTACHMENT"]);
                            }
                            else if (_sourceVersion.Major >= 10 && _iosVersion.Major < 10)
                            {
                                // Source 10 or later into a target below 10: the target has no
                                // ZATTACHMENT column. For preview rows the link goes to
                                // InsertClone4PREVIEWIMAGESTable with the attachment key, or 0
                                // when ZATTACHMENT is NULL, and the row's own Z_PK. It is given
                                // the same targetCmd and runs before this row's insert, while the
                                // transaction is open.
                                int attachPK = reader["ZATTACHMENT"] != DBNull.Value ? Convert.ToInt32(reader["ZATTACHMENT"]) : 0;
                                if (tmpnoteEntValue == this.preViewZENT)
                                {
                                    InsertClone4PREVIEWIMAGESTable(attachPK, legacyPK, targetCmd);
                                }
                            }
                            else if (_sourceVersion.Major < 10 && _iosVersion.Major >= 10)
                            {
                                // Source below 10 and target 10 or later: the link comes from the
                                // join-table map built above, keyed by this row's Z_PK. A preview
                                // that is not in the map, and every other row, gets NULL.
                                if (tmpnoteEntValue == this.preViewZENT && attachDict.ContainsKey(legacyPK))
                                {
                                    targetCmd.Parameters.AddWithValue("@ZATTACHMENT", attachDict[legacyPK]);
                                }
                                else
                                {
                                    targetCmd.Parameters.AddWithValue("@ZATTACHMENT", DBNull.Value);
                                }
                            }

                            // Targets 10 and later always bind all three columns. Notes get
                            // ZATTACHMENTVIEWTYPE 0 and ZNEEDSTOSAVEUSERSPECIFICRECORD NULL; every
                            // other row gets NULL and 1. ZMINIMUMSUPPORTEDNOTESVERSION is 0 for
                            // all rows.
                            if (_iosVersion.Major >= 10 && tmpnoteEntValue == this.noteZENT)
                            {
                                
                                targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                                targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                            }
                            else if (_iosVersion.Major >= 10 && tmpnoteEntValue != this.noteZENT)
                            {
                                
                                targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", DBNull.Value);
                                targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", 1);
                                targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                            }
                            else if (tmpnoteEntValue == this.noteZENT && isTargetExistVersionColumn)
                            {
                                // Target below 10 that has the column: notes get 0 and other rows
                                // NULL, the same view-type values as for newer targets. Without
                                // the column nothing is bound, matching the shorter iOS 9 insert.
                                targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                            }
                            else if (tmpnoteEntValue != this.noteZENT && isTargetExistVersionColumn)
                            {
                                targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", DBNull.Value);
                            }

                            // The insert text is assigned last, just before execution, because the
                            // same targetCmd was handed to InsertClone4PREVIEWIMAGESTable above.
                            // Targets 11 or later use the iOS 11 insert, targets at 10 the iOS 10
                            // insert. The 9.0.0 branch differs from the one below only by its log line.
                            if (_iosVersion.Major >= 11)
                            {
                                targetCmd.CommandText = iOS11InsertBuilder.ToString();
                            }
                            else if (_iosVersion.Major >= 10)
                            {
                                targetCmd.CommandText = iOS10InsertBuilder.ToString();
                            }
                            else if (_iosVersion == new Version("9.0.0"))
                            {
                                LogMessager.WriteInfo("here is 9.0 target device");
                                targetCmd.CommandText = iOS9InsertBuilder.ToString();
                            }
                            else
                            {
                                targetCmd.CommandText = iOS9InsertBuilder.ToString();
                            }

                            #endregion

                            // One insert per source row. Any failure, such as a Z_PK already
                            // present in the target, throws out of the loop, and the whole copy is
                            // rolled back.
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                    // Reached only once every row is inserted. All copied rows then become visible
                    // in the target at once.
                    tran.Commit();
                }
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
    }
}
