// Part of the stand-in of the XML-RPC client library: writes methodCall documents and reads methodResponse documents.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    public class XmlRpcSerializer
    {
        static readonly string[] DateTimeFormats = { "yyyyMMdd'T'HH':'mm':'ss", "yyyy-MM-dd'T'HH':'mm':'ss", "yyyyMMdd'T'HHmmss", "yyyy-MM-dd'T'HH':'mm':'ssK", "yyyyMMdd'T'HH':'mm':'ssK" };

        public void SerializeRequest(Stream stm, XmlRpcRequest request)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stm, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("methodCall");
                w.WriteElementString("methodName", request.method);
                w.WriteStartElement("params");
                foreach (object arg in request.args)
                {
                    w.WriteStartElement("param");
                    WriteValue(w, arg);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        /// <summary>
        /// Reads a methodResponse; a fault becomes XmlRpcFaultException, anything malformed XmlRpcException.
        /// When svcType is given, the return value must be of that type.
        /// </summary>
        public XmlRpcResponse DeserializeResponse(Stream stm, Type svcType)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(stm);
            }
            catch (XmlException ex)
            {
                throw new XmlRpcException("Response contains invalid XML", ex);
            }
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "methodResponse")
                throw new XmlRpcException("Response contains no methodResponse element");

            XmlElement fault = Child(root, "fault");
            if (fault != null)
            {
                var faultStruct = ReadValue(Child(fault, "value")) as XmlRpcStruct;
                if (faultStruct == null || !(faultStruct["faultCode"] is int) || !(faultStruct["faultString"] is string))
                    throw new XmlRpcException("Response contains a malformed fault");
                throw new XmlRpcFaultException((int)faultStruct["faultCode"], (string)faultStruct["faultString"]);
            }

            XmlElement param = Child(Child(root, "params"), "param");
            object retVal = ReadValue(Child(param, "value"));
            // Only checks that the value already is of svcType and throws XmlRpcException
            // otherwise. The library instead builds the value to fit the expected type, such as a
            // struct into that type's fields or an array into a typed array.
            if (svcType != null && svcType != typeof(void) && retVal != null && !svcType.IsInstanceOfType(retVal))
                throw new XmlRpcException("Response contains " + retVal.GetType().Name + " where " + svcType.Name + " is expected");
            return new XmlRpcResponse(retVal);
        }

        static void WriteValue(XmlWriter w, object val)
        {
            w.WriteStartElement("value");
            if (val == null)
                w.WriteElementString("nil", "");
            else if (val is string)
                w.WriteElementString("string", (string)val);
            else if (val is bool)
                w.WriteElementString("boolean", (bool)val ? "1" : "0");
            else if (val is int || val is short || val is byte || val is Enum)
                w.WriteElementString("i4", Convert.ToInt32(val).ToString(CultureInfo.InvariantCulture));
            else if (val is long)
                w.WriteElementString("i8", ((long)val).ToString(CultureInfo.InvariantCulture));
            else if (val is double || val is float || val is decimal)
                w.WriteElementString("double", Convert.ToDouble(val).ToString("R", CultureInfo.InvariantCulture));
            else if (val is DateTime)
                w.WriteElementString("dateTime.iso8601", ((DateTime)val).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
            else if (val is byte[])
                w.WriteElementString("base64", Convert.ToBase64String((byte[])val));
            else if (val is IDictionary)
            {
                w.WriteStartElement("struct");
                foreach (DictionaryEntry entry in (IDictionary)val)
                {
                    w.WriteStartElement("member");
                    w.WriteElementString("name", entry.Key.ToString());
                    WriteValue(w, entry.Value);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            else if (val is IEnumerable)
            {
                w.WriteStartElement("array");
                w.WriteStartElement("data");
                foreach (object item in (IEnumerable)val)
                    WriteValue(w, item);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            else
                throw new XmlRpcException("Type " + val.GetType().FullName + " cannot be mapped to an XML-RPC type");
            w.WriteEndElement();
        }

        static object ReadValue(XmlElement value)
        {
            if (value == null)
                throw new XmlRpcException("Response is missing a value element");
            XmlElement typed = null;
            foreach (XmlNode n in value.ChildNodes)
                if (n is XmlElement) { typed = (XmlElement)n; break; }
            // A value with no type element is a string.
            if (typed == null)
                return value.InnerText;
            string text = typed.InnerText;
            try
            {
                switch (typed.Name)
                {
                    case "string": return text;
                    case "i4":
                    case "int": return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    case "i8": return long.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    case "boolean":
                        if (text.Trim() == "1") return true;
                        if (text.Trim() == "0") return false;
                        throw new FormatException("boolean must be 0 or 1");
                    case "double": return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    case "dateTime.iso8601": return DateTime.ParseExact(text.Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    case "base64": return Convert.FromBase64String(text.Trim());
                    case "nil": return null;
                    case "struct":
                        var st = new XmlRpcStruct();
                        foreach (XmlNode m in typed.ChildNodes)
                        {
                            if (!(m is XmlElement) || m.Name != "member") continue;
                            XmlElement name = Child((XmlElement)m, "name");
                            if (name == null) throw new XmlRpcException("Struct member without a name");
                            st[name.InnerText] = ReadValue(Child((XmlElement)m, "value"));
                        }
                        return st;
                    case "array":
                        XmlElement data = Child(typed, "data");
                        if (data == null) throw new XmlRpcException("Array without a data element");
                        var items = new ArrayList();
                        foreach (XmlNode v in data.ChildNodes)
                            if (v is XmlElement && v.Name == "value") items.Add(ReadValue((XmlElement)v));
                        // Arrays always come back as object[] here, whatever element type the
                        // caller expects.
                        return items.ToArray();
                    default:
                        throw new XmlRpcException("Response contains unknown type element " + typed.Name);
                }
            }
            catch (FormatException ex)
            {
                throw new XmlRpcException("Response contains an invalid " + typed.Name + " value \"" + text + "\"", ex);
            }
            catch (OverflowException ex)
            {
                throw new XmlRpcException("Response contains an out-of-range " + typed.Name + " value \"" + text + "\"", ex);
            }
        }

        static XmlElement Child(XmlElement parent, string name)
        {
            return parent == null ? null : parent[name];
        }
    }
}
