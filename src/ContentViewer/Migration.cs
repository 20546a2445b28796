/*
 * Converts source documents, loaded as HTML, into InfoPath XML destination files, driven by a
 * migration pattern that maps source element ids to destination node paths; CSV or Excel table
 * sources are split into one record per row, each migrated as its own file. Each mapping has a
 * type (plain text, special text, checkbox or date / time), and static helpers convert one source
 * string per type while collecting diagnostics in a Hashtable under "last_error" and "warnings". A
 * file run loads a template DOM and validates the mappings once. It then extends repeating rows,
 * migrates column mappings and then field mappings into a copy of the template, and writes the
 * result. A per-file change table records the level at which each destination path was written,
 * which decides which of several mappings for one node wins. Progress events and the frmProgress
 * form carry counts, errors and warnings.
 */
namespace ContentViewer
{
	using System;
	using System.IO;		
	using System.Collections;
	using System.Windows.Forms;
	using System.Xml;
	using System.Text;
	
	using Utils = TelleRia.PelnoFenUtils;
	using Code = TelleRia.PelnoFenCode;
	using static TelleRia.PelnoFenUtils;
	using InfoPathXDocument = TelleRia.InfoPathXDocument;

	using Microsoft.Office.Interop.InfoPath;
	using MSXML2;
	
	using Application = Microsoft.Office.Interop.InfoPath.Application;
	using mshtml;
	using Environment = System.Environment;

    /// <summary>
    /// migration file as specified in a migration template
    /// </summary>
    public partial class Migration			
    {
		/// <summary>
		/// Result of GetCheckBoxMatch: the destination text chosen and whether it is the on value;
		/// MigrateField turns isChecked into the change types check_checked or check_unchecked.
		/// </summary>
		public class CheckBoxMatchInfo
		{
			public string text = null; // text equivalent to value where checkbox is checked resp. not
			public bool isChecked = false;
		}

		/// <summary>
		/// Lazily built tables, created on the first call of their getters and then reused by every
		/// instance.
		/// </summary>
		private static Hashtable _mappingTypes = null;
		private static Hashtable _nonNumberCharsToReplace = null;
	
		/// <summary>
		/// A key's presence makes a mapping type valid, and its value separates plain "text" (empty
		/// string) from types needing conversion ("special"). Looking up an unknown type gives null
		/// from the Hashtable, which MappingType reads as invalid; lookups are case-sensitive, so
		/// "Text" is not valid.
		/// </summary>
		public static Hashtable MappingTypes()
		{
            if (_mappingTypes == null)
            {
                _mappingTypes = new Hashtable();
                _mappingTypes["text"] = "";
                _mappingTypes["check"] = _mappingTypes["date / time"] =
                    _mappingTypes["special text"] = _mappingTypes["special"] = "special";
            }
            return _mappingTypes;
		}

		// types different from "text": "check", "date / time", "special"
		private static bool MappingType(string aType, bool aSpecial)
		{
			// The empty string is not a key, so a null or empty type is invalid in both modes;
			// GetAndTestMappings reports it as a missing mapping type.
			if (aType == null) aType = ""; // means "text"
			// Normal mode accepts any key; special mode accepts only keys whose value is
			// "special", e.g. "check" gives true and "text" gives false.
			return aSpecial == false ? MappingTypes()[aType] != null // normal check
			                                      :
				"special".Equals(MappingTypes()[aType]);
		}

		public static bool MappingType(string aType) {return MappingType(aType, false);}
		public static bool SpecialMappingType(string aType) {return MappingType(aType, true);}
		
        public event WorkProgressEventHandler FileMigrationStatusChanged;

        /// <summary>
        /// Called by Progress and at the start of each file with the running counter and the total;
        /// the null check skips raising the event when nobody has subscribed.
        /// </summary>
        protected virtual void OnFileMigrationStatusChanged(WorkProgressEventArgs e)
        {
            if (FileMigrationStatusChanged != null)
                FileMigrationStatusChanged(this, e);
        }

        public event FolderProgressEventHandler FolderMigrationStatusChanged;

        /// <summary>
        /// Fire the FolderMigrationStatusChanged event.
        /// </summary>
        protected virtual void OnFolderMigrationStatusChanged(FolderProgressEventArgs e)
        {
            // Check if anybody is listening to us
            if (FolderMigrationStatusChanged != null)
                // Call the listeners
                FolderMigrationStatusChanged(this, e);
        }

		// ---------------------------------------------------------

        //_filterPattern: stores the filter pattern to be used when retrieving files for display. It will force that only files with the provided extensions will be displayed in the application.
		private IMigrationPattern _migrationPattern = null;
		private string _filterPattern = "migration schema files (*.mtpl)|*.mtpl";
		private bool _blnProcessing = true;
        
        /// <summary>
        /// Reset for each destination file in MigrateFileContent_NoErrSummary: the size comes from
        /// ComputeProgressSize and the counter grows through Progress.
        /// </summary>
        private int _progressCounter = 0;
        private int _progressSize = 0;
        /// <summary>
        /// Scratch diagnostics for one field, cleared at the start of every MigrateField call:
        /// "last_error" holds the single latest error string and "warnings" an ArrayList of
        /// messages.
        /// </summary>
        public Hashtable _errors = new Hashtable();
		/// <summary>
		/// Must be assigned before any migration runs; most methods call it without a null check,
		/// and only SetErrorReportContext tests it.
		/// </summary>
		public frmProgress progress = null;

		public Migration(string strMigrationSchema, bool aAskOvrAll)
		{			
			// The pattern kind comes from the application settings, not from the schema file;
			// loadFromFile then fills it from that file.
			_migrationPattern = MigrationFactory.getMigration(ApplicationSettings.getMigrationType());
			_migrationPattern.loadFromFile(strMigrationSchema);
			
			// With aAskOvrAll false the overwrite mode starts as "overwriteAll", so MayOverwrite
			// never asks; true leaves it empty, meaning ask for each existing destination.
			_OvrwrOrSkipAll = aAskOvrAll ? "" : "overwriteAll";
		}

		// constructor for "early-bound" life
		public Migration()
		{
		}

        public string FilterPattern
        {
            get { return _filterPattern; }
        }

        public IMigrationPattern GetMigrationPattern()
        {
            return _migrationPattern;
        }

        public bool Processing
        {
            get { return _blnProcessing; }
        }

		#region Pure checkbox migration
		
		// concentrates all knowledge about comparisons done in case of checkbox field
        private static bool Matches(string aText1, string aText2, bool aCI)
        {
			// Both sides are trimmed before comparing, so "  Yes" and "Yes " are equal; aCI
			// selects a case-insensitive comparison.
			return Utils.EqualStrings(aText1.Trim(), aText2.Trim(), aCI);
		}

		// can return null if no mapping can be done (diagnostic in aErrors), otherwise returns info based on
		// o-value and c-value matching
		public static CheckBoxMatchInfo GetCheckBoxMatch(string aText, Hashtable aAttrs, Hashtable aErrors)
		{
			Assert(aText != null); Assert(aAttrs != null); Assert(aErrors != null);
			string match = null;

			// srcOnValue and srcOffValue are optional; the srcOnCaseIns / srcOffCaseIns keys
			// switch case-insensitive matching on by their mere presence, whatever their value,
			// and both destination values are read unconditionally.
			object o = aAttrs["srcOnValue"], c = aAttrs["srcOffValue"];
			string ov = o == null ? null : o.ToString(), cv = c == null ? null : c.ToString();
			bool oc = aAttrs["srcOnCaseIns"] != null, cc = aAttrs["srcOffCaseIns"] != null;
			string destOnValue = aAttrs["destOnValue"].ToString(), destOffValue = aAttrs["destOffValue"].ToString();
			
			// With only one source value given, the other destination value is the fallback for
			// everything that does not match, so no error arises: srcOnValue "x" and text "y" give
			// destOffValue.
			if (cv == null)  // only o-value given
				match = Matches(aText, ov, oc) ? destOnValue : destOffValue;
			else if (ov == null) // only c-value given
				match = Matches(aText, cv, cc) ? destOffValue : destOnValue;
			else if (aText.Equals(ov)) // both given, exact match
				match = destOnValue;
			else if (aText.Equals(cv)) // both given, exact match
				match = destOffValue;
			else if (Matches(aText, ov, oc)) // both given, CI match
				match = destOnValue;
			else if (Matches(aText, cv, cc)) // both given, CI match
				match = destOffValue;
			else
			{
				// Last resort ignores the CI flags. Exactly one case-insensitive hit gives a
				// warning and that side; both or neither is an error, and match stays null.
				// Example: on "Yes", off "no", no flags, text "YES" gives "No exact match." and
				// destOnValue.
				bool match1 = Matches(aText, ov, true);
				bool match2 = Matches(aText, cv, true);
				if (match1 != match2)
				{
					ReportWarning(aErrors, "No exact match.");
					match = match1 ? destOnValue : destOffValue;
				}
				else ReportError(aErrors, match1 ? "Both values match CI, none matches exactly." : "No match.");
			}

			// Null means the error is already in aErrors, and the caller writes nothing.
			if (match == null) return null;
			else
			{
				CheckBoxMatchInfo info = new CheckBoxMatchInfo();
				info.text = match;
				// isChecked is derived from the chosen text, so it is true whenever that text
				// equals destOnValue.
				info.isChecked = match.Equals(destOnValue);
				return info;
			}
		}
		
		#endregion
		
		private static bool TimeElem(string aElem)
		{
			Assert(aElem != null);
			// Time kinds decide where an am / pm marker may follow and which default a missing
			// item gets later (0 for time items, 1 for month and day).
			return aElem.Equals("hour") || aElem.Equals("minute") || aElem.Equals("second");
		}

		private static void ReportError(Hashtable aErrors, string aMsg)
		{
			Assert(aErrors != null); Assert(aMsg != null);
			// Only one error is kept, since a later call overwrites it; callers test "last_error"
			// after each step and stop, so in practice the first error survives.
			aErrors["last_error"] = aMsg;
		}

		private static void ReportWarning(Hashtable aErrors, string aMsg)
		{
			Assert(aErrors != null); Assert(aMsg != null);
			// Warnings accumulate in call order in an ArrayList created by the first warning;
			// MigrateField reports them after the error.
			if (aErrors["warnings"] == null) aErrors["warnings"] = new ArrayList();
			ArrayList errors = (ArrayList)aErrors["warnings"];
			errors.Add(aMsg);
		}
		
		private static string BuildDateTimeItem(int aValue, string aFormat, string aItem, Hashtable aError)
		{
			Assert(aValue >= 0);
			Assert(aFormat != null);
			// The format is a digit count as text, and a leading '0' requests zero padding: "02"
			// converts to 2. Value 7 gives "07" with "02" but "7" with "2"; 123 with "2" gives
			// "23", plus a truncation warning naming aItem when an item name is given.
			int nrPos = Convert.ToInt16(aFormat); // 0..4; IsNumeric(aFormat) assured by mapping dialog
			
			string value = aValue.ToString();
			
			// truncate if nrPos is too small
			if (value.Length > nrPos)
			{
				if (aItem != null)
					ReportWarning(aError, Utils.BigInitLetter(aItem) + " truncated.");
				// Truncation keeps the rightmost nrPos digits.
				value = value.Substring(value.Length - nrPos);
			}
			// expand to more positions if needed
			else if (value.Length < nrPos && aFormat[0] == '0')
				value = "00000000".Substring(0, nrPos - value.Length) + value;
			
			return value;
		}
		
		/// <summary>
		/// Without an item name no truncation warning is issued; BuildYear uses this where it
		/// reports its own year warnings.
		/// </summary>
		private static string BuildDateTimeItem(int aValue, string aFormat)
		{
			return BuildDateTimeItem(aValue, aFormat, null, null);
		}
		
		// aYear >= 1; result: >= aYear, <= 9999
		private static int MaximalYear(int aYear, int aNrPos)
		{
			// For two digits: the current year plus 10, capped at 9999. For three: becomes_100 is
			// the next multiple of 100 strictly above aYear (aYear - aYear % 100 + 100), taken if
			// more than 50 years ahead, else the one after; 1234 gives 1300, while 1280 (only 20
			// away) gives 1400.
			Assert(aYear >= 1);
			Assert(aNrPos == 2 || aNrPos == 3);
			
			if (aNrPos == 2)
				return aYear+10 > 9999 ? 9999 : aYear+10;
			
			int becomes_100 = aYear - (aYear % 100 - 100);
			return becomes_100 - aYear > 50 ? becomes_100 : becomes_100 + 100;
		}
		
		// aNrPos should be minimal; aYear >= 0 (aYear == 0 only for 4 digit years)
		private static int ExpandYear(int aYear, int aNrPos)
		{
			Assert(aYear >= 0); Assert(aNrPos >= 2 && aNrPos <= 4);
			
			// Four-digit years are already complete and are returned unchanged.
			if (aNrPos == 4)
			{
				Assert(aYear > 0);
				return aYear;
			}
			
			// With Utils.Exp(10, n) taken as ten to the n, as the variable name states, the short
			// year is placed in the current block of 100 (or 1000) years.
			int ten_to_nr_pos = Utils.Exp(10, aNrPos);
			Assert(aYear < ten_to_nr_pos);
			int year = DateTime.Now.Year, max_year = MaximalYear(year, aNrPos);
			// If that lies beyond MaximalYear it moves back one block. With a current year of 1234
			// and two digits: maximum 1244, so 95 becomes 1295, which is too late, hence 1195; 40
			// becomes 1240 and stays. A result of 0 becomes ten_to_nr_pos.
			int result = year / ten_to_nr_pos * ten_to_nr_pos + aYear;
			
			if (result > max_year && result > ten_to_nr_pos)
				result -= ten_to_nr_pos;
			else if (result == 0)
				result = ten_to_nr_pos;
				
			Assert(result >= 1);
			Assert(result <= 9999);
			return result;
		}
		
		// implies (aYear <= MaximalYear(aYear, aNrPos) && not too small)
		private static bool InSecureInterval(int aYear, int aNrPos)
		{
			Assert(aYear >= 1); Assert(aYear <= 9999);
			Assert(aNrPos == 2 || aNrPos == 3);
			// The accepted window runs from the maximal year back five tenths of a block: with a
			// current year of 1234, two digits allow 1194..1244, and three digits allow 800..1300.
			int max_year = MaximalYear(DateTime.Now.Year, aNrPos);
			int min_year = max_year - Utils.Exp(10, aNrPos - 1) * 5;
			
			return aYear <= max_year && aYear >= min_year;
		}
		
		/// <summary>
		/// Formats a year for the destination width while warning where the short and long readings
		/// of the year could differ.
		/// </summary>
		private static string BuildYear(int aYear, string aSrcFormat, string aDestFormat, Hashtable aError)
		{
			Assert(aYear >= 0); Assert(aYear <= 9999);
			Assert(aSrcFormat != null);
			Assert(aDestFormat != null);

			// Source and destination formats are digit counts 2..4.
			int src_nr_pos = Convert.ToInt16(aSrcFormat); // 2..4; IsNumeric assured by mapping dialog
			Assert(src_nr_pos >= 2 && src_nr_pos <= 4); // IsNumeric assured by mapping dialog
			
			int dest_nr_pos = Convert.ToInt16(aDestFormat); // 2..4; IsNumeric assured by mapping dialog
			Assert(dest_nr_pos >= 2 && dest_nr_pos <= 4);
			
			string yearAsString = aYear.ToString();
			int yearAsStringLength = yearAsString.Length;
			
			// A year with more digits than the source format promises (1987 under source "2") is
			// treated with its real length; the warning is given only when it still fits the
			// destination.
			if (yearAsStringLength > src_nr_pos)
			{
				if (yearAsStringLength <= dest_nr_pos)
					ReportWarning(aError, "Year exceeds source format.");
				src_nr_pos = yearAsStringLength; // 3 -> 4
			}

			// at least src format has enough positions for the year to be represented -> use
			if (src_nr_pos >= dest_nr_pos)
			{
				// A source at least as wide as the destination prints aYear directly, keeping the
				// rightmost digits. For 1987 with source 4 and destination 2 the output is "87",
				// with "Year changed value by truncation." if 87 expands to another year under the
				// current-century rule, else "Year truncated.".
				if (yearAsStringLength > dest_nr_pos)
				{
					int truncated_year = aYear % Utils.Exp(10, dest_nr_pos);
					if (ExpandYear(aYear, src_nr_pos) != ExpandYear(truncated_year, dest_nr_pos))
						ReportWarning(aError, "Year changed value by truncation.");
					else
						ReportWarning(aError, "Year truncated.");
				}
				return BuildDateTimeItem(aYear, aDestFormat);
			}

			// A narrower source is expanded first (95 becomes 1195 with a current year of 1234)
			// and warned about if it lies outside the secure window, then reduced modulo the
			// destination width, e.g. destination "4" gives "1195".
			int year = ExpandYear(aYear, src_nr_pos);

			if (!InSecureInterval(year, src_nr_pos))
				ReportWarning(aError, "Source year outside security interval.");
			
			// dest pos smaller than src: cut
			return BuildDateTimeItem(year % Utils.Exp(10, dest_nr_pos), aDestFormat, "year", aError);
		}
		
		/// <summary>
		/// Parse result: dateTime maps each date / time kind to an int, with -1 for absent, plus
		/// the am / pm flags and the source year width.
		/// </summary>
		private class ParseSrcDateTimeStruct
		{
			public Hashtable dateTime = null;
			public bool am = false, pm = false;
			public string srcYearFormat = null; // 2...4; default: 4
		}
				
		/// <summary>
		/// Maps the source text onto the ordered source format items. Each number fills the next
		/// year / month / day / hour / minute / second slot, a month name can fill a month slot,
		/// and am / pm after a time number is recorded. Literal separators in the format are
		/// dropped, so punctuation in the text is skipped rather than matched.
		/// </summary>
		private static ParseSrcDateTimeStruct ParseSrcDateTime(string aText, ArrayList aSrcInfo, 
			Hashtable aSrcMonths, Hashtable aErrors)
		{
			Assert(aText != null); Assert(aSrcInfo != null); 
			Assert(aErrors != null);
			
			Hashtable dateTime = new Hashtable();
			// Every kind starts at -1, meaning not present in the text; ConvertDateTime tests -1
			// to detect missing items.
			foreach (string str in frmMapAsDateTime._dtItem)
				dateTime[str] = -1;
			bool am = false, pm = false; // hour indications
			string srcYearFormat = null;
			
			// return value
			ParseSrcDateTimeStruct aResult = null;

			// Blank input is an error rather than an empty result.
			if (aText.Trim().Equals(""))
			{
				ReportError(aErrors, "Date empty.");
				return null;
			}
			
			
			// Preparing date / time elements
			
			ArrayList elems = Utils.SplitNumbers(aText.Trim());
			
			// pruning irrelevant source info
			ArrayList srcInfo2 = new ArrayList();
            // Keeps only items naming a date / time kind and remembers the source year width,
            // which stays null when the format has no year.
            int i = 0;
            while (i < aSrcInfo.Count)
            {
                string[] item = (string[])aSrcInfo[i];
                Assert(item.Length == 2);
                if (item[0] != null)
                {
                    if (dateTime.ContainsKey(item[0]))
                        srcInfo2.Add(item);
                    if (item[0].Equals("year"))
                      srcYearFormat = item[1];
                }
                i++;
            }
			
			aSrcInfo = srcInfo2;

			int countSrcItems = 0;
			
			// parsing elems
			
			for (int a = 0; a < elems.Count; a++)
			{
				// handling month text
                if (aSrcMonths != null && countSrcItems < aSrcInfo.Count)
                {
                    // When the next slot is a month and month names exist, the remaining text is
                    // rejoined and matched against the names. The rest of elems is rebuilt as the
                    // matched name plus a fresh split of what follows it, and continue skips past
                    // the name. The month number is the match index plus one.
                    if (((string[])aSrcInfo[countSrcItems])[0].Equals("month"))
                    {
                        countSrcItems++;
                        string month_text_and_other_elems = "";
                        for (int i2 = a; i2 < elems.Count; i2++)
                            month_text_and_other_elems += (string)elems[i2];
                        Hashtable month_match_table = frmMapAsDateTime.GetMatchingMonth(month_text_and_other_elems, aSrcMonths, true);
                        if (month_match_table["error"] != null)
                        {
                            ReportError(aErrors, (string)month_match_table["error"]);
                            return null;

                        }
                        frmMapAsDateTime.MatchingMonthInfo month_match = (frmMapAsDateTime.MatchingMonthInfo)month_match_table["info"];
                        dateTime["month"] = month_match.month + 1;
                        elems.RemoveRange(a, elems.Count - a);
                        elems.Add(month_text_and_other_elems.Substring(month_match.pos, month_match.len));
                        string other_elems = month_text_and_other_elems.Substring(month_match.pos + month_match.len);
                        elems.AddRange(Utils.SplitNumbers(other_elems.Trim()));
                        continue;
                    }
                }

				string elem = (string)elems[a];
				
				// handling numbers
				if (Char.IsDigit(elem[0]))
				{
					Assert(countSrcItems <= aSrcInfo.Count);
					// More numbers than slots end parsing with a warning; the extra numbers are
					// ignored.
					if (countSrcItems == aSrcInfo.Count)
					{
						ReportWarning(aErrors, "Excess numbers in source value.");
						break;
					}
					string[] srcItem = (string[])aSrcInfo[countSrcItems++];
					
					try
					{
						// Numbers outside the Int16 range throw in Convert.ToInt16 and become "…
						// too big." errors; smaller out-of-range values, such as 99 for a month,
						// are caught in ConvertDateTime.
						dateTime[srcItem[0]] = (int)Convert.ToInt16(elem);
					}
					catch
					{
						string big_name = Utils.BigInitLetter(srcItem[0]);
						ReportError(aErrors, big_name + " too big."); return null;
					}
					
					// A time number that follows an am / pm marker shows the marker belonged
					// elsewhere, so it is dropped with a warning.
					if (TimeElem(srcItem[0]))
						if (am || pm)
						{
							ReportWarning(aErrors, "Misplaced " + (am ? "am" : "pm") + ".");
							am = pm = false;
						}
				}
				// handling "am" or "pm"
				else 
				{
					string elem2 = elem.Trim().ToUpper();
					bool elem_am = elem2.StartsWith("AM"), elem_pm = elem2.StartsWith("PM");
					
					// maybe am / pm for hour
					if (elem_am || elem_pm)
					{
						// "AM" or "PM" counts only when it stands alone or is followed by a
						// non-letter ("AM." yes, "AMX" no) and the last filled slot is a time
						// item, as in "7 pm" for a format with an hour; other text is ignored.
						bool am_pm_ok = elem2.Length == 2 || !Char.IsLetter(elem2[2]);
						if (am_pm_ok)
							if (countSrcItems == 0)
								am_pm_ok = false;
							else
							{
								string prev_elem_kind = ((string[])aSrcInfo[countSrcItems-1])[0];
								if (!TimeElem(prev_elem_kind)) am_pm_ok = false;
							}
						if (am_pm_ok)
							if (elem_am) am = true; else pm = true;
					}
				}
			}
						
			aResult = new ParseSrcDateTimeStruct();
			aResult.dateTime = dateTime;
			aResult.am = am;
			aResult.pm = pm;
			aResult.srcYearFormat = srcYearFormat;
			return aResult;
		}
		
		// modifying aErrors only if conversion successful and if there are warnings;
		// can return null: conversion error, diagnostic in aErrors
		public static string ConvertDateTime(string aText, Hashtable aAttrs, Hashtable aErrors)
		{
			return ConvertDateTime(aText, aAttrs, aErrors, null);
		}

		// same as ConvertDateTime, only that if aPrevValues is not null and contains proper values 
		// for required source fields, these are used; otherwise required fields are supplied
		// with proper values (if something is wrong, diagnostic is given)
		public static string ConvertDateTime(string aText, Hashtable aAttrs, Hashtable aErrors, Hashtable aPrevValues)
		{
			// The error table must start without "last_error", because every step tests that key
			// to decide whether to stop.
			Assert(aText != null); Assert(aAttrs != null); 
			Assert(aErrors != null); Assert(aErrors["last_error"] == null);
 			
			// srcValue and destValue hold the formats, each parsed into an "info" list of [kind,
			// text] pairs where a null kind marks literal text; month-name tables are optional.
			string srcFormat = Utils.String(aAttrs["srcValue"]);
			Hashtable srcMonths = frmMapAsDateTime.MonthsHash(aAttrs, "src");
			Hashtable src = frmMapAsDateTime.ParseDateTime("src", srcFormat, srcMonths);
			if (src["error"] != null)
			   { ReportError(aErrors, (string)src["error"]); return null; }
			   
			string destFormat = Utils.String(aAttrs["destValue"]);
			Hashtable destMonths = frmMapAsDateTime.MonthsHash(aAttrs, "dest");
			Hashtable dest = frmMapAsDateTime.ParseDateTime("dest", destFormat, destMonths);
			if (dest["error"] != null)
			   { ReportError(aErrors, (string)dest["error"]); return null; }

			ArrayList srcInfo = (ArrayList)src["info"], destInfo = (ArrayList)dest["info"];

			ParseSrcDateTimeStruct struc = ParseSrcDateTime(aText, srcInfo, srcMonths, aErrors);
			if (struc == null) return null;
			Hashtable dateTime = struc.dateTime;
			bool am = struc.am, pm = struc.pm;
			string srcYearFormat = struc.srcYearFormat;
			
			// making table of required items (i.e. mentioned in source mapping)
			Hashtable required = new Hashtable();
            // Kinds named in the source format; only the presence of a key matters.
            int i = 0;
            while (i < srcInfo.Count)
            {
                string[] item = (string[])srcInfo[i];
                Assert(item.Length == 2);
                if (item[0] != null)
                    required[item[0]] = "req";
                i++;
            }
			
			
			// Evaluating source date / time elements
			
			int srcYear  = (int)dateTime["year"], srcMonth  = (int)dateTime["month"];
			int srcDay   = (int)dateTime["day"],  srcHour   = (int)dateTime["hour"];
			int srcMinute = (int)dateTime["minute"], srcSecond = (int)dateTime["second"];
			
			// test max values
			Hashtable maxValues = new Hashtable();
			// Range checks per kind: month or day 0 is an error, and year 0 only for four-digit
			// source years. The first error stops the conversion.
			maxValues["year"] = 9999; maxValues["month"] = 12; maxValues["day"] = 31;
			maxValues["hour"] = 23; maxValues["minute"] = maxValues["second"] = 59;
			foreach (string str in frmMapAsDateTime._dtItem)
			{
				int max = (int)maxValues[str], val = (int)dateTime[str];
				if (val > max) ReportError(aErrors, Utils.BigInitLetter(str) + " too big.");
				else if (val == 0 && (str == "month" || str == "day"))
					ReportError(aErrors, Utils.BigInitLetter(str) + " equals 0.");
				else if (val == 0 && str == "year" && Convert.ToInt16(srcYearFormat) == 4)
					ReportError(aErrors, "Year equals 0.");
				if (aErrors["last_error"] != null) return null;
			}
			
			// Ordering rules: month or day need a year, a year is needed if the format requires
			// it, day needs month, and at least a year or an hour must be present. Only the first
			// failing rule is reported.
			if ((srcMonth > -1 || srcDay > -1) && srcYear == -1) // "year" must precede "month" and "day"
				ReportError(aErrors, "Year missing.");
			else if (srcYear == -1 && required["year"] != null)
				ReportError(aErrors, "Required source year missing."); 
			else if (srcMonth == -1 && srcDay > -1) // "month" must precede "day"
				ReportError(aErrors, "Month missing.");
			else if (srcYear == -1 && srcHour == -1) // no source date / time
				ReportError(aErrors, "All source date / time elements missing.");
			if (aErrors["last_error"] != null) return null;
			
			// required src elements missing?
			string req_str = "";
			// Missing required items give only a warning, since values saved in aPrevValues may
			// supply them below.
			foreach (string str in frmMapAsDateTime._dtItem)
				if ((int)dateTime[str] == -1 && required[str] != null)
					req_str = req_str + " " + str;
			if (!req_str.Equals(""))
				ReportWarning(aErrors, "Required source elements missing:" + req_str + ".");
			
			if (srcHour > 12)
			{
				if (am) ReportWarning(aErrors, srcHour.ToString() + " not an am hour.");
			}
			if (srcHour == 0)
			{
				if (pm) ReportWarning(aErrors, "0 not a pm hour.");
			}
			// Converts to 24 hours: 12 am becomes 0 and 1..11 pm gain 12, so 7 pm becomes 19; 12
			// pm and hours above 12 stay. Am with an hour above 12, or pm with hour 0, only warns.
			dateTime["hour"] = 
				srcHour == 12 && am ? 0 :
				(srcHour > 0 && srcHour < 12 && pm ? srcHour + 12 : srcHour);
			
			// Saving previously successfully evaluated source data
			if (aPrevValues != null)
			{
				// clear previous source data that could be evaluated in last call
				string prevFormat = (string)aPrevValues["format"];
				// aPrevValues keeps the latest date part and time part seen for one destination
				// path, so a date field and a separate time field can build one value; a changed
				// destination format between calls only warns.
				if (prevFormat != null && !destFormat.Equals(prevFormat))
					ReportWarning(aErrors, "Different date / time formats for destination field.");
				aPrevValues["format"] = destFormat;

				// saving actual source values
				if ((int)dateTime["year"] != -1)
				{
					Assert(required["year"] != null);
					// Parts are saved in groups: a present year also saves month and day (even if
					// -1), and a present hour saves minute and second.
					aPrevValues["year"] = dateTime["year"];
					aPrevValues["month"] = dateTime["month"];
					aPrevValues["day"] = dateTime["day"];
					aPrevValues["yearFormat"] = srcYearFormat;
				}
				if ((int)dateTime["hour"] != -1)
				{
					Assert(required["hour"] != null);
					aPrevValues["hour"] = dateTime["hour"];
					aPrevValues["minute"] = dateTime["minute"];
					aPrevValues["second"] = dateTime["second"];
				}
			}
			
			
			// Preparing destination date / time elements
			
			Hashtable destItems = new Hashtable();
			// Am / pm output is enabled by the AM / PM attributes; later the uppercase keys win
			// over the _small ones when both are set.
			bool useAM = aAttrs["AM"] != null || aAttrs["AM_small"] != null
			          ,usePM = aAttrs["PM"] != null || aAttrs["PM_small"] != null;

			// Using actual source data if available (stored in aPrevValues if error occurs)
            int j = 0;
            // Collects only kinds that appear in the destination format; an item missing from this
            // source (-1) falls back to its saved value, and the year width then follows the saved
            // year.
            while (j < destInfo.Count)
            {
                string[] item = (string[])destInfo[j];
                Assert(item.Length == 2);
                if (item[0] != null)
				{

					if (dateTime.ContainsKey(item[0]))
					{
						destItems[item[0]] = dateTime[item[0]];
						if ((int)dateTime[item[0]] == -1 && aPrevValues != null) 
						{
							destItems[item[0]] = aPrevValues[item[0]];
							if (item[0].Equals("year")) srcYearFormat = (string)aPrevValues["yearFormat"];
						}
					}
				}
                j++;
            }
			
			// Evaluate or supply "missing" destination items
			bool any_required_missing = true;
			// Gaps are filled: year stays -1, time items become 0, month and day 1.
			// any_required_missing stays true unless some destination item has a real value and is
			// also a source item, so a destination showing only an hour fails for a source with
			// only a date.
			foreach (string str in frmMapAsDateTime._dtItem)
			{
				if (destItems[str] != null)
				{
					if ((int)destItems[str] == -1)
						destItems[str] = str.Equals("year") ? -1 : TimeElem(str) ? 0 : 1; 
					else if (required[str] != null) 
						any_required_missing = false;
				}
			}
			
			if (any_required_missing)
			{
				ReportError(aErrors, "All required destination date / time elements missing.");
				return null;
			}
			
			object yearObj = destItems["year"], monthObj = destItems["month"], dayObj = destItems["day"];
			// date elements first
			
			// these checks may fail
			if (yearObj != null && (int)yearObj != -1)
			{
				// The calendar date is checked with DateTime after expanding the year to the wider
				// of the source year width and the year's digit count; absent month or day count
				// as 1. Day 31 with month 2 gives "Invalid date.".
				int year = (int)yearObj, month = (monthObj == null ? 1 : (int)monthObj)
				    ,day = (dayObj == null ? 1 : (int)dayObj);
				int destYearFormat = Convert.ToInt16(srcYearFormat),
				    destYearFormat2 = year.ToString().Length;
				if (destYearFormat2 > destYearFormat) destYearFormat = destYearFormat2;
				year = ExpandYear(year, destYearFormat);
				try
				{
					DateTime date = new DateTime(year, month, day);
				}
				catch
				{
					ReportError(aErrors, "Invalid date.");
					return null;
				}
			}
			
			// hour indications
			if (destItems["hour"] != null)
			{
				// Back to 12 hours only when markers are on: hours 12..23 disable AM, others
				// disable PM; 0 with AM becomes 12 and 13..23 with PM lose 12. So 19 gives 7 and
				// "pm", 0 gives 12 and "am", 12 stays 12 with "pm".
				int dest_hour = (int)destItems["hour"];
				if (dest_hour >= 12) useAM = false; else usePM = false;
				destItems["hour"] = dest_hour == 0 && useAM ? 12 : (dest_hour > 12 && usePM ? dest_hour - 12 : dest_hour);
			}

			// position of "am"/"pm" in destInfo (-1 irrelevant)
			int ampm_pos = -1;
			// ampm_pos ends as the index of the last time item in the destination format; the
			// marker is appended right after that item's text.
			int k = 0;
            while (k < destInfo.Count)
            {
                string[] item = (string[])destInfo[k];
                if (item[0] != null && dateTime.ContainsKey(item[0]) && TimeElem(item[0]))
                    ampm_pos = k;
                k++;
            }
			
			// Construct destination value for mapping
			string dest_val = "";
			int pos = 0;
            // Walks the destination items in order: literals are copied, an absent year is written
            // as "0", a month becomes its name when destination names exist, and other items use
            // digit formatting with truncation warnings.
            while (pos < destInfo.Count)
            {
                string[] item = (string[])destInfo[pos];
                if (item[0] == null)
                    dest_val += item[1];
                else if (dateTime.ContainsKey(item[0]))
                {
                    int destNr = (int)destItems[item[0]];
                    string destString = "";
                    if (item[0].Equals("year"))
                    {
                        if (destNr == -1) destString = "0";
                        else
                        {
                            // Year warnings are kept only when the year came from this call's
                            // source; for a year taken from aPrevValues they go to a discarded
                            // table.
                            Hashtable error = (int)dateTime["year"] != -1 ? aErrors : new Hashtable();
                            destString = BuildYear(destNr, srcYearFormat, item[1], error);
                        }
                    }
                    else if (item[0].Equals("month") && destMonths != null)
                        destString = destMonths[frmMapAsDateTime._months[destNr-1]].ToString();
                    else destString = BuildDateTimeItem(destNr, item[1], item[0], aErrors);
                    dest_val += destString;
                }
                if (useAM && pos == ampm_pos)
                    dest_val += aAttrs["AM"] != null ? "AM" : "am";
                if (usePM && pos == ampm_pos)
                    dest_val += aAttrs["PM"] != null ? "PM" : "pm";
                pos++;
            }
			return dest_val;
		}
		
		#region RemovalOrReplacementAndWarning
		
        // dialects are not handled!
		private static Hashtable GetNonNumberCharsToReplace() 
		{
			// Maps look-alike letters to digits, e.g. 'O' and 'D' to '0', 'l' to '1', 'S' to '5'.
			if (_nonNumberCharsToReplace == null)
			{
				Hashtable hash = new Hashtable();
                hash['l'] = hash['i'] = hash['I'] = '1';
                hash['z'] = hash['Z'] = '2';
                hash['s'] = hash['S'] = '5';
                hash['G'] = '6';
                hash['B'] = '8';
                hash['o'] = hash['O'] = hash['D'] = '0';

			    _nonNumberCharsToReplace = hash;
			}
			return _nonNumberCharsToReplace;
		}
		
		// according to docu of Double.Parse(string) except dialect specific things!
		private static bool IsNotDecDigitOrSep(char aChar) 
		{
			// True for everything except ASCII digits, '.' and ','; those are the characters
			// RemoveCharacters drops.
			return !('0' <= aChar && aChar <= '9' || aChar == '.' || aChar == ',');
		}
		
		private static object Order(object aCharObj)
		{
			char c = (char)aCharObj;
			// Sort key placing each lowercase letter just after its uppercase form: 'S' gives 83
			// and 's' 83.5, so lists read "S, s"; other characters sort by code.
			if ('a' <= c && c <= 'z')
				return (double)(c + 'A' - 'a') + 0.5;
			return (double)c;
		}
		
		// NumToTest: {dot | comma | dot-or-comma | whitespace}
		// test if decimal separator ok and remove
		private static string RemoveOrReplaceNonNumberChars(string aText, Hashtable aErrors)
		{
			Assert(aText != null); Assert(aErrors != null);
			Assert(aErrors["last_error"] == null);
		
			// first replace some characters with 0 ... 9
			Hashtable replacedHash = new Hashtable(), removedHash = new Hashtable();
			Hashtable hash = GetNonNumberCharsToReplace();
            // Replacement runs before removal, so 'O' becomes '0' instead of being removed; the
            // two hashes collect what was affected, for the warnings.
            aText = Utils.ReplaceCharacters(aText, hash, replacedHash);
            aText = Utils.RemoveCharacters(aText, (Utils.ConditionForRemoveChar)IsNotDecDigitOrSep, removedHash);
			// The code reads replacedHash as mapping each replaced character to its digit and
			// groups the characters by digit, ordered with the Order key: "l2I" gives
			// "Non-numerical characters replaced: I, l -> 1.".
			if (replacedHash.Count > 0)
			{
				string text = "Non-numerical characters replaced: ";
				SortedList sorted = new SortedList();
				foreach (char c in replacedHash.Keys)
				{
					object cObj = replacedHash[c];
					ArrayList al = (ArrayList)sorted[cObj];
					if (al == null) sorted[cObj] = al = new ArrayList();
					al.Add(c);
				}
				for (int i = 0; i < sorted.Count; i++)
				{
					if (i > 0) text = text + "; ";
					SortedList order = Utils.Order((ArrayList)sorted.GetByIndex(i), 
						(Utils.OrderFunction)Order);
					for (int j = 0; j < order.Count; j++)
					{
						if (j > 0) text = text + ", ";
						text = text 
						     + new String((char)order.GetByIndex(j), 1);
					}
					text = text + " -> " + new String((char)sorted.GetKey(i), 1);
				}
				text += ".";
			    ReportWarning(aErrors, text);
			}

			// Each removed character is listed once in Order order, e.g. "Non-numerical characters
			// removed: $, %.".
			if (removedHash.Count > 0)
			{
				SortedList order = Utils.Order(removedHash.Keys, (Utils.OrderFunction)Order);
				string text = "Non-numerical characters removed: ";
				for (int i = 0; i < order.Count; i++)
				{
					if (i > 0) text = text + ", ";
					text += new String((char)order.GetByIndex(i), 1);
				}
				text += ".";
			    ReportWarning(aErrors, text);
			}
			
			return aText;
		}
		
		// if successful: remove whitespace and change decimal separator to dot, test validity,
		// if problems: report errors in aErrors
		public static string TreatDotsAndCommas(string aText, string aDecSep, Hashtable aErrors)
		{
			Assert(aText != null); Assert(frmMapAsSpecialText.DecSepOK(aDecSep));
			Assert(aErrors != null); Assert(aErrors["last_error"] == null);
			
			// With "none" every dot and comma is a thousands mark and is deleted, so "1.234"
			// becomes "1234"; having both kinds only warns.
			if (aDecSep.Equals("none"))
			{
				if (aText.IndexOf(".") >= 0 && aText.IndexOf(",") >= 0)
					ReportWarning(aErrors, "Both '.' and ',' found in integer field.");
				aText = aText.Replace(".", ""); aText = aText.Replace(",", "");
			}
			else
			{
				// Otherwise the chosen separator may occur once and becomes '.', and the other one
				// is deleted: "1.234,5" with "comma" gives "1234.5", while "1,2,3" gives an error
				// and null.
				string decSepChar = aDecSep.Equals("dot") ? "." : ",";
				if (Utils.NrOfOccurences(aText, decSepChar) > 1)
					{ ReportError(aErrors, "Decimal separator occurs more than once."); return null; }
				string otherSepChar = aDecSep.Equals("dot") ? "," : ".";
				aText = aText.Replace(otherSepChar, ""); aText = aText.Replace(decSepChar, ".");
			}
			
			return aText;
		}

		#endregion
		
		public static string ConvertSpecialText(string aText, Hashtable aAttrs, Hashtable aErrors)
		{
			Assert(aText != null); Assert(aAttrs != null);
			Assert("special text".Equals(aAttrs["type"]));
			Assert(aErrors != null); Assert(aErrors["last_error"] == null);
			
			// "txtNoBlanks" only strips whitespace. "number" strips whitespace, normalises
			// separators, then fixes letters, skipping the letter step if the separator step
			// failed; the null it then returns reaches MigrateField as an empty value.
			if (aAttrs["format"].Equals("txtNoBlanks"))
				return Utils.RemoveWhitespace(aText);
			else
			{
				Assert(aAttrs["format"].Equals("number"));
				aText = Utils.RemoveWhitespace(aText);
				aText = TreatDotsAndCommas(aText, (string)aAttrs["decSeparator"], aErrors);
				if (aErrors["last_error"] == null) aText = RemoveOrReplaceNonNumberChars(aText, aErrors);
				return aText;
			}
		}
		
		private void SetErrorReportContext(string aId, string aIPPath, string aTSVType)
		{
			if (progress != null)
				progress.SetErrorReportContext(aId, aIPPath, aTSVType);
		}
		
		/// <summary>
		/// A missing destination node is skipped here, since TestDestFieldsExistence has already
		/// reported it; exceptions from the conversion are reported as run-time errors instead of
		/// ending the file.
		/// </summary>
		private void MigrateField(MigrationDocument aDoc, string aIPPath, IHTMLDocument3 aHTML, string aId,
			Hashtable aAttrs, Hashtable aChanged)
		{
			Assert(aDoc != null); Assert(aIPPath != null); Assert(aHTML != null); Assert(aId != null);
			Assert(aAttrs != null); Assert(aChanged != null);

			IXMLDOMNode ipNode = aDoc.GetNodeByPath(aIPPath);
			if (ipNode == null) return;
			
			IHTMLElement td = aHTML.getElementById(aId);
			SetErrorReportContext(aId, aIPPath, "Field");
			
			try
			{
				MigrateField(ipNode, aIPPath, td, aAttrs, aChanged, 
					MigrationPattern.Level(TSVType.Field));
			}
			catch (Exception exc)
			{
				progress.ReportError("Run-time error: " + exc.Message);
			}
		}

		/// <summary>
		/// Per-path tables of saved date / time parts live inside aChanged under a fixed key, so
		/// they last for one destination file; every part starts at -1.
		/// </summary>
		private Hashtable GetPrevValues_CreateNew(Hashtable aChanged, string aIPPath)
		{
			Assert(aChanged != null); Assert(aIPPath != null);
			
			string key = "SW_TelleRia_prevValuesHash";
			if (aChanged[key] == null) aChanged[key] = new Hashtable();
			Hashtable prev_values_by_path = (Hashtable)aChanged[key];
			Hashtable prev_values = (Hashtable)prev_values_by_path[aIPPath];

			if (prev_values == null)
			{
				prev_values_by_path[aIPPath] = prev_values = new Hashtable();
				prev_values["year"] = prev_values["month"] = prev_values["day"] = prev_values["hour"]
				                    = prev_values["minute"] = prev_values["second"] = -1;
			}
			
			return prev_values;
		}
		
		private void MigrateField(IXMLDOMNode aIPNode, string aIPPath, IHTMLElement aTD, Hashtable aAttrs,
			Hashtable aChanged, int aLevel)
		{
			Assert(aIPNode != null); Assert(aIPPath != null); Assert(aAttrs != null); Assert(aChanged != null);

			// Clearing per field keeps diagnostics of one mapping from reaching the next.
			_errors.Clear();
			
			// A missing source element still migrates, as empty text, after a warning.
			if (aTD == null) progress.ReportWarning("Source field missing.");
			string value = aTD == null ? "" : Utils.StringNZ(aTD.innerText);
			
			string multMigrated = "Multiply migrated destination field.";

			string type = Utils.String(aAttrs["type"]);
			Assert(type != null);
			type = type.Trim().ToLower();
			
			// The recorded level for this path, read as -1 when not yet written. A mapping writes
			// only at a level at least that high, and a write over an existing value warns
			// "Multiply migrated destination field.".
			int iPathLevel = Code.Changed(aIPPath, aChanged);
			
			if (type.Equals("text") || type.Equals("special text"))
			{
				bool empty = value.Trim().Equals("");
				if (type.Equals("special text"))
				{
					value = ConvertSpecialText(value, aAttrs, _errors);
					empty = value == null || value.Trim().Equals("");
				}
				// Empty text only clears a node never written before, so it never erases another
				// mapping's value.
				if (empty && iPathLevel == -1)
					Code.SetIPathNodeText(aIPNode, "");
				if (!empty && aLevel >= iPathLevel)
				{
					Code.SetIPathNodeText(aIPNode, value);
					Code.SetChanged(aIPPath, aChanged, "text", aLevel);
					if (iPathLevel >= 0)
						progress.ReportWarning(multMigrated);
				}
			}
			else if (type.Equals("check"))
			{		
				CheckBoxMatchInfo info = GetCheckBoxMatch(value, aAttrs, _errors);
				if (info != null)
				{
					string oldCheckType = Code.ChangeType(aIPPath, aChanged);
					
					// Checkbox precedence: a higher level wins, and at an equal level only a
					// previous unchecked result is overwritten, so checked beats unchecked.
					if (aLevel >= iPathLevel && (aLevel > iPathLevel || oldCheckType.Equals("check_unchecked")))
					{
						Code.SetIPathNodeText(aIPNode, info.text);
						string changeType = info.isChecked ? "check_checked" : "check_unchecked";
						Code.SetChanged(aIPPath, aChanged, changeType, aLevel);
					}

					// The warning is dropped at an equal level when a previous unchecked result
					// was replaced, or when this unchecked result yields to an earlier check.
					bool outputWarning = iPathLevel >= 0;
					if (aLevel == iPathLevel)
						if (oldCheckType.Equals("check_unchecked")
							|| (!info.isChecked && oldCheckType.StartsWith("check")))
							outputWarning = false;
					if (outputWarning)		
						progress.ReportWarning(multMigrated);
				}
			}
			else if (type.Equals("date / time"))
			{
				// Date / time values receive this path's saved parts so partial mappings can
				// complete each other.
				string newValue = ConvertDateTime(value, aAttrs, _errors, GetPrevValues_CreateNew(aChanged, aIPPath));
				if (newValue != null && aLevel >= iPathLevel)
				{
					Code.SetIPathNodeText(aIPNode, newValue);
					Code.SetChanged(aIPPath, aChanged, "text", aLevel);
					if (iPathLevel >= 0)
						progress.ReportWarning(multMigrated);
				}
			}
			else
				Assert(false, "unknown mapping type");
			
			// The error is reported first, then the warnings in the order they were added.
			if (_errors["last_error"] != null)
				progress.ReportError((string)_errors["last_error"]);
				
			ArrayList warnings = (ArrayList)_errors["warnings"];
				
			if (warnings != null)
				for (int a = 0; a < warnings.Count; a++)
					progress.ReportWarning((string)warnings[a]);
		}

		/// <summary>
		/// Returns the row after aRow. When the next sibling element is missing or has another
		/// name, a deep clone of aRow is inserted right after it; any DOM failure becomes a generic
		/// exception.
		/// </summary>
		private IXMLDOMNode AddOneRowIfNecessary(IXMLDOMNode aRow)
		{
			try
			{
				IXMLDOMNode next = Utils.NextSiblingElem(aRow);
				if (next == null)
					next = aRow.parentNode.appendChild(aRow.cloneNode(true));
				else if (!next.nodeName.Equals(aRow.nodeName))
					next = aRow.parentNode.insertBefore(aRow.cloneNode(true), next);
				return next;
			}
			catch
			{
				throw new Exception("Problems extending destination VTS.");
			}
		}
		
		// ExtendOrMigrateColumn
		private void ExtendOrMigrateColumn(MigrationDocument aDoc, string aIPPath, IHTMLDocument3 aHTML, string aId,
			Hashtable aAttrs, Hashtable aChanged, bool aExtend)
		{
			// Runs twice for each column mapping: with aExtend the destination repeating rows grow
			// to the number of source records, without it they are filled. Problems are reported
			// only in the extend pass, so each appears once.
			Assert(aDoc != null); Assert(aIPPath != null); Assert(aHTML != null); Assert(aId != null);
			Assert(aAttrs != null);
			if (!aExtend) Assert(aChanged != null);

			SetErrorReportContext(aId, aIPPath, "Column");
			
			// The mapping must name the column id of the first record: StandardId must return aId
			// itself.
			string standardId = MigrationPattern.StandardId(aId, TSVType.Column);
			if (standardId == null)
			{
				if (aExtend) progress.ReportError("Source field not in recordtable.");
				return;
			}
			if (!standardId.Equals(aId))
			{
				if (aExtend) progress.ReportError("Source id of mapping is not in first table record.");
				return;
			}
			
			IXMLDOMNode ipNode = aDoc.GetNodeByPath(aIPPath);
			if (ipNode == null) return;
			
			IHTMLElement td = aHTML.getElementById(aId);
			if (td == null)
			{
				if (aExtend) progress.ReportWarning("Source column missing.");
				return;
			}
			
			IXMLDOMNode row = InfoPathXDocument.MarkedRowNode(ipNode);
			if (row == null)
			{
				if (aExtend) progress.ReportError("Destination node not in VTS.");
				return;
			}
			// A previous sibling with the same name means the node sits in a later row, not the
			// first.
			if (row.previousSibling != null && row.previousSibling.nodeName.Equals(row.nodeName))
			{
				if (aExtend) progress.ReportError("Destination node not in first row of VTS.");
				return;
			}

			// StandardId with Row gives a prefix ending in "_rec_nr_1"; the rest of aId is colId,
			// and the trailing "1" is dropped, so record n uses prefix + n + colId. For
			// "t_rec_nr_1_c" and prefix "t_rec_nr_1", record 3 reads "t_rec_nr_3_c".
			string dest_id = MigrationPattern.StandardId(aId, TSVType.Row);
			Assert(dest_id.EndsWith("_rec_nr_1"));
			string colId = aId.Substring(dest_id.Length);
			dest_id = dest_id.Substring(0, dest_id.Length - 1);
			
			// split aIPPath to "rowPath[rowNr]/remaining part
			string rowPath = frmMain.PathString(row); 
			string remPath = aIPPath.Substring(rowPath.Length);
			int pos = rowPath.LastIndexOf("[");
			rowPath = rowPath.Substring(0, pos); // e.g. ".../adresse/tabelle1"			
			int iRecNr = 0; // starting at 1, each row matched by a column row in src
			
			// here the migration itself starts:
			for (;;) 
			{
				// The loop ends at the first record number without a source element. The extend
				// pass adds rows from record 2 on; the migrate pass steps to the next sibling,
				// which the extend pass has created.
				iRecNr++;
				
				string destId = dest_id + iRecNr + colId;
				IHTMLElement dest = aHTML.getElementById(destId);
				if (dest == null) return;
				if (aExtend)
				{
					if (iRecNr > 1)
						row = AddOneRowIfNecessary(row);
				}
				else
				{
					if (iRecNr > 1)
					{
						IXMLDOMNode next = Utils.NextSiblingElem(row);
						Assert(row.nodeName.Equals(next.nodeName));
						row = next;
					}
					ipNode = frmMain.GetNodeByPath(row, remPath);
					if (ipNode == null)
					{
						progress.ReportError("Destination column missing.");
						break;
					}
					string dest_path = rowPath + "[" + (iRecNr-1) + "]" + remPath;
					progress.SetErrorReportContext(iRecNr);
					MigrateField(ipNode, dest_path, dest, aAttrs, aChanged, 
						MigrationPattern.Level(TSVType.Column));
				}
			}
		}

        //It computes size for the migration progress and show it to user.This means how many tics will be on the progress bar.
        private int ComputeProgressSize(string[,] aMappings)
        {
            // Column mappings weigh 10 and fields 1, because a column calls Progress(5) in the
            // extend pass and again in the migrate pass; two fields and one column give a size of
            // 12.
            int aResult = 0;
            for (int i = 0; i < aMappings.GetLength(0); i++)
            {
                TSVType tsvType = MigrationPattern.TSVTypeFromString(aMappings[i, 2]);
                aResult += (tsvType == TSVType.Column ? 10 : 1);
            }
            return aResult;
        }
		
		// Each mapping that is migrated calls Progress(rate) once: if rate == 1: mapping is for a 
		// field; if rate == 5: columns.
		private void Progress(int aRate)
		{
			Assert(aRate > 0);
			_progressCounter += aRate;

			WorkProgressEventArgs ce = new WorkProgressEventArgs(_progressCounter, _progressSize);
			OnFileMigrationStatusChanged(ce);
		}
		
		private void TestDestFieldsExistence(MigrationDocument aDoc, string[,] aMappings)
		{
			// Missing destination nodes are reported but stay in the list; the later passes skip
			// them.
			for (int i = 0; i < aMappings.GetLength(0); i++)
				if (aDoc.GetNodeByPath(aMappings[i,1]) == null)
				{
					SetErrorReportContext(aMappings[i,0], aMappings[i,1], aMappings[i,2]);
					progress.ReportError("Destination missing.");
				}
		}
		
		private void PerformMappings(TSVType aTSVType, IHTMLDocument3 aHTML, MigrationDocument aDoc, string[,] aMappings, Hashtable aChanged, bool aExtend)
		{
            int l = aMappings.GetLength(0);
            for (int i = 0; i < l; i++)
            {
                TSVType curTSVType = MigrationPattern.TSVTypeFromString(aMappings[i, 2]);
                if (curTSVType != aTSVType)
                continue;
                // Progress advances before each matching mapping runs, so a failing mapping still
                // counts.
                Progress(curTSVType == TSVType.Column ? 5 : 1);
                string htmlId = aMappings[i, 0]; string ipPath = aMappings[i, 1];
                Hashtable migrationInfo = _migrationPattern.GetMapping(ipPath, htmlId, aTSVType);
                if (aTSVType == TSVType.Field)
                    MigrateField(aDoc, ipPath, aHTML, htmlId, migrationInfo, aChanged);
                else if (aTSVType == TSVType.Column)
                    ExtendOrMigrateColumn(aDoc, ipPath, aHTML, htmlId, migrationInfo, aChanged, aExtend);
            }
		}
		private void PerformMappings(TSVType aTSVType, IHTMLDocument3 aHTML, MigrationDocument aDoc, string[,] aMappings, Hashtable aChanged) 
        {
            PerformMappings(aTSVType, aHTML, aDoc, aMappings, aChanged, false);
        }
		private void ExtendTSVs(IHTMLDocument3 aHTML, MigrationDocument aDoc, string[,] aMappings)
        {
            // The extend pass gets no change table; only the migrate passes record levels.
            PerformMappings(TSVType.Column, aHTML, aDoc, aMappings, null, true);
        }

        // common data for folder migration -----

		private string _OvrwrOrSkipAll = "";
		/// <summary>
		/// Mappings are validated once per instance; _folderMigration decides whether MayOverwrite
		/// is consulted.
		/// </summary>
		private string[,] _mappings = null;
		private bool _folderMigration = false;

		#region FolderSpecificCommonCode
		
		// returns true if aDestPath should be overwritten, else not.
		// precondition: _folderMigration is true
		// 
		// result indicates if AND HOW destination file should be overwritten:
		// result _result     meaning
		//   true overwrite   destination should be overwritten, ask from now on
		//  false never       destination should not be overwritten, ask from now on
		//  false ask         destination should not be overwritten, ask this time, too
		//  
		// side effect: _result is modified (=> never, overwrite)
		private bool MayOverwrite(string aDestPath)
		{
			Assert(aDestPath != null);
			Assert(_folderMigration);
			if (_OvrwrOrSkipAll.Equals("overwriteAll")) return true;
			if (_OvrwrOrSkipAll.Equals("skipAll")) return false;
            Assert(_OvrwrOrSkipAll.Equals(""));
			string name = Path.GetFileName(aDestPath);
			frmOvrwrAllSkipAllCancel dlg = null;
			// When the progress form is visible, the dialog is owned by it and shown through
			// Invoke on that form's thread; otherwise it opens without an owner.
			if (progress.Visible)
			{
				Utils.ActivateForm(progress);
				dlg = new frmOvrwrAllSkipAllCancel(progress, name);
				progress.Invoke(new InvokeDialog(dlg.ShowDialog));
			}
			else
			{
				dlg = new frmOvrwrAllSkipAllCancel(null, name);
                dlg.ShowDialog();
			}
			
			string result = dlg.result;
			// Cancel stops the progress and throws an exception with an empty message to unwind
			// the whole run.
			if (result == "cancel")
            {
				progress.Cancel();
				throw new Exception("");
			}
			if (result == "overwriteAll" || result == "skipAll")
				_OvrwrOrSkipAll = result;
			// Results starting with "overwrite" allow writing; the "All" choices are remembered
			// for every later file.
			return result.StartsWith("overwrite");
		}

		/// <summary>
		/// Produces the template DOM from aDoc, or from a new document opened from the pattern's
		/// form path (.XSN through NewFromSolution). Node types are marked, the DOM is copied, and
		/// the marks are removed from the InfoPath document again, so only the copy keeps them.
		/// </summary>
		private IXMLDOMDocument XMLForMigration(InfoPathXDocument aDoc)
		{
            IXMLDOMDocument aResult = null;
            InfoPathXDocument doc = aDoc;
			_XDocument ipDoc = null;
			Application ip = frmMain.GetInfoPathApplicationOrThrow();
			string doc_error = null;
			try
			{
				string filePath = this._migrationPattern.FormFilePath;
				if (doc == null)
				{
                    if (filePath.ToUpper().EndsWith(".XSN")) ipDoc = ip.XDocuments.NewFromSolution(filePath);
                    else ipDoc = ip.XDocuments.New(filePath, 2);
					doc = new InfoPathXDocument(ipDoc);
				}
				try
				{
                    doc.MarkNodeTypesInXML(false);
				}
				catch (Exception exc)
                {
                    // On an unknown node the user decides: OK repeats the marking with true,
                    // Cancel aborts the load.
                    if (exc.Message.Equals(InfoPathXDocument.UnknNodeMet))
                    {

                        DialogResult aAnsw = MessageBox.Show("Unknown node found in InfoPath document, it was probably changed during or after mapping.\nContinue anyway ?", ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (aAnsw == DialogResult.Cancel)
                            throw new Exception("Unknown node found in InfoPath document."); ;
                        doc.MarkNodeTypesInXML(true);
                    }
                    else throw exc;
				}
                aResult = Utils.DuplicateDocument(doc.DOM);
                InfoPathXDocument.DeleteNodeTypeMarks(doc.DOM);
			}
			catch (Exception exc) 
			{
				doc_error = "Cannot load destination document: " + exc.Message;
				progress.ReportError(doc_error);
			}
			// Only documents opened here are closed; a close failure is reported but not thrown,
			// and a load error is rethrown after this cleanup.
			try
			{
                if (aDoc == null)
                {
                    if (doc != null) doc.Close();
                    else if (ipDoc != null) InfoPathXDocument.Close(ipDoc, true);
                }
			}
			catch (Exception exc) 
			{
				string close_error = "Problems closing InfoPath document: " + exc.Message;
				progress.ReportError(close_error);
				// no throwing here; we are just cleaning up ...
				Utils.TreatException(new Exception(close_error));
			}
			
			if (doc_error != null) throw new Exception(doc_error);
			// CSV problem: resizing InfoPath window ...
			if (Utils.False())
				try
				{
					((Microsoft.Office.Interop.InfoPath.Window2)((Microsoft.Office.Interop.InfoPath.View)doc.Doc.View).Window).Width = 1;
					((Microsoft.Office.Interop.InfoPath.Window2)((Microsoft.Office.Interop.InfoPath.View)doc.Doc.View).Window).Height = 1;
				} 
				catch
				{}
            return aResult;
		}

		#endregion

		// no ErrorSummary, optimised for table CSV
		private void MigrateFileContent_NoErrSummary(string strFileFrom, string strFormTo, IXMLDOMDocument aDoc)
		{
			Assert(strFileFrom != null); Assert(strFormTo != null); Assert(aDoc != null);
			
            // Resets the progress bar for this file.
            OnFileMigrationStatusChanged(new WorkProgressEventArgs(0, this._progressSize));
			
			IMigrationPattern migrationPattern = _migrationPattern;
			
			// Refuses to write onto the pattern's own form file, or onto a file open in InfoPath.
			if (Utils.SameFile(migrationPattern.FormFilePath, strFormTo))
            {
				progress.ReportError("Destination file is same as mapping destination file in MTPL.");
				return;
			}
			Application ip = frmMain.GetInfoPathApplicationOrThrow();
			foreach (XDocument ipdoc in ip.XDocuments)
				if (Utils.SameFile(strFormTo, ipdoc.URI))
				{
					progress.ReportError("Cannot save destination document because it is open in InfoPath.");
					return;
				}
			
			IHTMLDocument3 htmlSrc = null;
			try
			{
				if (progress.interrupted) return;
				// The source is imported with the pattern's encoding and headings setting;
				// temporaries are deleted whatever the outcome.
				htmlSrc = Code.ImportSource(strFileFrom, migrationPattern.encoding, migrationPattern.headings);
            }
			catch (Exception exc) 
			{
				progress.ReportError("Cannot load source document: " + exc.Message);
				return;
			}
            finally
            {
               Code.DeleteTemporaries();
            }
			
			// An existing destination is only questioned in folder mode; a single-file run
			// overwrites it.
			if (File.Exists(strFormTo) && _folderMigration && !MayOverwrite(strFormTo)) return;
			
			// test if one can write
			FileStream aFile;
			// Opening in Append mode creates the file or opens the existing one, and it is then
			// deleted, so from here on any old destination file is gone.
			try
			{
			    aFile = File.Open(strFormTo, FileMode.Append);
                aFile.Close();
                File.Delete(strFormTo);
			}
			catch (Exception exc)
			{
				progress.ReportError("Cannot save destination document: " + exc.Message);
				return;
			}
			
            MigrationDocument migrationDocument = null;
            try
            {
                // Works on a copy so the same template DOM can serve every file of a folder or
                // table.
                migrationDocument = new MigrationDocument(Utils.DuplicateDocument(aDoc), progress);
            }
			catch (Exception exc)
            {
                progress.ReportError("Cannot create destination document: "+exc.Message);
                return;
            }
			
			try
			{
                if (progress.interrupted) return;

				// Change table shared by all passes for this file; it also holds the saved date /
				// time parts.
				Hashtable levelInfo = new Hashtable();

				// Compute progress size;
                _progressCounter = 0;
                _progressSize = ComputeProgressSize(_mappings);

				// Order matters: rows must exist before columns fill them, and pruning by the
				// change table and removal of the node type marks come last, just before
				// serialising.
				TestDestFieldsExistence(migrationDocument, _mappings);
				ExtendTSVs(htmlSrc, migrationDocument, _mappings);
				PerformMappings(TSVType.Column, htmlSrc, migrationDocument, _mappings, levelInfo);
				PerformMappings(TSVType.Field, htmlSrc, migrationDocument, _mappings, levelInfo);
				Code.RemoveUnchangedVarItems(migrationDocument.xml.documentElement, levelInfo);
				try
				{
	                InfoPathXDocument.DeleteNodeTypeMarks(migrationDocument.xml);
					using (StreamWriter file = new StreamWriter(strFormTo))
	                    file.Write(migrationDocument.xml.xml);
	            }
				catch (Exception exc)
	            {
	                // Save failures are wrapped and then caught below like every other failure,
	                // ending up as one reported error.
	                throw new MigrationException("Cannot save destination document: " + exc.Message);
	            }
			}
			catch (Exception exc)
			{
				progress.ReportError(exc.Message);
			}
		}
		
		// result of explicit source specification has precedence over MTPL
		private void MigrateFileContent(string strFileFrom, string strFormTo, IXMLDOMDocument aDoc)
		{
			MigrateFileContent_NoErrSummary(strFileFrom, strFormTo, aDoc);
			
			// EndFile runs even when content migration stopped early.
			progress.EndFile(Path.GetFileName(strFileFrom), _migrationPattern);
		}
		
		// can be called in derived (specialised) classes, once for MigrateMember or once before ListOrViewOrFolders_Member 
		private void GetAndTestMappings()
		{
			// _mappings must still be null, so this runs once per instance. Rows with a null id or
			// path, a wrong TSV type, or an invalid mapping type are reported and dropped.
			Assert(_mappings == null);
			_mappings = _migrationPattern.GetMappings();
			
			int nrValidMappings = 0;
			for (int i = 0; i < _mappings.GetLength(0); i++)
			{
				string error = "";
				TSVType tsvType = MigrationPattern.TSVTypeFromString(_mappings[i, 2]);
				bool mappingOk = true;
				if (_mappings[i, 0] == null || _mappings[i, 1] == null
					|| tsvType.Equals(TSVType.WrongValue)) // structural problems
						mappingOk = false;
				else
				{
					Hashtable migrationInfo = _migrationPattern.GetMapping(_mappings[i, 1], _mappings[i, 0], tsvType);
					Assert(migrationInfo != null);
					string mappingType = Utils.String(migrationInfo["type"]);
					if (!MappingType(mappingType))
					{
						 mappingOk = false;
						 if (mappingType == null) mappingType = "";
						 error = ": wrong mapping type \"" + mappingType + "\".";
						 if (Utils.IsEmpty(mappingType))
						 	 error = ": missing mapping type.";
					}
				}
				if (mappingOk) nrValidMappings++;
				else
				{
					progress.ReportError("Wrong mapping: <" + _mappings[i, 0] + "; " + _mappings[i, 1]
						+ "; " + _mappings[i, 2] + ">" + error);
					_mappings[i, 0] = null; // does not throw away row completely to prevent trouble in frmMain
				}
			}

			// Copies the surviving rows, in order, into an array sized to the valid count.
			string[,] new_mappings = new string[nrValidMappings, 3];
			nrValidMappings = 0;
			for (int i = 0; i < _mappings.GetLength(0); i++)
				if (_mappings[i, 0] != null)
				{
					new_mappings[nrValidMappings, 0] = _mappings[i, 0];
					new_mappings[nrValidMappings, 1] = _mappings[i, 1];
					new_mappings[nrValidMappings, 2] = _mappings[i, 2];
					nrValidMappings++;
				}
            _mappings = new_mappings;
		}

		// aFileFrom == null -> use file location in MTPL used in constructor
		// can throw ERR_EXC (Utils.isErrExc) or other (unexpected) exceptions
		// aDoc: for speeding up in bulk migration mode
        public void MigrateFile(string strFileFrom, string strFormTo, InfoPathXDocument aDoc, Hashtable aAddtInfo)
        {
			// Table sources are split into one migration per row; other sources migrate as a
			// single file.
			if (_migrationPattern.SourceIsTableCSV)
                MigrateTableCSVFile(strFileFrom, strFormTo, aDoc, aAddtInfo);
			else
			{
				if (strFileFrom == null) strFileFrom = Code.WbkPathOrPath(_migrationPattern.HtmlFilePath);
				try
				{
					strFileFrom = Path.GetFullPath(strFileFrom);
				} catch (Exception exc) {throw new Exception("Invalid source file: " + exc.Message);}
				strFileFrom = TemplateSheetOf(strFileFrom);	// a workbook is given (as for a table CSV)
				
				progress.SetForFileMigration();
				progress.SetSource(strFileFrom);
				// A single file shows as file 1 of 1.
				ProgressFile(strFileFrom, 1, 1);
				_folderMigration = false;
				// The template is loaded before mappings are validated; load errors propagate to
				// the caller.
				IXMLDOMDocument dom = XMLForMigration(aDoc);	// can (/should) throw exceptions
				GetAndTestMappings();
				MigrateFileContent(strFileFrom, strFormTo, dom);
           }
        }
		
		// directory exceptions have precendence over UnauthorisedAccessException
		private void TestDestinationDir(string aDestDir)
		{
			Assert(aDestDir != null);
			
			// Checks existence first, then writability by writing and deleting a temporary file;
			// failures throw fixed messages, and delete failures are ignored.
			if (!Directory.Exists(aDestDir)) throw new Exception("Destination directory does not exist.");
			
			string tempfile = aDestDir + "\\tegumicolabvthrepioj--.------";
			try
			{
				StreamWriter file = new StreamWriter(tempfile, false);
				file.Write("  "); file.Close();
			}
			catch
			{
				throw new Exception("Cannot write in destination directory");
			}
			finally
			{
				try
				{
					File.Delete(tempfile);
				}
				catch
				{}
			}
		}

		public void MigrateFolderContent(string strFolderFrom, string strFolderTo) => MigrateFolderContent(strFolderFrom, strFolderTo, (InfoPathXDocument)null);

		// folder migration of table CSV files returns exeptions:
		// ERR_END_EXC (throw) || exception persisting over file (file migration), throw
		// "migrate_record" not in migrationInfo in call; if given: aFileFrom == null
		private void MigrateTableCSVFile(string aSource, string aDestination, InfoPathXDocument aDoc, 
			Hashtable aAddtInfo) => MigrateTableCSVFile(aSource, aDestination, aDoc, null, 0, 0, aAddtInfo);

        // aXML only given in call from MigrateFolder
		private void MigrateTableCSVFile(string aSource, string aDestination, InfoPathXDocument aDoc, 
			IXMLDOMDocument aXML, int aProgressFrom, int aProgressNrRows, Hashtable aAddtInfo)
		{
			Assert(_migrationPattern.SourceIsTableCSV);
			// In record mode "migrate_record" holds one record's HTML, and the source path then
			// comes from the pattern.
			if (aAddtInfo != null && aAddtInfo["migrate_record"] != null) 
                Assert(aSource == null);
			Assert(aXML == null || aDoc == null);
		
			if (aSource == null) aSource = Code.WbkPathOrPath(_migrationPattern.HtmlFilePath);

			string sourceUpper = aSource.ToUpper();
			if (!sourceUpper.EndsWith(".CSV") && !sourceUpper.EndsWith(".XLS"))
				throw new Exception("Inconsistent migration: template is table CSV but source is not CSV / Excel.");
			
			try
            {
                    aSource = Path.GetFullPath(aSource);
            }
            catch (Exception exc) { throw new Exception("Invalid source file: " + exc.Message); }
				
			// Excel sheet sources are addressed as "path::sheet", with the sheet name taken from
			// the pattern.
			if (Code.IsExcelSheetPath(_migrationPattern.HtmlFilePath))
			{
				Assert(sourceUpper.EndsWith(".XLS"));
					
				aSource = aSource + @"::" + Code.SheetName(_migrationPattern.HtmlFilePath);
			}

			if (aAddtInfo != null && aAddtInfo["migrate_record"] != null)
            {
				MigrateTableCSVRecord((string)aAddtInfo["migrate_record"], aSource, 
					aDestination, null, aDoc);
				return;
			}

			// Progress is set up here only when not called from a folder run (aXML null).
			if (aXML == null)
            {
				progress.SetForTableCSVFileMigration();
				progress.SetSource(aSource);
			}

			// A destination naming a .xml file that is not a directory is replaced by its folder,
			// since one file per row is written there.
			if (!Directory.Exists(aDestination) && aDestination.ToLower().EndsWith(".xml"))
            {
				aDestination = Path.GetDirectoryName(aDestination);
				progress.SetDestination(false, aDestination);
			}
			TestDestinationDir(aDestination);

			// get list of "tr-s"
            HTMLDocumentClass doc = new HTMLDocumentClass();
			Hashtable aSrcInfo = new Hashtable();

			string str_table = null;
			try
			{
              str_table = Code.ConvertCSVTable(aSource, aSrcInfo,
					_migrationPattern.encoding, _migrationPattern.headings,
					0, 0);

				Utils.LoadHTMLString(doc, str_table);
			}
			catch (Exception exc)
            {
				// In a folder run an unreadable table is reported and ended so the run goes on;
				// alone the exception propagates.
				if (aXML == null)
                    throw exc;
                else
                {
                    progress.ReportError(exc.Message);
                    progress.EndFile(Path.GetFileName(Code.WbkPathOrPath(aSource)), _migrationPattern);
                    return;
                }
            }
			// Row count without the header row.
			int nrRows = (int)aSrcInfo["nr_rows"]; // without header

			_folderMigration = true;

			// work it out:
			int progressFrom = aXML != null ? aProgressFrom : 0;
			int progressNrRows = aXML != null ? aProgressNrRows : nrRows;
			Assert(progressFrom >= 0); Assert(progressNrRows > progressFrom);

			// A folder run reuses the caller's template and mappings; otherwise both are loaded
			// here once for all rows.
			IXMLDOMDocument fileDOM = aXML != null ? aXML : XMLForMigration(aDoc);
			if (aXML == null) GetAndTestMappings();

			IHTMLElementCollection tr_s = (IHTMLElementCollection)doc.all.tags("tr");
			int rowCtr = 0;

            // The first tr is the header. Each other row gets progress, an output name base_N.xml
            // with N zero-padded by Utils.ItoA to the digit count of nrRows (width 3 for 120
            // rows), and its HTML wrapped in body and table tags.
            foreach (IHTMLElement tr in tr_s)
            {
                // An interruption ends the run quietly between rows.
                if (progress.interrupted)
                {
                    return;
                }

                if (rowCtr == 0)
                {
                    // skip header row
                    rowCtr++; continue;
                }

                string srcFilePath = Code.WbkPathOrPath(aSource);
                string fileFrom = TableCSVRecordFileName(srcFilePath, rowCtr);
                ProgressFile(fileFrom, progressFrom + rowCtr, progressNrRows);
                string fileTo = aDestination + "\\" + Path.GetFileNameWithoutExtension(srcFilePath) + "_" +
                        Utils.ItoA(rowCtr, nrRows.ToString().Length) + ".xml";
                MigrateTableCSVRecord("<body><table>" + tr.outerHTML + "</table></body>", fileFrom, fileTo, fileDOM, null);
                  rowCtr++;
                }
            
		}
		
		// record file resides in program skin dir but table CSV filename determines the name of the record according to
		// this, also cache row nr information
		private string TableCSVRecordFileName(string aFileFrom, int aNrRec)
		{
			Assert(aFileFrom != null); Assert(aNrRec > 0);
			// "dir\t.csv" with record 3 gives "dir\row 3 of t.csv".
			return Path.GetDirectoryName(aFileFrom) + "\\row " + aNrRec + " of " 
				+ Path.GetFileName(aFileFrom);
		}
		
		// for one record within a table CSV file; aRecord = HTML string --> each id is a valid filename (with extension),
		// except trailing _nr (equal over all ids) -> remove
		// aXMLForMigration == null (normal mode) || != null (recursive entry from MigrateTableCSVFile in folder migration mode)
		// exceptions:
		// ERR_END (throw)
		// exceptions that aren't of these two kinds cause complete cleanup and abortion.
		private void MigrateTableCSVRecord(string aRecord, string aFileFrom,
			string aFormTo, IXMLDOMDocument aXMLForMigration, InfoPathXDocument aDoc)
		{
			Assert(aRecord != null); Assert(aFileFrom != null); Assert(aFormTo != null);
			// Exactly one of the template DOM and the InfoPath document must be given.
			Assert((aXMLForMigration == null) != (aDoc == null));
			
			int nrRec = 0;
			
			// creates record_normal
            string record_normal = null;
            string record_err = null;
            try
            {
                // A normalisation error is held until the progress context names the record, then
                // reported against it.
                record_normal = NormalizeIds(aRecord, ref nrRec);
            }
            catch (Exception exc)
            {
                record_err = exc.Message;
            }
		
            // take XML file name instead of caller assigned name
			if (aXMLForMigration == null)
            {
				// A standalone record takes its file name from its record number.
				aFileFrom = TableCSVRecordFileName(aFileFrom, nrRec);
				progress.SetForFileMigration();
				progress.SetSource(aFileFrom);
				ProgressFile(aFileFrom, 1, 1);
				_folderMigration = false;
			}
			
            if (record_err != null) // possibly found in NormalizeIds
            {
                progress.ReportError(record_err);
                progress.EndFile(Path.GetFileName(aFileFrom), _migrationPattern);
                return;
            }

			// writes record_normal to [installationDirectory]\record_normal
            string record_normal_file = Utils.ProgramDirectory() + "\\" + Path.GetFileNameWithoutExtension(aFileFrom) + ".xml";
			try
			{
                using (StreamWriter file = new StreamWriter(record_normal_file, false, Encoding.UTF8))
                    file.Write(record_normal);
				
				// start migration
                IXMLDOMDocument dom = aXMLForMigration;
                if (aXMLForMigration == null)
                {
                    dom = XMLForMigration(aDoc);
                    GetAndTestMappings();
                }
				MigrateFileContent(record_normal_file, aFormTo, dom);
			}
			finally
			{
				try
				{
					File.Delete(record_normal_file);
				}
				catch
				{}
			}
		}
		
		// normalises all ids to name_1 ... name_nrRec and puts them in tags of the form
		// <field name="name">value (value is the old value of the TD) into an "own" XML document
		// precondition: aRecord only contains full ids
		// exceptions: exc("Inconsistent table CSV record HTML string.") <- for enduser!
		private string NormalizeIds(string aRecord, ref int aNrRec)
		{
			// td id "field_street_3" gives <field name="street"> holding the cell text, record 3.
			// Tds without id are skipped; every other id needs the "field_" prefix and a nonzero
			// numeric suffix equal across the record. Any violation, including a missing '_',
			// becomes "Inconsistent table CSV record HTML string.".
			Assert(aRecord != null);

            mshtml.HTMLDocumentClass doc = new HTMLDocumentClass();
			
			Utils.LoadHTMLString(doc, aRecord);
			XmlDocument xml_doc = new XmlDocument();
			xml_doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<form/>\n");
			XmlElement xml_root = xml_doc.DocumentElement;
			
			int record_nr = 0;
			bool empty = true;
			
			// go straight through TD-s, cut off _nr and fill XML doc with TD information
		    mshtml.IHTMLElementCollection tds = (IHTMLElementCollection)doc.all.tags("td");
		    foreach (IHTMLElement td in tds)
			{
				string id = Utils.StringNZ(td.id);
				if (id.Equals("")) continue;
				
				try
				{
					if (!id.StartsWith("field_")) throw new Exception("....");
					id = id.Substring("field_".Length);
					int pos = id.LastIndexOf("_");
					XmlElement field = xml_doc.CreateElement("field");
					field.SetAttribute("name", id.Substring(0, pos));
					string value = field.InnerText = td.innerText;
					xml_root.AppendChild(field);
					if (!Utils.IsNullOrEmpty(value) && value.Trim() != "") empty = false;	// an empty CSV cell holds a no-break space
					
					int record = Convert.ToInt32(id.Substring(pos+1));
					if (record == 0) throw new Exception("....");
					if (record_nr == 0) record_nr = record;
					if (record != record_nr) throw new Exception("....");
				}
				catch
				{
					throw new Exception("Inconsistent table CSV record HTML string.");
				}
			}
			
			// aNrRec is set before the empty check, so the caller receives the record number even
			// when the record is rejected as empty.
			aNrRec = record_nr;
			if (empty) throw new Exception("All fields empty.");
			
			return xml_doc.OuterXml;
		}
		
		private void ProgressFile(string aFile, int aCounter, int aNrFiles)
		{
			Assert(aFile != null);
			Assert(aCounter > 0); Assert(aNrFiles > 0);
			
			// The counter comes in 1-based and goes out 0-based, with text such as "3 / 10".
			FolderProgressEventArgs e = new FolderProgressEventArgs();
			e._currentItem = aCounter - 1;
			e._totalItems = aNrFiles;
			e._crtFile = "current file: " + Path.GetFileName(aFile);
			e._crtFileNr = aCounter + " / " + aNrFiles;
			OnFolderMigrationStatusChanged(e);
		}

		// destination document with node lookup cache
		private class MigrationDocument
		{
			public IXMLDOMDocument xml = null;
			private Hashtable info = null;
			private frmProgress progress = null;

			public MigrationDocument(IXMLDOMDocument aXML, frmProgress aProgress)
			{
				Assert(aXML != null); Assert(aProgress != null);
				xml = aXML;
				progress = aProgress;
				info = new Hashtable();
			}

			public IXMLDOMNode GetNodeByPath(string aPath)
			{
				Assert(aPath != null);
				// Every lookup checks for interruption and throws "interrupted", so long passes
				// stop at the next node access and unwind to the callers' handlers.
				if (progress != null && progress.interrupted) throw new Exception("interrupted");
				// Null results are stored, but a null hit searches again, so only found nodes are
				// effectively cached; a hit asserts that the node's current path still equals the
				// key.
				IXMLDOMNode node = (IXMLDOMNode)info[aPath];
				if (node == null)
				{
					node = frmMain.GetNodeByPath(xml, aPath);
					info[aPath] = node;
				}
				else Assert(aPath.Equals(frmMain.PathString(node)));
				return node;
			}
		}

		/// <summary>
		/// Matches ShowDialog so MayOverwrite can run the dialog through Control.Invoke.
		/// </summary>
		private delegate DialogResult InvokeDialog();
    } 
} 
