namespace TORDAZA
{
 using System;
 using System.Collections;
 using System.Collections.Generic;
 using UnityEngine;

   	public class ReadOnlyAttribute : PropertyAttribute 
{}

   	public class TextAreaAttribute : PropertyAttribute
{
    public string header = string.Empty,footer = string.Empty;
    public TextAreaAttribute(string h="",string f="") { header=h; footer=f;}
}

public class Editors : MonoBehaviour
{
public delegate void ResponseWWW(WWW response);
public static bool TouchPath(string path)
{
 // True only if the directory had to be created.
 if (System.IO.Directory.Exists(path)) return false;
 System.IO.Directory.CreateDirectory(path);
 return true;
}
public static string MakeRelativePath(string s)
{
 // With dataPath "/proj/Assets", "/proj/Assets/x.png" becomes "Assets/x.png"; other paths are
 // returned unchanged.
 return (s.StartsWith(Application.dataPath)) ? ("Assets" + s.Substring(Application.dataPath.Length)) : s;
}
public static string UrlFile(string fname)
{
 string urlfile = fname;
 if (!fname.Contains("jar")) urlfile = "file://" + fname.CleanPath();
 return urlfile;
}
public static bool FileExists(string fname) { return System.IO.File.Exists(fname); }
public static string LoadText(string fname, 
                              bool create_if_missed = false)
{
 string result = string.Empty;
 if (fname == null || fname == string.Empty) return result;
 WWW www = new WWW(UrlFile(fname));
 // Busy-waits, blocking the calling thread until the request completes.
 while (!www.isDone) { }                                       // load immediately
 // An empty download counts as missing; with create_if_missed an empty file is written, creating
 // its directory.
 if (www.size > 0) return www.text;                            // no create if we have text
 if (create_if_missed) SaveText(fname, result, create_if_missed);
 else Debug.Log("!!CANT FIND " + fname);
 return result;
}
public static byte[] LoadBinary(string fname)
{
 // Reads straight from the file system, unlike LoadText, and returns null when the file is
 // missing.
 if (fname == null || fname == string.Empty) return null;
 if (System.IO.File.Exists(fname)) 
   {
    Debug.Log("LOAD BINARY " + fname);
    return System.IO.File.ReadAllBytes(fname);
   }
 return null;
}

public static void RemoveFile(string fname) { System.IO.File.Delete(fname); }

public static System.Collections.IEnumerator LoadFromURL(string url, ResponseWWW callback)
{
    // An empty url still invokes the callback, with null.
    if (url == null || url == string.Empty)
    {
        callback(null);
        yield break;
    }
    WWW www = new WWW(UrlFile(url));
    while (!www.isDone) { yield return new WaitForEndOfFrame(); }     // wait till get response
    if(www.error == null) callback(www);
    else callback(null);
}

public static bool SaveText(string fname, string v, bool create_path = true)
{
 if (fname == null || fname == string.Empty) return false;
 Debug.Log("SAVE TEXT " + fname);
 
 if (create_path) System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fname));
 System.IO.FileInfo f = new System.IO.FileInfo(fname);
 System.IO.File.WriteAllText(f.FullName, v);
 return true;
}
public static bool Save(string fname, object obj, bool create_path = true) 
{
 System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = 
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
 bf.Binder = new VersionDeserializationBinder(); 
 if (create_path) System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fname));
 // FileMode.Create overwrites an existing file. Only SerializationException is caught; other
 // exceptions propagate.
 System.IO.FileStream fs = new System.IO.FileStream (fname, System.IO.FileMode.Create);
 try { bf.Serialize(fs, obj); } 
 catch (System.Runtime.Serialization.SerializationException e) 
      {
       Debug.LogError("Can't serialize object in file " + fname + " with error: " + e.Message); 
       return false;
      }
 fs.Close();
 return true;
}
public static object Load(string fname) 
{
 object obj = null;
 System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = 
                            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
 bf.Binder = new VersionDeserializationBinder(); 
 // Loading goes through WWW so file and jar URLs both work. It returns null on a download error or
 // a SerializationException.
 try {
      WWW www = new WWW(UrlFile(fname));
      while (!www.isDone) { }
      if (www.error != null) return null;
      System.IO.Stream ms = new System.IO.MemoryStream(www.bytes);
      obj = bf.Deserialize(ms);
      ms.Close();
     }
 catch (System.Runtime.Serialization.SerializationException e) 
       {
        Debug.LogError ("Can't de-serialize object in file " + fname + " with error: " + e.Message);
        return null;
       }
 return obj; 
}
public sealed class VersionDeserializationBinder : System.Runtime.Serialization.SerializationBinder 
{ 
    public override System.Type BindToType( string assemblyName, string typeName ) 
    { 
     if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) 
       { 
        System.Type typeToDeserialize = null; 
        // The recorded assembly is replaced by the executing one, so saved types resolve after the
        // assembly name or version changes.
        assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName; 
        typeToDeserialize = System.Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        return typeToDeserialize; 
       } 
     return null; 
    } 
} 
public static List<string> CollectFiles(List<string> dest, string from_path, 
                                 string flt, 
                                 bool recursive = true, 
                                 string excluding = "") 
{
 if (dest == null) dest = new List<string>(16);
 // The excluding substring filters both file paths and subfolder paths, and an empty string
 // disables it. A file matching two ';'-separated filters is added twice.
 bool f_exc = (excluding != string.Empty);
 string [] filters = flt.Split(';');
 for (int i = 0; i < filters.Length; i++)
   {
    string[] files = System.IO.Directory.GetFiles(from_path, filters[i], System.IO.SearchOption.TopDirectoryOnly);
    for (int j = 0, z = files.Length; j < z; j++) 
    if (!f_exc || !files[j].Contains(excluding)) dest.Add(files[j]);
   }
 if (recursive)
   {
    string[] subfolders = System.IO.Directory.GetDirectories(from_path);
    for (int i = 0, z = subfolders.Length; i < z; i++)
      if (!f_exc || !subfolders[i].Contains(excluding)) dest = CollectFiles(dest, subfolders[i], flt, recursive, excluding);
   }
 return dest;
}
public static string Sys(string cmd, 
                         string ps)           // ps - command parameters
{
 System.Diagnostics.Process prc = new System.Diagnostics.Process();
 prc.StartInfo.CreateNoWindow = false;
 prc.StartInfo.UseShellExecute = false;
 prc.StartInfo.RedirectStandardOutput = true;
 prc.StartInfo.RedirectStandardError = true;
 prc.StartInfo.FileName  = cmd;
 prc.StartInfo.Arguments = ps;
 prc.Start();
 // A full, unread pipe would stall the child process and WaitForExit with it.
 System.Threading.Tasks.Task<string> read_errors = prc.StandardError.ReadToEndAsync();  // both pipes are read while it runs
 System.Threading.Tasks.Task<string> read_output = prc.StandardOutput.ReadToEndAsync();
 prc.WaitForExit();
 string errors = read_errors.Result;
 if (!string.IsNullOrEmpty(errors)) errors = Texts.GetStringFromUnicode(errors.Trim());
 string output = read_output.Result;
 // Output is converted only when stderr was empty.
 if (!string.IsNullOrEmpty(output) && string.IsNullOrEmpty(errors)) output = Texts.GetStringFromUnicode(output.Trim());
 prc.Close();
 return "stderr:[ "+errors+"\n]\nstdout:[ "+output+"\n]\n";
}
} // desc. of class Editors
} // end of namespace TORDAZA
