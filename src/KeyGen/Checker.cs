using System; 

namespace KeyGen 
{ 
  public partial class Checker 
  { 
    public static ulong check(string _name, string _email, string _serial) 
    { 
    	byte[] badHash = Common.makeHash(_name, _email); 
	    byte[] key = Base32_from.fromString(_serial); 

	    byte[] padfront = new byte[8]; 
	    byte[] mask = BitMasher.mix(padfront, 3, badHash, 7); 
	    xor(key, mask); 

	    byte[] unpad = Common.padKey(badHash, true); 
	    xor(key, unpad);
	    
	    byte[] datetime = new byte[4]; 
	    BitMasher.unmix(unpad, Common.USE_H_BITS, datetime, Common.USE_P_BITS);

	    byte[] unmasked_back = BitMasher.unmix(key, Common.USE_H_BITS, padfront, Common.USE_P_BITS);

	    byte[] hash = BitMasher.unmix(unmasked_back, 3, mask, 5); 
			
	    // make sure the decoded hash is not overlong: mask out the hash-part 
	    Array.Clear(unmasked_back, 0, unmasked_back.Length);
	    Array.Copy(hash, unmasked_back, 5); 

	    xor(datetime, padfront); 
	    return BitConverter.ToUInt64(unmasked_back, 0); 
	  } 

    private static void xor(byte[] _a, byte[] _b) 
    { 
      BitMasher.xor(_a, _b); 
    } 
  } 
} 
