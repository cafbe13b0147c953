/*
 * Converts between 16-bit samples and 4-bit ADPCM codes, with separate encoder and decoder state.
 * Each side keeps a predicted sample and an index into the step table. A code's three low bits add
 * fractions of the current step to the prediction, and bit 8 makes the change negative. IndexTable
 * then moves the index, so steps grow after large codes and shrink after small ones. ReceiveSync
 * queues a prediction and index that the next Decode adopts. Reset clears both sides, ResetDec and
 * ResetEnc one each.
 */
using UnityEngine;

namespace box {
    public class ADPCM {
    
        /// <summary>
        /// 89 entries, indexes 0 to 88, which matches the index clamp.
        /// </summary>
        static ushort[] StepSizeTable = new ushort[] {
    	    7,    8,    9,   10,   11,   12,   13,   14,   16,   17,
    	   19,   21,   23,   25,   28,   31,   34,   37,   41,   45,
    	   50,   55,   60,   66,   73,   80,   88,   97,  107,  118,
    	  130,  143,  157,  173,  190,  209,  230,  253,  279,  307,
    	  337,  371,  408,  449,  494,  544,  598,  658,  724,  796,
    	  876,  963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
    	 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358,
 	 5894, 6484, 7132, 7845, 8630, 9493,10442,11487,12635,13899,
 	15289,16818,18500,20350,22385,24623,27086,29794,32767
        };

	short dec_index;
	int dec_predsample;
 
	short sync_index;
	int sync_sample;
	bool sync_received;

        public ADPCM() {
            Reset();
        }

        public void Reset() {
            dec_index = 0;
            dec_predsample = 0;
 
            sync_index = 0;
            sync_sample = 0;
            sync_received = false;
 
            enc_index = 0;
            enc_predsample = 0;
        }

        public void ResetDec() {
            dec_index = 0;
            dec_predsample = 0;
 
            sync_index = 0;
            sync_sample = 0;
            sync_received = false;
        }

        public void ResetEnc() {
            enc_index = 0;
            enc_predsample = 0;
        }

        public void ReceiveSync( short index, int sample ){
            sync_sample = sample;
            sync_index = index;
            sync_received = true;
        }

	public short Decode( byte code ){
 
            // A pending sync replaces the decoder state once, then the flag is cleared.
            if (sync_received) {
 		dec_predsample = sync_sample;
 		dec_index = sync_index;
                sync_received = false;
	    }
 
            ushort step = StepSizeTable[dec_index];
            // Starting at step/8 means every code moves the prediction. With step 16 and code 5,
            // diff is 2+16+4 = 22, added because bit 8 is clear.
            int	diff = step >> 3;
 
            if( (code&4) != 0) diff += step;
            if( (code&2) != 0) diff += step>>1;
            if( (code&1) != 0) diff += step>>2;
           
            if( (code&8) != 0 ) dec_predsample -= diff;
            else                    dec_predsample += diff;
            
 
            // Keeps the prediction in the 16-bit signed range.
            if( dec_predsample > 32767)  dec_predsample = 32767;
            if( dec_predsample < -32768) dec_predsample = -32768;
 
            // The whole nibble indexes IndexTable, so codes must be below 16.
            dec_index += IndexTable[code]; //	short
 
            if( dec_index < 0)  dec_index = 0;
            if( dec_index > 88) dec_index = 88;
 
            return (short)dec_predsample;
	}

        /// <summary>
        /// Magnitudes 0 to 3 lower the index by 1 and 4 to 7 raise it by 2, 4, 6 or 8, the same for
        /// both signs.
        /// </summary>
        static short[] IndexTable = new short[] {
            -1, -1, -1, -1, 2, 4, 6, 8,
            -1, -1, -1, -1, 2, 4, 6, 8
        };

        short enc_index;
        int enc_predsample;

        public byte Encode( int sample ){

            byte code;
            ushort diff_init;
            int	diff = 0;
            int diffq = 0;
            ushort step;

            step = StepSizeTable[enc_index];
            diff = sample - enc_predsample;

            code = 0;
            if (diff<0) {
                code = 8;	// sign bit of nibble
	        diff = -diff;	// keep abs for actual delta quant
            }

            diff_init = step;
            diffq = step>>3;

            // Approximates the difference against step, step/2 and step/4 in turn. With step 16,
            // prediction 0 and sample 22, the first test gives bit 4 with 6 left over, the second
            // test fails, and the third gives bit 1. That yields code 5 and diffq 22, the same as
            // the decoder.
            if (diff>=diff_init){	// determines 'code' bit
	        code  |= 4;
	        diff  -= diff_init;
	        diffq += step;
	    }

            diff_init >>= 1;	// sets codeize for next bit, shift right by one

            if (diff>=diff_init)
	    {
	        code |= 2;
	        diff -= diff_init;
	        diffq += step>>1;
	    }

            diff_init >>= 1;	// again for the last bit
            // No subtraction after this last bit, since no later bit uses the remainder.
            if (diff>=diff_init)
	    {
	        code |= 1;
	        diffq += step>>2;
	    }

            // The encoder updates its prediction with the quantised diffq, not the true sample, so
            // it follows the decoder's state exactly.
            if((code&8) != 0) {  // subtract/add diff from pred sample according
		  enc_predsample -= diffq;  // to the sign bit in the nibble
	    }
            else {
		    enc_predsample += diffq;
	    }
            
            if (enc_predsample > 32767) {
                enc_predsample = 32767;
	    }
            else if( enc_predsample < -32768L) {
                enc_predsample = -32768;
	    }

            enc_index += IndexTable[code];
            if( enc_index < 0) {
                enc_index = 0;
	    }
            else if(enc_index > 88) {
                enc_index = 88;
            }

            return (byte)(code&0x0F);
        }




    }
}
