// Stand-in for the back-end file server: one small HTTP server on 127.0.0.1 that answers the
// agent API and the local client API the add-in's TDClient calls. It keeps spaces, files and
// versions (on disk), publications, trash, comments, settings and registrations for real in its
// data folder. It is also the licence authority, and it always refuses: getLicense names no
// licence, and registration answers bad_license once the password or PIN is right.
//   mono TDServer.exe [settings.json]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace TDServer
{
    /// <summary>
    /// Loads settings.json, creates the data subfolders, reloads or creates state.json, and adds
    /// any configured space not yet in the state. It then serves requests one at a time, under a
    /// lock on the state, and turns any exception into a 500 reply. handle sends /p/ links to
    /// download without a login and checks the Basic user on everything else. It then routes
    /// /files/ uploads to storeVersion and other paths, with or without /api/, to the switch,
    /// answering 404 for unknown calls. Spaces, files and versions all draw ids from the single
    /// nextId counter, version content lives in blobs named by version id, and each change ends by
    /// rewriting state.json in full through save.
    /// </summary>
    public class User { public string name; public string password; }
    public class SpaceSetting { public string name; public string status; public string permissionLevel; }

    public class Settings
    {
        public int port;
        public string dataFolder;
        public string localUser;
        public List<User> users = new List<User>();
        public List<SpaceSetting> spaces = new List<SpaceSetting>();
        public string newSpacePermissionLevel = "administrator";
    }

    public class Space
    {
        public long id; public string name; public string status; public string permissionLevel;
        public bool supportsSnapshots = true; public long currentSnapshotId; public string spaceRoot;
    }

    public class Publication { public string token; public DateTime expiry; public string password; public string name; }
    public class Comment { public string user; public string text; public string created; }
    public class Version { public long id; public long size; public string blob; public string created; public Publication publication; }

    public class FileEntry
    {
        public long id; public long spaceId; public string folder; public string name; public bool trashed;
        public string creator;
        public List<Version> versions = new List<Version>();
        public List<Comment> comments = new List<Comment>();
    }

    public class Registration { public long deviceid; public string shadowkey; public string username; }

    public class State
    {
        public long nextId = 1;
        public List<Space> spaces = new List<Space>();
        public List<FileEntry> files = new List<FileEntry>();
        public List<Registration> registrations = new List<Registration>();
        public Dictionary<string, string> settings = new Dictionary<string, string>();
        public Dictionary<string, string> pins = new Dictionary<string, string>();
    }

    public class Program
    {
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static Settings settings;
        static State state;
        static string statePath, blobFolder, importFolder, mailFolder, spacesFolder, baseUrl;

        public static void Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            settings = json.Deserialize<Settings>(File.ReadAllText(settingsPath));
            string data = settings.dataFolder;
            blobFolder = Path.Combine(data, "blobs");
            importFolder = Path.Combine(data, "import");
            mailFolder = Path.Combine(data, "mail");
            spacesFolder = Path.Combine(data, "spaces");
            foreach (string folder in new[] { blobFolder, importFolder, mailFolder, spacesFolder, Path.Combine(data, "logs") })
                Directory.CreateDirectory(folder);
            statePath = Path.Combine(data, "state.json");
            state = File.Exists(statePath) ? json.Deserialize<State>(File.ReadAllText(statePath)) : new State();
            foreach (SpaceSetting s in settings.spaces.Where(s => !state.spaces.Any(x => x.name == s.name)))
                state.spaces.Add(new Space { id = state.nextId++, name = s.name, status = s.status, permissionLevel = s.permissionLevel, spaceRoot = Path.Combine(spacesFolder, s.name) });
            save();

            baseUrl = "http://127.0.0.1:" + settings.port;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Console.WriteLine("TDServer listening on " + baseUrl + ", data in " + data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                lock (state)
                {
                    try { handle(context); }
                    catch (Exception e) { reply(context, 500, "text/plain", e.Message); }
                }
            }
        }

        static void save()
        {
            File.WriteAllText(statePath, json.Serialize(state));
        }

        static void reply(HttpListenerContext context, int status, string type, string text)
        {
            reply(context, status, type, Encoding.UTF8.GetBytes(text));
        }

        static void reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static void replyJson(HttpListenerContext context, object value)
        {
            reply(context, 200, "application/json", json.Serialize(value));
        }

        /// <summary>
        /// The user of a request: the agent's Basic credentials, checked against the settings (a
        /// wrong pair answers null); a request without them comes from the local client, whose
        /// user is the settings' localUser.
        /// </summary>
        static string requestUser(HttpListenerRequest request, out bool authorized)
        {
            string header = request.Headers["Authorization"];
            authorized = true;
            if (header == null)
                return settings.localUser;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring("Basic ".Length)));
            int colon = pair.IndexOf(':');
            User user = settings.users.FirstOrDefault(u => u.name == pair.Substring(0, colon) && u.password == pair.Substring(colon + 1));
            authorized = user != null;
            return authorized ? user.name : null;
        }

        static byte[] readBody(HttpListenerRequest request)
        {
            MemoryStream mem = new MemoryStream();
            request.InputStream.CopyTo(mem);
            return mem.ToArray();
        }

        static void handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/p/"))
            {
                download(context, path.Substring(3).Split('/')[0]);
                return;
            }
            bool authorized;
            string user = requestUser(request, out authorized);
            if (!authorized)
            {
                reply(context, 500, "text/plain", "Bad user or password");
                return;
            }
            byte[] body = readBody(request);
            if (path.StartsWith("/files/"))
            {
                string[] parts = request.RawUrl.Substring("/files/".Length).Split(new[] { '/' }, 2);
                replyJson(context, storeVersion(long.Parse(parts[0]), Uri.UnescapeDataString(parts[1]), multipartContent(request, body), user));
                return;
            }
            string text = Encoding.UTF8.GetString(body);
            string cmd = path.StartsWith("/api/") ? path.Substring(5) : path;
            NameValueCollection query = request.QueryString;
            switch (cmd)
            {
                case "internalApiVersion": replyJson(context, new { version = 3 }); return;
                case "about": replyJson(context, new { versionNumber = "4.6.4.0", version = "4.6.4", ImportVersionsPath = importFolder }); return;
                case "getSetting": replyJson(context, new { value = getSetting(query["key"]) }); return;
                case "setSetting":
                    {
                        var p = parse(text);
                        state.settings[(string)p["key"]] = Convert.ToString(p["value"]);
                        save();
                        replyJson(context, new { result = true });
                        return;
                    }
                case "getSpaceIds": replyJson(context, state.spaces.Select(s => s.id).ToArray()); return;
                case "getLicense": replyJson(context, new { licenses = new string[0] }); return;
                case "getSpaces": replyJson(context, state.spaces); return;
                case "createSpace":
                    {
                        var p = parse(text);
                        Space space = new Space { id = state.nextId++, name = (string)p["spaceName"], status = "active", permissionLevel = settings.newSpacePermissionLevel, spaceRoot = (string)p["spacePath"] };
                        state.spaces.Add(space);
                        save();
                        replyJson(context, new { spaceId = space.id, space = space });
                        return;
                    }
                case "joinSpace":
                    {
                        var p = parse(text);
                        Space space = state.spaces.First(s => s.id == long.Parse(Convert.ToString(p["id"])));
                        space.status = "active";
                        save();
                        replyJson(context, new { spaceId = space.id, space = space });
                        return;
                    }
                case "getLoginInformation": replyJson(context, new { username = user }); return;
                case "sendTempAppRegPassword": replyJson(context, sendPin((string)parse(text)["username"])); return;
                case "registerApp": replyJson(context, register(parse(text), request.Headers["Authorization"] != null)); return;
                case "verifyAppRegisteration":
                    {
                        var p = parse(text);
                        bool known = state.registrations.Any(r => r.deviceid == Convert.ToInt64(p["deviceid"]) && r.shadowkey == (string)p["shadowkey"]);
                        replyJson(context, new { result = true, no_reply = false, registered = known, bad_license = true, licenses = new string[0] });
                        return;
                    }
                case "deregisterApp":
                    {
                        var p = parse(text);
                        state.registrations.RemoveAll(r => r.deviceid == Convert.ToInt64(p["deviceid"]) && r.shadowkey == (string)p["shadowkey"]);
                        save();
                        replyJson(context, new { result = true });
                        return;
                    }
                case "getFullFolderContent":
                    {
                        long spaceId = long.Parse(query["spaceId"]);
                        bool trashed = bool.Parse(query["trashed"]);
                        string folder = normalizeFolder(query["filePath"]);
                        replyJson(context, state.files.Where(f => f.spaceId == spaceId && f.folder == folder && f.trashed == trashed).Select(f => fileReply(f)).ToArray());
                        return;
                    }
                case "importLocalFile":
                    {
                        string importPath = Path.Combine(importFolder, query["importFile"]);
                        byte[] content = File.ReadAllBytes(importPath);
                        File.Delete(importPath);
                        replyJson(context, storeVersion(long.Parse(query["spaceId"]), query["filePath"], content, user));
                        return;
                    }
                case "publishFile": replyJson(context, publish(HttpUtility.ParseQueryString(text))); return;
                case "unpublishFile":
                    {
                        NameValueCollection p = HttpUtility.ParseQueryString(text);
                        Version version = findVersion(long.Parse(p["fileId"]), long.Parse(p["versionId"]));
                        if (version != null)
                            version.publication = null;
                        save();
                        replyJson(context, new { result = version != null });
                        return;
                    }
                case "setTrashed":
                    {
                        var p = parse(text);
                        FileEntry file = state.files.First(f => f.id == Convert.ToInt64(p["fileId"]));
                        file.trashed = (bool)p["inTrash"];
                        save();
                        replyJson(context, new { result = true });
                        return;
                    }
                case "deleteFileFromTrash": replyJson(context, new { result = deleteFromTrash(parse(text)) }); return;
                case "addComment":
                    {
                        var p = parse(text);
                        FileEntry file = state.files.First(f => f.id == Convert.ToInt64(p["fileId"]));
                        file.comments.Add(new Comment { user = user, text = (string)p["comment"], created = DateTime.UtcNow.ToString("s") });
                        save();
                        replyJson(context, new { result = true });
                        return;
                    }
            }
            reply(context, 404, "text/plain", "Unknown call: " + cmd);
        }

        static Dictionary<string, object> parse(string text)
        {
            return json.Deserialize<Dictionary<string, object>>(text);
        }

        static string getSetting(string key)
        {
            string value;
            if (state.settings.TryGetValue(key, out value))
                return value;
            switch (key)
            {
                case "import-versions-path": return importFolder;
                case "data-path": return settings.dataFolder.TrimEnd('/') + "/";
                case "spaces-path": return spacesFolder;
            }
            return null;
        }

        static string normalizeFolder(string folder)
        {
            return "/" + (folder ?? "").Trim('/') + (string.IsNullOrEmpty((folder ?? "").Trim('/')) ? "" : "/");
        }

        static Version findVersion(long fileId, long versionId)
        {
            FileEntry file = state.files.FirstOrDefault(f => f.id == fileId);
            return file == null ? null : file.versions.FirstOrDefault(v => v.id == versionId);
        }

        /// <summary>The body of a multipart/form-data upload (WebClient.UploadFile), or the body itself.</summary>
        static byte[] multipartContent(HttpListenerRequest request, byte[] body)
        {
            string type = request.ContentType ?? "";
            int at = type.IndexOf("boundary=");
            if (at < 0)
                return body;
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + type.Substring(at + 9).Trim('"'));
            int start = indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
            int end = indexOf(body, boundary, start);
            return body.Skip(start).Take(end - start).ToArray();
        }

        static int indexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        /// <summary>Stores a new version of the file at spacePath, creating the file when new.</summary>
        static object storeVersion(long spaceId, string spacePath, byte[] content, string user)
        {
            if (!state.spaces.Any(s => s.id == spaceId))
                return new { result = false, newVersionId = 0, file = new { id = 0 } };
            int slash = spacePath.LastIndexOf('/');
            string folder = normalizeFolder(slash < 0 ? "" : spacePath.Substring(0, slash));
            string name = spacePath.Substring(slash + 1);
            FileEntry file = state.files.FirstOrDefault(f => f.spaceId == spaceId && f.folder == folder && f.name == name && !f.trashed);
            if (file == null)
            {
                file = new FileEntry { id = state.nextId++, spaceId = spaceId, folder = folder, name = name, creator = user };
                state.files.Add(file);
            }
            Version version = new Version { id = state.nextId++, size = content.Length, created = DateTime.UtcNow.ToString("s") };
            version.blob = Path.Combine(blobFolder, version.id.ToString());
            File.WriteAllBytes(version.blob, content);
            file.versions.Add(version);
            save();
            return new { result = true, newVersionId = version.id, file = fileReply(file) };
        }

        static object fileReply(FileEntry file)
        {
            Version current = file.versions.Last();
            Publication pub = current.publication;
            return new
            {
                id = file.id, name = file.name, path = file.folder + file.name, spaceId = file.spaceId, isDir = false,
                size = current.size, currentVersionId = current.id, creator = file.creator, created = current.created,
                hasComments = file.comments.Count > 0, hasPublishedVersions = file.versions.Any(v => v.publication != null),
                publicUrl = pub == null ? null : publicUrl(pub),
                publishExpiryTime = pub == null ? null : pub.expiry.ToUniversalTime().ToString("s"),
                publishPasswordSet = pub != null && pub.password != null
            };
        }

        static string publicUrl(Publication pub)
        {
            return baseUrl + "/p/" + pub.token + "/" + Uri.EscapeDataString(pub.name);
        }

        static object publish(NameValueCollection p)
        {
            Version version = findVersion(long.Parse(p["fileId"]), long.Parse(p["versionId"]));
            if (version == null)
                return new { result = false, publicUrl = (string)null };
            version.publication = new Publication
            {
                token = Guid.NewGuid().ToString("N").Substring(0, 12),
                expiry = DateTime.Parse(p["expiryDate"], System.Globalization.CultureInfo.InvariantCulture),
                password = p["password"],
                name = p["publishAs"]
            };
            save();
            return new { result = true, publicUrl = publicUrl(version.publication) };
        }

        /// <summary>A published file, while its publication lasts and with its password.</summary>
        static void download(HttpListenerContext context, string token)
        {
            Version version = state.files.SelectMany(f => f.versions).FirstOrDefault(v => v.publication != null && v.publication.token == token);
            if (version == null || version.publication.expiry < DateTime.Now)
                reply(context, 410, "text/plain", "This link is no longer available.");
            else if (version.publication.password != null && context.Request.QueryString["password"] != version.publication.password)
                reply(context, 403, "text/html", "<form>Password: <input type=\"password\" name=\"password\"><input type=\"submit\"></form>");
            else
                reply(context, 200, "application/octet-stream", File.ReadAllBytes(version.blob));
        }

        static bool deleteFromTrash(Dictionary<string, object> p)
        {
            FileEntry file = state.files.FirstOrDefault(f => f.id == Convert.ToInt64(p["fileId"]));
            if (file == null || !file.trashed)
                return false;
            Version version = file.versions.FirstOrDefault(v => v.id == Convert.ToInt64(p["versionId"]));
            if (version == null)
                return false;
            file.versions.Remove(version);
            File.Delete(version.blob);
            if (file.versions.Count == 0)
                state.files.Remove(file);
            save();
            return true;
        }

        /// <summary>Writes a new registration PIN for the user to the mail folder.</summary>
        static object sendPin(string username)
        {
            string pin = new Random().Next(100000, 1000000).ToString();
            state.pins[username] = pin;
            save();
            File.WriteAllText(Path.Combine(mailFolder, username + ".txt"), "To: " + username + "\nSubject: Registration PIN\n\nYour registration PIN: " + pin + "\n");
            return new { result = true, emailSent = true };
        }

        /// <summary>
        /// Checks the registration password (the emailed PIN, or the agent user's password), then
        /// refuses as the licence authority: no licence is ever granted.
        /// </summary>
        static object register(Dictionary<string, object> p, bool agent)
        {
            string username = (string)p["username"];
            User user = settings.users.FirstOrDefault(u => u.name == username);
            if (user == null)
                return new { result = true, no_reply = false, registered = false, bad_user = true, bad_license = false };
            object password;
            p.TryGetValue("password", out password);
            string pin;
            bool passwordOk = p.ContainsKey("useotp") ? state.pins.TryGetValue(username, out pin) && pin == (string)password
                : !agent || user.password == (string)password;
            if (!passwordOk)
                return new { result = true, no_reply = false, registered = false, bad_passwd = true, bad_license = false };
            return new { result = true, no_reply = false, registered = false, bad_license = true, licenses = new string[0], result_message = "No licence" };
        }
    }
}
