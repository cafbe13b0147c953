/*
 * Splits text into tokens and reads structured values from them. Lexer pulls one line at a time
 * from a TextReader and skips empty lines. Each Next call cuts one token off the front of the
 * current line: an operator, comma, bracket, '#', quoted string, integer, float or word. Tokenizer
 * loads text into a StringReader with LoadFile, and Begin builds the Lexer over it. SkipTo, Next
 * and the Parse, ParseN and Between helpers then share that one stream, so each call starts where
 * the last one stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace TORDAZA
{
    public class Lexer
    {
            private readonly TextReader reader;
            /// <summary>
            /// Unread rest of the current line, or null once the reader is exhausted, which makes
            /// Next and SkipTo return false.
            /// </summary>
            private string lineRemaining;

            public string TokenContents { get; private set; }
            public Token.Type TokenType { get; private set; }
            /// <summary>
            /// Counts every ReadLine call, including the empty lines skipped and the final read
            /// that returns null. Position goes back to 0 on each new line and grows by the
            /// characters consumed.
            /// </summary>
            public int LineNumber { get; private set; }
            public int Position { get; private set; }

            public Lexer(TextReader reader)
            {
                this.reader = reader;
                // The first non-empty line is read here, so the first token is ready before any
                // Next call.
                nextLine();
                
            }

            /// <summary>
            /// Reads until a non-empty line or the end of input. At the end, lineRemaining is left
            /// null.
            /// </summary>
            void nextLine()
            {
                do
                {
                    lineRemaining = reader.ReadLine();
                    LineNumber++;
                    Position = 0;
                } while (lineRemaining != null && lineRemaining.Length == 0);
            }

            public static bool isD(char c) { return c == '.' || c == '-' || (c >= '0' && c <= '9') || c == 'e' || c == 'E'; }
            /// <summary>
            /// Characters that start a number token. '-' and '.' are included, so "-3" and ".5" lex
            /// as numbers and a lone "-" becomes an INT token.
            /// </summary>
            public static bool isNum(char c) { return c == '.' || c == '-' || (c >= '0' && c <= '9'); }

            /// <summary>
            /// Moves past the first match of h and drops everything up to and including it. The
            /// match counter s carries over to the next line, so a marker split across a line
            /// break is found too.
            /// </summary>
            public bool SkipTo(string h)
            {
                if(lineRemaining == null) { return false; }

                int i = h.Length;
                int s = 0;

                // An empty h gives i = 0, so the loop never runs and false is returned.
                while (i > 0 && lineRemaining != null)
                {
                    int l = lineRemaining.Length;
                    for (int j = 0; j < l; j++)
                    {
                        // On a mismatch the search starts again one past where the partial match
                        // began (at the start of this line if it began on an earlier one), so with
                        // h = "aab" and text "aaab" the match from the second 'a' is seen.
                        if (h[s] == lineRemaining[j]) s++;
                        else { j -= Math.Min(s, j + 1); s = 0; }
                        if (s == i)
                        {
                            // What follows the marker stays in lineRemaining and becomes the next
                            // input for Next(). If the marker ends the line, the next non-empty
                            // line is read.
                            lineRemaining = lineRemaining.Substring(j + 1);
                            if (lineRemaining.Length == 0) nextLine();
                            return true;
                        }
                    }
                    // No full match on this line, so the next one is scanned with s kept as it
                    // was.
                    nextLine();
                }
                return false;
            }

            public bool Next()
            {
                // Remove whitespace
                if (lineRemaining == null) return false;
                // Only spaces and tabs are skipped; other whitespace is read as a one-character
                // word.
                int pos = 0, max = lineRemaining.Length;
                char character;
                while(pos < max)
                {
                    character = lineRemaining[pos];
                    if (character != ' ' && character != '\t') break;
                    pos++;
                    Position++;
                }
                // After the leading whitespace is cut away, a line that held only spaces is
                // replaced by the next non-empty line, whose own leading whitespace is cut in turn.
                if(pos > 0)
                {
                    lineRemaining = lineRemaining.Substring(pos);
                    if (lineRemaining.Length == 0) { nextLine(); return Next(); }
                }

                // Single character tokens
                Token.Type t = Token.Type.NULL;
                // '-' has no case here because it starts a number below.
                switch (lineRemaining[0])
                {
                    case '*': case '/': case ':': t = Token.Type.OP; break;
                    case ',': t = Token.Type.COMMA; break;
                    case '+': t = Token.Type.OP; break;
                    case '(': case '[': case '{': t = Token.Type.OPEN; break;
                    case ')': case ']': case '}': t = Token.Type.CLOSE; break;
                    case '#': t = Token.Type.GRID; break;
                }
                if (t != Token.Type.NULL)
                {
                    Position += 1;
                    TokenType = t;
                    TokenContents = lineRemaining.Substring(0, 1);
                    lineRemaining = lineRemaining.Substring(1);
                    if (lineRemaining.Length == 0) nextLine();
                    return true;
                }

                // String constants
                if(lineRemaining[0] == '\"')
                {
                    // The string runs to the next quote, with no escape. If no quote follows, the
                    // rest of the line is the string and Math.Min keeps the Substring in range, so
                    // a string never spans lines.
                    max = lineRemaining.Length;
                    pos = 1;
                    while(pos < max)
                    {
                        if (lineRemaining[pos] == '\"') break;
                        pos++;
                    }
                    if(pos > 0)
                    {
                        Position += pos;
                        TokenType = Token.Type.STRING;
                        TokenContents = lineRemaining.Substring(1, pos-1);
                        lineRemaining = lineRemaining.Substring(Math.Min(pos + 1, max));
                        if (lineRemaining.Length == 0) nextLine();
                        return true;
                    }
                }

                // Number constants
                if (isNum(lineRemaining[0]))
                {
                    max = lineRemaining.Length;
                    pos = 0;
                    // A '.', 'e' or 'E' anywhere makes the token FLOAT, so "-2.5e3" is FLOAT and
                    // "12" is INT. A '-' may appear at any point, so "3-4" is one INT token.
                    Token.Type ty = Token.Type.INT;
                    while (pos < max)
                    {
                        char c = lineRemaining[pos];
                        if (c >= '0' && c <= '9' || c == '-') pos++;
                        else if (c == '.' || c == 'e' || c == 'E') { ty = Token.Type.FLOAT; pos++; }
                        else break;
                    }
                    if(pos > 0)
                    {
                        Position += pos;
                        TokenType = ty;
                        TokenContents = lineRemaining.Substring(0, pos);
                        lineRemaining = lineRemaining.Substring(pos);
                        if (lineRemaining.Length == 0) nextLine();
                        return true;
                    }
                }

                // Read word
                max = lineRemaining.Length;
                pos = 0;
                while (pos < max)
                {
                    character = lineRemaining[pos];
                    // Digits, '.' and '-' cannot start a word, since the number rule takes them
                    // first, but they may follow, so "a.b-1" is one word.
                    if (character >= 'a' && character <= 'z' || character >= 'A' && character <= 'Z' || character == '_' || isNum(character)) pos++;
                    else break;
                }
                // A character that no rule takes, such as '=' or ';', is read as a one-character
                // word, so the input always moves on.
                if (pos == 0) pos = 1;
                Position += pos;
                TokenType = Token.Type.WORD;
                TokenContents = lineRemaining.Substring(0, pos);
                lineRemaining = lineRemaining.Substring(pos);
                if (lineRemaining.Length == 0) nextLine();
                return true;

            }

            public void Dispose()
            {
                reader.Dispose();
            }
        }

    public class Tokenizer
    {
        private TextReader reader;
        private string canvas;
        private string[] tokens;
        public int index;

        Lexer lexer;

        /// <summary>
        /// Returns true, with s empty, when the next token is not of the given type. Returns false
        /// with the token text in s when it is.
        /// </summary>
        public bool CheckedNext(out string s, Token.Type type)
        {
            Token t = Next();
            if (t.type != type) {
                s = string.Empty;
                return true;
            }
            s = t.value;
            return false;
        }

        /// <summary>
        /// Must run as a coroutine, which waits for the download to finish. It only fills canvas,
        /// while Begin and GetEnumerator read from the reader made by LoadFile.
        /// </summary>
        public IEnumerator LoadURL(string path)
        {
            string n = "file://" + Application.streamingAssetsPath + "/" + path;
            Debug.Log(n);
            WWW w = new WWW(n);
            yield return w;
            canvas = w.text;
        }

        /// <summary>
        /// Returns true when the loaded text is not empty.
        /// </summary>
        public bool LoadFile(string path)
        {
            canvas = Editors.LoadText(path,false);
            reader = new StringReader(canvas);
            return canvas != string.Empty;
        }

        public Lexer Begin()
        {
            // Needs LoadFile first. The lexer is also kept, and Next, SkipTo and every parser
            // below use it.
            return lexer = new Lexer(this.reader);
        }

        public bool SkipTo(string h)
        {
            return lexer.SkipTo(h);
        }

        public Token Next()
        {
            // At the end of input this gives a NULL token with an empty value, which the loops
            // below take as their stop.
            if (!lexer.Next()) return new Token(Token.Type.NULL, string.Empty);
            Token t;
            t.type = lexer.TokenType;
            t.value = lexer.TokenContents;
            return t;
        }

        /// <summary>
        /// Logs and returns false, so callers can return Parserr(...) directly.
        /// </summary>
        public static bool Parserr(string v){
            Debug.LogError("ERROR PARSING "+v);
			return false;
        }

        public bool Parse(ref float v){
			// Any token type is tried, so a WORD fails only if Maths.StringAsFloat rejects its
			// text.
			return Maths.StringAsFloat(Next().value,out v);
        }

        public bool Parse(ref int v)
        {
            Token tok = Next();
            // A non-INT token such as "1.5" returns false and leaves v unchanged.
            if (tok.type == Token.Type.INT) return Maths.StringAsInt(tok.value, out v);
            return false;
        }
		
		// Vector3 is 3 floats, so three static size	
		public bool Parse(ref List<Vector3> l,string op,string cl,float sclx=1f,float scly=1f,float sclz=1f){
            // Expects op, then x y z separated only by spaces, then a comma, as in "[ 1 2 3 , 4 5
            // 6 , ]". Each value is multiplied by its scale, and new points are appended to any
            // already in l.
            if(l == null) l = new List<Vector3>();
            Token t;
            t = Next();
            if (t.value != op) return false;
			for(;;)
			{
				t = Next();
				// cl is checked only where a new triple would start. Running out of tokens also
				// ends the list with success.
				if(t.value == cl || t.type == Token.Type.NULL) break;
				float x;
				if(!Maths.StringAsFloat(t.value,out x)) return Parserr(t.value);
				t = Next();
				float y;
				if(!Maths.StringAsFloat(t.value,out y)) return Parserr(t.value);
				t = Next();
				float z;
				if(!Maths.StringAsFloat(t.value,out z)) return Parserr(t.value);
				l.Add(new Vector3(x*sclx,y*scly,z*sclz));
				
				// Every triple must end with a comma, even the last one before cl.
				if(Next().type != Token.Type.COMMA) return Parserr(t.value);
			}
			return true;
		}

        /// <summary>
        /// Reads a comma-separated int list inside op and cl, where the value endI closes each
        /// group of N.
        /// </summary>
        public bool ParseN(int N,int endI,ref List<int> l,string op, string cl, bool invI = false) {
            if (l == null) l = new List<int>();
            Token t;
            t = Next();
            if (t.value != op) return false;
            int fi = 0;
            int v;
            int i = 0;
            bool br = false;
            int[] set = new int[N];
            do
            {
                t = Next();
                if (t.value == cl || t.type == Token.Type.NULL) { br = true; break; }
                if (!Maths.StringAsInt(t.value, out v)) return Parserr(t.value);
                if (Next().type != Token.Type.COMMA) return Parserr("COMMA");
                // With N = 3 and endI = -1, "{ 0, 1, 2, -1, }" adds 0, 1, 2, or 0, 2, 1 when invI
                // is set. Only N = 3 groups are added to l. A group without a closing endI is
                // dropped.
                if (v == endI) { if (fi != N) Debug.LogError("Error reading Int Array by " + N + " elements at " + i); if (N == 3) { l.Add(set[0]); l.Add(set[invI?2:1]); l.Add(set[invI?1:2]); } fi = 0; continue; }
                // set has N slots; values past N in a group are counted, for the error at endI,
                // but not kept.
                if (fi < N) set[fi] = v;
                fi++;
                i++;
            } while (!br);
            return true;
        }

        /// <summary>
        /// Reads tokens until op and cl balance and returns, if collect is set, the text between
        /// the outer pair. With op "{" and cl "}", the input "{ a { b } c }" gives "a { b } c ",
        /// with each token followed by a space.
        /// </summary>
        public string Between(string op,string cl,bool collect = false,Token.Type ty = Token.Type.NULL){
            Token t;
			bool del = ty != Token.Type.NULL;
            int n = 0;
            string col = string.Empty;
            do
            {
                bool a = true;
                t = Next();
				// When ty is given, only tokens of that type count toward nesting. Others are just
				// collected.
				if(!del || ty == t.type){
	                if(t.value == op){
	                    if(n == 0) a = false;
	                    n++;
	                }
	                if(t.value == cl){
	                    n--;
	                }
	                // If the first counted token is not op, n is still 0 here, so an empty string
	                // comes back at once.
	                if(n==0) return col;
				} 
                if(a&&collect) {
                    // At the end of input the NULL token's empty value still adds a trailing
                    // space.
                    col+=t.value+ " ";
                }
            }while(t.type != Token.Type.NULL);
            return col;
        }

        public IEnumerator GetEnumerator()
        {
            // A new Lexer over the same reader continues from wherever the reader stands. Once
            // tokens run out, the reader is disposed.
            Lexer lexer = new Lexer(this.reader);
            while (lexer.Next())
            {
                Token n;
                n.type = lexer.TokenType;
                n.value = lexer.TokenContents;
                yield return n;
            }
            lexer.Dispose();
        }
    }

}
