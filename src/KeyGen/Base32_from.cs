using System; 

namespace KeyGen
{
   public class Base32_from  { 
      private static string BASE_32 = "0123456789ABCDEFGHJKLMNPQRSTUVWX";

      public static byte[] fromString(string _s){ 
         _s = _s.Replace("-","");
				 byte[] aResult = new byte[22];
				 int k=0; int j=0;
				 while (k<_s.Length - 8) {
				 	 byte[] aLBase = fromLBase(_s.Substring(k, 8));
					 Array.Copy(aLBase, 1, aResult, j, 4);
					 aResult[j+4] = aLBase[0];
					 k += 8;  j += 5;
				 }
				 byte[] aSBase = fromSBase(_s.Substring(_s.Length-3,3));
				 Array.Copy(aSBase, 0, aResult, aResult.Length - 2, 2);
				 return aResult;
      } 

      private static byte[] fromLBase(string _s){ 
         ulong l=0; 
         for (int i=0; i<8; i++)
            l = (l * 32) + (ulong)BASE_32.IndexOf(_s[i]); 

         return BitConverter.GetBytes(l); 
      } 

      private static byte[] fromSBase(string _s){ 
         int l=0;
         for (int i=0; i<3; i++)
            l = (l * 32) + BASE_32.IndexOf(_s[i]);

         return BitConverter.GetBytes((ushort)(l&0xFFFF));
      } 
   } 
} 
