using System; 

namespace KeyGen 
{ 
   public class Generator 
   { 
	  private System.Random rand = null;

      public const ulong GOOD_MARK = 43665917724L; 
         
      public Generator(bool aRandom) { 
      	Construct(aRandom);
      }

      public Generator() { 
      	Construct(false);
      }

	  private void Construct(bool aRandom) { 
        if (aRandom) {
      	  DateTime aNow = System.DateTime.Now;
      	  rand = new Random(aNow.Millisecond*aNow.Millisecond + aNow.Second*aNow.Second + aNow.Minute*aNow.Minute);
      	}
      }
      
      private byte[] checkSum(byte[] _key, byte[] _m, ulong _result) 
      { 
		byte[] by = new byte[_key.Length+2]; 
		Array.Copy(_key, by, _key.Length);
		int aRand = (rand != null) ? rand.Next(0x7fff) : 0;
		by[_key.Length+0] = (byte)(aRand >> 7);
		by[_key.Length+1] = (byte)(aRand & 0x7f);

		byte[] mark = BitConverter.GetBytes(_result); 
		byte[] mask = BitMasher.mix(mark, 3, _m, 7); 
		BitMasher.xor(by, mask);

		return by; 
      } 

      private byte[] mergeMark(byte[] _key) {
		return _key;
	  }
      
      // create a nice, formatted ascii-key from the name and email 
      public string generate(string _name, string _email) { 
		byte[] hash = Common.makeHash(_name, _email); 
		byte[] pad = mergeMark(Common.padKey(hash, rand != null));

		byte[] key = checkSum(pad, hash, GOOD_MARK); 
		
		string serial = Base32_to.toString(key); 
		return makeSerial(serial, 5); 
      } 

      static string makeSerial(string _s, int _groupSize) {
        string aString = "";
        for (int i = 0; i < _s.Length; i += _groupSize) {
            int anAdvanceBy = _groupSize; 
            if (i+anAdvanceBy > _s.Length) anAdvanceBy = _s.Length - i;
            aString += _s.Substring(i, anAdvanceBy);
            if (i+anAdvanceBy < _s.Length) aString += "-";
        }
        return aString;
      }
   } 
} 
