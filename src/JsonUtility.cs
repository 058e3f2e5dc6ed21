/*
 * Pretty-prints JSON object text with tab indentation and one member per line, by parsing it and
 * walking it recursively with FormatObject. The walk shares two fields, the output builder and the
 * current depth. Format and Format1 reset both before each run, so one instance must not run two
 * formats at the same time. Format starts at depth 0 for a whole document. Format1 starts at depth
 * 1 so its output fits as an element of a top-level array written by Format.
 */
using System.Text;
using System.Json;
using System.Linq;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public class JsonUtility
    {
        /// <summary>
        /// Output buffer shared by the whole recursive walk; Format and Format1 replace it before
        /// each run.
        /// </summary>
        private StringBuilder stringbuilder;
        /// <summary>
        /// Current indent depth; FormatObject raises it on entry and lowers it on exit.
        /// </summary>
        private int tabsNum;
        /// <summary>
        /// Writes the object at the current depth: members sit one tab deeper than the closing
        /// brace, and the opening brace follows whatever is already on the line. Example at depth
        /// 0: {"a":[1,2]} becomes "{\n\t\"a\":[1,\n\t2]\n}".
        /// </summary>
        private void FormatObject(JsonObject jObject)
        {
            stringbuilder.Append("{");
            stringbuilder.Append("\n");
            tabsNum++;
            for (int i = 0; i < jObject.Count; i++)
            {
                // Members are read by position in the object's enumeration order, so output order
                // follows that order.
                JsonValue tmp = jObject.ElementAt(i).Value;
                string key = jObject.ElementAt(i).Key;
                stringbuilder.Append(Tabs(tabsNum));
                stringbuilder.Append("\"" + key + "\":");
                if (tmp == null)
                {
                    stringbuilder.Append("null");
                }
                else if (tmp.GetType() == typeof(JsonObject))
                {
                    FormatObject(tmp as JsonObject);
                }
                else if (tmp.GetType() == typeof(JsonPrimitive))
                {
                    stringbuilder.Append(tmp);
                }
                else if (tmp.GetType() == typeof(JsonArray))
                {
                    JsonArray tarr = tmp as JsonArray;
                    stringbuilder.Append("[");
                    if (tarr.Count != 0)
                    {
                        // The layout is chosen from the first element only; later non-object
                        // elements in such an array are still written as their JSON text, or
                        // "null".
                        if (tarr[0] is JsonObject)
                        {
                            for (int j = 0; j < tarr.Count; j++)
                            {
                                if (tarr[j] is JsonObject tObj)
                                {
                                    FormatObject(tObj);
                                }
                                else
                                {
                                    stringbuilder.Append(tarr[j]?.ToString() ?? "null");
                                }
                                if (j != tarr.Count - 1)
                                {
                                    stringbuilder.Append(",\n");
                                }
                                if (tarr.Count != 1 && j != tarr.Count - 1)
                                {
                                    stringbuilder.Append(Tabs(tabsNum));
                                }

                            }
                        }
                        else
                        {
                            for (int j = 0; j < tarr.Count; j++)
                            {
                                if (j > 0)
                                {
                                    stringbuilder.Append(Tabs(tabsNum));
                                }

                                stringbuilder.Append(tarr[j]?.ToString() ?? "null");
                                if (j != tarr.Count - 1)
                                {
                                    stringbuilder.Append(",\n");
                                }
                            }
                        }

                    }
                    stringbuilder.Append("]");
                }

                if (i != jObject.Count - 1)
                {
                    stringbuilder.Append(",");
                }

                stringbuilder.Append("\n");
            }
            // Lowering the depth before the closing brace lines it up with the parent key and
            // keeps the shared counter right for the caller's next members.
            tabsNum--;
            stringbuilder.Append(Tabs(tabsNum));
            stringbuilder.Append("}");
        }

        public string Format1(string stringJson)
        {
            stringbuilder = new StringBuilder();
            // Depth 1 gives members two tabs and the closing brace one tab, matching the ",\n\t"
            // separator the tracer writes before each appended record.
            tabsNum = 1;
            JsonObject root = JsonValue.Parse(stringJson) as JsonObject;
            FormatObject(root);
            return stringbuilder.ToString();
        }

        public string Format(string stringJson)
        {
            stringbuilder = new StringBuilder();
            tabsNum = 0;
            JsonObject root = JsonValue.Parse(stringJson) as JsonObject;
            FormatObject(root);
            return stringbuilder.ToString();
        }

        /// <summary>
        /// Zero or a negative count gives an empty string.
        /// </summary>
        private string Tabs(int numTabs)
        {
            StringBuilder stringTabs = new StringBuilder();
            for (int i = 0; i < numTabs; i++)
            {
                stringTabs.Append("\t");
            }
            return stringTabs.ToString();
        }
    }
}
