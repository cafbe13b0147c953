/*
 * Describes shader uniforms and edits them in an inspector-style layout. It also pushes them onto
 * materials and writes their shader declarations. Alongside these sits a static helper class for
 * platform paths, PNG saving, reflection access, wildcard matching and ANSI string marshalling.
 * Each Type value packs its layout into its bits: the low byte is the component count, the second
 * byte is the cells per grid row, and the upper bits order the kinds. Because of that ordering,
 * the is* helpers can classify a type by range comparison. UniformValue carries either floats in f
 * or an object in reference, and UniformField pairs one with its name and Type.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TORDAZA {

	[Serializable]
	public struct UniformValue 
	{
		public float[] f ;
		public System.Object reference ;

		public void Set(Vector4 v)
		{
			// Requires f to hold at least four elements; x, y, z and w go to indices 0 to 3.
			f[0] = v.x ; f[1] = v.y ; f[2] = v.z ; f[3] = v.w ;
		}

		public void EditValue( ref Edit e, UniformField.Type t ) 
		{ Rect b = e.c ;
		
		  // cpl is how many fields go on a row before wrapping. For grid types it comes from
		  // perLine, so Matrix gives 4 and Kernel5 gives 5; the value 1000 keeps other types on
		  // one row. l2c counts rows before an extra blank row.
		  int cpl = UniformField.isGrid(t) ? UniformField.perLine(t) : 1000 ;
		  int l2c = 1000 ;
		  // Edit.style is static and shared, so the alignment is saved here and restored after the
		  // fields are drawn.
		  TextAnchor oldAlignment = Edit.style.alignment ;
		  float fs = UniformField.isGrid(t) ? 40 : 60;
		
		  if (UniformField.isValue(t)) 
		  { int c = UniformField.compos(t) ;
		
		    // For the N types, compos gives the maximum count (100 for all three). The count shown
		    // starts at f.Length when f exists, and the user's entry is clamped to 0..100.
		    if (UniformField.isValueN(t)) 
		    { int c_0 = c ;
		      e.size(60, -1) ; fs = 40 ;
		      if (f != null) {
		           c = f.Length ;
		      }
		      e.Label("count: ") ;
		      e.right() ;
		      e.size(30, -1) ;
		      c = e.IntField( c, null, 0);
		      if (c < 0) { c = 0 ; }
		      if (c > c_0) { c = c_0 ; }
		      e.xln(b.x, 1) ;
		
		      // Aims for a roughly square grid: c=10 gives sqrt 3, then ceil(10/3)=4, so 4 per
		      // row; four or fewer values stay on one row.
		      if (t == UniformField.Type.FloatN) 
		      { cpl = c > 4 ? (int) Mathf.Sqrt(c) : 10000 ;
		        cpl = Math.Max(cpl, (int) Mathf.Ceil( ((float) c) / cpl ) ) ;
		      } else {
		        cpl = 4;
		        // Four fields per row shows one Vector4 per row; MatrixN also adds a blank row
		        // every four rows, which separates each matrix.
		        l2c = t == UniformField.Type.MatrixN ? 4 : 10000 ;
		      }
		    };
		
		    // Resizes f to the count and keeps the leading values; shrinking drops the tail and
		    // growing pads with zeros.
		    if ((f == null) || (f.Length != c)) 
		    { float[] nf = new float[c] ;
		      if ((f != null) && (f.Length != c)) {
		        System.Array.Copy(f, nf, Math.Min(f.Length, c));
		      }
		      f = nf ;
		    }
		
		    e.size(fs, -1) ;
		    if (fs <= 40) { Edit.style.alignment = TextAnchor.MiddleCenter ; }
		    int cpl_c = cpl;
		    int l2c_c = l2c ;
		
		    for (int i=0;i<c;i++) 
		    { 
		      f[i] = e.FloatField( f[i], null, i );
		
		      // Counts down the fields left in the row; at zero it wraps to a new line, otherwise
		      // it moves right.
		      cpl_c-- ;
		      if (cpl_c == 0) {
		        cpl_c = cpl ;
		        e.xln(b.x, 1) ;
		        l2c_c-- ;
		        if (l2c_c == 0) {
		          l2c_c = l2c ;
		          e.xln(b.x, 1) ;
		        }
		      } else {
		        e.right() ;
		      }
		      e.size(fs, -1) ;
		    }
		
		    Edit.style.alignment = oldAlignment ;
		  }
		} 
	}

	[Serializable]
	public class UniformField 
	{
		public string 	     name ;
		public Type          type ;
		public Usage         usage ;
		public UniformValue  value ;
		public UniformValue  minValue ;
		public UniformValue  maxValue ;

		private int          name_id = -1 ;

		public enum Usage {
			Value,
			Position, 
			Normal
		}

		public enum Type {
			None     = 0,

			Float    = 0x00010001,
			IntType  = 0x00020001,
			Color    = 0x00030004,
			Vector   = 0x00040004,

			Quaternion = 0x00050004,
			Matrix     = 0x00060410, // Matrix4x4

			Kernel3  = 0x00070309,
			Kernel5  = 0x00080519,

			FloatN   = 0x00140064, // float[n]
			VectorN  = 0x00150064, // Vector4[n]
			MatrixN  = 0x00160064, // Matrix4x4

			Texture2D    = 0x006500C8,
			Texture3D    = 0x006600C8,
			TextureCube  = 0x006700C8,

			Transform    = 0x00CC0096,
		}

		public UniformField () {
		}

		public string UniformDeclaration () {
			// Only Float, Color, Vector, FloatN and the three texture types produce text; every
			// other type returns an empty string. For example, Vector gives "float4\tname;" and
			// Float gives "float\tname;".
			int c = compos(type) ;
			if (c <= 4) 
			{
				if (type == Type.Color || type == Type.Float || type == Type.Vector) {
					return "float" + ((c > 1) ? c.ToString() : string.Empty) + "\t" + name + ";" ;
				}
			}

			if (type == Type.FloatN) {
				// c here is compos(FloatN), so the array is declared with 100 elements regardless
				// of how many values f holds.
				return "float\t" + name + "[" + c + "];";
			}

			switch (type) {
			case Type.Texture2D:   return "sampler2D\t"   + name + ";" ; 
			case Type.Texture3D:   return "sampler3D\t"   + name + ";" ; 
			case Type.TextureCube: return "samplerCube\t" + name + ";" ; 
			}

			return string.Empty ;
		}

		public int SetOnMaterial (Material m) 
		{
			// The cached id is only returned; the material setters below still look the property
			// up by name.
			if (name_id <= 0) { name_id = Shader.PropertyToID(name) ; }

			switch (type) {
			case Type.Float:
				m.SetFloat(name, value.f[0]) ;
			break;
			case Type.Vector:
				m.SetVector(name, new Vector4(value.f[0], value.f[1], value.f[2], value.f[3])) ;
			break;
			case Type.Color:
				m.SetColor(name, new Color(value.f[0], value.f[1], value.f[2], value.f[3])) ;
			break;
			case Type.Texture2D:
			case Type.Texture3D:
			case Type.TextureCube:
				m.SetTexture(name, value.reference as Texture) ;
			break;
			default:
				// Any other type is sent as a flat float array, such as Matrix's 16 values, and it
				// is skipped when f is empty.
				if (value.f.Length > 0) {
					m.SetFloatArray(name, value.f) ;
				}
			break;
			}

			return name_id ;
		}

		/// <summary>
		/// Extract the packed fields; for example, Kernel3 yields 3 per line and 9 components.
		/// </summary>
		public static int perLine (Type t) { return ((int) t & 0x0000FF00) >> 8 ; } 
		public static int compos  (Type t) { return (int) t & 0x000000FF ; } 

		public static bool isAtomic 		(Type t) { return t >= Type.Float && t <= Type.Quaternion; }
		public static bool isGrid 		(Type t) { return t >= Type.Matrix && t <= Type.Kernel5; }
		public static bool isObject 	(Type t) { return t >= Type.Transform ; }
		public static bool isTexture (Type t) { return t >= Type.Texture2D && t <= Type.TextureCube; }
		/// <summary>
		/// Also true for None, because None is the lowest value.
		/// </summary>
		public static bool isValue 		(Type t) { return t <= Type.MatrixN; }
		public static bool isValueN		(Type t) { return t >= Type.FloatN && t <= Type.MatrixN; }

		public static bool isRef			(Type t) { return t >= Type.Texture2D; }

		public void EditValue ( ref Edit e ) {
			e.size(100, -1) ;
			e.Label("<i>" + type.ToString() + "</i>  <b>" + name + " :</b>") ;
			e.right() ;
			
			value.EditValue(ref e, type);
		}
	}

	public static class tordaza {

		/// <summary>
		/// Both paths are built under Application.dataPath; the compiler script name embeds the
		/// platform string.
		/// </summary>
		static public string ncuPath = Application.dataPath + "/MultimediaMolder/PluginSystem/NCU" ;

		static public string ncuCompiler {
		get {
			return Application.dataPath + "/MultimediaMolder/PluginSystem/NCU/ncu_"+platform+"_compiler.sh" ;
		}}

		static public string platform {
		get {
			switch (Application.platform) {
			case RuntimePlatform.Android: return "Android" ; 
		    case RuntimePlatform.IPhonePlayer: return "iOS" ; 
		    case RuntimePlatform.OSXPlayer : return "OSX64" ; 
		    case RuntimePlatform.WindowsPlayer: return "WIN64" ; 
		    case RuntimePlatform.WebGLPlayer: return "WebGL" ;
		    default : return "none" ;
		}}}

    /// <summary>
    /// Returns false and logs the exception if encoding or writing fails; on success it logs the
    /// file name and texture size.
    /// </summary>
    static public bool SavePNG( string dest_fname, Texture2D tex ) 
    {
		try {
			var bytes = tex.EncodeToPNG(); 
			System.IO.File.WriteAllBytes(dest_fname, bytes);

			Debug.Log("SavePNG(" + dest_fname + ", < " + tex.name + " , " + tex.width + "," + tex.height + ")") ;
		} catch (Exception ex) {
			Debug.Log("Error in SavePNG(" + dest_fname + ", < " + tex.name + " , " + tex.width + "," + tex.height + ") " + ex) ;
			return false ; 
		}

    	return true ;
    }

		static public void Initialize ()
    {
		
    }

    /// <summary>
    /// Only finds non-public instance methods; returns null when none matches, so a null result can
    /// also mean a found method returned null.
    /// </summary>
    public static object CallInternal(this object o, string methodName, params object[] args) {
	    var mi = o.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic) ;
	    if (mi != null) {
	        return mi.Invoke(o, args) ;
	    }
	    return null;
	}

    /// <summary>
    /// Matches the whole string, ignoring case: * stands for any run of characters and ? for one
    /// character, so "*.png" matches "A.PNG".
    /// </summary>
    public static bool StringLike( string pattern, string str ) {
    	return new Regex ("^" + Regex.Escape( pattern ).Replace (@"\*", ".*").Replace (@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(str);
    }

    /// <summary>
    /// The string is copied to unmanaged memory from Marshal.StringToCoTaskMemAnsi, which must
    /// later be released with Marshal.FreeCoTaskMem.
    /// </summary>
    public static IntPtr ptr(string s) {
      return Marshal.StringToCoTaskMemAnsi(s) ;
    }

    public static string str(IntPtr p) {
      return Marshal.PtrToStringAnsi( p );
    }


    public static void Destroy (UnityEngine.Object o) {
    	UnityEngine.Object.Destroy( o );
    }


    /// <summary>
    /// Renderer.material returns an instance owned by this renderer. When the object has no
    /// Renderer, safe=true returns a new Diffuse material instead of null.
    /// </summary>
    public static Material GetMaterial (this MonoBehaviour fromthis, int inx = -1, bool safe = false) 
    {
    	Renderer r = fromthis.gameObject.GetComponent<Renderer>() ;
    	if (r != null) { 
    		if (inx < 0) { 
    			return r.material ; 
    		}
    		return r.materials[inx] ; 
    	} else {
    		return (safe) ? new Material(Shader.Find("Diffuse")) : null ;
    	}
    }

  public static void SetMemberValue (object obj, string memname, object val) 
  {
    var type = obj.GetType();
    // GetField without flags only finds public instance or static fields; an unknown name is
    // silently ignored.
    var field = type.GetField(memname);   
    if (field != null)
    {
        field.SetValue(obj, val);                  
    }
  }

  /// <summary>
  /// Tries public and non-public instance fields first, then properties matched case-insensitively;
  /// returns null if neither exists.
  /// </summary>
  public static object GetMemberValue(object source, string name) 
  {
    if (source == null) { return null ;}

    var type = source.GetType();
    var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    if (field == null)
    {
        var prop = type.GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        if (prop == null)
        {
            return null;
        }

        return prop.GetValue(source, null);
    }
    return field.GetValue(source);
  }

  public static object GetMemberValue(object source, string name, int index) 
  {
    var enumerable = GetMemberValue(source, name) as System.Collections.IEnumerable;
    var enm = enumerable.GetEnumerator();
    // MoveNext runs index+1 times, so index 0 yields the first element.
    while (index-- >= 0)
        enm.MoveNext();
    return enm.Current;
  }

}
}
