/*
 * Connects to an iCloud account. SecurityCheckLogin and iCloudLogin sign in through the shared
 * iCloud9Login instance, asking a caller-supplied callback for a second-factor code when the
 * library answers NeedSecurityCode. The data readers build their URLs from the service urls and
 * dsid in LoginTwoResponse and send them through one HttpWebRequest path that shares a
 * CookieContainer. Json.NET deserializes the JSON answers; a missing service or a failed request
 * gives null, with a status in the result code. Photos are paged from the photos CloudKit
 * container and joined to their master records, while backups are listed and downloaded through
 * the library, whose events are relayed to this class's events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AndroidTransfer.iCloud.Model;
using CalrivioLib.Parsers.Photo;
using iOS9iCloud;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ToolsHelper.SysLog;

namespace AndroidTransfer.iCloud
{
    /// <summary>
    /// A signed-in iCloud account: the sign-in (with the second factor) goes through the iCloud
    /// library (iCloud9Login); contacts, calendars, notes and photos are read from the account's
    /// web services named in the sign-in answer; backups are listed and downloaded through the
    /// library.
    /// </summary>
    public class iCloudClient
    {
        public delegate void CloudPhotoProgressHanlder(double percentage);
        public delegate void DownloadErrorHandler(string message);
        public delegate void DownloadItemCompletedHandler(iCloudBackup backup);
        public delegate void DownloadMessageHandler(string message);
        public delegate void DownloadProgressHandler(long completeSize, long totalSize);
        public delegate void StartDownloadHandler(long totalSize);

        public event CloudPhotoProgressHanlder CloudPhotoProgressEvent;
        public event DownloadErrorHandler DownloadErrorEvent;
        public event DownloadItemCompletedHandler DownloadItemCompletedEvent;
        public event DownloadMessageHandler DownloadMessageEvent;
        public event DownloadProgressHandler DownloadProgressEvent;
        public event StartDownloadHandler StartDownloadEvent;

        /// <summary>The sign-in's answer that the account needs a second-factor code.</summary>
        public const int NeedSecurityCode = 409;

        /// <summary>
        /// One cookie store for every request, so cookies set by one answer are sent with the next.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// Kept from SecurityCheckLogin so InputSecurityCodeWindow can prompt again later.
        /// </summary>
        private Func<string, Func<int, int>, string> inputCodeEvent;
        /// <summary>
        /// The photo download in progress, kept so CancelPhotoCloudOpertion can abort it; null when
        /// no download is running.
        /// </summary>
        private HttpWebRequest photoRequest;

        public string AppleID { get; private set; }
        public string Password { get; private set; }
        /// <summary>The second-factor code of the last sign-in, empty without one.</summary>
        public string icloudSecurityCode { get; private set; } = "";
        public bool IsOpenDoubleValidation { get; private set; }
        /// <summary>
        /// Checked by the paging loop of ReadPhotosData and by the photo download loop; it must be
        /// reset by the caller before the next operation.
        /// </summary>
        public bool IsCancel { get; set; }
        public iCloudLoginResponse LoginTwoResponse { get; private set; }

        public iCloudClient()
        {
        }

        public iCloudClient(string appleID, string password)
        {
            AppleID = appleID;
            Password = password;
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #region sign-in
        /// <summary>
        /// Signs in; asks inputCodeEvent for the code when the account uses a second factor.
        /// 0 on success, -3 when no code was given, else the service's code.
        /// </summary>
        public int SecurityCheckLogin(Func<string, Func<int, int>, string> inputCodeEvent)
        {
            // Stored so later prompts through InputSecurityCodeWindow reach the same callback.
            this.inputCodeEvent = inputCodeEvent;
            iCloud9Login login = iCloud9Login.getInstence();
            login.InitiCloud(AppleID, Password);
            int result = login.LoginiCloudLibrary();
            // Only the second-factor answer leads to a prompt; any other code is returned
            // unchanged.
            if (result == NeedSecurityCode)
            {
                IsOpenDoubleValidation = true;
                string code = InputSecurityCodeWindow("");
                if (string.IsNullOrEmpty(code))
                {
                    // -3 tells the caller that no code was given, and no second sign-in is tried.
                    return -3;
                }
                icloudSecurityCode = code;
                // The code is handed to the library together with the password, and the second
                // attempt's answer becomes the result.
                login.SetDoubleAuthPassword(Password, code);
                result = login.LoginiCloudLibrary();
            }
            return result;
        }

        /// <summary>Signs in again with the account and the stored code; true when signed in.</summary>
        public bool iCloudLogin(string appleID, string password)
        {
            AppleID = appleID;
            Password = password;
            iCloud9Login login = iCloud9Login.getInstence();
            login.InitiCloud(appleID, password);
            // A code kept from an earlier sign-in is reused, so a second-factor account can sign
            // in again here without a prompt.
            if (!string.IsNullOrEmpty(icloudSecurityCode))
            {
                login.SetDoubleAuthPassword(password, icloudSecurityCode);
            }
            // Signed in only when the library answers 0.
            return login.LoginiCloudLibrary() == 0;
        }

        /// <summary>Asks the user for a second-factor code; empty when none was given.</summary>
        public string InputSecurityCodeWindow(string errorCode)
        {
            if (inputCodeEvent == null)
            {
                return "";
            }
            // The callback gets the error text and SendSecurityCode, so the prompt can ask for a
            // new code to be sent.
            string code = inputCodeEvent(errorCode, SendSecurityCode);
            if (!string.IsNullOrEmpty(code))
            {
                icloudSecurityCode = code;
            }
            // A null answer becomes an empty string.
            return code ?? "";
        }

        /// <summary>Asks for a new code to be sent to the account's devices; 0 when sent.</summary>
        private int SendSecurityCode(int mode)
        {
            // 0 when the library confirms the request, -1 otherwise.
            return new iOS9iCloud.cloud.auth.iCloudBackupDoubleAuthentication().Request(AppleID, Password) ? 0 : -1;
        }
        #endregion

        #region requests
        private string ServiceUrl(string name)
        {
            WebServiceModel service = null;
            if (LoginTwoResponse != null && LoginTwoResponse.webservices != null)
            {
                // A service the account lacks leaves service null, so the method returns null.
                LoginTwoResponse.webservices.TryGetValue(name, out service);
            }
            return service != null ? service.url : null;
        }

        private string Query(string extra)
        {
            string dsid = LoginTwoResponse != null && LoginTwoResponse.dsInfoModel != null ? LoginTwoResponse.dsInfoModel.dsid : "";
            // The dsid comes from the sign-in answer; without one the parameter is sent empty.
            return "?clientBuildNumber=2020Project&locale=en_US&dsid=" + dsid + extra;
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = cookies;
            // Every request carries this Origin header and a text/plain body type.
            request.Headers["Origin"] = "https://www.icloud.com";
            request.ContentType = "text/plain";
            return request;
        }

        /// <summary>Sends the request; the answer's text, or null with result set to the HTTP status (-1 without one).</summary>
        private string Send(string url, string body, ref int result)
        {
            // A null URL, as from a missing service, fails with -1 without sending anything.
            if (string.IsNullOrEmpty(url))
            {
                result = -1;
                return null;
            }
            try
            {
                // A null body means GET; any other body is sent as a UTF-8 POST.
                HttpWebRequest request = CreateRequest(url, body == null ? "GET" : "POST");
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // Any answer that does not throw counts as success, with result 0.
                    result = 0;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // A WebException that carries a response reports its HTTP status, for example 401;
                // one without a response, such as a timeout, reports -1.
                result = response != null ? (int)response.StatusCode : -1;
                LogMessager.WriteInfo("iCloud request failed: " + url + ", " + ex.Message);
                return null;
            }
        }

        private T SendAndRead<T>(string url, string body, ref int result) where T : class
        {
            string json = Send(url, body, ref result);
            // A failed request gives null instead of throwing.
            return json != null ? Deserialize<T>(json) : null;
        }

        public byte[] GetRequestiCloudData(string url)
        {
            // The whole answer is buffered in memory before it is returned.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                HttpWebRequest request = CreateRequest(url, "GET");
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream output = new MemoryStream())
                {
                    stream.CopyTo(output);
                    return output.ToArray();
                }
            }
            catch (WebException ex)
            {
                LogMessager.WriteInfo("iCloud download failed: " + ex.Message);
                return null;
            }
        }

        private string CloudKitUrl(string container, string operation)
        {
            string url = ServiceUrl("ckdatabasews");
            // The URL takes the form of the ckdatabasews url +
            // "/database/1/<container>/production/private/<operation>" followed by the common
            // query; it is null when the service is missing.
            return url == null ? null : url + "/database/1/" + container + "/production/private/" + operation + Query("");
        }
        #endregion

        #region account, contacts, calendars
        public AccountModel GetiCloudAccountInfo()
        {
            int result = 0;
            string url = ServiceUrl("contacts");
            return SendAndRead<AccountModel>(url == null ? null : url + "/co/mecard/" + Query(""), null, ref result);
        }

        /// <summary>A page of contacts from offset; the first page (isStartup) also gives the tokens of the others.</summary>
        public ContactResponse GetContactsPost(string prefToken, string syncToken, int offset, int limit = 500, bool isStartup = true)
        {
            int result = 0;
            string url = ServiceUrl("contacts");
            if (url == null)
            {
                return null;
            }
            // The first call reads /co/startup; later pages pass the prefToken and syncToken from
            // it, with offset and limit, escaped into the query.
            url += isStartup
                ? "/co/startup" + Query("&order=last%2Cfirst")
                : "/co/contacts/card/" + Query("&order=last%2Cfirst&prefToken=" + Uri.EscapeDataString(prefToken ?? "") + "&syncToken=" + Uri.EscapeDataString(syncToken ?? "") + "&offset=" + offset + "&limit=" + limit);
            return SendAndRead<ContactResponse>(url, null, ref result);
        }

        public string ReadCalendarTypes(ref int result)
        {
            string url = ServiceUrl("calendar");
            return Send(url == null ? null : url + "/ca/startup" + Query("&lang=en-us&usertz=UTC"), null, ref result);
        }

        /// <summary>The events of the last and the next ten years.</summary>
        public string ReadCalendarEventDatas(ref int result)
        {
            string url = ServiceUrl("calendar");
            // The window spans 20 years around the current local date, written as yyyy-MM-dd.
            string range = "&lang=en-us&usertz=UTC&startDate=" + DateTime.Now.AddYears(-10).ToString("yyyy-MM-dd") + "&endDate=" + DateTime.Now.AddYears(10).ToString("yyyy-MM-dd");
            return Send(url == null ? null : url + "/ca/events" + Query(range), null, ref result);
        }

        public CalendarDetailModel ReadCalendarDetailData(string pGuid, string guid)
        {
            int result = 0;
            string url = ServiceUrl("calendar");
            return SendAndRead<CalendarDetailModel>(url == null ? null : url + "/ca/eventdetail/" + pGuid + "/" + guid + Query("&lang=en-us&usertz=UTC"), null, ref result);
        }
        #endregion

        #region notes
        /// <summary>
        /// The notes zone of the newer (CloudKit) service when the account has it (isHighNote true),
        /// else the notes of the older service.
        /// </summary>
        public string ReadiCloudNoteData(ref int errorCode, ref bool isHighNote)
        {
            // The CloudKit notes zone is tried first; any failure, including a missing
            // ckdatabasews service, falls back to the older notes service, and errorCode ends with
            // the status of the last request.
            string zone = Send(CloudKitUrl("com.apple.notes", "changes/zone"), "{\"zones\":[{\"zoneID\":{\"zoneName\":\"Notes\"},\"desiredKeys\":[\"TitleEncrypted\",\"SnippetEncrypted\",\"ModificationDate\",\"Deleted\",\"Folders\",\"Folder\",\"Attachments\",\"ParentFolder\",\"Note\",\"LastViewedModificationDate\",\"MinimumSupportedNotesVersion\"],\"desiredRecordTypes\":[\"Note\",\"SearchIndexes\",\"Folder\",\"PasswordProtectedNote\",\"User\",\"Users\",\"Note_UserSpecific\",\"cloudkit.share\"],\"reverse\":true}]}", ref errorCode);
            if (zone != null)
            {
                isHighNote = true;
                return zone;
            }
            isHighNote = false;
            string url = ServiceUrl("notes");
            return Send(url == null ? null : url + "/no/startup" + Query(""), null, ref errorCode);
        }

        public iCloudNoteDetails ReadNoteDetailData(List<string> recordNames, ref int errorCode)
        {
            return LookupRecords<iCloudNoteDetails>("com.apple.notes", "Notes", recordNames, ref errorCode);
        }

        public iCloudLowNoteResponse ReadLowNoteDetail(string syncToken, List<string> noteIds, ref int errorCode)
        {
            string url = ServiceUrl("notes");
            // The body lists the notes as {"notes":[{"noteId":...}]}.
            string body = JsonConvert.SerializeObject(new { notes = noteIds.Select(id => new { noteId = id }).ToList() });
            return SendAndRead<iCloudLowNoteResponse>(url == null ? null : url + "/no/retrieveNotes" + Query("&syncToken=" + Uri.EscapeDataString(syncToken ?? "")), body, ref errorCode);
        }

        /// <summary>The attachment records named in a note's (decompressed) body.</summary>
        public HighNoteAttachment ReadNoteAttmentData(byte[] noteData)
        {
            // Record names are found by scanning the body text for GUID-shaped strings (8-4-4-4-12
            // hex digits); duplicates are dropped, and a body with none gives null without a
            // request.
            List<string> names = Regex.Matches(Encoding.UTF8.GetString(noteData), "[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}")
                .Cast<Match>().Select(m => m.Value).Distinct().ToList();
            int errorCode = 0;
            return names.Count == 0 ? null : LookupRecords<HighNoteAttachment>("com.apple.notes", "Notes", names, ref errorCode);
        }

        private T LookupRecords<T>(string container, string zone, List<string> recordNames, ref int errorCode) where T : class
        {
            // The body has the form {"records":[{"recordName":...}],"zoneID":{"zoneName":...}}.
            string body = JsonConvert.SerializeObject(new
            {
                records = recordNames.Select(name => new { recordName = name }).ToList(),
                zoneID = new { zoneName = zone }
            });
            return SendAndRead<T>(CloudKitUrl(container, "records/lookup"), body, ref errorCode);
        }
        #endregion

        #region photos
        private const string PhotoContainer = "com.apple.photos.cloud";

        /// <summary>The smart albums (all photos, videos, favorites ...) with their counts.</summary>
        public iCloudPhotoAlbumRecords ReadPhotoAlbumData()
        {
            // Each query name asks for one smart-album count, and the order matters because the
            // answers are matched back by index.
            string[] albums = { "CPLAssetAndMasterByAssetDate", "CPLAssetInSmartAlbumByAssetDate:Favorite", "CPLAssetInSmartAlbumByAssetDate:Video",
                "CPLAssetInSmartAlbumByAssetDate:Panorama", "CPLAssetInSmartAlbumByAssetDate:Timelapse", "CPLAssetInSmartAlbumByAssetDate:Slomo",
                "CPLAssetInSmartAlbumByAssetDate:Live", "CPLAssetBurstStackAssetByAssetDate", "CPLAssetInSmartAlbumByAssetDate:Screenshot" };
            string body = JsonConvert.SerializeObject(new
            {
                batch = albums.Select(album => new
                {
                    resultsLimit = 1,
                    query = new
                    {
                        filterBy = new[] { new { fieldName = "indexCountID", comparator = "IN", fieldValue = new { type = "STRING_LIST", value = new[] { album } } } },
                        recordType = "HyperionIndexCountLookup"
                    },
                    zoneWide = true,
                    zoneID = new { zoneName = "PrimarySync" }
                }).ToList()
            });
            int result = 0;
            iCloudPhotoAlbumRecords records = SendAndRead<iCloudPhotoAlbumRecords>(CloudKitUrl(PhotoContainer, "internal/records/query/batch"), body, ref result);
            // More than one batch answer is merged into a single batch whose records carry their
            // query name as recordName; for example, the second answer's records get the Favorite
            // query's name.
            if (records != null && records.BatchDatas != null && records.BatchDatas.Count > 1)
            {
                // One list of every album count, each named by its query.
                List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> all = new List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel>();
                // Stops at the shorter of the answers and the query names.
                for (int i = 0; i < records.BatchDatas.Count && i < albums.Length; i++)
                {
                    foreach (var album in records.BatchDatas[i].AlbumRecordData ?? new List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel>())
                    {
                        album.recordName = albums[i];
                        all.Add(album);
                    }
                }
                records.BatchDatas = new List<iCloudPhotoAlbumRecords.BatchRecords> { new iCloudPhotoAlbumRecords.BatchRecords { AlbumRecordData = all } };
            }
            return records;
        }

        /// <summary>The albums the user made.</summary>
        public iCloudPhotoAlbumRecords ReadPhotoOtherAlbumData()
        {
            int result = 0;
            string body = "{\"query\":{\"recordType\":\"CPLAlbumByPositionLive\"},\"zoneID\":{\"zoneName\":\"PrimarySync\"}}";
            JObject answer = SendAndRead<JObject>(CloudKitUrl(PhotoContainer, "records/query"), body, ref result);
            if (answer == null || answer["records"] == null)
            {
                return null;
            }
            List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> albums = new List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel>();
            foreach (JToken record in answer["records"])
            {
                JToken fields = record["fields"];
                // Records without an encoded album name are skipped.
                if (fields == null || fields["albumNameEnc"] == null)
                {
                    continue;
                }
                albums.Add(new iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel
                {
                    recordName = (string)record["recordName"],
                    albumGuid = (string)record["recordName"],
                    albumName = Encoding.UTF8.GetString(Convert.FromBase64String((string)fields["albumNameEnc"]["value"])),
                    sortAscending = fields["sortAscending"] != null ? (int)fields["sortAscending"]["value"] : 1,
                    fields = new iCloudPhotoAlbumRecords.BatchRecords.AlbumFieldsModel
                    {
                        itemCount = new iCloudPhotoAlbumRecords.BatchRecords.AlbumFieldValue<int> { value = fields["itemCount"] != null ? (int)fields["itemCount"]["value"] : 0 }
                    }
                });
            }
            // Wrapped in the same single-batch shape as the merged answer of ReadPhotoAlbumData,
            // so callers read both the same way.
            return new iCloudPhotoAlbumRecords { BatchDatas = new List<iCloudPhotoAlbumRecords.BatchRecords> { new iCloudPhotoAlbumRecords.BatchRecords { AlbumRecordData = albums } } };
        }

        /// <summary>
        /// The photos of an album (queryName, with queryType as the album's smart type or id), each
        /// joined to its master record; totalCount is the album's count.
        /// </summary>
        public List<PhotoRecordModel> ReadPhotosData(int count, string queryName, string queryType, int sortType, ref int totalCount)
        {
            List<PhotoRecordModel> photos = new List<PhotoRecordModel>();
            // sortType 0 pages in descending order; any other value pages in ascending order.
            string direction = sortType == 0 ? "DESCENDING" : "ASCENDING";
            // An empty queryType adds no filter; a queryName containing "SmartAlbum" filters on
            // smartAlbum, and any other filters on parentId.
            string filter = string.IsNullOrEmpty(queryType) ? "" : ",{\"fieldName\":\"" + (queryName.Contains("SmartAlbum") ? "smartAlbum" : "parentId") + "\",\"comparator\":\"EQUALS\",\"fieldValue\":{\"type\":\"STRING\",\"value\":\"" + queryType + "\"}}";
            // Pages start at rank 0 and step by 200 until count is reached, a request fails, a
            // page has no assets, or IsCancel is set; for example, count 450 asks for ranks 0, 200
            // and 400.
            for (int offset = 0; offset < count && !IsCancel; offset += 200)
            {
                string body = "{\"query\":{\"recordType\":\"" + queryName + "\",\"filterBy\":[{\"fieldName\":\"startRank\",\"comparator\":\"EQUALS\",\"fieldValue\":{\"type\":\"INT64\",\"value\":" + offset + "}},{\"fieldName\":\"direction\",\"comparator\":\"EQUALS\",\"fieldValue\":{\"type\":\"STRING\",\"value\":\"" + direction + "\"}}" + filter + "]},\"resultsLimit\":400,\"zoneID\":{\"zoneName\":\"PrimarySync\"}}";
                int result = 0;
                JObject answer = SendAndRead<JObject>(CloudKitUrl(PhotoContainer, "records/query"), body, ref result);
                if (answer == null || answer["records"] == null)
                {
                    break;
                }
                // Masters are keyed by recordName within one page, and each asset keeps the
                // recordName of the master it refers to.
                Dictionary<string, PhotoRecordModel> masters = new Dictionary<string, PhotoRecordModel>();
                List<KeyValuePair<string, PhotoRecordModel>> assets = new List<KeyValuePair<string, PhotoRecordModel>>();
                foreach (JToken record in answer["records"])
                {
                    PhotoRecordModel photo = record.ToObject<PhotoRecordModel>();
                    if ((string)record["recordType"] == "CPLMaster")
                    {
                        masters[(string)record["recordName"]] = photo;
                    }
                    else if ((string)record["recordType"] == "CPLAsset")
                    {
                        assets.Add(new KeyValuePair<string, PhotoRecordModel>((string)record.SelectToken("fields.masterRef.value.recordName"), photo));
                    }
                }
                if (assets.Count == 0)
                {
                    break;
                }
                foreach (var asset in assets)
                {
                    PhotoRecordModel master;
                    // An asset whose master is not in the same page is still added, with
                    // MasterRecordItem left unset.
                    if (asset.Key != null && masters.TryGetValue(asset.Key, out master))
                    {
                        asset.Value.MasterRecordItem = master;
                    }
                    photos.Add(asset.Value);
                }
            }
            // totalCount is the larger of the photos collected and the count asked for.
            totalCount = photos.Count > count ? photos.Count : count;
            return photos;
        }

        /// <summary>Downloads a photo to saveFileName, reporting the percentage; false on error or cancel.</summary>
        public bool DonwloadPhotoToLoaction(string saveFileName, string url, long fileSize)
        {
            try
            {
                photoRequest = CreateRequest(url, "GET");
                using (WebResponse response = photoRequest.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(saveFileName, FileMode.Create, FileAccess.Write))
                {
                    // The given fileSize wins; without one the response's ContentLength is used,
                    // and when that is unknown (-1) no progress is reported.
                    long total = fileSize > 0 ? fileSize : response.ContentLength;
                    long done = 0;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (IsCancel)
                        {
                            break;
                        }
                        file.Write(buffer, 0, read);
                        done += read;
                        if (total > 0)
                        {
                            // Progress is a percentage; for example, 40,960 of 163,840 bytes
                            // reports 25.
                            CloudPhotoProgressEvent?.Invoke(done * 100.0 / total);
                        }
                    }
                }
                // The partial file is deleted only after the using block has closed it.
                if (IsCancel)
                {
                    File.Delete(saveFileName);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DownloadErrorEvent?.Invoke(ex.Message);
                LogMessager.WriteInfo("iCloud photo download failed: " + ex.Message);
                return false;
            }
            finally
            {
                // Cleared in every case so a later cancel cannot abort a finished request.
                photoRequest = null;
            }
        }

        public void CancelPhotoCloudOpertion()
        {
            HttpWebRequest request = photoRequest;
            if (request != null)
            {
                // Aborting makes the running request fail with an exception, which the download
                // reports through DownloadErrorEvent before returning false.
                request.Abort();
            }
        }
        #endregion

        #region backups
        /// <summary>Reports each backup of the account through DownloadItemCompletedEvent.</summary>
        public void GetBackupList()
        {
            iCloud9Login login = iCloud9Login.getInstence();
            // Backups are listed only when the library is signed in as this client's AppleID.
            if (!login.LoginStatus || login.UserName != AppleID)
            {
                DownloadErrorEvent?.Invoke("Not signed in to iCloud.");
                return;
            }
            DownloadMessageEvent?.Invoke("Loading the backup list.");
            foreach (DeviceBackup backup in login.GetiCloudBackups())
            {
                int snapshot;
                // A SnapshotID that is not numeric becomes 0.
                int.TryParse(backup.SnapshotID, out snapshot);
                DownloadItemCompletedEvent?.Invoke(new iCloudBackup
                {
                    Uuid = backup.SerialNumber,
                    SnapshotID = snapshot,
                    DeviceName = backup.DeviceName,
                    SerialNumber = backup.SerialNumber,
                    DeviceType = backup.DeviceClass,
                    ProductType = backup.DeviceClass,
                    ShortProductType = backup.DeviceClass,
                    IOSVersion = backup.DeviceVersion,
                    BackupSize = (long)backup.BackupSize,
                    LastModified = (long)backup.CreateTime,
                    DownloadFolderPath = backup.DownloadFolderPath
                });
            }
        }

        /// <summary>
        /// Downloads the backup under saveFolder; folderPath is the backup's folder. domains, when
        /// given, limits the download to those domains (not supported by the library: all is downloaded).
        /// </summary>
        public bool DownloadBackup(iCloudBackup backup, List<string> domains, string saveFolder, ref string folderPath)
        {
            iCloud9Login login = iCloud9Login.getInstence();
            // The backup is found again by its snapshot id as a string and its serial number; when
            // the library is not signed in, no lookup is made.
            DeviceBackup deviceBackup = login.LoginStatus ? login.GetiCloudBackups().FirstOrDefault(b => b.SnapshotID == backup.SnapshotID.ToString() && b.SerialNumber == backup.SerialNumber) : null;
            if (deviceBackup == null)
            {
                DownloadErrorEvent?.Invoke(login.LoginStatus ? "The backup is no longer in iCloud." : "Not signed in to iCloud.");
                return false;
            }
            deviceBackup.DownloadFolderPath = saveFolder;
            // The relays are kept in locals so these exact handlers can be removed in finally,
            // even if the download throws, and none pile up on the shared library instance.
            iCloud9Login.StartDonwloadHandler start = size => StartDownloadEvent?.Invoke(size);
            iCloud9Login.DonwloadProgressHandler progress = (done, total) => DownloadProgressEvent?.Invoke(done, total);
            iCloud9Login.DonwloadErrorHandler error = message => DownloadErrorEvent?.Invoke(message);
            login.StartDonwloadEvent += start;
            login.DonwloadProgressEvent += progress;
            login.DonwloadErrorEvent += error;
            try
            {
                login.DownloadiCloudBackup(deviceBackup, ref folderPath);
            }
            finally
            {
                login.StartDonwloadEvent -= start;
                login.DonwloadProgressEvent -= progress;
                login.DonwloadErrorEvent -= error;
            }
            // Success means the library filled in folderPath.
            backup.DownloadFolderPath = folderPath;
            return !string.IsNullOrEmpty(folderPath);
        }
        #endregion
    }
}
