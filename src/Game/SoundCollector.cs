/*
 * Loads a list of sound entries from the SetupData/sound_collector JSON resource and serves
 * lookups by numeric id through one static instance. Lookups trigger Initialize when the list does
 * not exist yet. Name and file getters return text only for entries marked Active and an empty
 * string otherwise.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Game {
  public class SoundCollector {

    private static SoundCollector  s_singleton = new SoundCollector();
    private List<SoundSource> _ar_sounds;

    public SoundCollector() {

    }

    public static SoundCollector singleton() {
      return s_singleton;
    }

    private void StartLanguage() {


    }

    private void OnChangeLanguage(SmartLocalization.LanguageManager languageManager) {

    }

    private void Start() {
      Initialize();
    }

    public void Initialize() {

      // The list is created before filling, and the filling step runs again only while the list is
      // empty.
      if ( _ar_sounds == null ) {
        _ar_sounds = new List<SoundSource>();
        StartLanguage();
      }
      // A non-empty list means loading has already happened; a resource with no sounds is parsed
      // again on every call.
      if ( _ar_sounds.Count > 0 ) return;
      Debug.Log("--- setup SOUND COLLECTOR");

      string str = LoadResourceTextfile("sound_collector");

      JSONNode ar      = JSON.Parse(str);
      JSONArray sounds = ar["sounds"].AsArray;

      for ( int i = 0; i < sounds.Count; i++ ) {
        SoundSource ss  = new SoundSource();
        JSONNode node   = sounds[i];
        ss.id           = node["id"].AsInt;
        ss.name         = node["name"];
        ss.short_name   = node["short_name"];
        ss.file_name    = node["file_name"];
        ss.Active       = node["Active"].AsBool;
        _ar_sounds.Add(ss);
      }

      // Logs the whole raw JSON text after parsing.
      Debug.Log("--- str :: "+str);

    }
    
    /// <summary>
    /// Removes ".json" from the path and loads the TextAsset from Resources, so
    /// "sound_collector.json" becomes "SetupData/sound_collector".
    /// </summary>
    public static string LoadResourceTextfile(string path) {

      string filePath = "SetupData/" + path.Replace(".json", string.Empty);

      TextAsset targetFile = Resources.Load<TextAsset>(filePath);
      return targetFile.text;
    }

    /// <summary>
    /// short_name is a localization key, translated with '$' as the delimiter argument.
    /// </summary>
    public string getShortNamebyID(int p_id) {
      SoundSource ss = getSSbyID(p_id);
      if ( ss != null )
        if ( ss.Active ) return Localization.getTranslation(ss.short_name, '$');
      return string.Empty;
    }

    public string getFileNamebyID(int p_id) {
      SoundSource ss = getSSbyID(p_id);
      if ( ss != null )
        if ( ss.Active ) return ss.file_name;
      return string.Empty;
    }

    public string getNamebyID(int p_id) {
      SoundSource ss = getSSbyID(p_id);
      if ( ss != null )
        if ( ss.Active ) return Localization.getTranslation(ss.name, '$');
      return string.Empty;
    }

    /// <summary>
    /// Returns the ids of active entries in file order.
    /// </summary>
    public List<int> getArrayActiveId() {
      List<int> ar_ids = new List<int>();
      if ( _ar_sounds == null ) Initialize();
      foreach ( SoundSource ss in _ar_sounds ) {
        if ( ss.Active ) ar_ids.Add(ss.id);
      }
      return ar_ids;
    }

    public SoundSource getSSbyID(int p_id) {
      if ( _ar_sounds == null ) Initialize();
      foreach ( SoundSource ss in _ar_sounds ) {
        if ( p_id == ss.id ) return ss;
      }
      return null;
    }

    /// <summary>
    /// Returns the stored list itself, which is null until Initialize has run.
    /// </summary>
    public List<SoundSource> GetAllSoundSources() {
      return _ar_sounds;
    }
  }

}
