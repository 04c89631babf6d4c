/*
 * Holds the screen settings for one target machine: palette size, pixel dimensions, analog or
 * digital colour, line and column multipliers, and display flags, plus colour-tuning and dithering
 * options. Init fills the machine-dependent fields from a switch on the chosen model. Init assigns
 * only the fields named in that model's case, so any other field keeps its initializer or whatever
 * value it was given earlier.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Threading.Tasks;
using System.Windows.Forms;
using static N_88Grph.Form1.PC_Setting;                     // <--  NET6.0
using static N_88Grph.Form1.PC_Setting.PC_sel;          // <--  NET6.0


namespace N_88Grph
    {
    public partial class Form1 : Form
        {
        /// <summary>
        /// Delegate for a void method that takes one string.
        /// </summary>
        private delegate void labelnaiyo(string    naiyo);            //  メソッド宣言

        public class PC_Setting
            {
            /// <summary>
            /// The _mono and _gray members reuse a base model's geometry and also set is_mono in
            /// Init.
            /// </summary>
            public enum PC_sel { PC8801 , PC88SR , PC9801 , PC98VM , PC80Mk2 , PC80Mk2_Hybrid , PC80SR , PC8001 , PC6001 , PC8801_mono , PC88SR_gray , PC98VM_gray , PC80Mk2_mono }
            /// <summary>
            /// Each of the thirteen enum members has a case, so every call sets macine, Max_col,
            /// Width, Height and is_analog. For example, PC88SR gives 8 colours, 640×200, analog,
            /// with Height_mul and y_zoom of 2. PC6001 instead sets 128×192 with Width_mul and
            /// x_zoom of 2.
            /// </summary>
            public void Init ( PC_sel pc )
                {



                macine = pc;

                switch ( pc )
                    {
                        case PC8801:           Max_col = 8    ;  Width = 640 ;  Height = 200 ;  is_analog = false  ;  Height_mul = 2 ; y_zoom = 2; break;
                        case PC88SR:           Max_col = 8    ;  Width = 640 ;  Height = 200 ;  is_analog = true   ;  Height_mul = 2 ; y_zoom = 2;  break  ;//  パレット最大数、横、縦 , アナログ
                        case PC9801:           Max_col = 8    ;  Width = 640 ;  Height = 400 ;  is_analog = false; break  ;
                        case PC98VM:           Max_col = 16   ;  Width = 640 ;  Height = 400 ;  is_analog = true; break  ;
                        case PC80Mk2:          Max_col = 4    ;  Width = 320 ;  Height = 200 ;  is_analog = false; break  ;
                        case PC80Mk2_Hybrid:   Max_col = 4    ;  Width = 320 ;  Height = 200 ;  is_analog = false;  is_hybrid = true ;  break  ;
                        case PC80SR:            Max_col = 8    ;  Width = 320 ;  Height = 200 ;  is_analog = false; break  ;
                        case PC8001:            Max_col = 8    ;  Width = 160 ;  Height = 100 ;  is_analog = false ;  is_attr = true; break  ;  //8001
                        case PC6001:            Max_col = 4    ;  Width = 128 ;  Height = 192 ;  is_analog = false;  Width_mul  = 2 ;  x_zoom = 2 ; break  ;  //6001
                        case PC8801_mono:      Max_col = 2    ;  Width = 640 ;  Height = 400 ;  is_analog = false;  is_mono = true ; break  ;  //モノクローム
                        case PC88SR_gray:      Max_col = 8    ;  Width = 640 ;  Height = 200 ;  is_analog = true;   Height_mul = 2; y_zoom = 2; is_mono = true;   break  ;  //アナログ＋モノクローム
                        case PC98VM_gray:      Max_col = 16   ;  Width = 640 ;  Height = 400 ;  is_analog = true;   is_mono = true; break  ;  //アナログ＋モノクローム
                        case PC80Mk2_mono:     Max_col = 2    ;  Width = 640 ;  Height = 200 ;  is_analog = false;  Height_mul = 2; y_zoom = 2; is_mono = true; break  ;  //モノクローム
                    }
                }
            /// <summary>
            /// The model passed to the latest Init call.
            /// </summary>
            public PC_sel macine;

            public Byte Max_col;
            public Int16 Width;
            public Int16 Height;
            public bool is_analog;
            /// <summary>
            /// Stays 1 unless Init picks PC8801, PC88SR, PC88SR_gray or PC80Mk2_mono, which set it
            /// to 2 together with y_zoom.
            /// </summary>
            public Byte Height_mul = 1;
            /// <summary>
            /// Only the PC6001 case sets this to 2, together with x_zoom.
            /// </summary>
            public Byte Width_mul  = 1;
            /// <summary>
            /// Only the PC8001 case sets this to true.
            /// </summary>
            public bool is_attr;
            public bool is_mono= false;
            public bool is_adjust_x = false;
            public bool is_adjust_y = false;

            public bool is_hybrid = false;    //PC－８００２モード＋SRモード
            public sbyte P80mk2_pal =  2    ;       //通常は２００ライン４色。-1はいつも４００ライン２色：通常は１、-2はいつも４００ライン４色
            public sbyte P80mk2_col =  1    ;       //通常は２００ライン４色。1はいつも４００ライン２色：通常は１、2はいつも４００ライン４色

            /// <summary>
            /// The per-channel multipliers and saido all default to 1, a neutral factor.
            /// </summary>
            public float r_mul = 1f;
            public float g_mul = 1f;
            public float b_mul = 1f;
            public bool is_normalize = true;
            public float saido = 1;

            /// <summary>
            /// Fixed length of 4, matching the 4-colour Max_col of the PC80Mk2 and PC6001 cases.
            /// </summary>
            public Int32 [] color_4_dat = new Int32 [4];
            public bool is_diter = true;
            public bool tiling;
            public Byte x_zoom = 1;
            public Byte y_zoom = 1;
            /// <summary>
            /// Parallel to hyb_col: both arrays hold 4 entries indexed alike.
            /// </summary>
            public bool [] is_hyb_col = new bool [4];
            public Int32 [] hyb_col = new Int32 [4];
            public float gamma = 1f;
            public bool is_avx2;     // Col_ary_y_avx / Pallete_init_avx2 in place of the _sse pair
            public bool color_ck;    // 画像チェック: a picture that already fits takes Dot_add's direct path
            };



        }
    }
