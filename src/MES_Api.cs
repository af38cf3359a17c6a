/*
 * Wraps an MES HTTP service behind methods that each return a JObject. Every public method builds
 * a JSON payload from its arguments and posts it with sendJsonRequest to serverRoot plus an
 * endpoint name, then parses the reply. Any exception along the way is caught in that method:
 * connection loss, an HTTP error status raised by GetResponse, unparsable text, or a reply that is
 * not a JSON object. It is logged through JPLog with an MES_API prefix and answered with
 * SERVER_ERROR_MESSAGE instead of being thrown. The query methods share one paging and filtering
 * shape (fields, where, order_by, desc, start, length), and both uploadGroupData overloads funnel
 * into aUploadGroupData.
 */
using RENNETEC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DataCollection
{
    public class MES_Api
    {
        /// <summary>
        /// Endpoint names are appended directly to this root with no separator, so it must end with
        /// a slash; it can be replaced at run time through ServerRoot.
        /// </summary>
        private string serverRoot = "http://localhost:8081/tomcat/get_step_data/";

        /// <summary>
        /// Static, so every MES_Api instance returns this same object on failure; callers can test
        /// its code field for MES_API_ERROR to tell a local failure from a server reply.
        /// </summary>
        private static JObject SERVER_ERROR_MESSAGE = new JObject
        {
            { "code", "MES_API_ERROR" },
            { "msg", "MES服务器连接异常" }
        };

        /// <summary>
        /// Sends the whole dataList array in one add_record request, tagged with record_type.
        /// </summary>
        public JObject AddRecordList(string recordName, JArray dataList)
        {
            try
            {
                JObject value = new JObject
                {
                    { "record_type", recordName },
                    { "data", dataList }
                };
                // The cast throws if the reply's top level is an array rather than an object; the
                // catch below turns that into the error object too.
                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "add_record",
                    value.ToString()));
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, not the stack; control then falls through
                // to the shared error return.
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Puts the identifying keys (parent_type, child_type, optional task_id) at the top level
        /// and nests the group details under data.
        /// </summary>
        public JObject aUploadGroupData(string parentType, string childType, string parentCode,
            string[] childrenCodes, DateTime groupTime, bool result, int workerId,
            int deviceId, int shift, string groupPosition, int task_id)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["parent_type"] = parentType;
                jKeys["child_type"] = childType;
                // -1 is a sentinel that leaves task_id out of the payload entirely; the short
                // uploadGroupData overload passes -1 for this reason.
                if (task_id != -1 )
                    jKeys["task_id"] = task_id;

                JObject jData = new JObject();
                // jData is attached before it is filled; it has no parent yet, so Json.NET adds it
                // by reference and the writes below still appear in the sent payload.
                jKeys["data"] = jData;

                jData["group_result"] = result;
                jData["worker_id"] = workerId;
                jData["device_id"] = deviceId;
                jData["shift"] = shift;
                // A null position omits the key rather than sending a JSON null.
                if (groupPosition != null)
                    jData["position"] = groupPosition;

                jData["parent_code"] = parentCode;
                // Each string in childrenCodes becomes one element of the JSON array.
                jData["children_codes"] = new JArray(childrenCodes);
                // Formatted as 24-hour date and time with no time zone, so the server receives the
                // caller's local clock value.
                jData["group_time"] = groupTime.ToString("yyyy-MM-dd HH:mm:ss");


                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "upload_group_data",
                     jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Posts an empty JSON object to the hello endpoint; a parsable object reply means the
        /// server answered, while any failure returns SERVER_ERROR_MESSAGE.
        /// </summary>
        public JObject CheckMesConnect()
        {
            try
            {
                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "hello", "{}"));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// With the defaults this requests all fields, no filter, ordered by id descending,
        /// starting at 0 with length 1, i.e. a one-row page.
        /// </summary>
        public JObject getChildrenInfo(string parentType, string childType, string parentCode,
            string fields = "*", string where = "", bool desc = true, string orderBy = "id", int start = 0, int length = 1)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["parent_type"] = parentType;
                jKeys["child_type"] = childType;
                jKeys["parent_code"] = parentCode;
                jKeys["start"] = start;
                jKeys["length"] = length;
                jKeys["fields"] = fields;
                jKeys["order_by"] = orderBy;
                jKeys["desc"] = desc;
                // where is sent as a raw string, empty by default, and is not checked or escaped
                // here.
                jKeys["where"] = where;


                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "get_children_info",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }


        /// <summary>
        /// Same paging shape as getChildrenInfo, keyed only by comp_name.
        /// </summary>
        public JObject getCompInfo(string compName, string fields = "*", string where = "",
            bool desc = true, string orderBy = "id", int start = 0, int length = 1)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["comp_name"] = compName;
                jKeys["start"] = start;
                jKeys["length"] = length;
                jKeys["fields"] = fields;
                jKeys["order_by"] = orderBy;
                jKeys["desc"] = desc;
                jKeys["where"] = where;


                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "get_comp_info",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Reverse of getChildrenInfo: looks up by child_code through the find_parent_by_child
        /// endpoint.
        /// </summary>
        public JObject getParentInfo(string parentType, string childType, string child_code,
            string fields = "*", string where = "", bool desc = true, string orderBy = "id", int start = 0, int length = 1)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["parent_type"] = parentType;
                jKeys["child_type"] = childType;
                jKeys["child_code"] = child_code;
                jKeys["start"] = start;
                jKeys["length"] = length;
                jKeys["fields"] = fields;
                jKeys["order_by"] = orderBy;
                jKeys["desc"] = desc;
                jKeys["where"] = where;


                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "find_parent_by_child",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Paged query over a record type; the defaults give one row ordered by id descending.
        /// </summary>
        public JObject GetRecordList(string recordName, string fields = "*", string where = "", bool desc = true,
            string orderBy = "id", int start = 0, int length = 1)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["record_type"] = recordName;
                jKeys["start"] = start;
                jKeys["length"] = length;
                jKeys["fields"] = fields;
                jKeys["order_by"] = orderBy;
                jKeys["desc"] = desc;
                jKeys["where"] = where;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "query_record",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Paged query keyed by both comp_name and step_name, posted to the get_step_data endpoint
        /// under serverRoot.
        /// </summary>
        public JObject getStepData(string compName, string stepName, string fields = "*", string where = "", bool desc = true, string orderBy = "id", int start = 0, int length = 1)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["comp_name"] = compName;
                jKeys["step_name"] = stepName;
                jKeys["start"] = start;
                jKeys["length"] = length;
                jKeys["fields"] = fields;
                jKeys["order_by"] = orderBy;
                jKeys["desc"] = desc;
                jKeys["where"] = where;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "get_step_data",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Unlike the payload methods, this has no try/catch, so network and HTTP errors reach the
        /// caller as exceptions.
        /// </summary>
        public string sendJsonGetRequest(string url, string reqStr)
        {
            // reqStr is appended as-is without URL encoding; for example url ending in hello with
            // reqStr a=1 becomes hello?a=1, while an empty reqStr adds no question mark.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url + (reqStr == "" ? "" : "?") + reqStr);
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "text/json;charset=UTF-8";
            Stream responseStream = httpWebRequest.GetResponse().GetResponseStream();
            StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
            string result = streamReader.ReadToEnd();
            streamReader.Close();
            responseStream.Close();
            return result;
        }

        /// <summary>
        /// Throws on connection failure or an error status; every caller in this class wraps it in
        /// its own try/catch.
        /// </summary>
        public string sendJsonRequest(string url, string reqStr)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            // The writer is disposed before GetResponse is called, so the request body is complete
            // when the response is requested.
            using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(reqStr);
                streamWriter.Flush();
                streamWriter.Close();
            }

            // Disposing the reader also closes the response stream it wraps.
            using (StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// The task id is sent under the key id, not task_id as in the other task methods.
        /// </summary>
        public JObject StartTask(int taskId)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["id"] = taskId;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "start_task", jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// childCodes is one string, not an array, and is sent under the key childCodes, which
        /// differs in style from the snake_case keys elsewhere; the server-side name must match
        /// exactly.
        /// </summary>
        public JObject unGroupParentID(string childType, string childCodes)
        {
            try
            {
                JObject value = new JObject();
                value["child_type"] = childType;
                value["childCodes"] = childCodes;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "ungroup_parent_id", value.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Sends old and new parent codes together with grouping_time, which uses the same format
        /// as group_time in aUploadGroupData.
        /// </summary>
        public JObject updateGroupParent(string parentType, string childType,
            string oldParentCode, string newParentCode, DateTime time)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["parent_type"] = parentType;
                jKeys["child_type"] = childType;
                jKeys["old_parent_code"] = oldParentCode;
                jKeys["new_parent_code"] = newParentCode;
                jKeys["grouping_time"] = time.ToString("yyyy-MM-dd HH:mm:ss");


                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "update_group_parent",
                    jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// where defaults to an empty string and is sent as-is alongside the data object.
        /// </summary>
        public JObject UpdateRecord(string recordName, JObject data, string where = "")
        {
            try
            {
                JObject value = new JObject
                {
                    { "record_type", recordName },
                    { "data", data },
                    { "where", where }
                };
                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "update_record",
                    value.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }
        /// <summary>
        /// Posts comp_type, task_id and is_offline to update_task_num_by_count.
        /// </summary>
        public JObject UpdateTaskNum(string comp_type,  int taskId, bool isOffline)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["comp_type"] = comp_type;
                jKeys["task_id"] = taskId;
                jKeys["is_offline"] = isOffline;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "update_task_num_by_count", jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Passes null and -1 so the payload carries neither position nor task_id.
        /// </summary>
        public JObject uploadGroupData(string parentType, string childType, string parentCode,
            string[] childrenCodes, DateTime groupTime, bool result, int workerId,
            int deviceId, int shift)
        {
            return this.aUploadGroupData(parentType, childType, parentCode, childrenCodes, groupTime, result, workerId,
                deviceId, shift, null, -1);
        }

        /// <summary>
        /// Passing null or -1 here still omits position or task_id, because aUploadGroupData
        /// applies its checks regardless of which overload called it.
        /// </summary>
        public JObject uploadGroupData(string parentType, string childType, string parentCode,
            string[] childrenCodes, DateTime groupTime, bool result, int workerId,
            int deviceId, int shift, string groupPosition, int task_id)
        {
            return this.aUploadGroupData(parentType, childType, parentCode, childrenCodes, groupTime, result, workerId,
                deviceId, shift, groupPosition, task_id);
        }

        /// <summary>
        /// Unlike aUploadGroupData, task_id is always sent here, including -1.
        /// </summary>
        public JObject uploadModuleWeight(string compName, string stepName, bool result, JObject data, int task_id)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["comp_name"] = compName;
                jKeys["step_name"] = stepName;
                jKeys["result"] = result;
                jKeys["data"] = data;
                jKeys["task_id"] = task_id;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "upload_module_weight", jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Same payload as uploadModuleWeight without task_id, posted to upload_step_data.
        /// </summary>
        public JObject uploadStepData(string compName, string stepName, bool result, JObject data)
        {
            try
            {
                JObject jKeys = new JObject();
                jKeys["comp_name"] = compName;
                jKeys["step_name"] = stepName;
                jKeys["result"] = result;
                jKeys["data"] = data;

                return (JObject)JsonConvert.DeserializeObject(sendJsonRequest(serverRoot + "upload_step_data", jKeys.ToString()));
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("MES_API: " + exception.Message);
            }
            return SERVER_ERROR_MESSAGE;
        }

        /// <summary>
        /// Setting this changes the target of every later call; no check is made on the new value.
        /// </summary>
        public string ServerRoot { get => serverRoot; set => serverRoot = value; }
    }


}
