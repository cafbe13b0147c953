/*
 * Reflection helpers that blend or copy fields between objects of one type. QueryFields gathers a
 * type's fields, optionally keeping only lerpable ones or those whose names match a wildcard. It
 * wraps each in a Field tagged with its kind and sorts them by kind. Lerp then walks that sorted
 * array and writes into D the interpolation of A and B for float and Color fields, while Copy
 * copies every listed field. Value overlays several numeric shapes on shared memory and draws
 * editor fields for some of them.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TORDAZA {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public struct Value {
        [FieldOffset(0)]
        public int i;
        [FieldOffset(0)]
        public Color32 c32;
        [FieldOffset(8)]
        public IntPtr tid;
        [FieldOffset(8)]
        public IntPtr data;

        [FieldOffset(0)]
        public float f;
        [FieldOffset(0)]
        public Vector2 f2;
        [FieldOffset(0)]
        public Vector3 f3;
        [FieldOffset(0)]
        public Vector4 f4;
        [FieldOffset(0)]
        public Matrix4x4 f4x4;

        /// <summary>
        /// Only Float and Vector3 draw controls: size(60, -1) is called before each float field,
        /// and right() is called between Vector3 components; other types draw nothing.
        /// </summary>
        public void EditValue( Edit e, Field.Type t ) {
			switch ( t ) {
                case Field.Type.Float: {
                    e.size(60, -1);
				    f = e.FloatField(f);
                    break;
                }
                case Field.Type.Vector3: {
                    e.size(60, -1);
				    f3.x = e.FloatField( f3.x );
                    e.right();
                    e.size(60, -1);
				    f3.y = e.FloatField( f3.y );
                    e.right();
                    e.size(60, -1);
				    f3.z = e.FloatField( f3.z ); 
                    break;
                }
            }
            
        }
    }

    public struct Field {

        public FieldInfo f;
        public Type t;
        public Usage u;

        public Field( FieldInfo _f ) {
            f = _f;
            t = Field.IsLerpable( f );
            u = Usage.Value;
        }

        public enum Type {
            None = 0,
            Float = 1,
            Color = 2,
            Vector2 = 3, Vector3 = 4, Vector4 = 5,
            Quaternion = 6,
            Matrix4 = 7,
            Texture2D = 8,
            Texture3D = 9, TextureCube = 10,
            IntType = 11
        };

        public enum Usage {
            Value = 0,
            Position = 1, Normal = 2, Direction = 3,
            ColorPackedX4 = 4
        }
        
        /// <summary>
        /// Compares the full type-name string, so only these exact type names match; Type.None
        /// makes QueryFields drop the field when lerpables is set.
        /// </summary>
        public static Field.Type IsLerpable( FieldInfo f) {
            string n = f.FieldType + "";
            if ( n == "System.Single" ) {
                return Type.Float;
            }
            
            if ( n == "UnityEngine.Color" ) {
                return Type.Color;
            }
            if ( n == "UnityEngine.Vector2" ) {
                return Type.Vector2;
            }
            if ( n == "UnityEngine.Vector3" ) {
                return Type.Vector3;
            }
            
            if ( n == "UnityEngine.Vector4" ) {
                return Type.Vector4;
            }
            if ( n == "UnityEngine.Quaternion" ) {
                return Type.Quaternion;
            }
            if ( n == "UnityEngine.Matrix4" ) {
                return Type.Matrix4;
            }
            return Type.None;                
        }

        /// <summary>
        /// Relies on f being sorted by t, as QueryFields returns it: each case consumes the whole
        /// run of equal-kind fields, while other kinds such as Vector3 are stepped over without
        /// being written.
        /// </summary>
        public static void Lerp(Field[] f, object D, object A, object B, float v) {
            int i = 0, j = f.Length;
            while (i < j) {
                switch (f[i].t) {
                    case Type.Float:
                        while (i < j && f[i].t == Type.Float) {
                            var fi = f[i].f;
                            i++;
                            float a = (float) fi.GetValue(A);
                            float b = (float) fi.GetValue(B);
                            fi.SetValue(D, Mathf.Lerp(a, b, v));
                        }
                        break;
                    case Type.Color:
                        while (i < j && f[i].t == Type.Color) {
                            var fi = f[i].f;
                            i++;
                            fi.SetValue(D,
                                Color.Lerp((Color) fi.GetValue(A), (Color) fi.GetValue(B), v)
                            );
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }
        public static void Copy(Field[] f, object D, object A) {
            for ( int i = 0, j = f.Length; i < j; i++ ) {
                var fi = f[i].f;
                fi.SetValue(D, fi.GetValue(A));
            }
        }
        public static Field[] QueryFields(System.Type type, bool lerpables = false, string wildcard = "*", bool all = false) {
            var bf = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            if (all) {
                bf |= BindingFlags.NonPublic;
            }
            var props = type.GetFields(bf);
            // Filtering takes two passes: rejected entries are nulled while survivors are counted
            // in j, then the survivors are copied into an array of exactly that size.
            if ( wildcard != "*" || lerpables ) {
                var j = 0;
                for (int i = 0; i < props.Length; i++) {
                    var f  = props[i];
                    if ( lerpables && ( Field.IsLerpable(f) == Type.None ) ) {
                        props[i] = null;
                        continue;
                    }
                    if ( wildcard != "*" && !tordaza.StringLike( wildcard, f.Name ) ) {
                        props[i] = null;
                        continue;
                    }
                    j++;
                    
                }
                var kept = new FieldInfo[j];
                var k = 0;
                for (int i = 0; i < props.Length; i++) {
                    var p = props[i];
                    if ( p != null ) {
                        kept[k++] = p;
                    }
                }
                props = kept;
            }
            var fields = new Field[props.Length];
            for ( int i = 0; i < props.Length; i++ ) {
                fields[i] = new Field( props[i] );
            }
            // Sorting groups fields of equal kind into contiguous runs, which Lerp depends on;
            // Array.Sort is not stable, so the order within a kind is not kept.
            Array.Sort<Field>(fields, (a, b) => { 
                return ((int)a.t - (int)b.t);
            } );

            return fields;
        }
    }




}
