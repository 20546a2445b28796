using System; 
using System.Text;
using System.Security.Cryptography; 

namespace KeyGen 
{ 
   internal class Common 
   { 
      // number of bits mixed in to key from hash and p-part respectively
      public const int USE_H_BITS = 4;
      public const int USE_P_BITS = 1;
      
      // Mix a hash and a pad
      public static byte[] padKey(byte[] _hash, bool aUseDateTimeNow) 
      { 
				byte[] hash_top = new byte[_hash.Length/2];
				Array.Copy(_hash, hash_top, hash_top.Length);
				byte[] hash_bottom = new byte[_hash.Length/2];
				Array.Copy(_hash, hash_top.Length, hash_bottom, 0, hash_bottom.Length);
				byte[] frankenhash = BitMasher.mix(hash_top, 3, hash_bottom, 3);
				
				long aUseTicks = aUseDateTimeNow ? DateTime.Now.Ticks : 0;
				byte[] dt = BitConverter.GetBytes(aUseTicks); 
		    byte[] pad = new byte[4]; 
			  Array.Copy(dt, pad, 4);
				
				byte[] key = BitMasher.mix(frankenhash, 4, pad, 1);
				return key;
      } 

      // 16 bytes from the name and email
      public static byte[] makeHash(string _name, string _email) 
      { 
        using (MD5 md5 = MD5.Create()) 
          return md5.ComputeHash(pack(_name + _email)); 
      } 

	  public static byte[] pack(string _s) {
        byte[] a1 = Encoding.UTF8.GetBytes(_s);
        for (int i=0; i < a1.Length-1; i++)
    	    a1[i] = xor(a1[i], a1[i+1]);
    	return a1;
      }

      private static byte xor(byte _b0, byte _b1)
      { 
      	 return (byte)(_b0 ^ _b1);
      } 
   } 
} 
