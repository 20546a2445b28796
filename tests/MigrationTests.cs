using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ContentViewer;
using LicenseMaster;
using mshtml;
using MSXML2;
using TelleRia;
using Xunit;

namespace Tests
{
	/// <summary>The migration jobs, run as frmMain runs them, and the rules they rest on.</summary>
	public class MigrationTests : IDisposable
	{
		readonly List<string> dirs = new List<string>();
		/// <summary>
		/// Test data lies beside the test assembly, in data/migration; the workbook is one level
		/// up, in data.
		/// </summary>
		static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(MigrationTests).Assembly.Location), "data", "migration");
		/// <summary>
		/// Every path step carries an index. Item is the first my:item of the first my:items under
		/// the first my:order.
		/// </summary>
		const string Order = "my:order[0]/", Item = Order + "my:items[0]/my:item[0]/";
		/// <summary>
		/// Reflection flags that reach the private members frmMain and Migration run, both static
		/// and instance.
		/// </summary>
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

		[Fact]
		public void FileMigrationWritesEveryMappingTypeAndLogsProblems()
		{
			string dir = TempDir(), dest = Path.Combine(dir, "out.xml");
			// No source path is given, so the source comes from the template, order.xml.
			frmProgress progress = Migrate(OrderTemplate(dir), true, null, dest);
			Assert.True(progress.terminated);
			string xml = File.ReadAllText(dest);
			// The check mapping accepts "yes" in any case, the date goes from d.M.yy h:mm to ISO,
			// and the comma amount is cleaned, as "1 2O3,5" gives "1203.5".
			Assert.Contains("<my:name>Anna Smith</my:name><my:agree>true</my:agree><my:date>2024-04-03T14:05:00</my:date><my:amount>1203.5</my:amount>", xml);
			// One pair of Column mappings fills every item row, so both items come out, in source
			// order.
			Assert.Contains("<my:item><my:desc>Pens</my:desc><my:qty>10</my:qty></my:item><my:item><my:desc>Ink</my:desc><my:qty>3</my:qty></my:item></my:items>", xml);
			Assert.Contains("<my:notes><my:note><my:text></my:text></my:note></my:notes>", xml);
			Assert.DoesNotContain("SW_TelleRia", xml);
			Assert.DoesNotContain("xsi:nil", xml);
			string log = File.ReadAllText(Path.Combine(dir, "TelleRiaMigrationLog.txt"));
			// The my:gone mapping is an error, yet the migration still ends and the form is saved.
			// Log entries put "\r\n" and four spaces before the message.
			Assert.Matches(@"ERRORS:[\s\S]*field mapping: name -> my:order\[0\]/my:gone\[0\]\r\n    Destination missing\.", log);
			Assert.Matches(@"WARNINGS:[\s\S]*field mapping: amount -> my:order\[0\]/my:amount\[0\]\r\n    Non-numerical characters replaced: O -> 0\.", log);
		}

		[Fact]
		public void FileMigrationOntoAFormTemplateStartsFromItsTemplateXml()
		{
			string dir = TempDir(), dest = Path.Combine(dir, "out.xml");
			MigrationPattern mtpl = Template("order.xml");
			// The destination form is an .xsn here, not an .xml; the result must still be built
			// from its template XML.
			mtpl.FormFilePath = Path.Combine(Data, "form.xsn");
			mtpl.addMapping(Order + "my:name[0]", "field_name", TSVType.Field, null);
			Assert.True(Migrate(Save(mtpl, dir, "xsn.mtpl"), true, null, dest).terminated);
			Assert.Contains("<my:name>Anna Smith</my:name>", File.ReadAllText(dest));
		}

		[Fact]
		public void MigrateRecordWritesOneFormForTheRow()
		{
			string dir = TempDir(), dest = Path.Combine(dir, "bob.xml");
			HTMLDocumentClass table = new HTMLDocumentClass();
			// Code page 65001 is UTF-8; true means the first CSV line holds headings.
			PelnoFenUtils.LoadHTMLString(table, PelnoFenCode.ConvertCSVTable(Path.Combine(Data, "people.csv"), null, 65001, true));
			Hashtable info = new Hashtable();
			// Row 3 of people.csv is Bob. Its cell's parent row, wrapped in a table, is handed
			// over as the one record to migrate.
			info["migrate_record"] = "<body><table>" + ((IHTMLDocument3)table).getElementById("field_Name_3").parentElement.outerHTML + "</table></body>";
			Assert.True(Migrate(PeopleTemplate(dir), true, null, dest, info).terminated);
			Assert.Contains("<my:name>Bob</my:name><my:agree>false</my:agree>", File.ReadAllText(dest));
		}

		[Fact]
		public void TableCSVWritesOneFormPerRecordAndRefusesAnEmptyOne()
		{
			string dir = TempDir();
			// A table CSV source with a directory as destination gives one form per row, named
			// people_N.xml after the row number.
			frmProgress progress = Migrate(PeopleTemplate(dir), true, null, dir);
			Assert.True(progress.terminated);
			Assert.Contains("<my:name>Anna</my:name><my:agree>true</my:agree>", File.ReadAllText(Path.Combine(dir, "people_1.xml")));
			// Row 2 is all empty, so no form is written for it, but it still counts in nrFiles.
			Assert.False(File.Exists(Path.Combine(dir, "people_2.xml")));
			Assert.Contains("<my:name>Bob</my:name>", File.ReadAllText(Path.Combine(dir, "people_3.xml")));
			// progress.errors uses "\n\n" where the log file uses "\r\n".
			Assert.Contains("file: row 2 of people.csv\n\n    All fields empty.", progress.errors);
			Assert.Equal(3, progress.nrFiles);
		}

		[Fact]
		public void FolderMigrationAsksBeforeOverwriting()
		{
			string dir = TempDir(), src = Path.Combine(dir, "src"), dest = Path.Combine(dir, "dest");
			Directory.CreateDirectory(src); Directory.CreateDirectory(dest);
			foreach (string name in new[] { "a", "b" }) {
				File.Copy(Path.Combine(Data, "order.xml"), Path.Combine(src, name + ".xml"));
				File.WriteAllText(Path.Combine(dest, name + ".xml"), "old");
			}
			// Not an .xml file, so it is neither migrated nor asked about.
			File.WriteAllText(Path.Combine(src, "c.txt"), "not a source");
			List<string> asked = new List<string>();
			// aFile false makes this a folder migration. The first overwrite question is answered
			// Overwrite, the second Skip.
			frmProgress progress = Migrate(OrderTemplate(dir), false, src, dest, null, f => {
				if (!(f is frmOvrwrAllSkipAllCancel)) return;
				asked.Add(f.Controls.Find("lblWarningMessage", true)[0].Text);
				// The buttons are private fields, reached by reflection.
				Ui.Click(f, (Button)f.GetType().GetField(asked.Count == 1 ? "btnOverwrite" : "btnSkip", Any).GetValue(f));
			});
			Assert.True(progress.terminated);
			Assert.Equal(new[] { "The file a.xml already exists.", "The file b.xml already exists." }, asked);
			Assert.Contains("<my:name>Anna Smith</my:name>", File.ReadAllText(Path.Combine(dest, "a.xml")));
			Assert.Equal("old", File.ReadAllText(Path.Combine(dest, "b.xml")));
			Assert.Equal(2, Directory.GetFiles(dest, "*.xml").Length);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ExcelSheetRecordIsReadFromTheWorkbookGiven(bool aFile)
		{
			string dir = TempDir(), book = Path.Combine(dir, "book.xls");
			File.Copy(Path.Combine(Data, "..", "book.xls"), book);
			// The source names a workbook and, after "::", its sheet.
			MigrationPattern mtpl = Template(book + "::People");
			mtpl.headings = true;
			mtpl.encoding = 1252;
			mtpl.addMapping(Order + "my:name[0]", "field_Name", TSVType.Field, null);
			// A file migration writes out.xml. A folder migration names the form after the source
			// workbook, inside out.
			string dest = Path.Combine(dir, "out"), form = aFile ? dest + ".xml" : Path.Combine(dest, "book.xml");
			Directory.CreateDirectory(dest);
			frmProgress progress = Migrate(Save(mtpl, dir, "book.mtpl"), aFile, aFile ? book : dir, aFile ? form : dest);
			// When no form is written, the errors must quote the row's name instead; either way
			// the sheet row was read.
			Assert.Contains("<my:name>Smith, Anna</my:name>", File.Exists(form) ? File.ReadAllText(form) : progress.errors);
		}

		[Theory]
		[InlineData(true, null, "form", "Destination file is same as mapping destination file in MTPL.")]
		[InlineData(true, "none/in.xml", "out.xml", "Cannot load source document: ")]
		[InlineData(true, null, "/proc/out.xml", "Cannot save destination document: ")]
		[InlineData(false, null, "/proc", "Cannot write in destination directory")]
		[InlineData(false, null, "none", "Destination directory does not exist.")]
		public void ErrorPathsAreReported(bool aFile, string aSrc, string aDest, string aError)
		{
			// "form" makes the destination the template's own form file, which must be refused.
			// /proc cannot be written to on Linux.
			string dir = TempDir(), dest = aDest == "form" ? Path.Combine(Data, "form.xml") : Path.Combine(dir, aDest);
			frmProgress progress = Migrate(OrderTemplate(dir), aFile, aSrc == null ? null : Path.Combine(dir, aSrc), dest);
			// Some failures end the job with an exception, others only add to errors.
			Assert.Contains(aError, progress.exception == null ? progress.errors : progress.exception.Message);
			// A failed job leaves no destination file behind; the form case points at test data,
			// which must stay.
			Assert.True(aDest == "form" || !File.Exists(dest));
		}

		[Fact]
		public void DemoModeCountsFileMigrationsDownAndRefusesTheOthers()
		{
			// With no license data the program runs in demo mode.
			LicMaster.ClearLicenseData();
			int left = LicMaster.GetNrFileMigrations();
			string dir = TempDir(), dest = Path.Combine(dir, "out.xml");
			List<string> texts = RunMenu("mnuMigrateMenuMigrateFile_Click", OrderTemplate(dir), dest);
			// A demo file migration counts down even when it has errors.
			Assert.StartsWith("Migration finished.\n\nThere were errors for 1 out of 1 files.\nThere were warnings for 1 out of 1 files.", texts[0]);
			Assert.Equal("You have " + (left - 1) + " file migrations left.", texts[1]);
			Assert.Equal(left - 1, LicMaster.GetNrFileMigrations());
			Assert.True(File.Exists(dest));

			Assert.Equal(new[] { "Table CSV file migration not available in demo mode." }, RunMenu("mnuMigrateMenuMigrateFile_Click", PeopleTemplate(dir), dir));
			Assert.Equal(new[] { "Folder migration not available in demo mode." }, RunMenu("mnuMigrateMenuMigrateContent_Click", null, null));
			MethodInfo batch = typeof(frmMain).GetMethod("BatchMigrate", Any, null, new[] { typeof(string[]) }, null);
			// Batch mode is refused with or without template arguments, and returns -1.
			foreach (string[] args in new[] { new[] { "/m" }, new[] { "/m", OrderTemplate(dir), dir } }) {
				int result = 0;
				Assert.Equal(new[] { "Batch migration not available in demo mode." }, Ui.Run(() => result = (int)batch.Invoke(null, new object[] { args })));
				Assert.Equal(-1, result);
			}
			// None of the refused migrations used up a file migration.
			Assert.Equal(left - 1, LicMaster.GetNrFileMigrations());
		}

		[Theory]
		[InlineData("d.M.yyyy", "yyyy-MM-dd", "3.4.2024", "2024-04-03", null)]
		[InlineData("d.M.yy", "yyyy-MM-dd", "3.4.24", "2024-04-03", null)]
		[InlineData("d.M.yy", "yyyy-MM-dd", "3.4.90", "1990-04-03", null)]
		[InlineData("yyyy-MM-dd", "dd.MM.yy", "2024-04-03", "03.04.24", "Year truncated.")]
		[InlineData("yyyy-MM-dd", "dd.MM.yy", "1920-04-03", "03.04.20", "Year changed value by truncation.")]
		[InlineData("h:mm", "HH:mm", "2:05 pm", "14:05", null)]
		[InlineData("h:mm", "HH:mm", "12:30 AM", "00:30", null)]
		[InlineData("h:mm", "HH:mm", "14:05 am", "14:05", "14 not an am hour.")]
		[InlineData("HH:mm", "hh:mm PM", "14:05", "02:05PM", null)]
		[InlineData("HH:mm", "hh:mm PM", "09:05", "09:05", null)]
		[InlineData("d.M.yyyy", "yyyy-MM-dd", "31.2.2024", null, "Invalid date.")]
		[InlineData("d.M.yyyy", "yyyy-MM-dd", "3.13.2024", null, "Month too big.")]
		[InlineData("d.M.yyyy", "yyyy-MM-dd", " ", null, "Date empty.")]
		public void ConvertDateTimeFollowsTheFormats(string aSrc, string aDest, string aText, string aResult, string aProblem)
		{
			// A trailing " PM" in aDest stands for the PM option. "14:05" gives "02:05PM", while
			// "09:05" gets no suffix. "1920" written as yy becomes "20", which reads back as 2020,
			// so that is reported as a changed value, not just truncation.
			Hashtable attrs = Attrs("type", "date / time", "srcValue", aSrc, "destValue", aDest.Replace(" PM", "")), errors = new Hashtable();
			if (aDest.EndsWith(" PM")) attrs["PM"] = "checked";
			Assert.Equal(aResult, Migration.ConvertDateTime(aText, attrs, errors));
			Assert.Equal(aProblem, Problem(errors));
		}

		[Fact]
		public void ConvertDateTimeTakesMissingItemsFromPreviousValues()
		{
			Hashtable prev = Attrs(), errors = new Hashtable();
			// -1 marks every item as not known yet.
			foreach (string item in frmMapAsDateTime._dtItem) prev[item] = -1;
			Hashtable date = Attrs("type", "date / time", "srcValue", "d.M.yyyy", "destValue", "yyyy-MM-dd HH:mm");
			// A date alone gives the time 00:00.
			Assert.Equal("2024-04-03 00:00", Migration.ConvertDateTime("3.4.2024", date, errors, prev));
			date["srcValue"] = "H:mm";
			// Only the time is read here; the date comes from prev, as the call above left it.
			Assert.Equal("2024-04-03 14:30", Migration.ConvertDateTime("14:30", date, errors, prev));
			Assert.Null(Problem(errors));
		}

		[Theory]
		[InlineData("number", "comma", "1 2O3,5", "1203.5", "Non-numerical characters replaced: O -> 0.")]
		[InlineData("number", "dot", "1,234.5", "1234.5", null)]
		[InlineData("number", "dot", "12 kg", "12", "Non-numerical characters removed: g, k.")]
		[InlineData("number", "dot", "1.2.3", null, "Decimal separator occurs more than once.")]
		[InlineData("number", "none", "1.234,5", "12345", "Both '.' and ',' found in integer field.")]
		[InlineData("txtNoBlanks", null, " a b\tc ", "abc", null)]
		public void ConvertSpecialTextCleansNumbersAndBlanks(string aFormat, string aSep, string aText, string aResult, string aProblem)
		{
			Hashtable errors = new Hashtable();
			// "1 2O3,5" with a comma separator: the blank is dropped, O is replaced by 0 with a
			// warning, and the comma becomes a dot, giving 1203.5.
			string result = Migration.ConvertSpecialText(aText, Attrs("type", "special text", "format", aFormat, "decSeparator", aSep), errors);
			// With aResult null only the reported problem is checked.
			if (aResult != null) Assert.Equal(aResult, result);
			Assert.Equal(aProblem, Problem(errors));
		}

		[Theory]
		[InlineData("Yes", true, null, false, " yes ", "on", null)]
		[InlineData("Yes", true, null, false, "no", "off", null)]
		[InlineData(null, false, "No", false, "No", "off", null)]
		[InlineData("Y", false, "N", false, "N", "off", null)]
		[InlineData("Y", false, "N", false, "y", "on", "No exact match.")]
		[InlineData("yes", false, "YES", false, "Yes", null, "Both values match CI, none matches exactly.")]
		[InlineData("Y", false, "N", false, "maybe", null, "No match.")]
		public void CheckBoxMatchPrefersExactThenCaseInsensitive(string aOn, bool aOnCI, string aOff, bool aOffCI, string aText, string aResult, string aProblem)
		{
			// An exact match wins. A case-insensitive match is still taken, with a warning, unless
			// the CaseIns flag allows it. Text that misses the one given value maps to the other.
			Hashtable attrs = Attrs("destOnValue", "on", "destOffValue", "off", "srcOnValue", aOn, "srcOffValue", aOff), errors = new Hashtable();
			if (aOnCI) attrs["srcOnCaseIns"] = "yes";
			if (aOffCI) attrs["srcOffCaseIns"] = "yes";
			Migration.CheckBoxMatchInfo info = Migration.GetCheckBoxMatch(aText, attrs, errors);
			Assert.Equal(aResult, info?.text);
			Assert.Equal(aResult == "on", info != null && info.isChecked);
			Assert.Equal(aProblem, Problem(errors));
		}

		[Theory]
		[InlineData("Column:Pens Field:Pen", "Pen", 1)]
		[InlineData("Field:Pen Column:Pens", "Pen", 0)]
		[InlineData("Field:yes Field:no", "true", 0)]
		[InlineData("Field:no Field:yes", "true", 0)]
		[InlineData("Column:yes Field:no", "false", 1)]
		public void MigrateFieldKeepsTheHigherLevelAndCheckedOverUnchecked(string aSteps, string aResult, int aWarnings)
		{
			Migration migration = new Migration();
			// MigrateField reports warnings through this progress form.
			migration.progress = new frmProgress(null, null, TempDir(), "test.mtpl");
			DOMDocumentClass dom = new DOMDocumentClass();
			dom.loadXML("<a><b/></a>");
			IXMLDOMNode node = dom.selectSingleNode("/a/b");
			Hashtable changed = new Hashtable();
			MethodInfo migrate = typeof(Migration).GetMethod("MigrateField", Any, null, new[] { typeof(IXMLDOMNode), typeof(string), typeof(IHTMLElement), typeof(Hashtable), typeof(Hashtable), typeof(int) }, null);
			// Each step writes the same node again, at its type's level, with one shared changed
			// table. Field outranks Column: a lower level is ignored silently, a higher one
			// overwrites with a warning. At one level "yes" beats "no" in either order.
			foreach (string step in aSteps.Split(' ')) {
				string[] parts = step.Split(':');
				HTMLDocumentClass html = new HTMLDocumentClass();
				PelnoFenUtils.LoadHTMLString(html, "<table><tr><td id=\"v\">" + parts[1] + "</td></tr></table>");
				// All steps of a case are check mappings as soon as any of them reads yes or no.
				Hashtable attrs = aSteps.Contains("yes") ? Attrs("type", "check", "srcOnValue", "yes", "destOnValue", "true", "destOffValue", "false") : Attrs("type", "text");
				migrate.Invoke(migration, new object[] { node, "a[0]/b[0]", ((IHTMLDocument3)html).getElementById("v"), attrs, changed,
					MigrationPattern.Level((TSVType)Enum.Parse(typeof(TSVType), parts[0])) });
			}
			Assert.Equal(aResult, node.text);
			Assert.Equal(aWarnings, ((ArrayList)migration.progress._warnings[""])?.Count ?? 0);
			migration.progress.Dispose();
		}

		[Fact]
		public void RemoveUnchangedVarItemsDropsOnlyUnchangedRepeatedItems()
		{
			InfoPathXDocument doc = new InfoPathXDocument(frmMain.GetIPathDocument_NoTest(Path.Combine(Data, "form.xml")));
			// Closed in finally, because ClosingTheLastFormQuitsInfoPath expects exactly one open
			// document.
			try {
				// The marks are set before duplicating, so the copy carries them for
				// RemoveUnchangedVarItems.
				doc.MarkNodeTypesInXML(false);
				IXMLDOMDocument dom = PelnoFenUtils.DuplicateDocument(doc.DOM);
				string path = Order + "my:notes[0]/my:note[1]/my:text[0]";
				PelnoFenCode.SetIPathNodeText(frmMain.GetNodeByPath(dom, path), "kept");
				Hashtable changed = new Hashtable();
				PelnoFenCode.SetChanged(path, changed, "text", 4);
				PelnoFenCode.RemoveUnchangedVarItems(dom.documentElement, changed);
				// The marks are removed before reading dom.xml, or the expected markup would not
				// match.
				InfoPathXDocument.DeleteNodeTypeMarks(dom);
				Assert.Contains("<my:notes><my:note><my:text>kept</my:text></my:note></my:notes>", dom.xml);
				Assert.Contains("<my:items><my:item><my:desc></my:desc><my:qty></my:qty></my:item></my:items>", dom.xml);
				// nodes with no node type mark are no repeated items, and are kept
				DOMDocumentClass plain = new DOMDocumentClass();
				plain.loadXML("<a><b><c/></b><b/></a>");
				PelnoFenCode.RemoveUnchangedVarItems(plain.documentElement, changed);
				Assert.Equal(2, plain.documentElement.childNodes.length);
			} finally { doc.Close(); }
		}

		[Fact]
		public void ClosingTheLastFormQuitsInfoPath()
		{
			InfoPathXDocument doc = new InfoPathXDocument(frmMain.GetIPathDocument_NoTest(Path.Combine(Data, "form.xml")));
			Assert.Equal(1, frmMain.GetInfoPathApplicationOrThrow().XDocuments.Count);
			doc.Close();
			Assert.Equal(0, frmMain.GetInfoPathApplicationOrThrow().XDocuments.Count);
		}

		[Theory]
		[InlineData(0, 0, "Anna,,Bob", null)]
		[InlineData(2, 3, ",Bob", null)]
		[InlineData(3, 3, "Bob", null)]
		[InlineData(2, 4, null, "Table CSV inconsistent with selected mapping range; possibly file altered after selection.")]
		public void ConvertCSVTableShowsTheRowRange(int aFrom, int aTo, string aNames, string aError)
		{
			Hashtable info = new Hashtable();
			string csv = Path.Combine(Data, "people.csv");
			if (aError != null) { Assert.Equal(aError, Assert.Throws<Exception>(() => PelnoFenCode.ConvertCSVTable(csv, info, 65001, true, aFrom, aTo)).Message); return; }
			HTMLDocumentClass html = new HTMLDocumentClass();
			PelnoFenUtils.LoadHTMLString(html, PelnoFenCode.ConvertCSVTable(csv, info, 65001, true, aFrom, aTo));
			string[] names = aNames.Split(',');
			// The loop runs one past the names: the id after the last row must not exist.
			for (int i = 0; i <= names.Length; i++) {
				IHTMLElement td = ((IHTMLDocument3)html).getElementById("field_Name_" + (i + 1));
				Assert.Equal(i < names.Length ? names[i] : null, td == null ? null : td.innerText.Trim());
			}
			// nr_rows counts the whole file, whatever range is shown.
			Assert.Equal(3, info["nr_rows"]);
		}

		[Theory]
		[InlineData("<td>2</td><td id=\"field_Name_2\">Bob</td><td id=\"field_Agree_2\">no</td>", "<form><field name=\"Name\">Bob</field><field name=\"Agree\">no</field></form>", 2)]
		[InlineData("<td id=\"field_Name_2\">Bob</td><td id=\"field_Agree_3\">no</td>", "Inconsistent table CSV record HTML string.", 0)]
		[InlineData("<td id=\"Name_2\">Bob</td>", "Inconsistent table CSV record HTML string.", 0)]
		[InlineData("<td id=\"field_Name_2\">\u00A0</td><td id=\"field_Agree_2\"> </td>", "All fields empty.", 2)]
		public void NormalizeIdsNamesTheFieldsOfOneRecord(string aCells, string aResult, int aNr)
		{
			// The second argument is by reference; reflection writes the field count back into
			// args[1].
			object[] args = { "<body><table><tr>" + aCells + "</tr></table></body>", 0 };
			string result;
			// An exception from the invoked method arrives wrapped in TargetInvocationException.
			try { result = (string)typeof(Migration).GetMethod("NormalizeIds", Any).Invoke(new Migration(), args); }
			catch (TargetInvocationException exc) { result = exc.InnerException.Message; }
			Assert.EndsWith(aResult, result);
			Assert.Equal(aNr, args[1]);
		}

		// helpers

		static Hashtable Attrs(params string[] aPairs)
		{
			Hashtable result = new Hashtable();
			// A null value leaves the key out, so an attribute is absent rather than null.
			for (int i = 0; i < aPairs.Length; i += 2) if (aPairs[i + 1] != null) result[aPairs[i]] = aPairs[i + 1];
			return result;
		}

		/// <summary>
		/// A last_error wins over warnings; warnings are joined by single blanks.
		/// </summary>
		static string Problem(Hashtable aErrors) => (string)aErrors["last_error"] ?? (aErrors["warnings"] == null ? null : string.Join(" ", ((ArrayList)aErrors["warnings"]).ToArray()));

		string TempDir()
		{
			// Each test gets its own folder; Dispose deletes them all after the test.
			string dir = Path.Combine(Path.GetTempPath(), "migration" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			dirs.Add(dir);
			return dir;
		}

		public void Dispose() => dirs.ForEach(d => Directory.Delete(d, true));

		// made as File / New and the mapping menus make it: every mapping type, two VTS columns, one missing field
		static string OrderTemplate(string aDir)
		{
			MigrationPattern mtpl = Template("order.xml");
			mtpl.addMapping(Order + "my:name[0]", "field_name", TSVType.Field, null);
			mtpl.addMapping(Order + "my:agree[0]", "field_agree", TSVType.Field, Attrs("type", "check", "srcOnValue", "yes", "srcOnCaseIns", "yes", "destOnValue", "true", "destOffValue", "false"));
			mtpl.addMapping(Order + "my:date[0]", "field_date", TSVType.Field, Attrs("type", "date / time", "srcValue", "d.M.yy h:mm", "destValue", "yyyy-MM-ddTHH:mm:ss"));
			mtpl.addMapping(Order + "my:amount[0]", "field_amount", TSVType.Field, Attrs("type", "special text", "format", "number", "decSeparator", "comma"));
			mtpl.addMapping(Item + "my:desc[0]", "rectbl_items_rec_nr_1_desc", TSVType.Column, null);
			mtpl.addMapping(Item + "my:qty[0]", "rectbl_items_rec_nr_1_qty", TSVType.Column, null);
			// Maps a field to a node the form lacks, to produce the "Destination missing." error.
			mtpl.addMapping(Order + "my:gone[0]", "field_name", TSVType.Field, null);
			return Save(mtpl, aDir, "order.mtpl");
		}

		static string PeopleTemplate(string aDir)
		{
			MigrationPattern mtpl = Template("people.csv");
			// Sets both flags to true.
			mtpl.SourceIsTableCSV = mtpl.headings = true;
			mtpl.encoding = 65001;
			mtpl.addMapping(Order + "my:name[0]", "field_Name", TSVType.Field, null);
			mtpl.addMapping(Order + "my:agree[0]", "field_Agree", TSVType.Field, Attrs("type", "check", "srcOnValue", "yes", "destOnValue", "true", "destOffValue", "false"));
			return Save(mtpl, aDir, "people.mtpl");
		}

		static MigrationPattern Template(string aSource)
		{
			MigrationPattern mtpl = new MigrationPattern();
			mtpl.HtmlFilePath = Path.Combine(Data, aSource);
			mtpl.FormFilePath = Path.Combine(Data, "form.xml");
			return mtpl;
		}

		static string Save(MigrationPattern aMTPL, string aDir, string aName)
		{
			string path = Path.Combine(aDir, aName);
			aMTPL.saveToFile(path);
			return path;
		}

		// a migration as frmMain sets it up: a frmProgress and frmMain.NewMigrationThread (shown when a dialog is to be answered)
		static frmProgress Migrate(string aMTPL, bool aFile, string aSrc, string aDest, Hashtable aAddtInfo = null, Action<Form> aDialog = null)
		{
			frmProgress progress = new frmProgress(null, aSrc, aDest, aMTPL);
			Thread thread = (Thread)typeof(frmMain).GetMethod("NewMigrationThread", Any)
				.Invoke(null, new object[] { aMTPL, aFile, progress, aSrc, aDest, null, true, aAddtInfo });
			List<Form> shown = new List<Form> { progress };
			// With a dialog to answer, the worker starts only once progress is shown, so the timer
			// in Ui.Run is there to answer its questions.
			if (aDialog == null) thread.Start();
			else {
				progress.Shown += delegate { thread.Start(); };
				Ui.Run(() => progress.ShowDialog(), null, f => { shown.Add(f); aDialog(f); });
			}
			// Waits for the worker's signal and its end, so the files are complete before the
			// checks.
			progress.workerEnded.WaitOne();
			thread.Join();
			shown.ForEach(f => f.Dispose());	// not left to Mono's finalizer, which reaches X from its own thread
			return progress;
		}

		// a Migrate menu item of a main window, its parameter dialog filled with the template and destination
		static List<string> RunMenu(string aHandler, string aMTPL, string aDest)
		{
			Settings.MigrationTemplateFile = null;	// another test's last template may be gone: the dialog would report it
			frmMain main = new frmMain(new string[0]);
			Ui.Forget(main);
			List<Form> shown = new List<Form> { main };
			try {
				return Ui.Run(() => typeof(frmMain).GetMethod(aHandler, Any).Invoke(main, new object[] { null, EventArgs.Empty }),
					text => text.EndsWith("?") ? DialogResult.No : DialogResult.OK,
					f => {
						shown.Add(f);
						if (!(f is frmFileMigrationParameter)) return;
						frmFileMigrationParameter dlg = (frmFileMigrationParameter)f;
						dlg.txtTemplatePath.Text = aMTPL;
						dlg.txtFormPath.Text = aDest;
						Ui.Click(dlg, dlg.AcceptButton);
					});
			} finally { shown.ForEach(f => f.Dispose()); }
		}
	}
}
