/*
 * Records service method calls to a JSON trace file and replays them later. StartRecord writes a
 * document holding the user id and an empty "methods" array and turns recording on. AddInformation
 * then appends one record per call, with the method name and each parameter's type, JSON value and
 * description, by rewriting the file's closing bytes in place. PauseRecord and ResumeRecord toggle
 * the shared static flag; all state is static, so every caller in the process shares one trace
 * file. InvokeMethodsByJson reads such a file, rebuilds arguments through GetType and GetValue,
 * and invokes each named method on the service or its PimsService, while UpdateLogFile retargets
 * the paths inside a trace.
 */
using Unity;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;
using BelneLia.TorroRex.UI.Infrastructure;
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;
using System.Collections;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    internal class VALVARIAServiceTracer
    {
        /// <summary>
        /// Recording switch; false by default, and AddInformation does nothing while it is false.
        /// </summary>
        private static bool tracerFlag;
        /// <summary>
        /// Header written when the trace file is empty; its methods array stays empty because
        /// records are appended to the file text, not to this object.
        /// </summary>
        private static JsonObject traceRoot;
        private static JsonArray methodsArray;
        /// <summary>
        /// Set by StartRecord and reopened by every AddInformation call, so StartRecord has to run
        /// before recording is enabled.
        /// </summary>
        private static string fileAddressFinal;
        private static string userID;

        /// <summary>
        /// The three lists are read in parallel by index up to typeList.Count, so valueList and
        /// descriptionList need at least that many entries.
        /// </summary>
        public static void AddInformation(string methodName, List<Type> typeList, ArrayList valueList, List<string> descriptionList)
        {
            if (tracerFlag.Equals(false))
            {
                return;
            }

            JsonObject record = new JsonObject();
            record.Add("method_name", methodName);
            JsonArray arrayForParametersInfo = new JsonArray();
            for (int i = 0; i < typeList.Count; i++)
            {
                JsonObject paraInfo = new JsonObject();
                paraInfo.Add("type", typeList[i].ToString());
                // A non-null value is serialized and parsed back, so the record holds it as nested
                // JSON rather than a quoted string; null stays JSON null.
                paraInfo.Add("value", valueList[i] == null ? null : JsonValue.Parse(getJsonByObject(valueList[i])));
                paraInfo.Add("description", descriptionList[i]);
                arrayForParametersInfo.Add(paraInfo);
            }
            record.Add("parameters", arrayForParametersInfo);

            //重新整理一下json字符串
            JsonUtility js = new JsonUtility();
            // OpenOrCreate keeps existing content, so each call extends the file instead of
            // replacing it.
            using (FileStream fsw = new FileStream(fileAddressFinal, FileMode.OpenOrCreate))
            {
                // An empty file first gets the header, so the tail check below finds the closing
                // "]\n}".
                if (fsw.Length == 0)
                {
                    byte[] rootBytes = Encoding.UTF8.GetBytes(js.Format(traceRoot.ToString()));
                    fsw.Write(rootBytes, 0, rootBytes.Length);
                }
                // Example: right after StartRecord the file ends "[]\n}", and after one record it
                // ends "}]\n}"; these four bytes tell whether the methods array is still empty.
                fsw.Seek(-4, SeekOrigin.End);
                byte[] array = new byte[4];
                fsw.Read(array, 0, 4);
                string lastStr = Encoding.UTF8.GetString(array);
                // Stepping back three bytes puts the write over "]\n}", which is written again
                // after the record, so the file stays a complete JSON document after every call.
                fsw.Seek(-3, SeekOrigin.End);
                byte[] add = null;
                if (lastStr.Equals("[]\n}"))
                {
                    add = Encoding.UTF8.GetBytes(js.Format1(record.ToString()) + "]\n}");
                }
                else
                {
                    // ",\n\t" is the separator Format writes between objects in a top-level array,
                    // so the file keeps the layout Format would give it.
                    add = Encoding.UTF8.GetBytes(",\n\t" + js.Format1(record.ToString()) + "]\n}");
                }
                fsw.Write(add, 0, add.Length);
            }
        }

        /// <summary>
        /// 将数据对象转化为json字符串
        /// </summary>
        private static string getJsonByObject(object objForSerialization)
        {
            //创建一个json序列化器
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(objForSerialization.GetType());
            //使用序列化器将对象转换为字节数组
            MemoryStream memoryStream = new MemoryStream();
            serializer.WriteObject(memoryStream, objForSerialization);
            byte[] by = new byte[memoryStream.Length];
            // Writing left the position at the end, so it is rewound before the whole stream is
            // copied out and decoded as UTF-8.
            memoryStream.Position = 0;
            memoryStream.Read(by, 0, (int)memoryStream.Length);
            memoryStream.Close();
            //返回Json字符串
            return Encoding.UTF8.GetString(by);
        }

        /// <summary>
        /// Any existing file at fileAddress is overwritten with a header that has an empty methods
        /// array.
        /// </summary>
        public static void StartRecord(string fileAddress, string userid)
        {
            fileAddressFinal = fileAddress;
            userID = userid;
            tracerFlag = true;
            traceRoot = new JsonObject();
            methodsArray = new JsonArray();
            traceRoot.Add("user_id", userID);
            traceRoot.Add("methods", methodsArray);
            JsonUtility js = new JsonUtility();
            File.WriteAllText(fileAddressFinal, js.Format(traceRoot.ToString()));
        }

        public static void PauseRecord()
        {
            if (tracerFlag.Equals(true))
            {
                tracerFlag = false;
            }
        }
        /// <summary>
        /// Only the flag changes; path and header stay as the last StartRecord left them.
        /// </summary>
        public static void ResumeRecord()
        {
            if (tracerFlag.Equals(false))
            {
                tracerFlag = true;
            }
        }
        public static void StopRecord()
        {
        }

        /// <summary>
        /// Returns the ToString text of the last non-null return value; a later null return keeps
        /// the earlier text, and string.Empty comes back when nothing returned a value or the
        /// service or path is missing.
        /// </summary>
        public static string InvokeMethodsByJson(VALVARIAService service, string newFileAddress, ShouldStop shouldStop)
        {
            if (service == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(newFileAddress))
            {
                return string.Empty;
            }
            // The file needs a top-level "methods" array of records in the shape AddInformation
            // writes.
            JsonArray methodArray = ((JsonValue.Parse(File.ReadAllText(newFileAddress)) as JsonObject)["methods"]) as JsonArray;
            string returnJsonString = string.Empty;
            for (int i = 0; i < methodArray.Count; i++)
            {
                JsonObject record = methodArray[i] as JsonObject;
                JsonArray paraInfoArray = record["parameters"] as JsonArray;
                string methodName = record["method_name"].ReadAs(typeof(string)).ToString();
                Type[] typeArray = new Type[paraInfoArray.Count];
                object[] valueArray = new object[paraInfoArray.Count];
                string[] description = new string[paraInfoArray.Count];
                for (int ii = 0; ii < paraInfoArray.Count; ii++)
                {
                    JsonObject paraInfo = paraInfoArray[ii] as JsonObject;
                    // Types were stored with Type.ToString, which carries no assembly name, so
                    // GetType searches several assemblies.
                    typeArray[ii] = GetType((string)paraInfo["type"]);
                    description[ii] = paraInfo["description"] == null ? null : (string)paraInfo["description"];
                    string valueString = paraInfo["value"] == null ? null : paraInfo["value"].ToString();
                    // Only present values are deserialized; a JSON null argument is passed as
                    // null.
                    valueArray[ii] = paraInfo["value"] == null ? null : GetValue(service, valueString, typeArray[ii], description[ii]);
                }

                // A record without a method name is skipped entirely, including the stop check.
                if (!string.IsNullOrEmpty(methodName))
                {
                    // Lookup needs the name and the exact parameter types, so a recorded type that
                    // resolves to another type finds no match here.
                    MethodInfo methodInformation = service.GetType().GetMethod(methodName, typeArray);
                    if (methodInformation != null)
                    {
                        //invoke
                        object returnObj = methodInformation.Invoke(service, valueArray);
                        if (returnObj != null)
                        {
                            returnJsonString = returnObj.ToString();
                        }
                    }
                    else
                    {
                        // When the service type has no match, the same lookup runs on
                        // service.PimsService.
                        methodInformation = service.PimsService.GetType().GetMethod(methodName, typeArray);
                        object returnObj = methodInformation.Invoke(service.PimsService, valueArray);
                        if (returnObj != null)
                        {
                            returnJsonString = returnObj.ToString();
                        }
                    }
                    // The callback is polled only after a call completes; stopping skips the
                    // remaining records.
                    if (shouldStop != null && shouldStop())
                    {
                        break;
                    }
                }
            }
            // Runs whether the loop finished or was stopped.
            service.ClearAll();
            return returnJsonString;
        }

        /// <summary>
        /// Search order: runtime lookup, the "VALVARIA.UI.Infrastructure" assembly, generic List
        /// and Dictionary rebuilt from their argument names, "VALVARIA.Utility" for names
        /// mentioning VALVARIAPropertyData, then "Infrastructure"; null when none matches.
        /// </summary>
        private static Type GetType(string typeString)
        {
            if (Type.GetType(typeString) != null)
            {
                return Type.GetType(typeString);
            }
            Assembly infrastructure = Assembly.Load("VALVARIA.UI.Infrastructure");
            if (infrastructure.GetType(typeString) != null)
            {
                return infrastructure.GetType(typeString);
            }
            //泛型
            if (typeString.Contains("List") && typeString.Contains("["))
            {
                // Example: "System.Collections.Generic.List`1[A.B]" splits into the generic name,
                // "A.B" and an empty tail, so index 1 is the element name, searched only in the
                // infrastructure assembly.
                Type elementType = infrastructure.GetType(typeString.Split('[', ']')[1]);
                return typeof(List<>).MakeGenericType(elementType);
            }
            if (typeString.Contains("Dictionary") && typeString.Contains("["))
            {
                // Example: "System.Collections.Generic.Dictionary`2[System.Guid,System.Double]"
                // splits into the generic name, "System.Guid" and "System.Double"; each is tried
                // with the runtime lookup before the infrastructure assembly.
                string keyTypeName = typeString.Split('[', ']', ',')[1];
                string valueTypeName = typeString.Split('[', ']', ',')[2];
                Type ktype = Type.GetType(keyTypeName) == null ? infrastructure.GetType(keyTypeName) : Type.GetType(keyTypeName);
                Type vType = Type.GetType(valueTypeName) == null ? infrastructure.GetType(valueTypeName) : Type.GetType(valueTypeName);
                return typeof(Dictionary<,>).MakeGenericType(ktype, vType);
            }
            if (typeString.Contains("VALVARIAPropertyData"))
            {
                Assembly utility = Assembly.Load("VALVARIA.Utility");
                if (utility.GetType(typeString) != null)
                {
                    return utility.GetType(typeString);
                }
            }
            infrastructure = Assembly.Load("Infrastructure");
            if (infrastructure.GetType(typeString) != null)
            {
                return infrastructure.GetType(typeString);
            }

            return null;
        }

        /// <summary>
        /// The value is first deserialized to the recorded type and returned as is when there is no
        /// description. A JSON description is re-resolved from its own entries. A plain description
        /// swaps in a value from the current service. Any other description returns null, not the
        /// deserialized value.
        /// </summary>
        private static object GetValue(VALVARIAService service, string jsonString, Type type, string description)
        {
            // Ref parameters are recorded with a by-ref type, so their element type is what gets
            // deserialized.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(type.IsByRef ? type.GetElementType() : type);
            MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            object returnObj = serializer.ReadObject(memoryStream);
            memoryStream.Close();
            if (string.IsNullOrEmpty(description))
            {
                return returnObj;
            }
            // Resolved from the service's container; only the "casevmid" case uses it.
            IValvariaDocument document = service.Container.Resolve<IValvariaDocument>();
            //特殊情况处理
            string descriptionType = GetDescriptionParaType(description);
            if (!string.IsNullOrEmpty(descriptionType))
            {
                // Each case gives null instead of an empty id, list or dictionary, so the invoked
                // method receives null when no assay matched.
                switch (descriptionType)
                {
                    case "assayvmid":
                        Guid assayID = GetAssayVMIDByDescription(service, description);
                        if (assayID != Guid.Empty)
                        {
                            return assayID;
                        }
                        return null;
                    case "assayvmidlist":
                        var idList = GetAssayVMIDListByDescription(service, description);
                        if (idList.Count != 0)
                        {
                            return idList;
                        }
                        return null;
                    case "assayvmiddictionary":
                        var idDictionary = GetAssayVMIDDictionaryByDescription(service, description);
                        if (idDictionary.Count != 0)
                        {
                            return idDictionary;
                        }
                        return null;
                    default:
                        break;
                }
            }

            switch (description)
            {
                // The recorded value is replaced by the id of the case currently open.
                case "casevmid":
                    return document.GetCurrentCaseModel().DataId;
                // Recorded assay ids are mapped through the service's GetAssayVMIDByAssayID
                // overloads; each cast needs the deserialized value to be exactly that type.
                case "assayvmidlist":
                    return service.GetAssayVMIDByAssayID((List<Guid>)returnObj);
                case "assayvmid":
                    return service.GetAssayVMIDByAssayID((Guid)returnObj);
                case "assayvmiddictionary":
                    return service.GetAssayVMIDByAssayID((Dictionary<Guid, double>)returnObj);
                case "unitset name":
                    return (JsonValue.Parse(jsonString)).ReadAs(typeof(string));
                default:
                    int index;
                    // A numeric description such as "3" is taken as an assay index, and the
                    // recorded value is ignored.
                    if (int.TryParse(description, out index))
                    {
                        return service.GetAssayVMIDByIndex(index);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// The description is a JSON object whose first property holds an array of entries with
        /// "assayvmid", "index" and "name"; only the first entry is used. The recorded id is tried
        /// first, then the name, then the index, and the first non-empty Guid wins, else
        /// Guid.Empty.
        /// </summary>
        private static Guid GetAssayVMIDByDescription(VALVARIAService service, string description)
        {
            //获取IDD
            JsonObject paraInfo = (JsonObject)((JsonArray)(JsonValue.Parse(description) as JsonObject).Values.First())[0];
            // An id string not in Guid format makes the constructor throw.
            Guid assayVMID = new Guid((string)paraInfo["assayvmid"]);
            int index = (int)paraInfo["index"];
            string name = (string)paraInfo["name"];

            //优先级：guid > name > index
            Guid outputID = service.GetAssayVMIDByAssayID(assayVMID);
            if (outputID != Guid.Empty)
            {
                return outputID;
            }
            outputID = service.GetAssayVMIDByAssayName(name);
            if (outputID != Guid.Empty)
            {
                return outputID;
            }
            outputID = service.GetAssayVMIDByIndex(index);
            if (outputID != Guid.Empty)
            {
                return outputID;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Applies the same id, name, index order to every entry; entries matching nothing are
        /// skipped, so the list can be shorter than the array, in array order.
        /// </summary>
        private static List<Guid> GetAssayVMIDListByDescription(VALVARIAService service, string description)
        {
            List<Guid> result = new List<Guid>();
            JsonArray paraInfoArray = (JsonArray)(JsonValue.Parse(description) as JsonObject).Values.First();
            for (int i = 0; i < paraInfoArray.Count; i++)
            {
                JsonObject paraInfo = (JsonObject)paraInfoArray[i];
                Guid assayVMID = new Guid((string)paraInfo["assayvmid"]);
                int index = (int)paraInfo["index"];
                string name = (string)paraInfo["name"];

                //优先级：guid > name > index
                Guid outputID = service.GetAssayVMIDByAssayID(assayVMID);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID);
                    continue;
                }
                outputID = service.GetAssayVMIDByAssayName(name);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID);
                    continue;
                }
                outputID = service.GetAssayVMIDByIndex(index);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID);
                    continue;
                }
            }
            return result;
        }
        /// <summary>
        /// Like the list variant, but each entry's numeric "value" is stored under its resolved id;
        /// two entries resolving to the same id make Dictionary.Add throw.
        /// </summary>
        private static Dictionary<Guid, double> GetAssayVMIDDictionaryByDescription(VALVARIAService service, string description)
        {
            Dictionary<Guid, double> result = new Dictionary<Guid, double>();
            JsonArray paraInfoArray = (JsonArray)(JsonValue.Parse(description) as JsonObject).Values.First();
            for (int i = 0; i < paraInfoArray.Count; i++)
            {
                JsonObject paraInfo = (JsonObject)paraInfoArray[i];
                Guid assayVMID = new Guid((string)paraInfo["assayvmid"]);
                int index = (int)paraInfo["index"];
                string name = (string)paraInfo["name"];
                double doubleValue = (double)paraInfo["value"];

                //优先级：guid > name > index
                Guid outputID = service.GetAssayVMIDByAssayID(assayVMID);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID, doubleValue);
                    continue;
                }
                outputID = service.GetAssayVMIDByAssayName(name);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID, doubleValue);
                    continue;
                }
                outputID = service.GetAssayVMIDByIndex(index);
                if (outputID != Guid.Empty)
                {
                    result.Add(outputID, doubleValue);
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Substring checks run before parsing: the text needs "name" and "index", and because the
        /// other two names contain "assayvmid", the second test only asks for that word. Returns
        /// the first key, e.g. "assayvmidlist" for {"assayvmidlist":[...]}; JSON that is not an
        /// object gives an empty string.
        /// </summary>
        private static string GetDescriptionParaType(string description)
        {
            if (!description.Contains("name") || !description.Contains("index"))
            {
                return string.Empty;
            }
            if (!description.Contains("assayvmid") && !description.Contains("assayvmiddictionary") && !description.Contains("assayvmidlist"))
            {
                return string.Empty;
            }
            JsonObject paraInfo = JsonValue.Parse(description) as JsonObject;
            if (paraInfo == null)
            {
                return string.Empty;
            }
            return (paraInfo.Keys.First());
        }

        /// <summary>
        /// Retargets a trace: OpenCase's first and SaveCase's second argument become pIMSCaseFile,
        /// and Initialize and ImportFiles paths point into the log file's folder. The result goes
        /// over logFile, or to updatefile when given. Returns null on success or empty logFile, and
        /// the message when writing fails; read and parse errors are not caught.
        /// </summary>
        public static string UpdateLogFile(string pIMSCaseFile, string logFile, string updatefile)
        {
            if (string.IsNullOrEmpty(logFile))
            {
                return null;
            }

            JsonObject root = JsonValue.Parse(File.ReadAllText(logFile)) as JsonObject;
            JsonArray methods = root["methods"] as JsonArray;
            for (int i = 0; i < methods.Count; i++)
            {
                JsonObject method = methods[i] as JsonObject;
                JsonArray paramInfo = method["parameters"] as JsonArray;

                string methodName = method["method_name"].ReadAs(typeof(string)).ToString();
                switch (methodName)
                {
                    case "OpenCase":
                        paramInfo[0]["value"] = pIMSCaseFile;
                        break;
                    case "SaveCase":
                        paramInfo[1]["value"] = pIMSCaseFile;
                        break;
                    case "Initialize":
                        // Initialize's first value is a JSON string, so it is parsed, edited under
                        // "UserInformation" and stored back as text.
                        JsonObject userInfo = JsonValue.Parse(paramInfo[0]["value"].ReadAs(typeof(string)).ToString()) as JsonObject;
                        JsonObject tmp = (userInfo["UserInformation"] as JsonObject);
                        FileInfo fi = new FileInfo(logFile);
                        tmp["ScdCalculationPath"] = fi.DirectoryName;
                        // CustomerPath gets a trailing backslash; ScdCalculationPath does not.
                        tmp["CustomerPath"] = fi.DirectoryName + "\\";
                        paramInfo[0]["value"] = userInfo.ToString();
                        break;
                    case "ImportFiles":
                        string origPath = paramInfo[1]["value"].ReadAs(typeof(string)).ToString();
                        FileInfo logFI = new FileInfo(logFile);
                        FileInfo origFI = new FileInfo(origPath);
                        // Example: a log at C:\run\trace.json turns a recorded D:\data\in.csv into
                        // C:\run\in.csv.
                        string newPath = System.IO.Path.Combine(logFI.DirectoryName, origFI.Name);
                        paramInfo[1]["value"] = newPath;
                        break;
                    default:
                        break;
                }
            }
            JsonUtility js = new JsonUtility();
            // Reformatted with the same tab layout StartRecord writes.
            string returnString = js.Format(root.ToString());
            try
            {
                if (string.IsNullOrEmpty(updatefile))
                {
                    File.WriteAllText(logFile, returnString);
                }
                else
                {
                    File.WriteAllText(updatefile, returnString);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }
    }
}
