using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3
    }

    /// <summary>
    /// Base of every node. A missing key or index reads as a JSONLazyCreator, which equals null;
    /// real nodes compare by reference.
    /// </summary>
    public abstract class JSONNode
    {
        #region common interface

        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set { }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual void Add(JSONNode aItem)
        {
            Add("", aItem);
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        public virtual JSONNode Remove(JSONNode aNode)
        {
            return null;
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public virtual string ToString(bool forceString = false)
        {
            return "";
        }

        public virtual string ToString(string aPrefix)
        {
            return ToString(false);
        }

        public virtual void Serialize(BinaryWriter aWriter)
        {
        }

        #endregion common interface

        #region typecasting properties

        /// <summary>
        /// Null on anything but an array; a missing entry gives a new empty array.
        /// </summary>
        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        // Numbers are read with the invariant culture, as JSON writes them.
        public int AsInt
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool v;
                return bool.TryParse(Value, out v) && v;
            }
        }

        #endregion typecasting properties

        #region operators

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator)
                return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        #endregion operators

        internal static string Escape(string aText)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// An object gives a JSONClass, an array a JSONArray, anything else a JSONData. An empty
        /// text gives null.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            int i = 0;
            JSONNode node = ParseElement(aJSON, ref i);
            if (SkipSpace(aJSON, ref i) < aJSON.Length)
                throw Error(aJSON, i);
            return node;
        }

        static int SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
            return i;
        }

        static Exception Error(string s, int i)
        {
            return new FormatException("JSON Parse: " + (i < s.Length ? "unexpected '" + s[i] + "' at " + i : "unexpected end"));
        }

        // Reads the next character that is not white space.
        static char Next(string s, ref int i)
        {
            if (SkipSpace(s, ref i) >= s.Length)
                throw Error(s, i);
            return s[i++];
        }

        static JSONNode ParseElement(string s, ref int i)
        {
            if (SkipSpace(s, ref i) >= s.Length)
                return null;
            char c = s[i];
            if (c == '{' || c == '[')
            {
                i++;
                JSONNode node = c == '{' ? (JSONNode)new JSONClass() : new JSONArray();
                char close = c == '{' ? '}' : ']';
                if (SkipSpace(s, ref i) < s.Length && s[i] == close)
                {
                    i++;
                    return node;
                }
                do
                {
                    if (close == ']')
                    {
                        node.Add(ParseElement(s, ref i) ?? throw Error(s, i));
                        continue;
                    }
                    if (Next(s, ref i) != '"')
                        throw Error(s, i - 1);
                    string key = ParseString(s, ref i);
                    if (Next(s, ref i) != ':')
                        throw Error(s, i - 1);
                    // The indexer keeps an empty key as it is, where Add would replace it.
                    node[key] = ParseElement(s, ref i) ?? throw Error(s, i);
                } while ((c = Next(s, ref i)) == ',');
                if (c != close)
                    throw Error(s, i - 1);
                return node;
            }
            if (",:]}".IndexOf(c) >= 0)
                throw Error(s, i);
            i++;
            if (c == '"')
                return new JSONData(ParseString(s, ref i), true);
            // A number, true, false or null is kept as its text.
            int start = i - 1;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && ",:]}".IndexOf(s[i]) < 0)
                i++;
            return new JSONData(s.Substring(start, i - start), false);
        }

        // Reads a string whose opening quote is already read, up to its closing quote.
        static string ParseString(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"')
                    return sb.ToString();
                if (c == '\\' && i < s.Length)
                {
                    c = s[i++];
                    switch (c)
                    {
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u':
                            c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber);
                            i += 4;
                            break;
                    }
                }
                sb.Append(c);
            }
            throw Error(s, i);
        }
    }

    /// <summary>
    /// The node that a missing key or index gives. It equals null, reads as a null string, and
    /// its AsArray is a new empty array; nothing is written back into its owner.
    /// </summary>
    public class JSONLazyCreator : JSONNode
    {
        public JSONLazyCreator(JSONNode aNode, string aKey = null)
        {
        }

        public override JSONArray AsArray
        {
            get { return new JSONArray(); }
        }
    }

    /// <summary>
    /// A leaf: a string, or the text of a number, true, false or null.
    /// </summary>
    public class JSONData : JSONNode
    {
        private string m_Data;
        private bool m_IsString;

        public JSONData(string aData, bool aIsString)
        {
            m_Data = aData;
            m_IsString = aIsString;
        }

        public override string Value
        {
            get { return m_Data; }
        }

        /// <summary>
        /// A string comes out quoted and escaped; forceString quotes the other values too.
        /// </summary>
        public override string ToString(bool forceString = false)
        {
            if (m_IsString || forceString)
                return "\"" + Escape(m_Data) + "\"";
            return m_Data;
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Value);
            aWriter.Write(m_Data);
        }
    }
}
