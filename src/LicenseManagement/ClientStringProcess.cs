using System;
using KeyGen;

namespace LicenseManagement
{
	/// <summary>
	/// Builds and parses the underscore-separated client strings ARC_, DRC_ and DCC_. It also
	/// derives the AC, DC and DCC codes from them through GenerateKey.
	/// </summary>
	public class ClientStringProcess
	{
		private const String b36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		/// <summary>
		/// GenerateDC, CheckDC and the 10+4 DC layout all depend on this length.
		/// </summary>
		private const int coreDCLength = 10; // do not change without changing other constants!!
		private static bool testatGenKeyProv = false;

		static private String GenerateKeyProv(String aString1, String aString2)
		{
			Common.Assert(aString1 != null);
			Common.Assert(aString2 != null);

			if (!testatGenKeyProv)
			{
				System.Windows.Forms.MessageBox.Show(
					"GenerateKey provizoriu.",
					"LicenseServer",
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Error);
				testatGenKeyProv = true;
			}

			String result;
			result = "";
			// almost merge strings
			for (int i = 0; i < aString1.Length + aString2.Length; ++i)
			{
				if (i < aString1.Length)
					result += aString1.Substring(i, 1);
				if (i < aString2.Length)
					result += aString2.Substring(i, 1);
			}
			// pad with a fixed run of digits
			result += "123456789012345678901234567890";
			return result.Substring(0, 24);
		}

		static public String GenerateKey(String aString1, String aString2)
		{
			Common.Assert(aString1 != null);
			Common.Assert(aString2 != null);

			Generator generator;
			generator = new Generator();
			return generator.generate(aString1, aString2);
		}

		static private bool IsB36(char c)
		{
			return (c >= '0') && (c <= '9')
				|| (c >= 'A') && (c <= 'Z');
		}

		static private bool IsB36(String aString)
		{
			Common.Assert(aString != null);
			foreach (char c in aString)
				if (!IsB36(c))
					return false;
			return true;
		}
  
		/// <summary>
		/// Returns aLength characters drawn from b36 with a cryptographic random source.
		/// </summary>
		static public String RandomB36(int aLength)
		{
			Common.Assert(aLength > 0);
			Common.Assert(b36.Length == 36);

			String result;
			result = "";
			System.Security.Cryptography.RNGCryptoServiceProvider random;
			random = new System.Security.Cryptography.RNGCryptoServiceProvider();
			byte[] buffer = new byte[1];
			for (int i = 0; i < aLength; ++i)
			{
				int n;
				// 252 is 7 * 36, so only bytes 0..251 are kept and each of the 36 characters gets
				// exactly 7 byte values. Without the retry, characters 0..3 would come up more
				// often.
				do
					random.GetBytes(buffer);
				while (buffer[0] >= 252);
				n = buffer[0] % 36;
				result += b36.Substring(n, 1);
			}
			return result;
		}
  
		static private void TestGenKey(String aString1, String aString2, int aTimes)
		{
			Common.Assert(aString1 != null);
			Common.Assert(aString2 != null);
			Common.Assert(aTimes > 1);

			String answer;
			int i;

			answer = "Same key:\n\n";
			for (i = 0; i < aTimes; ++i)
			{
				answer += GenerateKey(aString1, aString2) + "\n";
				System.Windows.Forms.MessageBox.Show(answer);
			}

			System.Windows.Forms.MessageBox.Show(
				"Same key:\n\n"
				+ GenerateKey(aString1, aString2) + "\n"
				+ GenerateKey(aString2, aString1));

			String s1_0B = "0" + aString1 + "B";
			String s1_1B = "1" + aString1 + "B";
			String s1_1C = "1" + aString1 + "C";
			String s2_m3 = "m" + aString2 + "3";
			String s2_m4 = "m" + aString2 + "4";
			String s2_n4 = "n" + aString2 + "4";

			System.Windows.Forms.MessageBox.Show(
			"Different keys:\n\n"
				+ GenerateKey(s1_0B, s2_m3) + "\n"
				+ GenerateKey(s1_1B, s2_m3) + "\n" 
				+ GenerateKey(s1_1C, s2_m3) + "\n"
				+ GenerateKey(s1_0B, s2_m4) + "\n"
				+ GenerateKey(s1_0B, s2_n4) + "\n");

		}




		/// <summary>
		/// Returns null when the part is acceptable. Underscores are refused because they are the
		/// field separator in every client string.
		/// </summary>
		static public String StringPartError(String aPart, String aPartName)
		{
			Common.Assert(aPart != null);
			Common.Assert(aPartName != null);

			String errorText;
			errorText = (aPartName == "") ?
				"" :
				aPartName.Substring(0, 1).ToUpper() + aPartName.Substring(1);

			if (aPart == "")
				return "Empty " + aPartName + " not allowed.";
			else
				if (aPart.IndexOf("_") >= 0)
					return errorText + " may not contain '_' characters.";
				else
					return null;
		}

		static public String GenerateARCRandomizer()
		{
			return RandomB36(4);
		}

		/// <summary>
		/// Must match the randomizer check in ProcessARC: exactly 4 characters from 0-9 and A-Z.
		/// </summary>
		static public bool CheckARCRandomizer(String aRandomizer)
		{
			Common.Assert(aRandomizer != null);

			return
				(aRandomizer.Length == 4)
				&& IsB36(aRandomizer);
		}

		/// <summary>
		/// When aRandomizer is null, a new 4-character randomizer is drawn. None of the parts may
		/// contain '_', or parsing will split them wrongly.
		/// </summary>
		static public String GenerateARC(String aApplication, String aLicense,
			String aCompId, String aRandomizer)
		{
			Common.Assert(aApplication != null);
			Common.Assert(aLicense != null);
			Common.Assert(aCompId != null);

			if (aRandomizer == null)
				aRandomizer = GenerateARCRandomizer();
			return "ARC_" + aApplication + "_" + aLicense
				+ "_" + aCompId + "_" + aRandomizer;
		}
  
		/// <summary>
		/// Underscores are removed from the ARC and both inputs are trimmed before keying, so
		/// spacing around them does not change the code. The result is the company, an underscore
		/// and the first 10 key characters with the dashes removed.
		/// </summary>
		static public String GenerateAC(String aARC, String aNameCompany)
		{
			Common.Assert(aARC != null);
			Common.Assert(aNameCompany != null);

			aARC = aARC.Trim().Replace("_", "");
			aNameCompany = aNameCompany.Trim();
			String licKey;
			licKey = GenerateKey(aARC, aNameCompany);
			licKey = licKey.Replace("-", "");
			return aNameCompany + "_" + licKey.Substring(0, coreDCLength);
		}

		/// <summary>
		/// Splits at the last underscore, so a company name that itself holds '_' is still returned
		/// whole. Returns null when there is no underscore.
		/// </summary>
		static public String ACCompany(String aAC)
		{
			Common.Assert(aAC != null);

			int pos;
			pos = aAC.LastIndexOf("_");
			if (pos < 0)
				return null;
			else
				return aAC.Substring(0, pos);
		}

		/// <summary>
		/// Recomputes the AC from the ARC and the company found in aAC, then compares the whole
		/// string exactly.
		/// </summary>
		static public bool CheckAC(String aARC, String aAC)
		{
			Common.Assert(aARC != null);
			Common.Assert(aAC != null);

			String comp = ACCompany(aAC);
			return (comp != null) && aAC.Equals(GenerateAC(aARC, comp));
		} 

		static public String GenerateDRC(String aApplication, String aLicense, String aCompId)
		{
			Common.Assert(aApplication != null);
			Common.Assert(aLicense != null);
			Common.Assert(aCompId != null);

			return "DRC_" + aApplication + "_" + aLicense
				+ "_" + aCompId;
		}

		/// <summary>
		/// The DC is the 10-character core plus 4 check characters from GenerateKey, 14 characters
		/// in all. The core must be exactly coreDCLength long.
		/// </summary>
		static public String GenerateDC(String aCoreDC)
		{
			Common.Assert(aCoreDC != null);
			Common.Assert(aCoreDC.Length == coreDCLength);

			String code;
			code = GenerateKey(aCoreDC, "");
			return aCoreDC + code.Substring(0,4);
		}

		static public String GenerateDC()
		{
			return GenerateDC(RandomB36(coreDCLength));
		}

		/// <summary>
		/// Anything of 10 characters or fewer is refused before Substring. The rest must have a
		/// core in base 36 and must equal the DC rebuilt from that core.
		/// </summary>
		static public bool CheckDC(String aDC)
		{
			Common.Assert(aDC != null);

			if (aDC.Length <= coreDCLength)
				return false;
			String core;
			core = aDC.Substring(0, coreDCLength);
			return IsB36(core)
				&& aDC.Equals(GenerateDC(core));
		}

		/// <summary>
		/// Dashes are removed before the first 4 characters are taken. ProcessDCC compares field 5
		/// against this exact value.
		/// </summary>
		static public String GenerateDCCCore(String aApplication, String aCompId, String aDC)
		{
			Common.Assert(aApplication != null);
			Common.Assert(aCompId != null);
			Common.Assert(aDC != null);

			String code;
			code = GenerateKey(aApplication + aCompId, aDC);
			code = code.Replace("-", "");
			return code.Substring(0,4);
		}

		static public String GenerateDCC(String aApplication, String aLicense, String aCompId, String aDC)
		{
			Common.Assert(aApplication != null);
			Common.Assert(aLicense != null);
			Common.Assert(aCompId != null);
			Common.Assert(aDC != null);

			String code;
			code = GenerateDCCCore(aApplication, aCompId, aDC);
			return "DCC_" + aApplication + "_" + aLicense
				+ "_" + aCompId
				+ "_" + aDC
				+ "_" + code;
		}

        static private void SetClientStringError(ClientStringComps aComps, string aErrString)
        {
            Common.Assert(aComps != null);
            Common.Assert(aErrString != null);

            aComps.result = aErrString;
            aComps.result_type = "error";
        }

        static private ClientStringComps ClientStringError(string aErrString)
        {
            ClientStringComps comps;
            comps = new ClientStringComps();
            SetClientStringError(comps, aErrString);
            return comps;
        }

        static public string GetMessage(ClientStringComps aComps)
        {
            Common.Assert(aComps != null);

            string message;
            message = "";
            if (aComps.type != null)
                message += "type: " + aComps.type + "\n";
            if (aComps.application != null)
                message += "application: " + aComps.application + "\n";
            if (aComps.license != null)
                message += "license: " + aComps.license + "\n";
            if (aComps.comp_id != null)
                message += "computer id.: " + aComps.comp_id + "\n";
            if (aComps.dc != null)
                message += "DC: " + aComps.dc + "\n";
            // Error results always print as errors. DCC_OK has no generated value, and any other
            // result type prints as a generated code.
            if ("error".Equals(aComps.result_type))
                message += (aComps.result == null) ?
                    "error\n" :
                    "error: " + aComps.result + "\n";
            else
                if ("DCC_OK".Equals(aComps.result_type))
                    message += "DCC OK\n";
                else
                    if (aComps.result_type != null)
                        message += "generated " + aComps.result_type
                            + ": " + aComps.result + "\n";
            return message;
        }

        static public string GetMessage(string aClientString)
        {
            return GetMessage(ProcessClientString(aClientString));
        }

        /// <summary>
        /// The prefix is case-sensitive, and anything that is not ARC_, DRC_ or DCC_ gives an error
        /// result instead of an exception.
        /// </summary>
        static public ClientStringComps ProcessClientString(String aClientString)
        {
            Common.Assert(aClientString != null);

            if (aClientString.StartsWith("ARC_"))
                return ProcessARC(aClientString);
            else
                if (aClientString.StartsWith("DRC_"))
                    return ProcessDRC(aClientString);
                else
                    if (aClientString.StartsWith("DCC_"))
                        return ProcessDCC(aClientString);
                    else
                        return ClientStringError("unknown string type");
        }

        /// <summary>
        /// Split always yields at least one element, which is the type. A field that holds only
        /// blanks counts as missing. For "ARC_X" the error reads "missing license no., computer
        /// id."; the trailing comma of the last item is cut off.
        /// </summary>
        static private ClientStringComps ProcessClientStringCommon(String[] aElems)
        {
            Common.Assert(aElems != null);
            Common.Assert(aElems.Length > 0);
            int n = aElems.Length;
            bool application_p = (n >= 2) && !aElems[1].Trim().Equals("");
            bool license_p = (n >= 3) && !aElems[2].Trim().Equals("");
            bool comp_id_p = (n >= 4) && !aElems[3].Trim().Equals("");
            String missing = (application_p && license_p && comp_id_p) ?
                "" : "missing";
            if (!application_p)
                missing += " application,";
            if (!license_p)
                missing += " license no.,";
            if (!comp_id_p)
                missing += " computer id.,";
            if (missing.EndsWith(","))
                missing = missing.Substring(0, missing.Length - 1);

            ClientStringComps result;
            result = missing.Equals("") ?
                new ClientStringComps() :
                ClientStringError(missing);
            // These fields are filled even on error, so GetMessage can still show whatever was
            // present.
            result.type = aElems[0];
            result.application = application_p ? aElems[1] : null;
            result.license = license_p ? aElems[2] : null;
            result.comp_id = comp_id_p ? aElems[3] : null;

            return result;
        }

        static private ClientStringComps ProcessARC(String aARC)
        {
            Common.Assert(aARC != null);
            Common.Assert(aARC.StartsWith("ARC_"));

            String[] elems;
            elems = aARC.Split('_');
            ClientStringComps result;
            result = ProcessClientStringCommon(elems);
            if ("error".Equals(result.result_type))
                return result;
            // Field 4 is the randomizer. It is checked only once the common fields are valid, and
            // a missing or malformed one ends the check before the excess-field test.
            if ((elems.Length >= 5) && !elems[4].Trim().Equals(""))
            {
                String rand;
                rand = elems[4];
                if ((rand.Length != 4) || !IsB36(rand))
                    SetClientStringError(result, "wrong randomizer");
            }
            else
                SetClientStringError(result, "missing randomizer");
            if ("error".Equals(result.result_type))
                return result;
            if (elems.Length > 5)
                SetClientStringError(result, "excess fields in string");
            return result;
        }

        static private ClientStringComps ProcessDRC(String aDRC)
        {
            Common.Assert(aDRC != null);
            Common.Assert(aDRC.StartsWith("DRC_"));

            String[] elems;
            elems = aDRC.Split('_');
            ClientStringComps result;
            result = ProcessClientStringCommon(elems);
            if ("error".Equals(result.result_type))
                return result;
            // Exactly four fields are allowed. A valid request gets a new random DC on every call.
            if (elems.Length > 4)
            {
                SetClientStringError(result, "excess fields in string");
                return result;
            }

            result.result_type = "DC";
            result.result = GenerateDC();
            return result;
        }

        static private ClientStringComps ProcessDCC(String aDCC)
        {
            Common.Assert(aDCC != null);
            Common.Assert(aDCC.StartsWith("DCC_"));

            String[] elems;
            elems = aDCC.Split('_');
            ClientStringComps result;
            result = ProcessClientStringCommon(elems);
            if ("error".Equals(result.result_type))
                return result;
            // Each step returns on error, so elems[4] and elems[5] are only read once their count
            // is known.
            if (elems.Length < 5)
                SetClientStringError(result, "missing DC");
            else
                if (!CheckDC(elems[4]))
                    SetClientStringError(result, "wrong DC");
            if ("error".Equals(result.result_type))
                return result;

            result.dc = elems[4];
            if (elems.Length < 6)
                SetClientStringError(result, "missing DCC");
            else
                if (!elems[5].Equals(
                    GenerateDCCCore(result.application, result.comp_id, result.dc)))
                    SetClientStringError(result, "DCC mismatch");
            if ("error".Equals(result.result_type))
                return result;

            // Set before the excess-field test, so an over-long string reports an error and not
            // DCC_OK.
            result.result_type = "DCC_OK";
            if (elems.Length > 6)
                SetClientStringError(result, "excess fields in string");
            return result;
        }

        /// <summary>
        /// Plain result holder. result_type is "error", "DC" or "DCC_OK", and result carries either
        /// the error text or the generated code.
        /// </summary>
        public class ClientStringComps
        {
            public string type = null;
            public string application = null;
            public string license = null;
            public string comp_id = null;
            public string dc = null;
            public string result_type = null;
            public string result = null;
        }
    }
}
