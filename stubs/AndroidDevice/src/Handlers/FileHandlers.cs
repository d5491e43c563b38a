// Stands in for the Android phone's companion app: photos, videos, music, ringtones, books and the
// file system, answered from the files under the stand-in's folder (DCIM, Movies, Music,
// Ringtones, Books; documents anywhere); uploads, deletes, renames and moves change those files.
// Hidden photos lie in ".hidden" and are listed as the album HiddenAlbum.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Audio;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Communicate.Photo;
using AdHttpCommLibrary.Communicate.Video;
using AdHttpCommLibrary.Model;

namespace AndroidDevice.Handlers
{
    public class FileHandlers : IPhoneHandlers
    {
        public const string HiddenFolder = "/.hidden";
        /// <summary>Title of the hidden photos' album: the program knows it by its language text (photoView_id_7)</summary>
        public const string HiddenAlbum = "Hidden";

        /// <summary>Folder of each file category on the phone</summary>
        public static readonly Dictionary<string, string> Folders = new Dictionary<string, string>
        {
            { AdHttpRequestURLManager.Photo, "/DCIM" },
            { AdHttpRequestURLManager.Video, "/Movies" },
            { AdHttpRequestURLManager.Audio, "/Music" },
            { AdHttpRequestURLManager.Ringtone, "/Ringtones" },
            { AdHttpRequestURLManager.Book, "/Books" },
            { AdHttpRequestURLManager.Document, "/" },
        };

        public void Register(PhoneServer server)
        {
            foreach (KeyValuePair<string, string> pair in Folders)
            {
                string category = pair.Key;
                string folder = pair.Value;
                server.Handle(category, AdHttpRequestURLManager.Download, r => r.ReplyFile(r.Storage.Resolve(r.Args.path)));
                server.Handle(category, AdHttpRequestURLManager.Thumbnail, r => r.ReplyFile(r.Storage.Resolve(r.Args.path)));
                server.Handle(category, AdHttpRequestURLManager.Upload, r => Upload(r, folder));
                server.Handle(category, AdHttpRequestURLManager.Delete, r => r.Reply(DeleteFiles(r, r.Args.ids)));
                server.Handle(category, AdHttpRequestURLManager.Erase, r =>
                {
                    List<string> names = r.Args.ids;
                    // With names: the files of those names (before they are imported again); without: all.
                    List<string> files = r.Storage.Files(folder).Where(p => names == null || names.Contains(Path.GetFileName(p))).ToList();
                    r.Reply(DeleteFiles(r, files.Select(r.Storage.ToPhonePath).ToList()));
                });
            }
            // A song's or video's thumbnail is the picture the file holds, or nothing
            server.Handle(AdHttpRequestURLManager.Audio, AdHttpRequestURLManager.Thumbnail, r => r.ReplyBytes(Artwork(r.Storage.Resolve(r.Args.path))));
            server.Handle(AdHttpRequestURLManager.Video, AdHttpRequestURLManager.Thumbnail, r => r.ReplyBytes(Artwork(r.Storage.Resolve(r.Args.path))));

            // Photos: albums are the folders under DCIM, and the hidden photos one more (albumId ".hidden")
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.Albums, r =>
            {
                List<HttpPhotoAlbumModel> albums = Albums(r, "/DCIM").Select(p => new HttpPhotoAlbumModel { albumId = p.Key, name = p.Key, count = p.Value.Count }).ToList();
                int hidden = r.Storage.Files(HiddenFolder).Count();
                if (hidden > 0)
                {
                    albums.Add(new HttpPhotoAlbumModel { albumId = HiddenFolder.TrimStart('/'), name = HiddenAlbum, count = hidden });
                }
                r.Reply(albums);
            });
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.List, r =>
            {
                AdHttpRequestBody args = r.Args;
                List<string> files = args.albumId == HiddenFolder.TrimStart('/') ? r.Storage.Files(HiddenFolder).ToList() : AlbumFiles(r, "/DCIM", args.albumId);
                List<HttpPhotoModel> page = files.Skip(args.start).Take(args.count).Select(p => ToPhoto(r, p, args.albumId)).ToList();
                int next = args.start + page.Count;
                r.Reply(new HttpPhotoRoot { start = next < files.Count ? next : -1, list = page });
            });
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.Hide, r => r.Reply(MoveFiles(r, r.Args.ids, "/DCIM", HiddenFolder)));
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.Show, r => r.Reply(MoveFiles(r, r.Args.ids, HiddenFolder, "/DCIM")));
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.DeleteHide, r => r.Reply(DeleteFiles(r, r.Args.ids)));
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.CreateAlbum, r =>
            {
                // An Android album exists only with a picture in it: the new album gets a blank one.
                string name = r.Args.name;
                string dir = r.Storage.Resolve("/DCIM/" + name);
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
                File.WriteAllBytes(file, BlankPng);
                r.Reply(new HttpCreatePhotoGroupTrack { bucketData = new HttpPhotoAlbumModel { albumId = name, name = name, count = 1 }, photoData = ToPhoto(r, file, name) });
            });
            server.Handle(AdHttpRequestURLManager.Photo, AdHttpRequestURLManager.Rename, r => Rename(r));

            // Videos: albums are the folders under Movies
            server.Handle(AdHttpRequestURLManager.Video, AdHttpRequestURLManager.Albums, r =>
                r.Reply(Albums(r, "/Movies").Select(p => new HttpVideoAlbumModel { albumId = p.Key, name = p.Key, count = p.Value.Count }).ToList()));
            server.Handle(AdHttpRequestURLManager.Video, AdHttpRequestURLManager.List, r =>
            {
                AdHttpRequestBody args = r.Args;
                r.Reply(AlbumFiles(r, "/Movies", args.albumId).Skip(args.start).Take(args.count).Select(p => new HttpVideoModel
                {
                    id = r.Storage.ToPhonePath(p), url = r.Storage.ToPhonePath(p), name = Path.GetFileName(p), albumName = args.albumId,
                    extension = Path.GetExtension(p).TrimStart('.'), size = new FileInfo(p).Length
                }).ToList());
            });

            // Music
            server.Handle(AdHttpRequestURLManager.Audio, AdHttpRequestURLManager.Query, r =>
                r.Reply(r.Storage.Files("/Music").Select(p => new HttpAudioModel
                {
                    id = r.Storage.ToPhonePath(p), url = r.Storage.ToPhonePath(p), displayName = Path.GetFileName(p), title = Path.GetFileNameWithoutExtension(p),
                    album = AlbumOf("/Music", r.Storage.ToPhonePath(p)), albumId = AlbumOf("/Music", r.Storage.ToPhonePath(p)), extension = Path.GetExtension(p).TrimStart('.'), size = new FileInfo(p).Length
                }).ToList()));
            server.Handle(AdHttpRequestURLManager.Audio, AdHttpRequestURLManager.Albums, r =>
                r.Reply(Albums(r, "/Music").Select(p => new HttpAudioAlbumModel { albumId = p.Key, album = p.Key, count = p.Value.Count }).ToList()));

            // Ringtones
            server.Handle(AdHttpRequestURLManager.Ringtone, AdHttpRequestURLManager.Query, r =>
                r.Reply(r.Storage.Files("/Ringtones").Select(p => new HttpRingtoneModel
                {
                    data = r.Storage.ToPhonePath(p), displayName = Path.GetFileName(p), size = (int)new FileInfo(p).Length
                }).ToList()));

            // Books (the files tagged BOOK, wherever they lie) and the file system
            server.Handle(AdHttpRequestURLManager.Book, AdHttpRequestURLManager.Query, r => r.Reply(r.Storage.Files("/").Select(p => ToDocument(r, p)).Where(p => p.parentName == "BOOK").ToList()));
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.Query, r => r.Reply(r.Storage.Files("/").Select(p => ToDocument(r, p)).ToList()));
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.List, r =>
            {
                AdHttpRequestBody args = r.Args;
                string dir = r.Storage.Resolve(args.path);
                List<string> entries = Directory.GetDirectories(dir).Concat(Directory.GetFiles(dir))
                    .Where(p => !Path.GetFileName(p).StartsWith(".")).OrderBy(p => p, StringComparer.Ordinal).ToList();
                r.Reply(Page(entries.Select(p => ToDocument(r, p)).ToList(), args));
            });
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.Search, r =>
            {
                AdHttpRequestBody args = r.Args;
                r.Reply(Page(r.Storage.Files("/").Select(p => ToDocument(r, p)).Where(p => InGroup(args.name, p)).ToList(), args));
            });
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.CreateFolder, r =>
            {
                AdHttpRequestBody args = r.Args;
                Directory.CreateDirectory(r.Storage.Resolve(args.path.TrimEnd('/') + "/" + args.name));
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.Rename, r => Rename(r));
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.Move, r =>
            {
                AdHttpRequestBody args = r.Args;
                string source = r.Storage.Resolve(args.path);
                string target = Path.Combine(r.Storage.Resolve(args.target), Path.GetFileName(source));
                if (Directory.Exists(source)) Directory.Move(source, target); else File.Move(source, target);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(AdHttpRequestURLManager.Document, AdHttpRequestURLManager.SdCard, r => r.Reply(BaseHttpCommunicate.Success));
        }

        private static void Upload(PhoneRequest r, string categoryFolder)
        {
            string folder = r.Query("path");
            string dir = string.IsNullOrEmpty(folder) ? r.Storage.Resolve(categoryFolder == "/" ? "/Download" : categoryFolder)
                : folder.StartsWith("/") ? r.Storage.Resolve(folder) : r.Storage.Resolve(categoryFolder.TrimEnd('/') + "/" + folder);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, Path.GetFileName(r.Query("name")));
            if (!(r.Distinct && File.Exists(file)))
            {
                File.WriteAllBytes(file, r.Body);
            }
            r.Reply(BaseHttpCommunicate.Success);
        }

        private static List<string> DeleteFiles(PhoneRequest r, List<string> ids)
        {
            List<string> deleted = new List<string>();
            foreach (string id in ids ?? new List<string>())
            {
                string path = r.Storage.Resolve(id);
                if (File.Exists(path))
                {
                    File.Delete(path);
                    deleted.Add(id);
                }
                else if (Directory.Exists(path) && path != r.Storage.Root)
                {
                    Directory.Delete(path, true);
                    deleted.Add(id);
                }
            }
            return deleted;
        }

        /// <summary>Moves files between DCIM and the hidden folder, keeping their album folder</summary>
        private static List<string> MoveFiles(PhoneRequest r, List<string> ids, string from, string to)
        {
            List<string> moved = new List<string>();
            foreach (string id in ids ?? new List<string>())
            {
                string source = r.Storage.Resolve(id);
                if (!id.StartsWith(from + "/") || !File.Exists(source)) continue;
                string target = r.Storage.Resolve(to + id.Substring(from.Length));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Move(source, target);
                moved.Add(id);
            }
            return moved;
        }

        private static void Rename(PhoneRequest r)
        {
            AdHttpRequestBody args = r.Args;
            string source = r.Storage.Resolve(args.path);
            string target = r.Storage.Resolve(args.target);
            if (Directory.Exists(source)) Directory.Move(source, target);
            else if (File.Exists(source)) File.Move(source, target);
            else { r.Fail(HttpStatusCode.NotFound); return; }
            r.Reply(BaseHttpCommunicate.Success);
        }

        private static Dictionary<string, List<string>> Albums(PhoneRequest r, string folder)
        {
            return r.Storage.Files(folder).GroupBy(p => AlbumOf(folder, r.Storage.ToPhonePath(p))).ToDictionary(p => p.Key, p => p.ToList());
        }

        private static List<string> AlbumFiles(PhoneRequest r, string folder, string albumId)
        {
            return r.Storage.Files(folder).Where(p => AlbumOf(folder, r.Storage.ToPhonePath(p)) == albumId).ToList();
        }

        /// <summary>The first folder under the category folder; files lying in it directly are in its own album</summary>
        internal static string AlbumOf(string folder, string phonePath)
        {
            string[] parts = phonePath.Substring(folder.Length).Trim('/').Split('/');
            return parts.Length > 1 ? parts[0] : folder.Trim('/');
        }

        private static HttpPhotoModel ToPhoto(PhoneRequest r, string file, string albumId)
        {
            FileInfo info = new FileInfo(file);
            string path = r.Storage.ToPhonePath(file);
            return new HttpPhotoModel { id = path, url = path, albumId = albumId, name = info.Name, size = info.Length, time = PhoneStorage.ToMillis(info.LastWriteTime) };
        }

        private static HttpDocumentRoot Page(List<HttpDocumentModel> all, AdHttpRequestBody args)
        {
            List<HttpDocumentModel> page = all.Skip(args.start).Take(args.count > 0 ? args.count : all.Count).ToList();
            int next = args.start + page.Count;
            return new HttpDocumentRoot { start = next < all.Count ? next : -1, list = page };
        }

        private static HttpDocumentModel ToDocument(PhoneRequest r, string path)
        {
            bool isFile = File.Exists(path);
            FileSystemInfo info = isFile ? (FileSystemInfo)new FileInfo(path) : new DirectoryInfo(path);
            string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            return new HttpDocumentModel
            {
                displayName = info.Name,
                filePath = r.Storage.ToPhonePath(path),
                downloadUrl = r.Storage.ToPhonePath(path),
                extension = extension,
                isFile = isFile,
                folder = !isFile,
                fileSize = isFile ? ((FileInfo)info).Length : 0,
                time = PhoneStorage.ToMillis(info.LastWriteTime),
                // The kind of file, as the document views sort them (AdCommLibrary.Enum.DocumentMIME)
                parentName = MimeOf(extension),
            };
        }

        /// <summary>The file manager's search groups that are a kind of file (MimeOf); "all" is every file, any other name an extension</summary>
        private static readonly Dictionary<string, string> SearchGroups = new Dictionary<string, string>
        {
            { "document", "BOOK" }, { "image", "PICTURE" }, { "audio", "AUDIO" }, { "video", "VIDEO" }, { "zip", "COMPRESSED" },
        };

        private static bool InGroup(string group, HttpDocumentModel document)
        {
            string kind;
            return group == "all" || (SearchGroups.TryGetValue(group ?? "", out kind) ? document.parentName == kind : document.extension.Equals(group, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The first picture a media file holds (its cover), or none</summary>
        private static byte[] Artwork(string file)
        {
            try
            {
                using (TagLib.File media = TagLib.File.Create(file, TagLib.ReadStyle.None))
                {
                    return media.Tag.Pictures.Select(p => p.Data.Data).FirstOrDefault() ?? new byte[0];
                }
            }
            catch (TagLib.UnsupportedFormatException)
            {
                return new byte[0];
            }
            catch (TagLib.CorruptFileException)
            {
                return new byte[0];
            }
        }

        internal static string MimeOf(string extension)
        {
            switch (extension)
            {
                case "jpg": case "jpeg": case "png": case "gif": case "bmp": case "webp": return "PICTURE";
                case "mp3": case "m4a": case "aac": case "wav": case "ogg": case "flac": case "amr": return "AUDIO";
                case "mp4": case "3gp": case "mkv": case "avi": case "mov": return "VIDEO";
                case "epub": case "pdf": case "txt": case "mobi": case "doc": case "docx": case "xls": case "xlsx": case "ppt": case "pptx": return "BOOK";
                case "zip": case "rar": case "7z": case "gz": case "tar": return "COMPRESSED";
                default: return "OTHER";
            }
        }

        /// <summary>A 1x1 white PNG</summary>
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
    }
}
