/*
 * Singleton audio manager with a pool of 2D sources on its own object and 3D sources on child
 * objects. Start tops both pools up to the configured counts, resets them and builds the
 * name-to-index lookups. Play calls pop a free source, falling back to the first 2D source when
 * none is free. FixedUpdate inspects one source per pool each step and returns a source to its
 * free stack once it has a clip but has stopped playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TORDAZA {
public class Sounds : Singleton<Sounds>{

		[System.Serializable]
		public class ClipsDictionary : SerializableDictionary<string, AudioClip> {
				public ClipsDictionary(int n) : base(n) {}
		}
		[System.Serializable]
		public struct Sound {
				public string Name;//easier identification;
				public AudioClip[] clips;
				public Vector2 pitch, volume;
				[Range(0, 1)]
				public float volumeScale;

			public enum Mode {
						RANDOM = -1000,
						NEXT = -100,
						PREV = -200
				}
				[HideInInspector]
			public int index;
				public Sound(int i = 0) {
						this.Name = string.Empty;
						this.clips = null;
						this.pitch = Vector2.zero;
						this.volume = Vector2.one;
						this.volumeScale = 1f;
						this.index = 0;
				}
				/// <summary>
				/// A negative inx selects by Mode: RANDOM picks any clip, while NEXT and PREV play
				/// the stored index and then move it with wraparound. Any other negative value, a
				/// single clip, or an inx at least the clip count plays clip 0.
				/// </summary>
				public bool Play(AudioSource s, int inx) {
					if (clips == null) {
							return false;
					}
					var n = clips.Length;
					if ( n > 1 && inx < n ) {
							if (inx < 0) {
								switch ( inx ) {
									case (int)Mode.RANDOM: inx = Sounds.instance.rnd.Next(0, n); break;
									case (int)Mode.NEXT:
											inx = this.index;
											// Sound is a struct, so this update persists only when
											// Play is called on the array element itself, as
											// Play(int) does.
											this.index++;
											if (this.index >= n) {
													this.index = 0;
											}
											break;
									
									case (int)Mode.PREV: 
											inx = this.index;
											this.index--;
											if (this.index < 0) {
													this.index = n - 1;
											}
											break;
									default: inx = 0; break;
								}
							}
					} else {
							inx = 0;
					}
					s.loop = false;
					// pitch holds an offset from normal pitch, which is why 1 is added.
					s.pitch = Sounds.instance.rnd.Next( pitch.x, pitch.y ) + 1;
					s.volume = Sounds.instance.rnd.Next( volume.x, volume.y ) * volumeScale;

					s.clip = clips[inx];

					
					s.Play();
					return true;
				}
		}
		[System.Serializable]
		public class SoundsDictionary: SerializableDictionary<String, Sound> {
			public SoundsDictionary(int n): base(n) { }
		}


		[Header("Audio Clip Directory")]
		public ClipsDictionary clips = new ClipsDictionary(1);
		[Header("Complex Sounds Directory")]
		public Sound[] sounds = new Sound[1];


		[Header("Audio Manager Settings")]
		public int
		sources_2d_num = 6,
		sources_3d_num = 4;

		public AudioSource[] tracks = new AudioSource[2];

		public int[] clips_index;
		public AudioSource[] sources_2d;
		public AudioSource[] sources_3d;
		public int cur_2d = -1, cur_3d = -1;

		Stack<AudioSource> free_2d;
		Stack<AudioSource> free_3d;
		
		/// <summary>
		/// With a fixed seed, the RANDOM clip choices repeat the same way on every run.
		/// </summary>
		System.Random rnd = new System.Random(276534);

		Dictionary<String, int> sounds_index;

		AudioSource s;
		public void ResetAudioSources( AudioSource[] ss, Stack<AudioSource> st = null ) {
				for ( int i = 0; i < ss.Length; i++ ){
					ResetSource(ss[i]);
				}
				if (st != null) {
					Containers.FillStack(st, ss);
				}


		}
		/// <summary>
		/// Duplicate sound names map to the last entry with that name; unnamed entries are left out
		/// of the lookup and can be played only by index.
		/// </summary>
		public void RefreshClipsIndices() {
				clips_index = new int[clips.Count];
				for (int i = 0; i < clips_index.Length; i++) {
						clips_index[i] = clips.FindIndex( clips.GetKey(i) );
				}

				sounds_index = new Dictionary<string, int>(sounds.Length);
				for (int i = 0; i < sounds.Length; i++) {
						string name = sounds[i].Name;
						if ( name == null || name == string.Empty ) {
								continue;
						}
						if ( sounds_index.ContainsKey(name) ) {
								sounds_index[name] = i;
						} else {
								sounds_index.Add(name, i);
						}
				}
		}
		void Start ()
		{
				sources_2d = GetComponents<AudioSource>();
				if ( sources_2d.Length < sources_2d_num ) {
						for ( int i = sources_2d.Length; i < sources_2d_num; i++){
							gameObject.AddComponent<AudioSource>();
						}
						sources_2d = GetComponents<AudioSource>();
				}
				// Excludes sources on this object itself, because GetComponentsInChildren also
				// returns those.
				sources_3d = Array.FindAll(GetComponentsInChildren<AudioSource>(), a => a.gameObject != gameObject);
				if ( sources_3d.Length < sources_3d_num ) {
						for ( int i = sources_3d.Length; i < sources_3d_num; i++){
							var new_child = new GameObject("source3d_" + i);
							new_child.transform.parent = transform;
							new_child.AddComponent<AudioSource>();
						}
						sources_3d = Array.FindAll(GetComponentsInChildren<AudioSource>(), a => a.gameObject != gameObject);
				}

				// Both free stacks start full; ResetAudioSources gets no stack here, so it only
				// resets source settings.
				free_2d = Containers.BuildStack(sources_2d);
				free_3d = Containers.BuildStack(sources_3d);

				ResetAudioSources(sources_2d);
				ResetAudioSources(sources_3d);
				RefreshClipsIndices();
		}

		public static AudioSource PlayMusic( AudioClip clip, bool loop = true ) {
				return instance._PlayMusic(clip, loop);
		}
		public AudioSource _PlayMusic( AudioClip clip, bool loop = true ) {

				if ( tracks[0] == null ) {
						tracks[0] = free_2d.Pop();
				}
				if (tracks[1] == null) {
						tracks[1] = free_2d.Pop();
				}


				return tracks[0];
		}
		public static AudioSource PlayClip( AudioClip clip, bool loop = false) {
				if ( clip == null) {
						return null;
				}
				// When every 2D source is busy, the first 2D source is reused, and whatever it was
				// playing is replaced.
				var src = instance.free_2d.Count > 0 ? instance.free_2d.Pop() : instance.sources_2d[0];
				src.loop = loop;
				src.clip = clip;
				src.Play();
				return src;
		}
		public static AudioSource PlayClip( string n, bool loop = false ) {
				var clip = instance.clips[n];
				return PlayClip(clip, loop);
		}
		public static AudioSource PlayClip( int n, bool loop = false ) {
				// n is a position in clips_index, which RefreshClipsIndices fills in Start.
				if ( n >= instance.clips_index.Length ) {
						return null;
				}
				var clip = instance.clips.GetValue( instance.clips_index[n] );
				return PlayClip(clip, loop);
		}
		public static AudioSource Play(string n) {
				var sound = instance.sounds;
				if ( (n != null || n != string.Empty) && ( sound == null ) ) {
					return null;
				}
				if (!instance.sounds_index.ContainsKey(n)) {
						return null;
				}
				int inx = instance.sounds_index[n];

				return Play(inx);
		}
		public static AudioSource Play( int n ) {
				var sound = instance.sounds;
				if ( (sound == null) || n >= sound.Length )
				{
					return null;
				}
				AudioSource src = instance.free_2d.Count > 0 ? instance.free_2d.Pop() : instance.sources_2d[0];

				sound[n].Play(src, (int)Sound.Mode.RANDOM);
				return src;
		}
	
		public void ResetSource( AudioSource s ) {
				s.loop = false;
			if ( s.clip != null && s.isPlaying ) {
					s.Stop();
			}
			s.playOnAwake = false;
			s.clip = null;
			s.pitch = 1f;
			
		}

		/// <summary>
		/// Only one source per pool is checked each fixed step, cycling backwards, so a finished
		/// source can wait up to the pool size in steps before it is freed. Clearing clip stops the
		/// same source from being pushed twice.
		/// </summary>
		void FixedUpdate() {
			if ( cur_2d < 0 ) {
					cur_2d = sources_2d.Length - 1;
			}
			s = sources_2d[cur_2d--];
			if ( s.clip != null && !s.isPlaying ) {
					s.loop = false;
					s.clip = null;
					free_2d.Push(s);
			}
			if ( cur_3d < 0 ) {
					cur_3d = sources_3d.Length - 1;
			}
			s = sources_3d[cur_3d--];
			if ( s.clip != null && !s.isPlaying ) {
					s.loop = false;
					s.clip = null;
					free_3d.Push(s);
			}

		}

}

}
