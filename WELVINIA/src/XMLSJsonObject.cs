/*
 * Wraps a piece of JSON text and answers questions about it by splitting and re-wrapping. The
 * constructor sorts the text into object, collection or plain value by its first non-blank
 * character. Keyed lookups on an object walk the pieces returned by _GetCollection and wrap each
 * one. A piece classed as a value is read as a key/value pair through Key and Value, and the
 * matched value text is wrapped again to test or return its kind. Nothing is cached, so every call
 * splits the stored text again.
 */
using System;
using System.Collections.Generic;

namespace WELVINIA
{
    public class XMLSJsonObject : XMLSJsonObjectAnalyzer
    {
        /// <summary>
        /// Kept exactly as passed in; only the constructor's parameter is trimmed, so leading
        /// spaces survive in JsonString.
        /// </summary>
        private String jsonString = null;
        /// <summary>
        /// The constructor sets exactly one of the three flags, and none of them change afterwards.
        /// </summary>
        private bool isValue = false;
        private bool isObject = false;
        private bool isCollection = false;

        public XMLSJsonObject(String jsonString)
        {
            this.jsonString = jsonString;
            // Null or empty text throws before any flag is set; a whitespace-only string passes
            // this check and ends up classed as a value.
            if (String.IsNullOrEmpty(jsonString))
            {
                throw new Exception("missing json error!");
            }
            jsonString = jsonString.Trim();
            if (jsonString.StartsWith("{"))
            {
                isObject = true;
                return;
            }
            else if (jsonString.StartsWith("["))
            {
                isCollection = true;
                return;
            }
            else
            {
                // Anything that does not open with a brace or bracket counts as a value, which
                // includes a key/value piece such as "a":1 as well as a bare number or string.
                isValue = true;
            }
        }

        public String JsonString
        {
            get
            {
                return jsonString;
            }
        }

        /// <summary>
        /// Only gives a key on a piece classed as a value; object and collection pieces yield null,
        /// and GetKeys relies on that to skip them.
        /// </summary>
        private String Key
        {
            get
            {
                if (this.IsValue())
                {
                    return _GetKey(jsonString);
                }
                return null;
            }
        }

        private String Value
        {
            get
            {
                if (this.IsValue())
                {
                    return _GetValue(jsonString);
                }
                return null;
            }
        }

        public bool IsValue()
        {
            return isValue;
        }

        /// <summary>
        /// Finds the first piece whose key is equal by ordinal, case-sensitive comparison, then
        /// classifies that piece's value text; a non-object receiver, an empty key or a missing key
        /// all give false.
        /// </summary>
        public bool IsValue(String key)
        {
            if (!isObject)
            {
                return false;
            }
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        // Stops at the first match, so when keys are duplicated only the earliest
                        // one is checked.
                        return (new XMLSJsonObject(j.Value)).IsValue();
                    }
                }
            }
            return false;
        }

        public bool IsObject()
        {
            return isObject;
        }

        public bool IsObject(String key)
        {
            if (!isObject)
            {
                return false;
            }
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        return (new XMLSJsonObject(j.Value)).IsObject();
                    }
                }
            }
            return false;
        }

        public bool IsCollection()
        {
            return isCollection;
        }

        public bool IsCollection(String key)
        {
            if (!isObject)
            {
                return false;
            }
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        return (new XMLSJsonObject(j.Value)).IsCollection();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for a collection or value receiver, but an empty list for an object with no
        /// usable keys.
        /// </summary>
        public List<String> GetKeys()
        {
            if (!isObject)
            {
                return null;
            }
            List<String> strs = new List<String>();
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                String key = new XMLSJsonObject(json).Key;
                // Skips pieces with no key, such as unnamed nested objects, and also skips empty
                // keys.
                if (!String.IsNullOrEmpty(key))
                {
                    strs.Add(key);
                }
            }
            return strs;
        }

        /// <summary>
        /// Returns the value text as the pair holds it, so strings keep their quotes and nested
        /// objects come back as JSON text.
        /// </summary>
        public String GetValue(String key)
        {
            if (!isObject)
            {
                return null;
            }
            if (String.IsNullOrEmpty(key))
            {
                return null;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        return j.Value;
                    }
                }
            }
            return null;
        }

        public String GetValueString(String key)
        {
            if (!isObject)
            {
                return null;
            }
            if (String.IsNullOrEmpty(key))
            {
                return null;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        // Only quoted values are returned: the first and last characters are cut,
                        // so the value text "abc" with its quotes becomes abc, and escape
                        // sequences inside are left as written.
                        if (j.Value.StartsWith("\""))
                        {
                            return j.Value.Substring(1, j.Value.Length - 2);
                        }
                        // A matched key whose value is not quoted ends the search with null
                        // instead of trying later duplicates.
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null covers three cases alike: the receiver is not an object, the key is absent, or the
        /// key holds a value of another kind.
        /// </summary>
        public XMLSJsonObject GetObject(String key)
        {
            if (!IsObject())
            {
                return null;
            }
            if (String.IsNullOrEmpty(key))
            {
                return null;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        XMLSJsonObject o = new XMLSJsonObject(j.Value);
                        if (o.IsObject())
                        {
                            return o;
                        }
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetObject but for bracketed values; read the elements of the returned wrapper
        /// with the parameterless GetCollection.
        /// </summary>
        public XMLSJsonObject GetCollection(String key)
        {
            if (!IsObject())
            {
                return null;
            }
            if (String.IsNullOrEmpty(key))
            {
                return null;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                if (j.IsValue())
                {
                    if (j.Key == key)
                    {
                        XMLSJsonObject o = new XMLSJsonObject(j.Value);
                        if (o.IsCollection())
                        {
                            return o;
                        }
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Never returns null: a value receiver gives an empty list, an object gives one wrapper
        /// per key/value piece, and a collection gives one per element.
        /// </summary>
        public List<XMLSJsonObject> GetCollection()
        {
            List<XMLSJsonObject> objs = new List<XMLSJsonObject>();
            if (IsValue())
            {
                return objs;
            }
            List<String> jsons = _GetCollection(jsonString);
            foreach (String json in jsons)
            {
                XMLSJsonObject j = new XMLSJsonObject(json);
                objs.Add(j);
            }
            return objs;
        }

    }
}
