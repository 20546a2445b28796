using System; 

namespace KeyGen 
{ 
   // mix/unmix serializes two byte-arrays. 
   internal partial class BitMasher 
   { 
      public static byte[] mix(byte[] _hash, int _hbits, byte[] _pad, int _pbits) 
      { 
         if (_hbits > 8 || _pbits > 8) 
            throw new Exception("max 8 bits mix"); 
         // calucate result-array size and initialize empty result 
         int reqarraysize = (int)Math.Ceiling((_hash.Length * 8.0 * (_hbits + _pbits)) / (8.0 * _hbits)); 
         byte[] result = new byte[reqarraysize]; 
         // travel the given arrays in bitwise steps, collecting the bits until the arrays are exhausted 
         int padindex=0; 
         int hashindex=0; 
         for (int i=0; i < result.Length*8; i+=_hbits) 
         { 
            // collect _pbits bits from pad and append it to the result 
            byte hbits = getBits(_pad, padindex, _pbits); 
            padindex += _pbits; 

            // put those bits in our buffer 
            putBits(hbits, result, i, _pbits); 
            i+=  _pbits; 
            // avoid eternal looping, because we are going to start the first inner loop with 
            // i = i + _hbits, so we end up with i = i + _hbits + _pbits in effect 
            
            // same procedure for the hash 
            byte pbits =  getBits(_hash, hashindex, _hbits); 
            hashindex += _hbits; 
            putBits(pbits, result, i, _hbits); 
         } 
         return result; 
      } 


      public static byte[] unmix(byte[] _key, int _hbits, byte[] _pad, int _pbits) 
      { 
         if (_hbits > 8 || _pbits > 8) 
            throw new Exception("max 8 bits unmix"); 
         // calulate result-array size and create empty result 
         int reqarraysize = (int)Math.Ceiling((double)_key.Length * _hbits / (_hbits + _pbits)); 
         byte[] result = new byte[reqarraysize]; 
         // travel key and pad in bitwise steps, collecting the bits until the arrays are exhausted 
         int padindex=0; 
         int resultindex=0; 
         for (int i=0; i < _key.Length*8; i+=_hbits) 
         { 
            byte pbits = getBits(_key, i, _pbits); 
            i +=_pbits;
            putBits(pbits, _pad, padindex, _pbits); 
            padindex += _pbits; 

            byte hbits = getBits(_key, i, _hbits); 
            putBits(hbits, result, resultindex, _hbits); 
            resultindex += _hbits; 
         } 
         return result; 
      } 
      
   // collect up to 8 bits from the bit-sequence 
   // transparently use zero padding if sequence is at it's end 
   // means: getBits({x}, 0, anysize) == 0 for all x 
   public static byte getBits(byte[] _a, int _bitindex, int _bitcount) 
   { 
       if (_bitcount > 8) 
           throw new Exception("max 8 bits"); 
       if (_bitindex >= _a.Length*8) 
           return 0; 
       int x = _a[_bitindex/8]; 
       int shift = _bitindex%8; 
       if (shift + _bitcount < 8) 
           x >>= 8 - (shift + _bitcount); 
       else if (shift + _bitcount > 8) 
       { 
           x <<= shift + _bitcount - 8; 
           if (_bitindex/8 + 1 < _a.Length) 
               x |= _a[_bitindex/8+1] >> 16 - (shift + _bitcount); 
       } 
       int mask = (byte)(((0xFF << (8 - _bitcount)) & 0xFF) >> (8-_bitcount)); 
       return (byte)(x & mask); 
   } 

   // counterpart of getBits: write the lowest _bitcount bits of _bits into the bit-sequence,
   // most significant first; bits past the end of the sequence are dropped
   public static void putBits(byte _bits, byte[] _a, int _bitindex, int _bitcount) 
   { 
       if (_bitcount > 8) 
           throw new Exception("max 8 bits"); 
       for (int j = 0; j < _bitcount; j++) 
       { 
           int index = _bitindex + j; 
           if (index >= _a.Length*8) 
               return; 
           int bit = 0x80 >> (index%8); 
           if (((_bits >> (_bitcount - 1 - j)) & 1) != 0) 
               _a[index/8] |= (byte)bit; 
           else 
               _a[index/8] &= (byte)~bit; 
       } 
   } 

   // xor _b into _a, as far as both reach
   public static void xor(byte[] _a, byte[] _b) 
   { 
       for (int i = 0; i < _a.Length && i < _b.Length; i++) 
           _a[i] ^= _b[i]; 
   } 
      
   } 
} 
