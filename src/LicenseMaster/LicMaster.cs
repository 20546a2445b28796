/*
 * Keeps a per-machine license state in HKLM: a demo or full status, a remaining count of file
 * migrations and an optional additional-info string. The state lives under CLSID-style keys named
 * by the GUIDs in Guids.guids, plus one fixed GUID key that holds the additional info. Public
 * members take a named system mutex through SyncExec and call GetLicenseData, which reads and
 * cross-checks every key into the static fields; setters then change those fields and call
 * SetLicenseData to write them back. Each stored count is offset by its GUID's last four hex
 * digits and, when additional info exists, prefixed with a check code and written as letters.
 * Inconsistent data sets status "messed", which either throws LicenseCriticalException or shows a
 * message and kills the process.
 */
using System;
using System.IO;
using System.Collections;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using LicenseManagement;
using TelleRia;

namespace LicenseMaster
{
	public class LicMaster
	{
		/// <summary>
		/// When true, registry and tampering errors show a message box and kill the process; when
		/// false, they throw LicenseCriticalException so the caller can handle them.
		/// </summary>
		public static bool killOnCriticalException = true;
		/// <summary>
		/// Shown in error texts; null falls back to generic wording through AppName and MsgTitle.
		/// </summary>
		public static string applicationName = null;

		//-- Exceptions
		public class LicenseCriticalException : System.Exception
		{
			public LicenseCriticalException(string aErrMsg) : base(aErrMsg)
			{}
		}

		
		/// <summary>
		/// Reports a registry failure and does not return normally: it throws when
		/// killOnCriticalException is false, otherwise it kills the process. The two detail boxes
		/// appear only if PelnoFenUtils.False() returns true.
		/// </summary>
		static void ThrowRegistryAccessException(Exception aExc)
		{
			if (PelnoFenUtils.False() && (aExc != null)) 
				MessageBox.Show(aExc.Message, "Testing - registry access exception message");

			if (PelnoFenUtils.False() && (aExc != null)) 
				MessageBox.Show(aExc.StackTrace, "Testing - registry access exception stack trace");

			if (!killOnCriticalException)
				throw new LicenseCriticalException("Cannot access registry key.");
			
			MessageBox.Show("You have to have administrator privileges to run " + AppName() + ". The program will now terminate.", MsgTitle(),
				MessageBoxButtons.OK, MessageBoxIcon.Error);

			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}

		
		static string AppName() { return applicationName == null ? "this program" : applicationName; }
		static string MsgTitle() { return (applicationName == null) ? "Critical error" : applicationName; }

		/// <summary>
		/// Built lazily on the first CryptGUID call and kept for the process lifetime.
		/// </summary>
		static Hashtable _CryptGUID = null;

		/// <summary>
		/// Uppercases each character and substitutes it through the table; a character with no
		/// entry yields null, which adds nothing to the result. Applying it twice gives back the
		/// input GUID, which GenerateGUIDs asserts.
		/// </summary>
		static string CryptGUID(string aToCrypt)
		{
			if (_CryptGUID == null) 
			{
				_CryptGUID = new Hashtable();
				_CryptGUID["0"]="0";_CryptGUID["1"]="4";_CryptGUID["2"]="F";_CryptGUID["3"]="8";_CryptGUID["4"]="1";
				_CryptGUID["5"]="A";_CryptGUID["6"]="B";_CryptGUID["7"]="9";_CryptGUID["8"]="3";_CryptGUID["9"]="7";
				_CryptGUID["A"]="5";_CryptGUID["B"]="6";_CryptGUID["C"]="E";_CryptGUID["D"]="D";_CryptGUID["E"]="C";
				_CryptGUID["F"]="2";
				_CryptGUID["-"]="K";_CryptGUID["K"]="-";
			}
			PelnoFenUtils.Assert(aToCrypt != null);
			string aCrypted = "";
			for (int i=0; i<aToCrypt.Length; i++)
				aCrypted += (string) _CryptGUID[aToCrypt.Substring(i,1).ToUpper()];
			return aCrypted;
		}

		/// <summary>
		/// Produces text for a string array such as Guids.guids: each fresh GUID is stored encoded
		/// by CryptGUID, and GetLicenseData decodes the array with the same function before use.
		/// </summary>
		public static void GenerateGUIDs(int aHowMany, string aResultFile)
		{
			PelnoFenUtils.Assert(aHowMany > 0);
			PelnoFenUtils.Assert(aResultFile != null);

			StreamWriter sw = new StreamWriter(aResultFile);
			for (int i=0; i<aHowMany; i++)
			{
				string newGUID = System.Guid.NewGuid().ToString().ToUpper();
				PelnoFenUtils.Assert(newGUID.Equals(CryptGUID(CryptGUID(newGUID))));

				sw.Write("    \"" + CryptGUID(newGUID) + "\",\n");
			}
			sw.Close();
		}

		/// <summary>
		/// Writes Guids.guids as currently held, so entries are decoded only after GetLicenseData
		/// has run.
		/// </summary>
		private static void OutputGUIDs(string aResultFile)
		{
			PelnoFenUtils.Assert(aResultFile != null);

			StreamWriter sw = new StreamWriter(aResultFile);
			for (int i=0; i<Guids.guids.Length; i++)
				sw.Write(Guids.guids[i] + "\n");
			sw.Close();
		}


		//-------


		static string addtInfoGUID = "50482D05-D826-4CFD-B893-385AF377F116";

		/// <summary>
		/// "unknown" until the first GetLicenseData; after that "demo", "full" or "messed".
		/// </summary>
		static string licStatus = "unknown";
		/// <summary>
		/// Count as seen by callers; the fullFileMigrations offset for a full license is already
		/// removed.
		/// </summary>
		static int nrFileMigrations = -1;
		static string addtInfo = null;
		/// <summary>
		/// Set when no GUID key exists, so the next SetLicenseData creates a fresh run of keys.
		/// </summary>
		static bool newComputer = false;


		/// <summary>
		/// Valid only after a successful load; the assert rejects "unknown" and "messed".
		/// </summary>
		static bool LicActivated()
		{
			PelnoFenUtils.Assert("demo".Equals(licStatus) || "full".Equals(licStatus));
			return "full".Equals(licStatus);
		}

		/// <summary>
		/// Any exception from the lookup goes to ThrowRegistryAccessException instead of reaching
		/// the caller.
		/// </summary>
		static string GetSubKeyValue(RegistryKey aKey, string aSubkey, string aName, string aDefaultValue)
		{
			try
			{
				return PelnoFenUtils.GetSubKeyValue(aKey, aSubkey, aName, aDefaultValue);
			}
			catch (Exception e)
			{
				ThrowRegistryAccessException(e);
				return null;
			}
		}

		// Input: digit, output: '0' -> 'A', '1' -> 'B', ... '9' -> 'J'
		// capital is the flag if the letter is capitalized or not

		static char ToLetter(char aChar, bool aBig)
		{
			// Non-digits, such as a leading '-', pass through unchanged, so the sign of a number
			// survives.
			if ((aChar >= '0') && (aChar <= '9'))
				return (char)((aBig ? 'A' : 'a') + (aChar - '0')); 
			else
			    return  aChar;
		}

		// Opposite, 'A' -> '0', 'B' -> '1', ... 'J' -> '9'
		static char ToDigit(char aChar)
		{
			char digit;
			// Both cases are accepted because ToLetters capitalizes only the first character;
			// other characters pass through.
			digit = (char)(((aChar >= 'A') && (aChar <= 'J')) ? ('0' + (aChar - 'A')) : 
				((aChar >= 'a') && (aChar <= 'j')) ? ('0' + (aChar - 'a')) : aChar);
			return digit;
		}

		//-------

		// Function that translates a number represented like an string to a string that is written by letters
		static string ToLetters(string aString)
		{
			PelnoFenUtils.Assert(aString != null);
			string letters = "";
			// Only index 0 becomes a capital; for example "1023" becomes "Bacd".
			for (int i=0; i < aString.Length; i++)
				letters += new string(ToLetter(aString[i], i==0),1);
			return letters;
		}
		
		// Opposite
		static string ToDigits(string aString)
		{
			PelnoFenUtils.Assert(aString != null);
			string digits = "";
			for (int i=0; i < aString.Length; i++)
				digits += new string(ToDigit(aString[i]),1);
			return digits;
		}

		// Obtain a string that represents the additional information that we need

		static string AddtInfoControl(string aAdditionalInfo, string aGUID)
		{
			PelnoFenUtils.Assert(aGUID != null);
			// A null additional info gives no check code, which matches the plain numeric value
			// SetNrFileMigr writes in that case.
			if (aAdditionalInfo == null)
				return null;

			string encKey = ClientStringProcess.GenerateKey(aAdditionalInfo, aGUID);
			return ToLetters(encKey.Substring(0, 4));
		}

		/// <summary>
		/// Decodes one GUID key back to a count with that GUID's offset removed, returning -1 for
		/// an absent key and setting "messed" for any malformed value.
		/// </summary>
		static int GetNrFileMigr(string aGUID)
		{
			PelnoFenUtils.Assert(aGUID != null);

			string RegNrFileMigrationsStr = GetSubKeyValue(Registry.LocalMachine, 
				"SOFTWARE\\Classes\\CLSID\\{" + aGUID + "}", "", "");
			// Treated as an absent key: -1 is returned and licStatus is left unchanged, so the
			// caller skips this GUID.
			if (RegNrFileMigrationsStr == null)
				return -1;

			int RegNrFileMigrations = -1;

			try
			{
				if (RegNrFileMigrationsStr.Equals(""))
				{
					licStatus = "messed";
					return -1;
				}

				// The text before the last space is the check code (null when there is no space)
				// and the rest is the lettered count; "Bcha" decodes to 1270 through ToDigits.
				int i = RegNrFileMigrationsStr.LastIndexOf(" ");

				string ri = (i < 0) ? null : RegNrFileMigrationsStr.Substring(0, i);
				int intDigit = (i < 0) ? 0 : i+1;

				RegNrFileMigrations = Convert.ToInt32( ToDigits( RegNrFileMigrationsStr.Substring(intDigit) ) );

				// The check must equal what AddtInfoControl computes now, so changing the
				// additional info invalidates every key not rewritten with it.
				if (ri != AddtInfoControl(addtInfo, aGUID))
				{
					licStatus = "messed";
					return -1;
				}

				// Last 4 digits of the GUID in hex
				string guidDigits = aGUID.Substring(aGUID.Length - 4);
				// Undoes the offset SetNrFileMigr added; for a GUID ending "00FF", 1270 becomes
				// 1015.
				RegNrFileMigrations -= Convert.ToInt32(guidDigits, 16);

				if (RegNrFileMigrations < 0)
				{
					licStatus = "messed";
					return -1;
				}

			}
			catch
			{
				// Parse failures such as non-digit text also count as tampering; the caller stops
				// on this status.
				licStatus = "messed";
			}

			return RegNrFileMigrations;
		}

		/// <summary>
		/// Loads all license state into the static fields and checks it; callers that write must
		/// call this first so they start from the current registry.
		/// </summary>
		static void GetLicenseData()
		{
			// Decodes Guids.guids in place once per process, since every later lookup builds key
			// names from the decoded values.
			if (cryptedGUIDs)
			{
				for (int i=0; i<Guids.guids.Length; i++)
					Guids.guids[i] = CryptGUID(Guids.guids[i]);
				cryptedGUIDs = false;
			}
			if (displayGUIDs > 0)
			{
				DisplayFirstUsedGUIDs(displayGUIDs);
				displayGUIDs = 0;
			}

			addtInfo = GetSubKeyValue(Registry.LocalMachine, 
				"SOFTWARE\\Classes\\CLSID\\{" + addtInfoGUID + "}", "", "");

			nrFileMigrations = -1;
			int guidsCount = 0;

			// Every existing key must decode to the same count; the first mismatch or malformed
			// key stops the scan as "messed".
			for (int i=0; i<Guids.guids.Length; i++)
			{
				int nfmigr = GetNrFileMigr(Guids.guids[i]);
				if (licStatus.Equals("messed")) break;
				if (nfmigr < 0) continue;

				if (nrFileMigrations < 0) nrFileMigrations = nfmigr;
				if (nrFileMigrations != nfmigr)
				{
					licStatus = "messed";
					break;
				}
				guidsCount ++;
			}

			if (!licStatus.Equals("messed"))
			{
				licStatus = "demo";

				// No keys at all means a first run: demo with the full allowance of
				// maxFileMigrations.
				if (guidsCount == 0)
				{
					// New computer
					newComputer = true;

					nrFileMigrations = maxFileMigrations;
				}
				else
				if (guidsCount < 300)
					licStatus = "messed";
				else
				{
					// A count above maxFileMigrations can only carry the full-license offset: 1015
					// becomes full with 15, while 500 becomes -500 and is rejected as "messed".
					if (nrFileMigrations > maxFileMigrations)
					{
						licStatus = "full";
						nrFileMigrations -= fullFileMigrations;
					}
					if (nrFileMigrations < 0)
						licStatus = "messed";
					if (nrFileMigrations > maxFileMigrations)
						licStatus = "messed";
				}
			}

			// If problem -> exceptions 
			if (licStatus.Equals("messed"))
			{
				if (!killOnCriticalException)
					throw new LicenseCriticalException("The license data appears to be tampered.");
				else
				{
					MessageBox.Show("The license data appears to be tampered. The program will now terminate.", MsgTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					System.Diagnostics.Process.GetCurrentProcess().Kill();
				}
			}
		}

		/// <summary>
		/// Encodes the current count for one GUID: it adds fullFileMigrations when full, then the
		/// GUID offset. For example, full with 15 and a GUID ending "00FF" stores 1270, written as
		/// the check code and "Bcha".
		/// </summary>
		static void SetNrFileMigr(string aGUID, bool aForceCreate)
		{
			PelnoFenUtils.Assert(aGUID != null);

			int regNrFileMigrations = nrFileMigrations;
			if (LicActivated())
					regNrFileMigrations += fullFileMigrations;

			// Last 4 digits of the GUID in hex
			string guidDigits = aGUID.Substring(aGUID.Length - 4);
			regNrFileMigrations += Convert.ToInt32(guidDigits, 16);

			RegistryKey regkey = null;
			RegistryKey subregkey = null;

			try
			{
				regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\CLSID\\{" + aGUID + "}");

				// Without aForceCreate, only keys that already exist are rewritten, so the set of
				// keys stays fixed after the first run.
				if ((regkey == null) && (!aForceCreate))
					return;

				if (regkey != null)
					regkey.Close();

				// The key is reopened through CreateSubKey because OpenSubKey without a writable
				// flag returns a read-only key.
				regkey = Registry.LocalMachine.CreateSubKey( "SOFTWARE\\Classes\\CLSID\\{" + aGUID + "}" );

				if (regkey == null) throw new Exception("Couldn't create registry subkey.");

				string regCompStr = regNrFileMigrations.ToString();
				if (addtInfo != null)
					regCompStr = AddtInfoControl(addtInfo, aGUID) + " " + ToLetters(regNrFileMigrations.ToString());

				regkey.SetValue("", regCompStr);

				subregkey = regkey.CreateSubKey("InprocServer32");
			    
				subregkey.SetValue("", "mscoree.dll");
				subregkey.SetValue("ThreadingModel","Both");

				subregkey.Close();
				regkey.Close();
									
			}
		    catch (Exception e)
			{
				// Handles are closed before reporting; close errors are swallowed so the original
				// exception is the one reported.
				try
				{
					if (subregkey != null) subregkey.Close();
					if (regkey != null) regkey.Close();
				}
				catch {}

				ThrowRegistryAccessException(e);
			}
		}

		static void SetNrFileMigr(string aGUID)
		{
			SetNrFileMigr(aGUID, true);
		}

		/// <summary>
		/// Must run after GetLicenseData under the mutex. It writes or removes the additional-info
		/// key and then rewrites the GUID keys from the static fields.
		/// </summary>
		static void SetLicenseData()
		{
			RegistryKey regkey = null;
			try
			{
				string addrGUIDPath = "SOFTWARE\\Classes\\CLSID\\{" + addtInfoGUID + "}";
				string AddtInfoThere = PelnoFenUtils.GetSubKeyValue(Registry.LocalMachine, addrGUIDPath, "", "exist");

				if (addtInfo != null)
				{
					regkey = Registry.LocalMachine.CreateSubKey(addrGUIDPath);
					regkey.SetValue("", addtInfo);
				}
				else if (AddtInfoThere != null) Registry.LocalMachine.DeleteSubKeyTree(addrGUIDPath);
			}
			catch (Exception e)
			{
				if (regkey != null) regkey.Close();
				ThrowRegistryAccessException(e);
			}

			if (newComputer)
			{
				newComputer = false;
				
				Random rand = new Random();
				// Next's upper bound is exclusive, so 300 to 400 keys are set; the start index
				// keeps the consecutive run inside the array.
				int GuidsToSet = rand.Next(300, 401);
				int startGuid = rand.Next(0, Guids.guids.Length-GuidsToSet);

				for (int i=0; i < GuidsToSet; i++)
					SetNrFileMigr(Guids.guids[startGuid+i]);
			}
			else
			{
				// Rewrites only keys that exist, which keeps every key in agreement with the new
				// count.
				for (int i=0; i<Guids.guids.Length; i++)
					SetNrFileMigr(Guids.guids[i], false);
			}
		}


		/// <summary>
		/// Deletes every GUID key and ignores each failure on its own; the additional-info key is
		/// not touched.
		/// </summary>
		public static void ClearLicenseData()
		{
			for (int i=0; i<Guids.guids.Length; i++)
			{
				try
				{
					string GUID = Guids.guids[i];
					Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Classes\\CLSID\\{" + GUID + "}");
				} 
				catch {}
			}
		}

		/// <summary>
		/// Runs exactly one of the two delegates, as the asserts require, while holding a named
		/// mutex that is system-wide, so instances in other processes are serialized too.
		/// </summary>
		static void SyncExec(string aMutexName, PelnoFenUtils.VoidDelegateOfVoid aVoidMethod,
			PelnoFenUtils.VoidDelegateOfObject aObjMethod, object aObj)
		{
			PelnoFenUtils.Assert(aMutexName != null);
			PelnoFenUtils.Assert((aVoidMethod == null) || ((aObjMethod == null) && (aObj == null)));
			PelnoFenUtils.Assert((aVoidMethod != null) || (aObjMethod != null));
		
			System.Threading.Mutex mut = null;
			bool oneWasLocked = false;
		
			try
			{
				mut = new System.Threading.Mutex(false, aMutexName);
				mut.WaitOne();
				oneWasLocked = true;
			
				if (aVoidMethod != null)
					aVoidMethod();
				else
					aObjMethod(aObj);

			}
			finally
			{
				// Released only if WaitOne succeeded, since releasing a mutex that is not owned
				// throws.
				if (oneWasLocked)
					mut.ReleaseMutex();
				if (mut != null)
					mut.Close();
			}
		}
		
		static void SyncExec(string aMutexName, PelnoFenUtils.VoidDelegateOfVoid aVoidMethod)
		{
			SyncExec(aMutexName, aVoidMethod, null, null);
		}
		
		static void SyncExec(string aMutexName, PelnoFenUtils.VoidDelegateOfObject aObjMethod,
			object aObj)
		{
			SyncExec(aMutexName, null, aObjMethod, aObj);
		}




		// Synchro
		static void SetActivated(object aValue)
		{
			// Re-reads under the lock so the write starts from the latest registry state.
			GetLicenseData();
			licStatus = ((bool) aValue) ? "full" : "demo";
			SetLicenseData();
		}

		static void SetAddtInfo(object aValue)
		{
			GetLicenseData();
			addtInfo = (string) aValue;
			SetLicenseData();
		}

		
		//-------


		public static bool IsActivated
		{
			get
			{
				SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfVoid(GetLicenseData));
				return ("full".Equals(licStatus));
			}
		
			set
			{
				// Compared with the status from the last load, which is read outside the mutex.
				PelnoFenUtils.Assert(LicActivated() != value);

				SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfObject(SetActivated), value);
			}
		}


		public static string additionalInfo
		{
			get
			{
				SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfVoid(GetLicenseData));
				return addtInfo;
			}
		
			set
			{
				SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfObject(SetAddtInfo), value);
			}
		}


		// Synchro
		public static int GetNrFileMigrations()
		{
			SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfVoid(GetLicenseData));
			return nrFileMigrations;
		}	
	
		static void DecreaseNrFileMigrations_Sync(object aValue)
		{
			GetLicenseData();
			nrFileMigrations -= (int) aValue;
			// Clamped to 0..maxFileMigrations: 3 remaining minus 5 gives 0, and a negative aValue
			// raises the count to at most 20.
			if (nrFileMigrations < 0) nrFileMigrations = 0;
			if (nrFileMigrations > maxFileMigrations) nrFileMigrations = maxFileMigrations;
			SetLicenseData();
		}

		public static int DecreaseNrFileMigrations(int aValue)
		{
			// These asserts use the count from the last load, before the lock is taken.
			PelnoFenUtils.Assert(nrFileMigrations - aValue >= 0);
			PelnoFenUtils.Assert(nrFileMigrations - aValue <= maxFileMigrations);
		
			PelnoFenUtils.VoidDelegateOfObject m = new PelnoFenUtils.VoidDelegateOfObject(
				DecreaseNrFileMigrations_Sync);
			SyncExec("SWTelleRia_SyncInstances", m, aValue);

			// Read after the mutex is released, so another process may already have changed the
			// registry.
			return nrFileMigrations;
		}


		//-------


		public class LicenseData
		{
			public bool active = false;
			public int nrFileMigrations = 0;
			public string additionalInfo = null;

			public LicenseData(bool aActive, int aNrFileMigr, string aAdditionalInfo)
			{
				active = aActive;
				nrFileMigrations = aNrFileMigr;
				additionalInfo = aAdditionalInfo;
			}
		}

		// Synchro
		public static LicenseData RetrieveLicData()
		{
			SyncExec("SWTelleRia_SyncInstances", new PelnoFenUtils.VoidDelegateOfVoid(GetLicenseData));
			return new LicenseData("full".Equals(licStatus), nrFileMigrations, addtInfo);
		}
	

		static bool IsDisplayed(int aGUID)
		{
			PelnoFenUtils.Assert(aGUID >= 0 && aGUID < Guids.guids.Length);
			string RegNrFileMigrationsStr = GetSubKeyValue(Registry.LocalMachine, 
				"SOFTWARE\\Classes\\CLSID\\{" + Guids.guids[aGUID] + "}", "", "");
			// A GUID counts as used when its lookup gives a non-null value.
			return (RegNrFileMigrationsStr != null);
		}
	
		public static void DisplayFirstUsedGUIDs(int aNrGUIDsToDisplay)
		{
			PelnoFenUtils.Assert(aNrGUIDsToDisplay > 0);
			string s = "";
			int nrFound;
			int currChk;
			// Collects up to aNrGUIDsToDisplay used GUIDs in array order and stops early when the
			// array runs out.
			for(nrFound = 0, currChk = 0; nrFound < aNrGUIDsToDisplay; nrFound++)
			{
				while (currChk < Guids.guids.Length && !IsDisplayed(currChk))
					currChk ++;
				if (currChk == Guids.guids.Length)
					break;

				s = s + Guids.guids[currChk] + "\n";
				currChk++;
			}

			if (nrFound == 0)
				MessageBox.Show("No GUID is used.", "Used GUIDs", 
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
			{
				// The label gives the requested number even when fewer were found.
				string lblTxt = "First " + aNrGUIDsToDisplay.ToString() + 
					" found on this computer:";
				
				// Copy
				frmCopy ccf = new frmCopy(s);
				ccf.Text = "Used GUIDs";
				ccf.lblName.Text = lblTxt;
				ccf.ShowDialog();
			}
		}

		/// <summary>
		/// maxFileMigrations is both the demo allowance and the cap on the remaining count;
		/// fullFileMigrations is the offset that marks a full license in stored values.
		/// </summary>
		const int maxFileMigrations = 20, fullFileMigrations = 1000;
		/// <summary>
		/// When positive, the next GetLicenseData shows that many used GUIDs once and then resets
		/// it to 0.
		/// </summary>
		public static int displayGUIDs = 0;
		/// <summary>
		/// True until GetLicenseData decodes Guids.guids in place.
		/// </summary>
		static bool cryptedGUIDs = true;

	}
}
