using System; 

namespace KeyGen
{
   public class Base32_to  { 
    public static string BASE_32  = "0123456789ABCDEFGHJKLMNPQRSTUVWX";
	 public static string toString(byte[] _b){
	     if (_b.Length!=22)
	         throw new Exception("got bad byte[]");
			 string s="";
			 int i;
			 for (i=0; i<=_b.Length-5; i+=5) {
				 ulong ll=BitConverter.ToUInt32(_b, i);
				 ll = (ll << 8) | _b[i+4]; // shift to align with 40 bits
				 s += toLBase(ll);
			 }
			 if (_b.Length-i != 2)
	         throw new Exception("badly formed key");
			 s += toSBase(BitConverter.ToUInt16(_b, i));
			 
			 if (s.Length != 35)
	         throw new Exception("badly formed key");
			 return s;
      }		 
	 		 
	 public static string toLBase(ulong _l){ 
         string s=""; 
         while (_l>0){ 
            int c = (int)(_l % 32);
            s =  BASE_32[c] + s;
            _l /= 32;
         } 
         while (s.Length < 8)
            s = "0" + s; 
         return s; 
      }

      public static string toSBase(ushort _l){ 
         string s=""; 
         while (_l>0){ 
            int c = _l % 32;
            s =  BASE_32[c] + s; 
            _l /= 32;
         }
         while (s.Length < 3)
            s = "0" + s; 
         if (s.Length != 3)
            throw new Exception("badly formed key");
         return s; 
      }
   } 
} 
