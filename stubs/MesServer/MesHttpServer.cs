// Stands in for the MES server that MES_Api (src/MES_Api.cs) posts JSON to:
// an HttpListener on loopback that answers each endpoint name MES_Api calls, keeping its rows in memory.
// Every reply is {"code": 0 (success) or 1 (failure), "msg": ..., "data": ...}.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MesServer
{
    public class MesHttpServer
    {
        public const int CodeOk = 0;
        public const int CodeError = 1;
        public const string DefaultPath = "/tomcat/get_step_data/";

        private readonly HttpListener mListener = new HttpListener();
        private readonly Dictionary<string, List<JObject>> mTables = new Dictionary<string, List<JObject>>();
        private Thread? mThread;

        /// <summary>
        /// 监听 http://127.0.0.1:port/path 和 http://localhost:port/path（MES_Api默认用localhost）
        /// </summary>
        public MesHttpServer(int port = 8081, string path = DefaultPath)
        {
            path = "/" + path.Trim('/') + "/";
            mListener.Prefixes.Add("http://127.0.0.1:" + port + path);
            mListener.Prefixes.Add("http://localhost:" + port + path);
        }

        public void Start()
        {
            mListener.Start();
            mThread = new Thread(Loop) { IsBackground = true, Name = "MesHttpServer" };
            mThread.Start();
        }

        public void Stop()
        {
            mListener.Close();
            mThread?.Join(2000);
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Serve(ctx);
                }
                catch (Exception)
                {
                    ctx.Response.Abort();
                }
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            string name = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JObject reply;
            try
            {
                var req = body.Trim().Length == 0 ? new JObject()
                    : JObject.Load(new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None });
                lock (mTables)
                {
                    reply = Handle(name, req);
                }
            }
            catch (Exception e)
            {
                reply = Error("请求错误: " + e.Message);
            }
            if (reply == null)
            {
                ctx.Response.StatusCode = 404;
                reply = Error("未知接口: " + name);
            }
            var bytes = new UTF8Encoding(false).GetBytes(reply.ToString(Formatting.None));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private JObject Handle(string name, JObject req)
        {
            switch (name)
            {
                case "hello":
                    return Ok("MES服务器在线", null);
                case "upload_step_data":
                case "upload_module_weight":
                    return UploadStepData(req);
                case "get_step_data":
                    string step = Str(req["step_name"]);
                    return Query(Str(req["comp_name"]), req, r => r[step + "_result"] != null);
                case "get_comp_info":
                    return Query(Str(req["comp_name"]), req, null);
                case "query_record":
                    return Query(Str(req["record_type"]), req, null);
                case "get_children_info":
                    var parent = FindByCode(Str(req["parent_type"]), Str(req["parent_code"]));
                    if (parent == null)
                        return Error("父条码不存在: " + req["parent_code"]);
                    return Query(Str(req["child_type"]), req, r => SameValue(r["parent_group_id"], Str(parent["id"])));
                case "find_parent_by_child":
                    var child = FindByCode(Str(req["child_type"]), Str(req["child_code"]));
                    if (child == null)
                        return Error("子条码不存在: " + req["child_code"]);
                    return Query(Str(req["parent_type"]), req, r => SameValue(r["id"], Str(child["parent_group_id"])));
                case "upload_group_data":
                    return UploadGroupData(req);
                case "update_group_parent":
                    return UpdateGroupParent(req);
                case "ungroup_parent_id":
                    return UngroupParentId(req);
                case "add_record":
                    return AddRecord(req);
                case "update_record":
                    return UpdateRecord(req);
                case "start_task":
                    return StartTask(req);
                case "update_task_num_by_count":
                    return UpdateTaskNum(req);
            }
            return null!;
        }

        #region 接口
        private JObject UploadStepData(JObject req)
        {
            string comp = Str(req["comp_name"]);
            string step = Str(req["step_name"]);
            var data = req["data"] as JObject;
            string code = data == null ? "" : Str(data[comp + "_code"]);
            if (comp.Length == 0 || step.Length == 0 || code.Length == 0)
                return Error("缺少comp_name、step_name或数据中的" + comp + "_code");
            var row = FindByCode(comp, code) ?? NewComponent(comp, code);
            foreach (var p in data!.Properties())
                row[p.Name] = p.Value.DeepClone();
            row[step + "_result"] = req["result"];
            if (req["task_id"] != null)
                row["task_id"] = req["task_id"];
            return Ok("上传成功", new JObject { { "id", row["id"] } });
        }

        private JObject UploadGroupData(JObject req)
        {
            string parentType = Str(req["parent_type"]);
            string childType = Str(req["child_type"]);
            var data = req["data"] as JObject ?? new JObject();
            string parentCode = Str(data["parent_code"]);
            var codes = (data["children_codes"] as JArray ?? new JArray()).Select(Str).ToList();
            if (parentType.Length == 0 || childType.Length == 0 || parentCode.Length == 0 || codes.Count == 0)
                return Error("缺少parent_type、child_type、parent_code或children_codes");
            foreach (var code in codes)
            {
                var c = FindByCode(childType, code);
                if (c != null && !SameValue(c["parent_group_id"], "0"))
                    return Error("子条码已绑定: " + code);
            }
            var parent = FindByCode(parentType, parentCode) ?? NewComponent(parentType, parentCode);
            foreach (var p in data.Properties().Where(p => p.Name != "parent_code" && p.Name != "children_codes"))
                parent[p.Name] = p.Value.DeepClone();
            if (req["task_id"] != null)
                parent["task_id"] = req["task_id"];
            foreach (var code in codes)
                (FindByCode(childType, code) ?? NewComponent(childType, code))["parent_group_id"] = parent["id"];
            return Ok("绑定成功", new JObject { { "parent_id", parent["id"] }, { "count", codes.Count } });
        }

        private JObject UpdateGroupParent(JObject req)
        {
            string parentType = Str(req["parent_type"]);
            string newCode = Str(req["new_parent_code"]);
            var oldParent = FindByCode(parentType, Str(req["old_parent_code"]));
            if (oldParent == null)
                return Error("原父条码不存在: " + req["old_parent_code"]);
            if (newCode.Length == 0)
                return Error("新父条码不能为空");
            var children = Table(Str(req["child_type"])).Where(r => SameValue(r["parent_group_id"], Str(oldParent["id"]))).ToList();
            if (children.Count == 0)
                return Error("原父条码下没有子条码");
            var newParent = FindByCode(parentType, newCode) ?? NewComponent(parentType, newCode);
            newParent["group_time"] = req["grouping_time"];
            foreach (var c in children)
                c["parent_group_id"] = newParent["id"];
            return Ok("更新成功", new JObject { { "parent_id", newParent["id"] }, { "count", children.Count } });
        }

        private JObject UngroupParentId(JObject req)
        {
            string childType = Str(req["child_type"]);
            var codes = Str(req["childCodes"]).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var rows = codes.Select(c => FindByCode(childType, c)).ToList();
            int missing = rows.IndexOf(null!);
            if (codes.Length == 0 || missing >= 0)
                return Error("子条码不存在: " + (codes.Length == 0 ? "" : codes[missing]));
            foreach (var r in rows)
                r!["parent_group_id"] = 0;
            return Ok("解绑成功", new JObject { { "count", rows.Count } });
        }

        private JObject AddRecord(JObject req)
        {
            string type = Str(req["record_type"]);
            if (type.Length == 0 || !(req["data"] is JArray list) || list.Any(d => !(d is JObject)))
                return Error("缺少record_type，或data不是对象数组");
            var ids = new JArray();
            foreach (JObject d in list)
                ids.Add(Insert(type, (JObject)d.DeepClone())["id"]);
            return Ok("添加成功", ids);
        }

        private JObject UpdateRecord(JObject req)
        {
            var data = req["data"] as JObject;
            if (data == null)
                return Error("缺少data");
            var rows = Table(Str(req["record_type"])).Where(Filter(Str(req["where"]))).ToList();
            if (rows.Count == 0)
                return Error("没有符合条件的记录: " + req["where"]);
            foreach (var r in rows)
                foreach (var p in data.Properties().Where(p => p.Name != "id"))
                    r[p.Name] = p.Value.DeepClone();
            return Ok("更新成功", new JObject { { "count", rows.Count } });
        }

        private JObject StartTask(JObject req)
        {
            string id = Str(req["id"]);
            if (id.Length == 0)
                return Error("缺少id");
            var task = Table("task").FirstOrDefault(r => SameValue(r["id"], id));
            if (task == null)
            {
                task = new JObject { { "id", req["id"] }, { "count", 0 } };
                Table("task").Add(task);
            }
            task["status"] = "started";
            task["start_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return Ok("任务已开始", task);
        }

        private JObject UpdateTaskNum(JObject req)
        {
            var task = Table("task").FirstOrDefault(r => SameValue(r["id"], Str(req["task_id"])));
            if (task == null)
                return Error("任务未开始: " + req["task_id"]);
            task["count"] = (int)task["count"]! + 1;
            if ((bool?)req["is_offline"] == true)
                task["offline_count"] = ((int?)task["offline_count"] ?? 0) + 1;
            task["comp_type"] = req["comp_type"];
            return Ok("数量已更新", task);
        }

        /// <summary>
        /// 查询：where过滤，order_by/desc排序，从start开始取length行（-1为全部），只返回fields中的字段
        /// </summary>
        private JObject Query(string table, JObject req, Func<JObject, bool>? match)
        {
            IEnumerable<JObject> rows = Table(table).Where(match ?? (r => true)).Where(Filter(Str(req["where"])));
            string orderBy = Str(req["order_by"]);
            if (orderBy.Length > 0)
            {
                rows = (bool?)req["desc"] ?? true
                    ? rows.OrderByDescending(r => r[orderBy], Comparer<JToken?>.Create(Compare))
                    : rows.OrderBy(r => r[orderBy], Comparer<JToken?>.Create(Compare));
            }
            rows = rows.Skip(Math.Max(0, (int?)req["start"] ?? 0));
            int length = (int?)req["length"] ?? -1;
            if (length >= 0)
                rows = rows.Take(length);
            string fields = Str(req["fields"]).Trim();
            var names = fields.Length == 0 || fields == "*" ? null : fields.Split(',').Select(f => f.Trim()).ToList();
            var result = new JArray();
            foreach (var r in rows)
            {
                var o = new JObject();
                foreach (var p in r.Properties().Where(p => names == null || names.Contains(p.Name)))
                    o[p.Name] = p.Value.DeepClone();
                result.Add(o);
            }
            return Ok("查询成功", result);
        }
        #endregion

        #region 数据
        private List<JObject> Table(string name)
        {
            if (!mTables.TryGetValue(name, out var t))
                mTables[name] = t = new List<JObject>();
            return t;
        }

        private JObject Insert(string table, JObject row)
        {
            var t = Table(table);
            row.Remove("id");
            row.AddFirst(new JProperty("id", t.Count == 0 ? 1 : t.Max(r => (int)r["id"]!) + 1));
            t.Add(row);
            return row;
        }

        private JObject? FindByCode(string comp, string code)
        {
            return code.Length == 0 ? null : Table(comp).FirstOrDefault(r => Str(r[comp + "_code"]) == code);
        }

        private JObject NewComponent(string comp, string code)
        {
            return Insert(comp, new JObject { { comp + "_code", code }, { "parent_group_id", 0 } });
        }

        /// <summary>
        /// 调用者写的where：field=value，值可带引号，多个条件用and连接，空为全部
        /// </summary>
        private static Func<JObject, bool> Filter(string where)
        {
            var conds = new List<KeyValuePair<string, string>>();
            foreach (var part in Regex.Split(where.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                if (part.Trim().Length == 0)
                    continue;
                int eq = part.IndexOf('=');
                if (eq <= 0)
                    throw new FormatException("where格式错误: " + where);
                string value = part.Substring(eq + 1).Trim();
                if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
                conds.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), value));
            }
            return r => conds.All(c => SameValue(r[c.Key], c.Value));
        }

        private static bool SameValue(JToken? t, string value)
        {
            if (t == null || t.Type == JTokenType.Null)
                return false;
            string s = Str(t);
            return s == value || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var b) && a == b;
        }

        private static int Compare(JToken? x, JToken? y)
        {
            string a = x == null ? "" : Str(x), b = y == null ? "" : Str(y);
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var da)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var db))
                return da.CompareTo(db);
            return string.CompareOrdinal(a, b);
        }

        private static string Str(JToken? t)
        {
            if (t == null || t.Type == JTokenType.Null)
                return "";
            if (t is JValue v && v.Value is IFormattable f)
                return f.ToString(null, CultureInfo.InvariantCulture);
            return t.Type == JTokenType.Boolean ? ((bool)t ? "true" : "false") : t.ToString();
        }

        private static JObject Ok(string msg, JToken? data)
        {
            var o = new JObject { { "code", CodeOk }, { "msg", msg } };
            if (data != null)
                o["data"] = data;
            return o;
        }

        private static JObject Error(string msg)
        {
            return new JObject { { "code", CodeError }, { "msg", msg } };
        }
        #endregion
    }
}
