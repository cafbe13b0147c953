/*
 * Token pairs a Type with text; unquote drops the first and last characters when the first is a
 * quote.
 */
namespace TORDAZA
{
    public struct Token
    {
        public enum Type
        {
            NULL,
            WORD,
            STRING,
            FLOAT,
            INT,
            COMMA,
            OPEN,
            CLOSE,
            GRID,
            OP
        }

        public Type type;
        public string value;


        public Token(Type t=Type.NULL, string v=""){
        	type=t;
        	value=v;
        }

        public static string unquote(string s){
			if (s[0]=='"')return s.Substring(1,s.Length-2);
			return s;
		}

		/// <summary>
		/// Inverted: true when the type differs, false with value when it matches.
		/// </summary>
		public bool Check(out string s, Type _type){
			if(type!=_type){s=string.Empty;	return true;}	
			s=value;	return false;
		}

    }
}
