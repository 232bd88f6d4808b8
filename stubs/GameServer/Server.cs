// Stand-in for the game's HTTP server: the endpoints the NetGae* classes call, with an in-memory store and patchable files from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameHttpServer
{
    public class Server
    {
        class Player
        {
            public string Id, Name, Platform, Password;
            public List<KeyValuePair<string, string>> Friends = new List<KeyValuePair<string, string>>();
            public Dictionary<string, Level> Levels = new Dictionary<string, Level>();
        }

        class Level { public string Data, Md5, DateTime; }

        class Row { public Player Player; public long Score, Time, Seq; }

        class Reply : Exception
        {
            public int Status, Code;
            public Reply(int status, int code, string message) : base(message) { Status = status; Code = code; }
        }

        const int NotFound = 101;
        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly object m_lock = new object();
        readonly List<Player> m_players = new List<Player>();
        readonly Dictionary<string, List<Row>> m_tables = new Dictionary<string, List<Row>>();
        long m_seq;
        HttpListener m_listener;

        public string Address { get; private set; }

        /// <summary>
        /// The folder of patchable files served as configs and assets, laid out as the game keeps its downloads
        /// (persistentDataPath/Patchables): localVersions.json (the file set: fileSetId and m_fileset, "dir/name" to
        /// version) and each file as dir/name.version. Read on each request; none: no configs.
        /// </summary>
        public string PatchablesFolder { get; set; }

        public void Start(int port)
        {
            Address = "http://127.0.0.1:" + port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(Address + "/");
            m_listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            m_listener.Close();
        }

        async Task Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await m_listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200, code = 200;
            string message = "OK";
            object data;
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                string path = q < 0 ? raw : raw.Substring(0, q);
                Dictionary<string, string> fields = Parse(q < 0 ? "" : raw.Substring(q + 1), false);
                if (ctx.Request.HttpMethod == "POST")
                {
                    using StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                    foreach (KeyValuePair<string, string> f in Parse(reader.ReadToEnd(), true))
                        fields[f.Key] = f.Value;
                }
                lock (m_lock)
                    data = Route(ctx.Request.HttpMethod, path, fields);
            }
            catch (Reply r)
            {
                status = r.Status; code = r.Code; message = r.Message; data = new Dictionary<string, object>();
            }
            catch (FormatException e)
            {
                status = 400; code = 400; message = e.Message; data = new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                status = 500; code = 500; message = e.Message; data = new Dictionary<string, object>();
            }
            byte[] body = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { { "status_code", code }, { "status_message", message }, { "data", data } }, s_json);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // Query values arrive unescaped by the client ('+' of Base64 stays '+'); form bodies are form-urlencoded.
        static Dictionary<string, string> Parse(string text, bool form)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                if (form)
                    value = value.Replace('+', ' ');
                result[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
            return result;
        }

        object Route(string method, string path, Dictionary<string, string> f)
        {
            if (path == "/loginb64")
                return method == "POST" ? Login(f) : LoginList(Dec(Field(f, "ath")));
            if (path.StartsWith("/friendsb64/"))
                return Friends(method, FindPlayer(Dec(path.Substring(12))), f);
            if (path == "/leaderboardb64" && method == "POST")
                return PostScore(f);
            if (path == "/leaderboardb64")
                return Rows(Dec(Field(f, "lbn")), null, false, f);
            if (path.StartsWith("/leaderboardb64/"))
            {
                string rest = path.Substring(16);
                bool friends = rest.EndsWith("/friends");
                Player p = FindPlayer(Dec(friends ? rest.Substring(0, rest.Length - 8) : rest));
                return Rows(Dec(Field(f, "lbn")), p, friends, f);
            }
            if (path == "/configsb64")
                return Configs(long.Parse(Field(f, "ver")));
            if (path == "/assetsb64")
                return Assets(Dec(Field(f, "dir")), f.ContainsKey("anm") ? Dec(f["anm"]) : null, f.ContainsKey("ver") ? long.Parse(f["ver"]) : -1);
            if (path.StartsWith("/player/") && path.EndsWith("/level"))
                return PlayerLevel(method, FindPlayer(path.Substring(8, path.Length - 14)), f);
            throw new Reply(404, 404, "no such endpoint");
        }

        static string Field(Dictionary<string, string> f, string key)
        {
            string value;
            if (!f.TryGetValue(key, out value))
                throw new Reply(400, 400, "missing field " + key);
            return value;
        }

        static string Enc(string s) { return Convert.ToBase64String(Encoding.ASCII.GetBytes(s)); }

        static string Dec(string s) { return Encoding.ASCII.GetString(Convert.FromBase64String(s)); }

        Player FindPlayer(string id)
        {
            Player p = m_players.FirstOrDefault(x => x.Id == id);
            if (p == null)
                throw new Reply(404, NotFound, "unknown player");
            return p;
        }

        object Login(Dictionary<string, string> f)
        {
            string platform = Dec(Field(f, "ath")), name = Dec(Field(f, "unm")), password = Dec(Field(f, "pwd"));
            Player p = m_players.FirstOrDefault(x => x.Platform == platform && x.Name == name);
            if (p == null)
            {
                p = new Player { Id = (1000 + m_players.Count + 1).ToString(), Name = name, Platform = platform, Password = password };
                m_players.Add(p);
            }
            else if (p.Password != password)
                throw new Reply(401, NotFound, "wrong password");
            return new Dictionary<string, object>
            {
                { "playerid", Enc(p.Id) }, { "username", Enc(p.Name) }, { "platform", Enc(p.Platform) },
                { "sessionid", Enc(Guid.NewGuid().ToString("N")) }, { "patchable", Enc("false") },
                { "atrackers", "" }, { "aevents", "" }, { "dbghelper", "" }, { "nethelper", "" }
            };
        }

        object LoginList(string platform)
        {
            return new Dictionary<string, object>
            {
                { "playerlist", m_players.Where(p => p.Platform == platform).Take(50).Select(p => new Dictionary<string, object>
                    { { "username", Enc(p.Name) }, { "playerid", Enc(p.Id) }, { "platform", Enc(p.Platform) } }).ToList() }
            };
        }

        Player FindFriend(KeyValuePair<string, string> friend)
        {
            return m_players.FirstOrDefault(x => x.Name == friend.Key && x.Platform == friend.Value);
        }

        object Friends(string method, Player p, Dictionary<string, string> f)
        {
            string platform = Dec(Field(f, "ath"));
            if (method != "GET")
            {
                KeyValuePair<string, string> friend = new KeyValuePair<string, string>(Dec(Field(f, "unm")), platform);
                p.Friends.Remove(friend);
                if (method == "POST")
                    p.Friends.Add(friend);
            }
            return new Dictionary<string, object>
            {
                { "username", Enc(p.Name) }, { "platform", Enc(platform) },
                { "friendslist", p.Friends.Where(x => x.Value == platform).Select(x => new Dictionary<string, object>
                    { { "username", Enc(x.Key) }, { "friendkey", Enc(FindFriend(x)?.Id ?? x.Key) }, { "platform", Enc(x.Value) } }).ToList() }
            };
        }

        List<Row> Table(string name)
        {
            List<Row> rows;
            if (!m_tables.TryGetValue(name, out rows))
                m_tables[name] = rows = new List<Row>();
            rows.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Seq.CompareTo(b.Seq));
            return rows;
        }

        static Dictionary<string, object> RowData(Row r, int rank)
        {
            return new Dictionary<string, object> { { "name", Enc(r.Player.Name) }, { "score", r.Score }, { "time", r.Time }, { "id", Enc(r.Player.Id) }, { "rank", rank } };
        }

        // The latest post for a player stands, as the client checks later reads against its last write.
        object PostScore(Dictionary<string, string> f)
        {
            string table = Dec(Field(f, "lbn"));
            Player p = FindPlayer(Dec(Field(f, "pid")));
            List<Row> rows = Table(table);
            Row row = rows.FirstOrDefault(r => r.Player == p);
            if (row == null)
                rows.Add(row = new Row { Player = p });
            row.Score = long.Parse(Field(f, "sco"));
            row.Time = long.Parse(Field(f, "tms"));
            row.Seq = ++m_seq;
            rows = Table(table);
            return new Dictionary<string, object> { { "row", RowData(row, rows.IndexOf(row) + 1) } };
        }

        // str >= 0: rows from that offset; str -1: the window of mxr rows around the player.
        object Rows(string table, Player p, bool friends, Dictionary<string, string> f)
        {
            int start = int.Parse(Field(f, "str")), max = int.Parse(Field(f, "mxr"));
            List<Row> rows = Table(table);
            if (friends)
                rows = rows.Where(r => r.Player == p || p.Friends.Any(x => FindFriend(x) == r.Player)).ToList();
            if (start < 0)
            {
                int at = rows.FindIndex(r => r.Player == p);
                start = Math.Max(0, Math.Min(at - max / 2, rows.Count - max));
            }
            return new Dictionary<string, object> { { "rows", rows.Skip(start).Take(max).Select(r => RowData(r, rows.IndexOf(r) + 1)).ToList() } };
        }

        class FileSet { public long fileSetId { get; set; } public Dictionary<string, long> m_fileset { get; set; } }

        FileSet Versions()
        {
            string file = PatchablesFolder == null ? null : Path.Combine(PatchablesFolder, "localVersions.json");
            return file != null && File.Exists(file) ? JsonSerializer.Deserialize<FileSet>(File.ReadAllText(file)) : null;
        }

        // One config, the folder's file set, for the latest (-1) or its own version.
        object Configs(long version)
        {
            FileSet set = Versions();
            List<object> configs = new List<object>();
            if (set != null && (version == -1 || version == set.fileSetId))
                configs.Add(new Dictionary<string, object>
                {
                    { "name", Enc(new DirectoryInfo(PatchablesFolder).Name) }, { "keyid", Enc(set.fileSetId.ToString()) }, { "version", set.fileSetId },
                    { "assets", set.m_fileset.Select(a => Asset(a.Key, a.Value, false)).ToList() }
                });
            return new Dictionary<string, object> { { "config", configs } };
        }

        // The folder's files in a directory, or one of them (name and version) with its text as Base64.
        object Assets(string dir, string name, long version)
        {
            FileSet set = Versions();
            IEnumerable<KeyValuePair<string, long>> files = set == null ? new KeyValuePair<string, long>[0]
                : set.m_fileset.Where(a => Path.GetDirectoryName(a.Key) == dir && (name == null || (Path.GetFileName(a.Key) == name && a.Value == version)));
            if (name != null && !files.Any())
                throw new Reply(404, NotFound, "asset not found");
            return new Dictionary<string, object> { { "assetlist", files.Select(a => Asset(a.Key, a.Value, name != null)).ToList() } };
        }

        // The MD5 is the client's check: over the Base64 text as sent, as lowercase hex.
        Dictionary<string, object> Asset(string key, long version, bool withText)
        {
            string file = Path.Combine(PatchablesFolder, key + "." + version);
            string text = Convert.ToBase64String(File.ReadAllBytes(file));
            Dictionary<string, object> asset = new Dictionary<string, object>
            {
                { "name", Enc(Path.GetFileName(key)) }, { "dir", Enc(Path.GetDirectoryName(key)) }, { "version", version }, { "keyid", Enc(key) },
                { "md5", Enc(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)))) }, { "datetime", File.GetLastWriteTimeUtc(file).ToString("u") }
            };
            if (withText)
                asset["b64text"] = text;
            return asset;
        }

        object PlayerLevel(string method, Player p, Dictionary<string, string> f)
        {
            string name;
            if (method == "POST")
            {
                name = Field(f, "lnm");
                string data = Field(f, "dat");
                p.Levels[name] = new Level { Data = data, Md5 = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(data))), DateTime = DateTime.UtcNow.ToString("u") };
            }
            else if (!f.TryGetValue("plname", out name))
            {
                return new Dictionary<string, object>
                {
                    { "levellist", p.Levels.Select(l => new Dictionary<string, object> { { "md5hash", l.Value.Md5 }, { "datetime", l.Value.DateTime }, { "levelname", l.Key } }).ToList() }
                };
            }
            Level level;
            if (!p.Levels.TryGetValue(name, out level))
                throw new Reply(200, NotFound, "level not found");
            return new Dictionary<string, object> { { "levelname", name }, { "leveldata", level.Data }, { "md5hash", level.Md5 }, { "datetime", level.DateTime } };
        }
    }
}
