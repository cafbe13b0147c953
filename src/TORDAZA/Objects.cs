/*
 * Provides Unity helpers: running a delegate after a delay through a coroutine, destroying a
 * GameObject's children, setting one material on many objects, and reflection lookups of member
 * names and types, including nested types named with dots. StringExtensions trims quotes, strips
 * characters and normalizes path separators. Texts wraps a StringBuilder with a tab indent level
 * that ln applies and w ignores, and can append a file's text or save the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Runtime;
using System;
using System.Reflection;
using System.Linq;

namespace TORDAZA{
	public class Objects{

		public delegate void DOCODE();

		/// <summary>
		/// The coroutine runs on o, so it is tied to o's lifetime; WaitForSeconds uses scaled time.
		/// </summary>
		public static void Run(MonoBehaviour o, DOCODE code, float waitsecs){
			o.StartCoroutine(Wait(code, waitsecs));
		}

		public static System.Collections.IEnumerator Wait(DOCODE d, float s){
			yield return new WaitForSeconds(s);
			d();
			yield return null;
		}

		public const int LayerIndexDefault=0;
		public const int LayerIndexTransparentFX=1;
		public const int LayerIndexIgnoreRaycast=2;

		
		//----------------------------------------
		//----------------------------------------

		public static void DestroyChildren(GameObject container){
			if(container==null)return;
			Transform t=container.transform;
			int n=t.childCount;
			// Counting down keeps each remaining index valid even if a child is detached at once.
			for (int i=n-1; i>=0; --i){
				tordaza.Destroy(t.GetChild(i).gameObject);
			}
		}

		//----------------------------------------
		//----------------------------------------

		public static void SetMaterial(IEnumerable<GameObject> gos, Material mat){
			foreach(GameObject go in gos){
				go.SetMaterial(mat);
			}
		}

		//----------------------------------------
		//----------------------------------------
		public static string[] GetMembersName(System.Type e){
			// Overloaded methods repeat a name; an enum's values appear as its public static
			// fields.
			MemberInfo[] infos = e.GetMembers(BindingFlags.Static | BindingFlags.Public);
			string[] strs=new string[infos.Length];
			for(int i=0;i<infos.Length;i++){
				strs[i]=infos[i].Name;
			}
			return strs;
		}

		//----------------------------------------
		//----------------------------------------
		public static System.Type GetType(string TypeName)
		{
		    // Try Type.GetType() first. This will work with types defined
		    // by the Mono runtime, in the same assembly as the caller, etc.
		    var type = System.Type.GetType(TypeName);

		    // If it worked, then we're done here
		    if (type != null)
		        return type;

		    // If the TypeName is a full name, then we can try loading the defining assembly directly
		    if (TypeName.Contains("."))
		    {

		        // Get the name of the assembly (Assumption is that we are using 
		        // fully-qualified type names)
		        string outerName = TypeName.Substring(0, TypeName.LastIndexOf('.'));
		        // "TORDAZA.Net.Op" splits into outer "TORDAZA.Net" and nested "Op", then resolves
		        // "TORDAZA.Net+Op".
		        string nestedName = TypeName.Substring(TypeName.LastIndexOf('.')+1);


		        System.Type outerType = System.Type.GetType(outerName);
				if(outerType!=null){
					MemberInfo[] infos = outerType.GetMembers(BindingFlags.Static | BindingFlags.Public);
					for(int i=0;i<infos.Length;i++){
						if(infos[i].Name==nestedName){
							var internal_type = System.Type.GetType(  outerName  +"+"+  infos[i].Name  );
							if (internal_type != null)
								return internal_type;
						}
					}
				}
		    }
		    // If we still haven't found the type, return null
		    return null;
		}
	};
	public static class StringExtensions{

	    /// <summary>
	    /// Trims every leading and trailing quote, so two quotes on each side both go.
	    /// </summary>
	    public static string Unquote(this string s){
			return s.Trim(new char[]{'"'});
	    }
	    /// <summary>
	    /// Removes each occurrence of every character of from: "a-b_c" with "-_" gives "abc".
	    /// </summary>
	    public static string CleanFrom(this string s, string from){
	    	int n=from.Length;
	    	string es=s;
	    	for(int i=0;i<n;i++){
				es=es.Replace(""+from[i], string.Empty);
	    	}
			return es;
	    }

	    public static string CleanPath(this string s){
	    	return s.Replace("\\", "/");
	    }
	};

	public class Texts{
		
		public System.Text.StringBuilder sb;
		public int indent;

		public Texts(int n){
			sb=new System.Text.StringBuilder(n);
			indent=0;
		}


		public void ln(){
			sb.AppendLine();
		}
		public void	reset(){
			sb.Length=0;
		}

		/// <summary>
		/// Indent changes in place; -- stops at zero.
		/// </summary>
		public static Texts operator ++ (Texts a) 
		{
			a.indent++;
			return a;
		}
		public static Texts operator -- (Texts a) 
		{
			a.indent--;
			if(a.indent<0)a.indent=0;
			return a;
		}

		public string ind(){
			string s=new String('\t', indent);
			sb.Append(s);
			return s;
		}
	
		public void ln(string s){
			ind();
			sb.AppendLine(s);
		}
		public void w(string s){
			sb.Append(s);
		}

		public void ln(string fmt, object a){
			ind();
			sb.AppendFormat(fmt, a);
			ln();
		}
		public void ln(string fmt, object a, object b){
			ind();
			sb.AppendFormat(fmt, a, b);
			ln();
		}
		public void ln(string fmt, object a, object c, object d){
			ind();
			sb.AppendFormat(fmt, a, c, d);
			ln();
		}

		public void w(string fmt, object a){
			sb.AppendFormat(fmt, a);
		}
		public void w(string fmt, object a, object b){
			sb.AppendFormat(fmt, a, b);
		}
		public void w(string fmt, object a, object c, object d){
			sb.AppendFormat(fmt, a, c, d);
		}


		public override string ToString(){
			return (sb!=null)? sb.ToString() : string.Empty;
		}

		/// <summary>
		/// Appends the loaded text and reports whether it was non-empty.
		/// </summary>
		public bool inject(string filepath){
			string text=Editors.LoadText(filepath, false);
			sb.Append( text );
			return text!=string.Empty;
		}

		public bool Save(string path, bool createpath=true){
			return Editors.SaveText(path, ToString(), createpath);
		}

		public static string GetStringFromUnicode(string data)
		{
		    System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(@"\\U([0-9A-F]{4})", 
		        System.Text.RegularExpressions.RegexOptions.IgnoreCase); 
		    data = pattern.Replace(data, match => 
		    {   
		        return ((char)int.Parse(match.Groups[1].Value, 
		            System.Globalization.NumberStyles.HexNumber)).ToString();
		    });
		    return data;
		}
	}
}
