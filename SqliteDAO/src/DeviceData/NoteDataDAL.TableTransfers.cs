/*
 * Copies the Notes database tables from a source SQLite database into a target one, reconciling
 * schema differences between the source's major version (_sourceVersion) and the target's major
 * version (_iosVersion). CloneHightToHight is the entry point: it runs the per-table Transfer
 * methods in a fixed order and then calls UpdateHigthPrimerKey on the target. Each Transfer method
 * follows the same pattern. It logs a step, calls ClearTable on the target table, sets sourceCmd
 * to a SELECT and targetCmd to a parameterized INSERT, streams the source rows through a reader
 * inside one target transaction, and commits once. The two commands are shared by every step, so
 * each step overwrites their CommandText before executing. Some steps catch and log exceptions so
 * the clone continues, while others let them escape to the caller.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using ToolsHelper;
using SqliteDAO.Interface;
using System.Data.Common;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// Version checks decide which tables take part. The Z_12NOTES/Z_11NOTES and ZICNOTECHANGE
        /// steps run only when the target major is below 11. The preview image, author, person,
        /// device and group copies run only when both source and target majors are below 10. An
        /// exception escaping a non-catching step, such as Transfer12NOTESTable or
        /// TransferMODELCACHETable, stops every later step, including UpdateHigthPrimerKey.
        /// </summary>
        private void CloneHightToHight(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            //Z_4PREVIEWIMAGES
            if (_sourceVersion.Major >= 10 && _iosVersion.Major < 10)
            {
                ClearTable(targetCmd, "Z_4PREVIEWIMAGES");
            }
            TransferZICCLOUDSYNCINGOBJECTTable(sourceCmd, targetCmd);
            // A target major of 11 or later skips both steps; e.g. target 12 goes straight from
            // the syncing-object step to the metadata step.
            if (_iosVersion.Major < 11)
            {
                Transfer12NOTESTable(sourceCmd, targetCmd);
                TransferZICNOTECHANGETable(sourceCmd, targetCmd);
            }
            TransferMETADATATable(sourceCmd, targetCmd);
            TransferMODELCACHETable(sourceCmd, targetCmd);
            TransferZICCLOUDSTATETable(sourceCmd, targetCmd);

            if (_iosVersion.Major < 10 && _sourceVersion.Major < 10)
            {
                Transfer4PREVIEWIMAGESTable(sourceCmd, targetCmd);
                TransferZICAUTHORTable(sourceCmd, targetCmd);
                TransferZICPERSONTable(sourceCmd, targetCmd);
                TransferZICDDEVICETable(sourceCmd, targetCmd);
                TransferZICGROUPTable(sourceCmd, targetCmd);
            }
            TransferZICLOCATIONTable(sourceCmd, targetCmd);
            TransferZICNOTEDATATable(sourceCmd, targetCmd);
            TransferZICSEARCHINDEXTRANSACTIONTable(sourceCmd, targetCmd);
            TransferZICSERVERCHANGETOKENTable(sourceCmd, targetCmd);
            TransferZNEXTIDTable(sourceCmd, targetCmd);
            // Runs last, after every table step has written its rows.
            UpdateHigthPrimerKey(targetCmd);
        }

        /// <summary>
        /// Copies a two-column table whose names depend on the major version. Version 10 or later
        /// uses Z_11NOTES(Z_11FOLDERS, Z_8NOTES); earlier versions use Z_12NOTES(Z_12FOLDERS,
        /// Z_9NOTES). The SELECT is chosen from _sourceVersion and the INSERT from _iosVersion
        /// independently, so values move across column names when the two sides differ. Nothing is
        /// caught here, so a failure propagates out of CloneHightToHight.
        /// </summary>
        private void Transfer12NOTESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note Z_12NOTES table");

            if (_iosVersion.Major >= 10)
            {
                ClearTable(targetCmd, "Z_11NOTES");
            }
            else
            {
                ClearTable(targetCmd, "Z_12NOTES");
            }

            if (_sourceVersion.Major >= 10)
            {
                sourceCmd.CommandText = "SELECT Z_11FOLDERS, Z_8NOTES"
                 + " FROM Z_11NOTES";
            }
            else
            {
                sourceCmd.CommandText = "SELECT Z_12FOLDERS, Z_9NOTES"
                 + " FROM Z_12NOTES";
            }

            if (_iosVersion.Major >= 10)
            {
                targetCmd.CommandText = "insert into Z_11NOTES (Z_11FOLDERS, Z_8NOTES)values(@Z_11FOLDERS, @Z_8NOTES)";
            }
            else
            {
                targetCmd.CommandText = "insert into Z_12NOTES (Z_12FOLDERS, Z_9NOTES)values(@Z_12FOLDERS, @Z_9NOTES)";
            }

            // All inserts share one transaction on the target connection, while the reader runs on
            // the source command.
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    //Loop all the data to wirte to destination database
                    while (sourceReader.Read())
                    {
                        // The four branches cover each source/target pairing. E.g. source 9 with
                        // target 10 reads Z_12FOLDERS/Z_9NOTES and binds them to
                        // @Z_11FOLDERS/@Z_8NOTES. The target half of each test must match the one
                        // that chose the INSERT text, or the parameter names will not match the
                        // statement.
                        if (_iosVersion.Major >= 10 && _sourceVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", sourceReader["Z_11FOLDERS"]);
                            targetCmd.Parameters.AddWithValue("@Z_8NOTES", sourceReader["Z_8NOTES"]);
                        }
                        else if (_iosVersion.Major >= 10 && _sourceVersion.Major < 10)
                        {
                            targetCmd.Parameters.AddWithValue("@Z_11FOLDERS", sourceReader["Z_12FOLDERS"]);
                            targetCmd.Parameters.AddWithValue("@Z_8NOTES", sourceReader["Z_9NOTES"]);
                        }
                        else if (_iosVersion.Major < 10 && _sourceVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", sourceReader["Z_11FOLDERS"]);
                            targetCmd.Parameters.AddWithValue("@Z_9NOTES", sourceReader["Z_8NOTES"]);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@Z_12FOLDERS", sourceReader["Z_12FOLDERS"]);
                            targetCmd.Parameters.AddWithValue("@Z_9NOTES", sourceReader["Z_9NOTES"]);
                        }
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Reached only if every insert succeeded; otherwise the using block disposes the
                // transaction without committing it.
                transaction.Commit();
            }
        }

    
        /// <summary>
        /// Copies the table column for column, with no version mapping. CloneHightToHight calls it
        /// only when both versions are below 10.
        /// </summary>
        private void Transfer4PREVIEWIMAGESTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note Z_4PREVIEWIMAGES table");

            //Z_4PREVIEWIMAGES
            ClearTable(targetCmd, "Z_4PREVIEWIMAGES");
         
            sourceCmd.CommandText = "SELECT Z_4ATTACHMENTS, Z_5PREVIEWIMAGES"
                + " FROM Z_4PREVIEWIMAGES";

            targetCmd.CommandText = "insert into Z_4PREVIEWIMAGES (Z_4ATTACHMENTS, Z_5PREVIEWIMAGES)values(@Z_4ATTACHMENTS, @Z_5PREVIEWIMAGES)";


            // ClearTable runs before this try block and outside the transaction. Any failure while
            // reading or inserting is logged and swallowed: the transaction is disposed without
            // Commit, so none of this table's rows are kept, and the clone moves on to the next
            // step.
            try
            {
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        //Loop all the data to wirte to destination database
                        while (sourceReader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@Z_4ATTACHMENTS", sourceReader["Z_4ATTACHMENTS"]);
                            targetCmd.Parameters.AddWithValue("@Z_5PREVIEWIMAGES", sourceReader["Z_5PREVIEWIMAGES"]);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the version, UUID and plist columns unchanged. It handles failures the same way
        /// as the preview image step, logging them and continuing without committing.
        /// </summary>
        private void TransferMETADATATable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note Z_METADATA table");
            ClearTable(targetCmd, "Z_METADATA");
            sourceCmd.CommandText = "SELECT Z_VERSION, Z_UUID,Z_PLIST FROM Z_METADATA";
            targetCmd.CommandText = "insert into Z_METADATA (Z_VERSION,Z_UUID,Z_PLIST)values(@Z_VERSION, @Z_UUID,@Z_PLIST)";
            try
            {
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        //Loop all the data to wirte to destination database
                        while (sourceReader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@Z_VERSION", sourceReader["Z_VERSION"]);
                            targetCmd.Parameters.AddWithValue("@Z_UUID", sourceReader["Z_UUID"]);
                            targetCmd.Parameters.AddWithValue("@Z_PLIST", sourceReader["Z_PLIST"]);
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the single Z_CONTENT column. Unlike its neighbouring steps it has no try/catch,
        /// so an error here aborts CloneHightToHight before the later tables and
        /// UpdateHigthPrimerKey run.
        /// </summary>
        private void TransferMODELCACHETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note Z_MODELCACHE table");
            ClearTable(targetCmd, "Z_MODELCACHE");
            sourceCmd.CommandText = "SELECT Z_CONTENT FROM Z_MODELCACHE";
            targetCmd.CommandText = "insert into Z_MODELCACHE (Z_CONTENT)values(@Z_CONTENT)";
            using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    //Loop all the data to wirte to destination database
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_CONTENT", sourceReader["Z_CONTENT"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies authors, but replaces each row's Z_ENT with the target's entity number for
        /// 'ICAuthor' from Z_PRIMARYKEY. The rows therefore follow the target's entity numbering
        /// instead of the source's.
        /// </summary>
        private void TransferZICAUTHORTable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note ZICAUTHOR table");
            ClearTable(targetCmd, "ZICAUTHOR");

            // get target Z_ENT
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICAuthor'";
            // This lookup must run before targetCmd.CommandText is replaced by the INSERT, and it
            // sits outside the try, so a failing query propagates. If no row matches,
            // ExecuteScalar yields null and Convert.ToInt32 turns that into 0 for every inserted
            // row.
            object targetZENTObj = targetCmd.ExecuteScalar();

            // Z_ENT is selected from the source but never bound; @Z_ENT takes the looked-up target
            // value instead.
            sourceCmd.CommandText = "SELECT Z_PK, Z_ENT,Z_OPT,ZSTATUS,ZGROUP,ZPERSON FROM ZICAUTHOR";

            targetCmd.CommandText = "insert into ZICAUTHOR (Z_PK, Z_ENT,Z_OPT,ZSTATUS,ZGROUP,ZPERSON)values(@Z_PK, @Z_ENT,@Z_OPT,@ZSTATUS,@ZGROUP,@ZPERSON)";
            try
            {
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        //Loop all the data to wirte to destination database
                        while (sourceReader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                            targetCmd.Parameters.AddWithValue("@Z_ENT", Convert.ToInt32(targetZENTObj));
                            targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                            targetCmd.Parameters.AddWithValue("@ZGROUP", sourceReader["ZGROUP"]);
                            targetCmd.Parameters.AddWithValue("@ZPERSON", sourceReader["ZPERSON"]);
                            targetCmd.Parameters.AddWithValue("@ZSTATUS", sourceReader["ZSTATUS"]);

                            targetCmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }

        /// <summary>
        /// Copies cloud state rows and rewrites two entity numbers. Z_ENT becomes the target's
        /// 'ICCloudState' entity. The entity of each referenced syncing object is translated from
        /// source numbering to target numbering through the class's paired ZENT/TargetZENT fields.
        /// ZCLOUDSYNCINGOBJECT itself is copied unchanged.
        /// </summary>
        private void TransferZICCLOUDSTATETable(SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("----Step----:Clone Note ZICCLOUDSTATE table");
            ClearTable(targetCmd, "ZICCLOUDSTATE");

            // get target Z_ENT
            targetCmd.CommandText = "select Z_ENT from Z_PRIMARYKEY where Z_NAME='ICCloudState'";
            // Same lookup as in TransferZICAUTHORTable: it has to precede the INSERT text, and a
            // missing row gives 0.
            object targetZENTObj = targetCmd.ExecuteScalar();

            // select 
            if (_sourceVersion.Major >= 10 && _sourceVersion.Major <= 18)
            {
                // The entity column of the referenced object is Z2_CLOUDSYNCINGOBJECT for source
                // majors 10 through 18 inclusive and Z3_CLOUDSYNCINGOBJECT otherwise. E.g. source
                // 18 reads Z2_, while source 9 or 19 reads Z3_. Either way it is the eighth
                // selected column, which the loop reads by ordinal 7.
                sourceCmd.CommandText = "SELECT Z_PK, Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE FROM ZICCLOUDSTATE";
            }
            else
            {
                sourceCmd.CommandText = "SELECT Z_PK, Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z3_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE FROM ZICCLOUDSTATE";
            }

            // insert
            if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
            {
                // The target uses the same inclusive 10–18 range on _iosVersion, chosen
                // independently of the source. A source of 19 with a target of 12 therefore reads
                // Z3_ and writes Z2_.
                targetCmd.CommandText = "INSERT INTO ZICCLOUDSTATE(Z_PK, Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE) VALUES(@Z_PK, @Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z2_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
            }
            else
            {
                targetCmd.CommandText = "insert into ZICCLOUDSTATE (Z_PK, Z_ENT,Z_OPT,ZCURRENTLOCALVERSION,ZINCLOUD,ZLATESTVERSIONSYNCEDTOCLOUD,ZCLOUDSYNCINGOBJECT,Z3_CLOUDSYNCINGOBJECT,ZLOCALVERSIONDATE)values(@Z_PK, @Z_ENT,@Z_OPT,@ZCURRENTLOCALVERSION,@ZINCLOUD,@ZLATESTVERSIONSYNCEDTOCLOUD,@ZCLOUDSYNCINGOBJECT,@Z3_CLOUDSYNCINGOBJECT,@ZLOCALVERSIONDATE)";
            }

            try
            {
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SQLiteDataReader sourceReader = sourceCmd.ExecuteReader())
                    {
                        //Loop all the data to wirte to destination database
                        while (sourceReader.Read())
                        {
                            // Reads the entity column by position, so this works whichever of the
                            // two names was selected. Moving columns in the SELECT would break
                            // ordinals 7 and 8.
                            int sENT = sourceReader.GetInt32(7);

                            targetCmd.Parameters.AddWithValue("@Z_PK", sourceReader["Z_PK"]);
                            targetCmd.Parameters.AddWithValue("@Z_ENT", Convert.ToInt32(targetZENTObj));
                            targetCmd.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                            targetCmd.Parameters.AddWithValue("@ZCURRENTLOCALVERSION", sourceReader["ZCURRENTLOCALVERSION"]);
                            targetCmd.Parameters.AddWithValue("@ZINCLOUD", sourceReader["ZINCLOUD"]);
                            targetCmd.Parameters.AddWithValue("@ZLATESTVERSIONSYNCEDTOCLOUD", sourceReader["ZLATESTVERSIONSYNCEDTOCLOUD"]);
                            targetCmd.Parameters.AddWithValue("@ZCLOUDSYNCINGOBJECT", sourceReader["ZCLOUDSYNCINGOBJECT"]);
                           
                            // The -1 start value is always overwritten, because the final else
                            // copies the source value.
                            int targetZENT = -1;
                            // Compares the source entity against seven source fields in order, and
                            // the first match wins. E.g. if sENT equals mediaZENT, the row gets
                            // mediaTargetZENT. A value matching none of the seven is written
                            // unchanged.
                            if (sENT == noteZENT)
                            {
                                targetZENT = noteTargetZENT;
                            }
                            else if(sENT == mediaZENT)
                            {
                                targetZENT = mediaTargetZENT;
                            }
                            else if(sENT == attachZENT)
                            {
                                targetZENT = attachTargetZENT;
                            }
                            else if (sENT == preViewZENT)
                            {
                                targetZENT = preViewTargetZENT;
                            }
                            else if (sENT == folderZENT)
                            {
                                targetZENT = folderTargetZENT;
                            }
                            else if (sENT == acountZENT)
                            {
                                targetZENT = acountTargetZENT;
                            }
                            else if (sENT == legacyZENT)
                            {
                                targetZENT = legacyTargetZENT;
                            }
                            else
                            {
                                targetZENT = sENT;
                            }
                            // Binds to whichever name the INSERT above uses, so this version test
                            // must stay identical to that one.
                            if (_iosVersion.Major >= 10 && _iosVersion.Major <= 18)
                            {
                                targetCmd.Parameters.AddWithValue("@Z2_CLOUDSYNCINGOBJECT", targetZENT);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@Z3_CLOUDSYNCINGOBJECT", targetZENT);
                            }

                            // A NULL source date is read as 0. Both NULL and an actual 0.0 are
                            // then written as NULL, while any other value, e.g. 12.5, is copied as
                            // is.
                            double localVersionDate = sourceReader.IsDBNull(8) ? 0 : sourceReader.GetDouble(8);
                            if (localVersionDate != 0)
                            {
                                targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", localVersionDate);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue("@ZLOCALVERSIONDATE", DBNull.Value);
                            }
                            targetCmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed as in the other catching steps, so this table's
                // inserts are not committed and the clone continues.
                ToolsHelper.SysLog.LogMessager.WriteInfo(ex.ToString());
            }
        }
    }
}
