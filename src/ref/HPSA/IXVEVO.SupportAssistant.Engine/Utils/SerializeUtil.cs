/*
 * Converts objects to and from JSON with JavaScriptSerializer. Null or empty input and any
 * exception are logged and turned into an empty string or null, so callers check the result
 * instead of catching. Serialization routes objects through NullPropertiesConverter, which leaves
 * out null-valued and ScriptIgnore-marked properties. Deserialization uses a plain serializer, so
 * the converter's throwing Deserialize is not reached from here.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace IXVEVO.SupportAssistant.Engine.Utils
{
    public static class SerializeUtil
    {
        public static string Serialize<T>(T t)
        {
            try
            {
                if (t == null)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Input object is null in Serialize");
                    return string.Empty;
                }

                var serializer = new JavaScriptSerializer();
                // The converter claims every type in its own assembly, so only objects of those
                // types are written through it.
                serializer.RegisterConverters(new[] { new NullPropertiesConverter() });
                return serializer.Serialize(t);
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in Serialize: " + exp.Message);
                return string.Empty;
            }
        }

        public static T Deserialize<T>(string input) where T : class
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Input string is empty in Deserialize");
                    return null;
                }

                // A parse failure or type mismatch is caught below and gives null, the same result
                // as empty input.
                return new JavaScriptSerializer().Deserialize<T>(input);
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in Deserialize: " + exp.Message);
                return null;
            }
        }
    }

    class NullPropertiesConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // GetProperties() returns only public properties, so fields never appear. Keys are the
            // property names, not DataMember names: an object with A = "x" and B = null becomes
            // {"A":"x"}.
            var props = obj.GetType().GetProperties();
            foreach (var p in props)
            {
                // The second argument true makes an inherited ScriptIgnore attribute count as
                // well.
                bool ignore = p.IsDefined(typeof(ScriptIgnoreAttribute), true);
                var value = p.GetValue(obj, BindingFlags.Public, null, null, null);
                if (value != null && !ignore)
                    result.Add(p.Name, value);
            }
            return result;
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                // Every type in this converter's assembly is listed, so the serializer sends each
                // of them to Serialize above.
                return GetType().Assembly.GetTypes();
            }
        }
    }
}
