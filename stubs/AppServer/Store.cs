// Stand-in for the app's web server: its tables (shop rows, their notes, users with their
// accounts) and the request types of post_app.php. Replies are computed from these tables and from
// the request; see shared/app-server.md for what each type does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AppServer
{
    internal class ApiError : Exception
    {
        public readonly int Code;
        public ApiError(int code) : base("error " + code) { Code = code; }
    }

    internal class Store
    {
        private const string WebNo = "000009";
        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;
        private readonly Dictionary<string, List<Dictionary<string, object>>> m_shops = new Dictionary<string, List<Dictionary<string, object>>>();
        private readonly Dictionary<string, List<Dictionary<string, object>>> m_notes = new Dictionary<string, List<Dictionary<string, object>>>();
        private readonly List<Dictionary<string, object>> m_users = new List<Dictionary<string, object>>();
        private readonly string m_www;
        private readonly int m_dailyTakes;
        // per request
        private string m_caller;
        private Dictionary<string, byte[]> m_files;
        private string m_host;

        public Store(string seed, string www)
        {
            m_www = www;
            JsonObject root = JsonNode.Parse(seed).AsObject();
            m_dailyTakes = (int)Dbl(Str(root["daily_takes"]));
            foreach (JsonNode u in root["users"].AsArray()) { m_users.Add((Dictionary<string, object>)FromNode(u)); }
            foreach (KeyValuePair<string, JsonNode> t in root["shops"].AsObject())
            {
                m_shops[t.Key] = t.Value.AsArray().Select(r => (Dictionary<string, object>)FromNode(r)).ToList();
                m_notes[t.Key] = new List<Dictionary<string, object>>();
            }
            foreach (KeyValuePair<string, JsonNode> t in root["notes"].AsObject())
            {
                foreach (JsonNode n in t.Value.AsArray())
                {
                    Dictionary<string, object> note = (Dictionary<string, object>)FromNode(n);
                    note["oid"] = Get(note, t.Key + "_id") + "_" + Get(note, "id");
                    m_notes[t.Key].Add(note);
                }
            }
        }

        public List<Dictionary<string, object>> Shops(string table) { return m_shops.ContainsKey(table) ? m_shops[table] : new List<Dictionary<string, object>>(); }
        public List<Dictionary<string, object>> NoteList(string table) { return m_notes.ContainsKey(table) ? m_notes[table] : new List<Dictionary<string, object>>(); }
        public List<Dictionary<string, object>> UserList { get { return m_users; } }

        public static List<Dictionary<string, object>> Copy(List<Dictionary<string, object>> rows)
        {
            return rows.Select(r => (Dictionary<string, object>)CopyValue(r)).ToList();
        }

        private static object CopyValue(object v)
        {
            Dictionary<string, object> d = v as Dictionary<string, object>;
            return d == null ? v : d.ToDictionary(kv => kv.Key, kv => CopyValue(kv.Value));
        }

        /************************** request entry ****************************/

        public JsonObject Post(string webNo, string type, string postData, Dictionary<string, byte[]> files, string host)
        {
            m_files = files;
            m_host = host;
            m_caller = null;
            try
            {
                if (webNo != WebNo || string.IsNullOrEmpty(type) || string.IsNullOrEmpty(postData)) { throw new ApiError(403); }
                JsonObject data;
                // raw control bytes (the where/select codes) are escaped in case a writer left them raw
                postData = Regex.Replace(postData, "[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
                try { data = JsonNode.Parse(postData).AsObject(); }
                catch (Exception) { throw new ApiError(403); }
                m_caller = Auth(Str(data["guid"]));
                return Dispatch(type, data, true);
            }
            catch (ApiError e) { return Error(e.Code); }
            catch (Exception e) { Console.Error.WriteLine("AppServer " + type + ": " + e.Message); return Error(403); }
        }

        private static JsonObject Error(int code) { return new JsonObject { ["code"] = 1, ["error"] = code }; }

        private static JsonObject Ok(JsonObject o = null)
        {
            JsonObject res = new JsonObject { ["code"] = 0 };
            if (o != null) { foreach (KeyValuePair<string, JsonNode> kv in o.ToList()) { o.Remove(kv.Key); res[kv.Key] = kv.Value; } }
            return res;
        }

        // The caller: the user of guid "uid^sumGuid^unionid" whose account's sum guid matches.
        private string Auth(string guid)
        {
            string[] p = (guid ?? "").Split('^');
            if (p.Length < 2) { return null; }
            Dictionary<string, object> u = m_users.FirstOrDefault(x => Get(x, "guid_id") == p[0]);
            return u != null && p[1] != "" && Get(Acc(u), "sum_guid") == p[1] ? p[0] : null;
        }

        private string Caller()
        {
            if (m_caller == null) { throw new ApiError(202); }
            return m_caller;
        }

        private JsonObject Dispatch(string type, JsonObject d, bool top)
        {
            if (type != "admin_fastLogin") { Caller(); }
            switch (type)
            {
                case "game_mixPost": if (!top) { throw new ApiError(403); } return MixPost(d);
                case "game_masterShopListGet": return ListGet(d);
                case "game_masterShopNoteListGet": return NoteListGet(d);
                case "game_masterShopNoteFastGet": return NoteFastGet(d);
                case "game_masterShopNoteAdd": return NoteAdd(d);
                case "game_masterShopNoteEdit": return NoteEdit(d);
                case "game_masterShopEdit": return ShopEdit(d);
                case "game_userListGet": return UserListGet(d);
                case "game_userEdit": return UserEdit(d);
                case "game_fileGet": return FileGet(d);
                case "game_headReBuild": return Ok();
                case "game_tempUploadControl": return UploadControl(d);
                case "game_tempUploadAdd": return UploadAdd(d);
                case "admin_fastLogin": return FastLogin(d);
                case "game_nuoyiPay": return NuoyiPay(d);
                default: throw new ApiError(403);
            }
        }

        // Each entry's reply in order; without "ignore" the first error is the reply.
        private JsonObject MixPost(JsonObject d)
        {
            JsonArray list = d["serverDatas"] as JsonArray;
            if (list == null) { throw new ApiError(403); }
            bool ignore = d["ignore"] != null;
            JsonArray datas = new JsonArray();
            foreach (JsonNode item in list)
            {
                JsonObject res;
                try
                {
                    JsonObject sub = item as JsonObject;
                    if (sub == null || !(sub["data"] is JsonObject)) { throw new ApiError(403); }
                    res = Dispatch(Str(sub["server"]), sub["data"].AsObject(), false);
                }
                catch (ApiError e) { res = Error(e.Code); }
                catch (Exception e) { Console.Error.WriteLine("AppServer mix: " + e.Message); res = Error(403); }
                if (!ignore && Str(res["code"]) != "0") { return res; }
                datas.Add(res);
            }
            return Ok(new JsonObject { ["datas"] = datas });
        }

        /************************** shop rows and notes ****************************/

        private List<Dictionary<string, object>> Table(Dictionary<string, List<Dictionary<string, object>>> set, JsonObject d)
        {
            string db = Str(d["dbName"]);
            if (db == null || !set.ContainsKey(db)) { throw new ApiError(403); }
            return set[db];
        }

        private JsonObject ListGet(JsonObject d)
        {
            List<Dictionary<string, object>> rows = Query(Table(m_shops, d), d);
            string db = Str(d["dbName"]);
            JsonArray list = new JsonArray();
            foreach (Dictionary<string, object> r in rows)
            {
                JsonObject o = ToNode(r).AsObject();
                if (d["other"] is JsonObject other) { o["_f"] = Files(other, Str(other["path"]) + Get(r, "id") + "/"); }
                list.Add(o);
            }
            return Ok(new JsonObject { ["list"] = list });
        }

        private JsonObject NoteListGet(JsonObject d)
        {
            string db = Str(d["dbName"]);
            List<Dictionary<string, object>> rows = Query(Table(m_notes, d), d);
            JsonArray list = new JsonArray();
            foreach (Dictionary<string, object> n in rows)
            {
                JsonObject o = ToNode(n).AsObject();
                Dictionary<string, object> shop = Shop(db, Get(n, db + "_id"));
                o["_s"] = shop != null ? ToNode(shop) : new JsonObject();
                if (d["other"] is JsonObject other) { o["_f"] = Files(other, Str(other["path"]) + Get(n, db + "_id") + "/" + Get(n, "id") + "/"); }
                list.Add(o);
            }
            return Ok(new JsonObject { ["list"] = list });
        }

        // "_f": {dir: {"dat":[file names in <base><dir>c/]}, name: text of <base><name>.txt}
        private JsonObject Files(JsonObject other, string rel)
        {
            string dir = OtherDir(rel);
            JsonObject f = new JsonObject();
            JsonObject dat = other["dat"] as JsonObject;
            if (dat == null) { return f; }
            foreach (string pic in Names(dat["pic"]))
            {
                string c = Path.Combine(dir, Safe(pic), "c");
                JsonArray names = new JsonArray();
                if (Directory.Exists(c))
                {
                    foreach (string n in Directory.GetFiles(c).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal)) { names.Add(n); }
                }
                f[pic] = new JsonObject { ["dat"] = names };
            }
            foreach (string name in Names(dat["file"]))
            {
                string p = Path.Combine(dir, Safe(name) + ".txt"); // beside a pic dir of the same name
                f[name] = File.Exists(p) ? File.ReadAllText(p) : "";
            }
            return f;
        }

        private static IEnumerable<string> Names(JsonNode n)
        {
            if (n is JsonArray a) { return a.Select(Str).Where(x => x != null).ToList(); }
            if (n is JsonObject o) { return o.Select(kv => kv.Key).ToList(); }
            return new string[0];
        }

        private JsonObject NoteFastGet(JsonObject d)
        {
            List<Dictionary<string, object>> notes = Table(m_notes, d);
            IEnumerable<Dictionary<string, object>> rows = notes;
            if (d["wheres"] is JsonArray wheres)
            {
                foreach (JsonNode w in wheres)
                {
                    JsonObject nw = w?["note"]?["w"] as JsonObject;
                    if (nw != null) { rows = rows.Where(r => Match(r, nw)).ToList(); }
                }
            }
            List<Dictionary<string, object>> matched = rows.ToList();
            string group = Str(d["calsgroup"]);
            List<KeyValuePair<string, List<Dictionary<string, object>>>> groups = new List<KeyValuePair<string, List<Dictionary<string, object>>>>();
            if (string.IsNullOrEmpty(group)) { groups.Add(new KeyValuePair<string, List<Dictionary<string, object>>>("", matched)); }
            else
            {
                foreach (IGrouping<string, Dictionary<string, object>> g in matched.GroupBy(r => Get(r, group)))
                {
                    groups.Add(new KeyValuePair<string, List<Dictionary<string, object>>>("_" + g.Key, g.ToList()));
                }
            }
            JsonObject res = new JsonObject();
            foreach (KeyValuePair<string, List<Dictionary<string, object>>> g in groups)
            {
                if (d["caladdine"] is JsonObject add)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in add) { res[Str(kv.Value) + g.Key] = g.Value.Count.ToString(CI); }
                }
                if (d["calculate"] is JsonObject calc)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in calc)
                    {
                        res[Str(kv.Value) + g.Key] = Num(Math.Round(g.Value.Sum(r => Dbl(Get(r, kv.Key))), 8));
                    }
                }
            }
            return Ok(new JsonObject { ["list"] = res });
        }

        private JsonObject NoteAdd(JsonObject d)
        {
            string caller = Caller();
            string db = Str(d["dbName"]);
            Table(m_shops, d);
            string id = Str(d["id"]);
            Dictionary<string, object> shop = Shop(db, id);
            if (shop == null) { throw new ApiError(301); }
            JsonObject dat = d["dat"] as JsonObject ?? new JsonObject();
            List<Dictionary<string, object>> notes = m_notes[db];
            string noteId = NextId(notes);
            Dictionary<string, object> note = new Dictionary<string, object>();
            note["id"] = noteId;
            note[db + "_id"] = id;
            note["guid_id"] = caller;
            note["master_guid_id"] = Get(shop, "guid_id") ?? "0";
            note["o_state"] = "A";
            note["create_time"] = Now().ToString(CI);
            note["cost"] = dat["cost"] != null ? Str(dat["cost"]) : (Get(shop, "cost") ?? "0");
            foreach (KeyValuePair<string, JsonNode> kv in dat) { if (kv.Key != "_extra") { note[kv.Key] = Str(kv.Value); } }
            if (dat["_extra"] is JsonObject extra) { foreach (KeyValuePair<string, JsonNode> kv in extra) { note[kv.Key] = Str(kv.Value); } }
            note["id"] = noteId;
            note[db + "_id"] = id;
            note["guid_id"] = caller;
            note["oid"] = id + "_" + noteId;
            // A zero cost (the top-up list sends 0: the row's id picks the amount) takes the row's.
            if (Dbl(Get(note, "cost")) == 0) { note["cost"] = Get(shop, "cost") ?? "0"; }
            Dictionary<string, object> user = User(caller);
            Dictionary<string, object> task = null;
            string taskDir = null;
            double cost = Dbl(Get(note, "cost"));
            if (db == "temp_chongzhi" && id == "1" && Get(note, "paytype") == "A")
            {
                Move(user, 11, -cost);
                user["is_vip"] = "Y";
                user["vip_date"] = DateTime.Now.ToString("yyyyMMdd", CI);
            }
            else if (db == "temp_hotmany" && id == "4")
            {
                Dictionary<string, object> t = Shop("temp_task", Get(note, "temp_task_id"));
                if (t == null) { throw new ApiError(301); }
                Move(user, 17, -Dbl(Get(t, "cost")) * Dbl(Get(note, "count")));
                t["count"] = Num(Dbl(Get(t, "count")) + Dbl(Get(note, "count")));
            }
            else if (db == "temp_hotmany" && (id == "1" || id == "2" || id == "3"))
            {
                JsonObject ex = dat["_extra"] as JsonObject ?? new JsonObject();
                Move(user, 17, -Dbl(Str(ex["every_cost"])) * Dbl(Str(ex["count"])));
                task = new Dictionary<string, object>();
                foreach (KeyValuePair<string, JsonNode> kv in ex) { if (kv.Key != "every_cost") { task[kv.Key] = Str(kv.Value); } }
                task["a_type"] = id == "1" ? "A" : id == "2" ? "B" : "C";
                task["cost"] = Str(ex["every_cost"]) ?? "0";
                task["count"] = Str(ex["count"]) ?? "0";
                task["sell_count"] = "0";
                foreach (string k in new[] { "message", "title", "share_to", "area_type" }) { task[k] = Str(ex[k]) ?? ""; }
                task["force_time"] = Str(ex["force_time"]) ?? "0";
                task["is_up"] = "N";
                task["is_verify"] = "Y";
                taskDir = Str(d["other"]?["path"]) + id + "/" + noteId + "/";
            }
            else if (db == "temp_proxytask")
            {
                Move(user, 18, -cost);
                task = new Dictionary<string, object>();
                task["a_type"] = Get(shop, "a_type");
                task["cost"] = Get(shop, "money") ?? Get(shop, "cost");
                task["count"] = Get(shop, "count") ?? "0";
                task["sell_count"] = "0";
                foreach (string k in new[] { "message", "title", "share_to", "area_type" }) { task[k] = Get(shop, k) ?? ""; }
                task["force_time"] = Get(shop, "force_time") ?? "0";
                task["is_up"] = "Y";
                task["is_verify"] = "N";
                taskDir = "temp_proxytask/" + id + "/";
            }
            else if (db == "temp_cashier") { Move(user, 4, -cost); }
            else if (db == "temp_cashset") { Move(user, 8, -cost); }
            else if (db == "temp_cashjoin") { Move(user, 20, -cost); }
            if (task != null)
            {
                List<Dictionary<string, object>> tasks = m_shops["temp_task"];
                string taskId = NextId(tasks);
                task["create_time"] = note["create_time"];
                task = new Dictionary<string, object> { ["id"] = taskId, ["guid_id"] = caller }.Concat(task).ToDictionary(kv => kv.Key, kv => kv.Value);
                tasks.Add(task);
                note["temp_task_id"] = taskId;
            }
            bool done = false;
            if (db == "temp_task")
            {
                done = Get(shop, "a_type") == "A";
                note["o_state"] = done ? "D" : "C";
                // a take uses one of the day's takes, counted again from the daily number each day
                string today = DateTime.Now.ToString("yyyyMMdd", CI);
                int left = Get(user, "done_task_date") == today ? (int)Dbl(Get(user, "done_task_count")) : m_dailyTakes;
                user["done_task_count"] = (left - 1).ToString(CI);
                user["done_task_date"] = today;
            }
            notes.Add(note);
            if (d["other"] is JsonObject other) { StoreOther(other, Str(other["path"]) + id + "/" + noteId + "/"); }
            if (task != null) { CopyDir(OtherDir(taskDir), OtherDir("temp_task/" + Get(task, "id") + "/")); }
            if (done) { TaskDone(note); }
            return Ok(new JsonObject { ["oid"] = Get(note, "oid") });
        }

        // The caller's upload dirs move under the note's folder; file texts are written there.
        private void StoreOther(JsonObject other, string rel)
        {
            string dir = OtherDir(rel);
            Directory.CreateDirectory(dir);
            JsonObject dat = other["dat"] as JsonObject;
            if (dat == null) { return; }
            if (dat["pic"] is JsonObject pics)
            {
                foreach (KeyValuePair<string, JsonNode> kv in pics)
                {
                    string from = UploadDir(Str(kv.Value)), to = Path.Combine(dir, Safe(kv.Key));
                    if (Directory.Exists(to)) { Directory.Delete(to, true); }
                    Directory.CreateDirectory(Path.GetDirectoryName(to.TrimEnd('/', '\\')));
                    if (Directory.Exists(from)) { Directory.Move(from.TrimEnd('/', '\\'), to.TrimEnd('/', '\\')); }
                    else { Directory.CreateDirectory(to); }
                }
            }
            if (dat["file"] is JsonObject texts)
            {
                foreach (KeyValuePair<string, JsonNode> kv in texts) { File.WriteAllText(Path.Combine(dir, Safe(kv.Key) + ".txt"), Str(kv.Value) ?? ""); }
            }
        }

        // A taken red envelope is done: the task counts it sold and the taker earns its cost.
        private void TaskDone(Dictionary<string, object> note)
        {
            Dictionary<string, object> task = Shop("temp_task", Get(note, "temp_task_id"));
            if (task != null) { task["sell_count"] = Num(Dbl(Get(task, "sell_count")) + 1); }
            Move(User(Get(note, "guid_id")), 1, Dbl(Get(note, "cost")));
        }

        // Ledger kinds 1-21 (Look.GetNameTitle): the balance each names in brackets, M [金币], T [任务币], J [邀请币].
        private const string Kinds = "MTTTTJJMMTTMMJTTTTMJJ";

        // Moves the user's balance that ledger kind names by amount (305 when it would fall below 0)
        // and writes the user's temp_look note of that kind for it; a kind naming none moves nothing.
        private void Move(Dictionary<string, object> user, int kind, double amount)
        {
            if (user == null || kind < 1 || kind > Kinds.Length) { return; }
            string field = Kinds[kind - 1] == 'M' ? "money" : Kinds[kind - 1] == 'T' ? "money_task" : "money_join";
            double left = Math.Round(Dbl(Get(user, field)) + amount, 8);
            if (left < 0) { throw new ApiError(305); }
            user[field] = Num(left);
            List<Dictionary<string, object>> look = m_notes["temp_look"];
            string id = NextId(look);
            look.Add(new Dictionary<string, object>
            {
                ["id"] = id, ["temp_look_id"] = kind.ToString(CI), ["guid_id"] = Get(user, "guid_id"), ["master_guid_id"] = "0", ["o_state"] = "B",
                ["create_time"] = Now().ToString(CI), ["cost"] = Num(Math.Round(Math.Abs(amount), 8)), ["paytype"] = "A", ["oid"] = kind + "_" + id,
            });
        }

        private JsonObject NoteEdit(JsonObject d)
        {
            string db = Str(d["dbName"]);
            List<Dictionary<string, object>> notes = Table(m_notes, d);
            string oid = Str(d["oid"]);
            JsonObject where = d["where"] as JsonObject;
            if (oid == null && where == null) { throw new ApiError(403); }
            List<Dictionary<string, object>> hit = notes.Where(n => (oid == null || Get(n, "oid") == oid) && (where == null || Match(n, where))).ToList();
            if (hit.Count == 0) { throw new ApiError(301); }
            JsonObject dat = d["dat"] as JsonObject ?? new JsonObject();
            foreach (Dictionary<string, object> n in hit)
            {
                string was = Get(n, "o_state");
                Set(n, dat, "id", "oid", db + "_id");
                if (db == "temp_task" && was != "D" && Get(n, "o_state") == "D") { TaskDone(n); }
                // a letter collected: its cost goes to the balance its ledger kind (lid) names
                if (db == "temp_letter" && was != "C" && Get(n, "o_state") == "C") { Move(User(Get(n, "getter_guid_id")), (int)Dbl(Get(n, "lid")), Dbl(Get(n, "cost"))); }
            }
            return Ok(new JsonObject { ["count"] = hit.Count.ToString(CI) });
        }

        private JsonObject ShopEdit(JsonObject d)
        {
            List<Dictionary<string, object>> rows = Table(m_shops, d);
            JsonObject where = d["where"] as JsonObject;
            if (where == null) { throw new ApiError(403); }
            List<Dictionary<string, object>> hit = rows.Where(r => Match(r, where)).ToList();
            if (hit.Count == 0) { throw new ApiError(301); }
            foreach (Dictionary<string, object> r in hit) { Set(r, d["dat"] as JsonObject ?? new JsonObject(), "id"); }
            return Ok(new JsonObject { ["count"] = hit.Count.ToString(CI) });
        }

        /************************** users ****************************/

        private JsonObject UserListGet(JsonObject d)
        {
            if (d["select"] is JsonObject select)
            {
                List<Dictionary<string, object>> all = Filter(m_users, d["where"] as JsonObject);
                JsonObject one = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> kv in select)
                {
                    string s = Str(kv.Value) ?? "";
                    one[s.Length > 0 && s[0] < ' ' ? s.Substring(1) : s] = all.Count(u => !string.IsNullOrEmpty(Get(u, kv.Key))).ToString(CI);
                }
                return Ok(new JsonObject { ["list"] = new JsonArray(one) });
            }
            JsonArray list = new JsonArray();
            foreach (Dictionary<string, object> u in Query(m_users, d))
            {
                JsonObject o = new JsonObject();
                foreach (KeyValuePair<string, object> kv in u) { if (kv.Key != "_g") { o[kv.Key] = ToNode(kv.Value); } }
                Dictionary<string, object> acc = Acc(u);
                o["_g"] = new JsonObject { ["type"] = Get(acc, "type") ?? "", ["zfb_userid"] = Get(acc, "zfb_userid") ?? "" };
                list.Add(o);
            }
            return Ok(new JsonObject { ["list"] = list });
        }

        private JsonObject UserEdit(JsonObject d)
        {
            string db = Str(d["dbName"]);
            JsonObject where = d["where"] as JsonObject, dat = d["dat"] as JsonObject;
            if (where == null || dat == null || (db != "data" && db != "guid")) { throw new ApiError(403); }
            int count = 0;
            foreach (Dictionary<string, object> u in m_users)
            {
                if (db == "data" && Match(u, where)) { Set(u, dat, "guid_id", "_g"); count++; }
                else if (db == "guid")
                {
                    Dictionary<string, object> acc = Acc(u);
                    acc["id"] = Get(u, "guid_id");
                    if (Match(acc, where)) { Set(acc, dat, "id", "sum_guid"); count++; }
                }
            }
            if (count == 0) { throw new ApiError(301); }
            return Ok(new JsonObject { ["count"] = count.ToString(CI) });
        }

        // Finds or makes the user of the unionid (WeChat account) and gives its guid.
        private JsonObject FastLogin(JsonObject d)
        {
            string union = Str(d["passbook"]), open = Str(d["passbookBack"]) ?? "";
            if (string.IsNullOrEmpty(union) || string.IsNullOrEmpty(Str(d["password"]))) { throw new ApiError(403); }
            Dictionary<string, object> u = m_users.FirstOrDefault(x => Get(Acc(x), "unionid") == union);
            if (u == null)
            {
                string id = NextId(m_users, "guid_id");
                string sum = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(union + "^" + Guid.NewGuid()))).ToLowerInvariant();
                string today = DateTime.Now.ToString("yyyyMMdd", CI);
                u = new Dictionary<string, object>
                {
                    ["guid_id"] = id, ["name"] = Str(d["nickname"]) ?? "", ["money"] = "0", ["money_task"] = "0", ["money_join"] = "0",
                    ["is_vip"] = "N", ["vip_level"] = "0", ["vip_date"] = "", ["login_date"] = today,
                    ["parent_guid_id"] = "0", ["parent_guid_id_will"] = "0", ["done_task_count"] = "0", ["done_task_date"] = "",
                    ["headimgurl"] = Str(d["headimgurl"]) ?? "",
                    ["_g"] = new Dictionary<string, object> { ["type"] = Str(d["pass"]) ?? "weixin", ["zfb_userid"] = "", ["sum_guid"] = sum, ["unionid"] = union, ["openid"] = open },
                };
                m_users.Add(u);
                string head = Path.Combine(m_www, "data", WebNo, id, "head.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(head));
                string blank = Path.Combine(m_www, "data", WebNo, "head.jpg");
                if (File.Exists(blank)) { File.Copy(blank, head, true); }
            }
            return Ok(new JsonObject { ["guid"] = Get(u, "guid_id") + "^" + Get(Acc(u), "sum_guid") + "^" + union });
        }

        /************************** files, uploads, pay ****************************/

        private JsonObject FileGet(JsonObject d)
        {
            string rel = Str(d["path"]);
            if (string.IsNullOrEmpty(rel)) { throw new ApiError(403); }
            string full = Path.GetFullPath(Path.Combine(m_www, "server", rel));
            if (!full.StartsWith(m_www + Path.DirectorySeparatorChar)) { throw new ApiError(403); }
            if (!File.Exists(full)) { throw new ApiError(301); }
            return Ok(new JsonObject { ["text"] = File.ReadAllText(full) });
        }

        private JsonObject UploadControl(JsonObject d)
        {
            string dir = UploadDir(Str(d["dir"]));
            if (d["clean"] != null && Str(d["clean"]) != "0" && Directory.Exists(dir)) { Directory.Delete(dir, true); }
            Directory.CreateDirectory(dir);
            return Ok();
        }

        // The file part becomes the next NN.jpg under the dir's c/ and s/.
        private JsonObject UploadAdd(JsonObject d)
        {
            string dir = UploadDir(Str(d["dir"]));
            byte[] bytes;
            string field = Str(d["uploadFileName"]);
            if (field == null || m_files == null || !m_files.TryGetValue(field, out bytes) || bytes.Length == 0) { throw new ApiError(403); }
            string c = Path.Combine(dir, "c"), s = Path.Combine(dir, "s");
            Directory.CreateDirectory(c);
            Directory.CreateDirectory(s);
            int have = Directory.GetFiles(c).Length, max = (int)Dbl(Str(d["maxCount"]));
            if (max > 0 && have >= max) { throw new ApiError(302); }
            string name = (have + 1).ToString("00", CI) + ".jpg";
            File.WriteAllBytes(Path.Combine(c, name), bytes);
            File.WriteAllBytes(Path.Combine(s, name), bytes);
            return Ok(new JsonObject { ["name"] = name });
        }

        // Billing stand-in: gives a pay link for the caller's orders; the orders stay unpaid.
        private JsonObject NuoyiPay(JsonObject d)
        {
            string caller = Caller();
            List<Dictionary<string, object>> notes = Table(m_notes, d);
            List<string> oids = Names(d["oids"]).ToList();
            if (Str(d["type"]) != "note" || oids.Count == 0) { throw new ApiError(403); }
            List<Dictionary<string, object>> orders = notes.Where(n => oids.Contains(Get(n, "oid")) && Get(n, "guid_id") == caller).ToList();
            if (orders.Count != oids.Count) { throw new ApiError(301); }
            double total = Math.Round(orders.Sum(n => Dbl(Get(n, "cost"))), 8);
            if (total <= 0) { throw new ApiError(305); }
            string link = "http://" + m_host + "/pay?db=" + Uri.EscapeDataString(Str(d["dbName"])) + "&oids=" + Uri.EscapeDataString(string.Join(",", oids)) + "&total=" + Num(total);
            return Ok(new JsonObject { ["qrcode"] = link });
        }

        private string UploadDir(string dir)
        {
            return Path.Combine(m_www, "upload", WebNo, Caller(), Safe(dir ?? ""));
        }

        private string OtherDir(string rel) { return Path.Combine(m_www, "other", WebNo, Safe(rel)); }

        private static string Safe(string rel)
        {
            if (rel.Contains("..") || rel.StartsWith("/") || rel.Contains("\\")) { throw new ApiError(403); }
            return rel;
        }

        internal static void CopyDir(string from, string to)
        {
            if (!Directory.Exists(from)) { return; }
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) { File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true); }
            foreach (string sub in Directory.GetDirectories(from)) { CopyDir(sub, Path.Combine(to, Path.GetFileName(sub))); }
        }

        /************************** where, order, paging ****************************/

        private List<Dictionary<string, object>> Query(List<Dictionary<string, object>> rows, JsonObject d)
        {
            List<Dictionary<string, object>> hit = Sort(Filter(rows, d["where"] as JsonObject), Str(d["order"]));
            if (d["count"] == null) { return hit; }
            int count = (int)Dbl(Str(d["count"])), page = (int)Dbl(Str(d["page"])), kpage = (int)Dbl(Str(d["kpage"]));
            return hit.Skip(Math.Max(0, page * count + kpage)).Take(Math.Max(0, count)).ToList();
        }

        private static List<Dictionary<string, object>> Filter(List<Dictionary<string, object>> rows, JsonObject where)
        {
            return rows.Where(r => where == null || Match(r, where)).ToList();
        }

        // where {field: C + value}: \u0001 equals, \u0003 in list, \u0004 not in list, \u0005 "<N"/">N".
        private static bool Match(Dictionary<string, object> row, JsonObject where)
        {
            foreach (KeyValuePair<string, JsonNode> kv in where)
            {
                string cond = Str(kv.Value) ?? "", v = Get(row, kv.Key) ?? "";
                char c = cond.Length > 0 ? cond[0] : ' ';
                string arg = c < ' ' ? cond.Substring(1) : cond;
                bool ok;
                switch (c)
                {
                    case '\u0003': ok = List(arg).Any(x => Eq(v, x)); break;
                    case '\u0004': ok = !List(arg).Any(x => Eq(v, x)); break;
                    case '\u0005': ok = Compare(v, arg); break;
                    default: ok = Eq(v, arg); break;
                }
                if (!ok) { return false; }
            }
            return true;
        }

        private static List<string> List(string json)
        {
            try { return JsonNode.Parse(json).AsArray().Select(Str).Where(x => x != null).ToList(); }
            catch (Exception) { return json.Trim('[', ']').Split(',').Select(x => x.Trim().Trim('"')).Where(x => x != "").ToList(); }
        }

        private static bool Compare(string v, string arg)
        {
            Match m = Regex.Match(arg.Trim(), @"^(<=|>=|<>|!=|<|>|=)\s*(.*)$");
            if (!m.Success) { return Eq(v, arg); }
            double a, b;
            if (!double.TryParse(v, NumberStyles.Float, CI, out a) || !double.TryParse(m.Groups[2].Value, NumberStyles.Float, CI, out b)) { return false; }
            switch (m.Groups[1].Value)
            {
                case "<": return a < b;
                case ">": return a > b;
                case "<=": return a <= b;
                case ">=": return a >= b;
                case "=": return a == b;
                default: return a != b;
            }
        }

        private static bool Eq(string a, string b)
        {
            if (a == b) { return true; }
            double x, y;
            return a != "" && b != "" && double.TryParse(a, NumberStyles.Float, CI, out x) && double.TryParse(b, NumberStyles.Float, CI, out y) && x == y;
        }

        // order: comma-separated "field [ASC|DESC]" or FIELD(field,"v1","v2",...) keys.
        private static List<Dictionary<string, object>> Sort(List<Dictionary<string, object>> rows, string order)
        {
            if (string.IsNullOrWhiteSpace(order)) { return rows; }
            IOrderedEnumerable<Dictionary<string, object>> sorted = null;
            foreach (Match m in Regex.Matches(order, @"FIELD\(\s*(\w+)\s*,([^)]*)\)\s*(ASC|DESC)?|(\w+)(?:\s+(ASC|DESC))?", RegexOptions.IgnoreCase))
            {
                Func<Dictionary<string, object>, string> key;
                bool desc;
                IComparer<string> cmp = Comparer<string>.Create(CompareValues);
                if (m.Groups[1].Success)
                {
                    string f = m.Groups[1].Value;
                    List<string> vals = m.Groups[2].Value.Split(',').Select(x => x.Trim().Trim('"', '\'')).ToList();
                    key = r => (vals.IndexOf(Get(r, f) ?? "") + 1).ToString(CI);
                    desc = m.Groups[3].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    string f = m.Groups[4].Value;
                    key = r => Get(r, f) ?? "";
                    desc = m.Groups[5].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase);
                }
                if (sorted == null) { sorted = desc ? rows.OrderByDescending(key, cmp) : rows.OrderBy(key, cmp); }
                else { sorted = desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp); }
            }
            return sorted == null ? rows : sorted.ToList();
        }

        private static int CompareValues(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CI, out x) && double.TryParse(b, NumberStyles.Float, CI, out y)) { return x.CompareTo(y); }
            return string.CompareOrdinal(a, b);
        }

        /************************** values ****************************/

        private Dictionary<string, object> Shop(string db, string id)
        {
            return id == null ? null : Shops(db).FirstOrDefault(r => Eq(Get(r, "id") ?? "", id));
        }

        private static string NextId(List<Dictionary<string, object>> rows, string key = "id")
        {
            return (rows.Select(r => (long)Dbl(Get(r, key))).DefaultIfEmpty(0).Max() + 1).ToString(CI);
        }

        private Dictionary<string, object> User(string guidId) { return m_users.FirstOrDefault(u => Get(u, "guid_id") == guidId); }

        private static Dictionary<string, object> Acc(Dictionary<string, object> user)
        {
            object g;
            if (!user.TryGetValue("_g", out g) || !(g is Dictionary<string, object>)) { g = new Dictionary<string, object>(); user["_g"] = g; }
            return (Dictionary<string, object>)g;
        }

        private static string Get(Dictionary<string, object> row, string key)
        {
            object v;
            return row != null && row.TryGetValue(key, out v) ? v as string : null;
        }

        private static void Set(Dictionary<string, object> row, JsonObject dat, params string[] keep)
        {
            foreach (KeyValuePair<string, JsonNode> kv in dat) { if (!keep.Contains(kv.Key)) { row[kv.Key] = Str(kv.Value) ?? ""; } }
        }

        private static long Now()
        {
            // Seconds since 1970-01-01 08:00 on the local clock, as the app's scripts count them.
            return (long)(DateTime.Now - new DateTime(1970, 1, 1, 8, 0, 0)).TotalSeconds;
        }

        private static double Dbl(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CI, out d) ? d : 0;
        }

        /// <summary>Numbers in their shortest form: 30, 0.3 (a float's 0.30000001192092896 too), 0.35.</summary>
        public static string Num(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15) { return ((long)d).ToString(CI); }
            float f = (float)d;
            return (double)f == d ? f.ToString("R", CI) : d.ToString("R", CI);
        }

        // A JSON value as the tables keep it: strings, numbers in shortest form, objects as JSON text.
        private static string Str(JsonNode n)
        {
            if (n == null) { return null; }
            if (n is JsonValue v)
            {
                switch (v.GetValueKind())
                {
                    case JsonValueKind.String: return v.GetValue<string>();
                    case JsonValueKind.Number: return Num(double.Parse(v.ToJsonString(), CI));
                    case JsonValueKind.True: return "1";
                    case JsonValueKind.False: return "0";
                    default: return null;
                }
            }
            return n.ToJsonString();
        }

        private static object FromNode(JsonNode n)
        {
            if (n is JsonObject o) { return o.ToDictionary(kv => kv.Key, kv => FromNode(kv.Value)); }
            if (n is JsonArray) { return n.ToJsonString(); }
            return Str(n) ?? "";
        }

        private static JsonNode ToNode(object v)
        {
            if (v is Dictionary<string, object> d)
            {
                JsonObject o = new JsonObject();
                foreach (KeyValuePair<string, object> kv in d) { o[kv.Key] = ToNode(kv.Value); }
                return o;
            }
            return JsonValue.Create(v as string ?? "");
        }
    }
}
