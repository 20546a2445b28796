using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AxSHDocVw;
using ContentViewer;
using mshtml;
using MSXML2;
using TelleRia;
using Xunit;

namespace Tests
{
	/// <summary>The mapping jobs as frmMain runs them, with the InfoPath and browser stand-ins, and the rules they rest on.</summary>
	public class MappingTests : IDisposable
	{
		/// <summary>
		/// Every path step carries a zero-based index. Item0 and Item1 are the first and second
		/// rows of the repeating group.
		/// </summary>
		const string R = "my:order[0]/", Item0 = R + "my:items[0]/my:item[0]/", Item1 = R + "my:items[0]/my:item[1]/";
		/// <summary>
		/// Record-table cell ids read rectbl_&lt;table&gt;_rec_nr_&lt;record&gt;_field_&lt;n&gt;.
		/// Pen and Ink are the same column in records 1 and 2.
		/// </summary>
		const string Pen = "rectbl_1_rec_nr_1_field_1", Ink = "rectbl_1_rec_nr_2_field_1", Qty = "rectbl_1_rec_nr_1_field_2";
		const string Total = "rectbl_2_rec_nr_1_field_1", More = "rectbl_2_rec_nr_1_field_2", Date = "rectbl_2_rec_nr_1_field_3";
		const string Changed = "The migration template has changed, save it ?";
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own directory. Dispose
		/// deletes it.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		frmMain main;
		InfoPathXDocument form;

		public MappingTests()
		{
			Directory.CreateDirectory(dir);
			string data = Path.Combine(Path.GetDirectoryName(typeof(MappingTests).Assembly.Location), "data", "mapping");
			// The fixture files are copied so that tests can write files such as new.xml and
			// big.xml beside them.
			foreach (string f in Directory.GetFiles(data)) File.Copy(f, P(Path.GetFileName(f)));
			Stop();
		}

		[Theory]
		[InlineData("people.csv", false, "field_Amount", "1,250.50")]
		[InlineData("people.csv", true, "field_Name_1", "Anna Smith")]
		[InlineData("person.xfdf", false, "field_Subscribed", "Off")]
		[InlineData("order.html", false, Ink, "Ink")]
		[InlineData("order.xml", false, "rectbl_Items_rec_nr_1_Desc", "Pen")]
		public void NewMappingShowsTheSourceAndOpensTheForm(string aSource, bool aTable, string aId, string aText)
		{
			Start();
			// The record form names cells by heading alone (field_Amount), while the table form
			// adds the row (field_Name_1). A quoted "1,250.50" stays one cell.
			Assert.Empty(New(aSource, c => (aTable ? c.rdTable : c.rdRecord).Checked = true));
			Assert.Equal("TelleRia - new mapping", main.Text);
			Assert.Equal(aText, Cell(aId).innerText);
			Assert.Equal(aTable, Doc.MigrationTemplateSchema.SourceIsTableCSV);
			Assert.NotNull(frmMain.GetExistingIPathDocument(P("form.xml")));
			// The first current field is read without an index, as my:id. Picked fields carry [0].
			Assert.Equal("InfoPath current field: my:order[0]/my:id", Status());
			Pick(R + "my:name[0]");
			Assert.Equal("InfoPath current field: my:order[0]/my:name[0]", Status());
		}

		[Fact]
		public void InvalidOwnXmlIsRefusedWithTheDtdMessage()
		{
			Start();
			string msg = Assert.Single(New("bad.xml"));
			Assert.StartsWith("Error loading mapping source file: Invalid TelleRia XML document. ", msg);
			Assert.Contains("note", msg);
			// After a failed load, the title and the opened document are left as they were.
			Assert.Equal("TelleRia", main.Text);
			Assert.Null(Doc);
		}

		[Fact]
		public void NewMappingOntoAFormTemplateSavesTheNewFormAsXml()
		{
			Start();
			// A form template without template.xml is refused before any document opens.
			Assert.Equal(new[] { "Error loading mapping destination file: The form template " + P("notemplate.xsn") + " holds no template.xml." },
				New("people.csv", null, "notemplate.xsn"));
			Assert.Null(Doc);
			// the warning is answered with its default, Save as .xml file
			Assert.Empty(New("people.csv", null, "form.xsn", P("new.xml")));
			// The new form is saved as .xml and becomes both the destination and the pattern's
			// form path, while its solution still points at the .xsn.
			Assert.Equal(new[] { P("new.xml"), P("new.xml") }, new[] { Doc.DestinationPath, Doc.MigrationTemplateSchema.FormFilePath });
			Assert.Equal(P("new.xml"), Doc.InfoPathDocument.Doc.URI);
			Assert.Equal(new Uri(P("form.xsn")).AbsoluteUri, Doc.InfoPathDocument.Doc.Solution.URI);
			XmlDocument saved = new XmlDocument();
			saved.Load(P("new.xml"));
			Assert.Equal(2, saved.GetElementsByTagName("my:item").Count);
		}

		[Fact]
		public void DoubleClickMapsACellAsTextToTheCurrentField()
		{
			Start();
			New("order.html");
			Pick(R + "my:name[0]");
			Assert.Empty(Fire("ondblclick", Cell(Total)));
			Assert.Equal(new[] { "Field " + Total + " my:order[0]/my:name[0] text" }, Mappings());
			Assert.NotEqual("", Cell(Total).style.backgroundImage);
			Assert.True(Doc.MappingsChanged);

			Pick(R + "my:amount[0]");
			// Answering Cancel to the "already mapped" question adds nothing.
			Assert.Equal(new[] { "The source field is already mapped to other fields.\n\nDo you want to continue ?" },
				Fire("ondblclick", Cell(Total), t => DialogResult.Cancel));
			Assert.Single(Mappings());
			Pick(Item0 + "my:desc[0]");
			Assert.Equal(new[] { "TH elements cannot be mapped." }, Fire("ondblclick", Html.getElementsByTagName("th").Cast<IHTMLElement>().First()));
			// The first td of the page lies in the outer table, which is not numbered.
			Assert.Equal(new[] { "This cell is in an upper-level table and cannot be mapped." }, Fire("ondblclick", Html.getElementsByTagName("td").Cast<IHTMLElement>().First()));
			// With a repeated group picked there is no current field, so both the double click and
			// the context menu refuse.
			Pick(R + "my:items[0]/my:item[0]", true);
			Assert.Equal(new[] { "No current InfoPath field." }, Fire("ondblclick", Cell(Total)));
			Assert.Equal(new[] { "No current InfoPath field." }, Fire("oncontextmenu", Cell(Total)));
		}

		[Fact]
		public void ContextMenuMapsAsCheckBoxDateTimeSpecialTextAndVtsColumn()
		{
			Start();
			New("order.html");
			Assert.Empty(MapCheck(Qty, R + "my:active[0]", "true"));
			Pick(R + "my:date[0]");
			Assert.Empty(Call("MapAsDateTime", new object[] { Date, TSVType.Field }, null, d => {
				((frmMapAsDateTime)d).txtSource.Text = "dd/MM/yyyy";
				((frmMapAsDateTime)d).txtDestination.Text = "yyyy-MM-dd";
			}));
			Pick(R + "my:amount[0]");
			// The warning gets the default answer, which goes on, so the special text mapping is
			// added.
			Assert.Equal(new[] { "The source field is already mapped to other fields.\n\nDo you want to continue ?" },
				Call("MapAsSpecialText", new object[] { Qty, TSVType.Field }));
			Pick(Item1 + "my:desc[0]");
			// Mapping Ink (record 2) as a column onto Item1 is stored as Pen (record 1) onto
			// Item0. Both sides are reduced to their column form.
			Assert.Empty(Call("MapAsText", new object[] { Ink, TSVType.Column }));
			Assert.Equal(new[] {
				"Column " + Pen + " " + Item0 + "my:desc[0] text",
				"Field " + Qty + " my:order[0]/my:active[0] check",
				"Field " + Qty + " my:order[0]/my:amount[0] special text",
				"Field " + Date + " my:order[0]/my:date[0] date / time" }, Mappings());
			Assert.Equal("true", Doc.MigrationTemplateSchema.GetLastMappingInfo("check")["destOnValue"]);
			Hashtable check = Doc.MigrationTemplateSchema.GetMapping(R + "my:active[0]", Qty, TSVType.Field);
			Assert.Equal(new object[] { "true", "false" }, new[] { check["destOnValue"], check["destOffValue"] });
			Assert.Equal("dd/MM/yyyy", Doc.MigrationTemplateSchema.GetLastMappingInfo("date / time")["srcValue"]);
			// The column mapping marks every cell of the column, so Pen and Ink are both marked.
			// More has no mapping and stays plain.
			Assert.All(new[] { Pen, Ink, Qty, Date }, id => Assert.NotEqual("", Cell(id).style.backgroundImage));
			Assert.Equal("", Cell(More).style.backgroundImage);
		}

		[Fact]
		public void DisplayDeleteAndClearMappings()
		{
			Start();
			New("order.html");
			Pick(R + "my:name[0]");
			Fire("ondblclick", Cell(Total));
			Pick(R + "my:amount[0]");
			Fire("ondblclick", Cell(Total));
			Pick(Item0 + "my:qty[0]");
			Call("MapAsText", new object[] { Qty, TSVType.Column });
			string shown = Assert.Single(Call("DisplayMappings", new object[] { Total }));
			Assert.StartsWith("Field mappings:", shown);
			Assert.Contains("\n  my:order[0]/my:name[0] as text", shown);
			Assert.Contains("\n  my:order[0]/my:amount[0] as text", shown);

			// Deleting by source field removes both field mappings of Total but leaves the column
			// mapping on Qty.
			Assert.Equal(new[] { "Delete all mappings for source field ?" }, Call("DeleteMappings", new object[] { Total }));
			Assert.Equal(new[] { "Column " + Qty + " " + Item0 + "my:qty[0] text" }, Mappings());
			Assert.Equal("", Cell(Total).style.backgroundImage);
			// The current field is still Item0 qty, so this removes the column mapping.
			Assert.Equal(new[] { "Delete all mappings for current InfoPath field ?" }, Call("mnuFileDeleteMappingsForIPathField_Click", new object[2]));
			Assert.Empty(Mappings());
			Fire("ondblclick", Cell(Total));
			Assert.Equal(new[] { "Delete all mappings ?" }, Call("mnuFileClearMappings_Click", new object[2]));
			Assert.Empty(Mappings());
			// A second clear finds nothing and says so.
			Assert.Equal(new[] { "No mappings available." }, Call("mnuFileClearMappings_Click", new object[2]));
		}

		[Fact]
		public void SaveAsAndOpenKeepMappingsOptionsAndLastSettings()
		{
			Start();
			New("people.csv");
			Pick(R + "my:name[0]");
			// With the CSV dialog left at its defaults, the source is a table with headings, as
			// check asserts.
			Fire("ondblclick", Cell("field_Name_1"));
			MapCheck("field_Active_1", R + "my:active[0]", "1");
			// The last check mapping used "X", and that is what the saved last settings must hold.
			MapCheck("field_Amount_1", R + "my:amount[0]", "X");
			string[] mappings = Mappings();
			string mtpl = P("people.mtpl");
			Assert.Empty(Call("mnuFileMenuSaveAs_Click", new object[2], null, FileName(mtpl)));
			Assert.False(Doc.MappingsChanged);
			// Every check is run twice: once after an in-app Open and once after a fresh start
			// given the .mtpl as its argument.
			Action check = () => {
				IMigrationPattern m = Doc.MigrationTemplateSchema;
				Assert.Equal("TelleRia - " + mtpl, main.Text);
				Assert.Equal(mappings, Mappings());
				Assert.True(m.SourceIsTableCSV && m.headings);
				Assert.Equal(1252, m.encoding);
				Assert.Equal("X", m.GetLastMappingInfo("check")["destOnValue"]);
				// The timer tick runs before the cell marks are read.
				Status();
				Assert.NotEqual("", Cell("field_Active_1").style.backgroundImage);
			};
			Assert.Empty(Call("mnuFileMenuOpen_Click", new object[2], null, FileName(mtpl)));
			check();
			Start(null, mtpl);
			check();
			string shown = null;
			Pick(R + "my:active[0]");
			Call("MapAsCheckBox", new object[] { "field_Active_1", TSVType.Field }, null, d => {
				shown = ((frmMapAsCheckBox)d).txtDestinationOnValue.Text;
				d.DialogResult = DialogResult.Cancel;
			});
			// The dialog shows the field's own on value "1" rather than the last setting "X".
			Assert.Equal("1", shown);
		}

		[Fact]
		public void OpenReportsAndDropsMappingsWhoseSourceOrDestinationIsGone()
		{
			string mtpl = P("broken.mtpl");
			// Only the first mapping is sound. The others have a missing source table 9, a missing
			// destination, and equal on and off values. The last special text entry has a bad
			// separator.
			File.WriteAllText(mtpl, "<mappingfile><htmlpath>" + P("order.html") + "</htmlpath><xmlpath>" + P("form.xml") + "</xmlpath><mappings>"
				+ "<mapping id='" + Total + "' type='text'>my:order[0]/my:name[0]</mapping>"
				+ "<mapping id='rectbl_9_rec_nr_1_field_1' type='text'>my:order[0]/my:name[0]</mapping>"
				+ "<mapping id='" + More + "' type='text'>my:order[0]/my:gone[0]</mapping>"
				+ "<mapping id='" + Date + "' type='check' srcOffValue='' destOnValue='1' destOffValue='1'>my:order[0]/my:active[0]</mapping>"
				+ "</mappings><last_special_text_mapping type='special text' format='number' decSeparator='semicolon'/></mappingfile>");
			string report = null;
			Start(d => report = ((frmReportMappingErrors)d).txtMappingErrors.Text, mtpl);
			// Entries are separated by a blank line. The last-settings entry comes first, and the
			// missing-source entry comes last.
			Assert.Equal(string.Join("\r\n\r\n",
				"last special text mapping:\r\n  Wrong decimal separator: semicolon .",
				More + " -> my:order[0]/my:gone[0] :\r\n  Destination field missing.",
				Date + " -> my:order[0]/my:active[0] :\r\n  Destination on and off values are equal.",
				"rectbl_9_rec_nr_1_field_1 -> my:order[0]/my:name[0] :\r\n  Source field missing."), report);
			Assert.Equal(new[] { "Field " + Total + " my:order[0]/my:name[0] text" }, Mappings());
			Assert.Null(Doc.MigrationTemplateSchema.GetLastMappingInfo("special text"));
			// The dropped mappings count as a change, so closing asks to save.
			Assert.True(Doc.MappingsChanged);
		}

		[Fact]
		public void ChangedMappingsArePromptedForOnNewOpenAndClose()
		{
			Start();
			Assert.Equal(new[] { "No mappings to save." }, Call("mnuFileMenuSave_Click", new object[2]));
			New("order.html");
			Pick(R + "my:name[0]");
			Fire("ondblclick", Cell(Total));
			Assert.Equal(new[] { Changed }, Call("mnuFileMenuNew_Click", new object[2], t => DialogResult.Cancel));
			Assert.Equal(new[] { Changed }, Call("mnuFileMenuOpen_Click", new object[2], t => DialogResult.Cancel));
			// Cancel keeps the window open. No closes it without saving.
			Assert.Equal(new[] { Changed }, Ui.Run(main.Close, t => DialogResult.Cancel));
			Assert.True(main.Visible);
			Assert.Equal(new[] { Changed }, Ui.Run(main.Close, t => DialogResult.No));
			Assert.True(main.IsDisposed);
		}

		[Theory]
		[InlineData("rectbl_T_rec_nr_5_C", TSVType.Field, "rectbl_T_rec_nr_5_C")]
		[InlineData("rectbl_T_rec_nr_5_C", TSVType.Table, "rectbl_T")]
		[InlineData("rectbl_T_rec_nr_5_C", TSVType.Row, "rectbl_T_rec_nr_5")]
		[InlineData("rectbl_T_rec_nr_5_C", TSVType.Column, "rectbl_T_rec_nr_1_C")]
		[InlineData("rectbl_a_rec_nr_b_rec_nr_2_C", TSVType.Table, "rectbl_a_rec_nr_b")]
		[InlineData("field_C", TSVType.Column, null)]
		public void StandardIdReducesARecordTableIdToItsType(string aId, TSVType aType, string aResult)
		{
			// Table keeps the part before the last rec_nr, Row drops the field, and Column sets
			// the record to 1. A plain field_ id has no column form, so it gives null.
			Assert.Equal(aResult, MigrationPattern.StandardId(aId, aType));
		}

		[Fact]
		public void MappingKeysSplitBackIntoTheirFields()
		{
			// A key is "[Type]id|*|**|*|path". A Field mapping has no type prefix, so Fields gives
			// null for it.
			Assert.Equal("[Row]rectbl_T_rec_nr_5|*|**|*|a[0]/b[0]", MigrationPattern.Mapping("rectbl_T_rec_nr_5", "a[0]/b[0]", TSVType.Row));
			Assert.Equal(new[] { "rectbl_T_rec_nr_5", "a[0]/b[0]", "Row" }, MigrationPattern.Fields("[Row]rectbl_T_rec_nr_5|*|**|*|a[0]/b[0]"));
			Assert.Equal(new[] { "field_x", "a[0]/@b", null }, MigrationPattern.Fields(MigrationPattern.Mapping("field_x", "a[0]/@b", TSVType.Field)));
		}

		[Theory]
		[InlineData(R + "my:id", R + "my:id", null)]
		[InlineData(R + "my:name[0]", R + "my:name[0]", null)]
		[InlineData(Item1 + "my:qty[0]", Item1 + "my:qty[0]", R + "my:items[0]/my:item[1]")]
		[InlineData(R + "my:items[0]/my:item[11]", null, null)]
		public void PathsFindNodesAndRowsOfTheRepeatingGroup(string aPath, string aFound, string aRow)
		{
			// Form() has rows item[0] to item[10], so item[11] is not found, and PathString gives
			// "" for it. Only paths inside the repeating group have a row path.
			IXMLDOMNode node = frmMain.GetNodeByPath(Form().DOM, aPath);
			Assert.Equal(aFound, frmMain.PathString(node) == "" ? null : frmMain.PathString(node));
			if (node != null) Assert.Equal(aRow, form.RowNodePath(aPath));
		}

		[Fact]
		public void StandardPathGivesTheRowTableAndColumnOfAField()
		{
			// item[10] exists because Form() adds 9 rows to the 2 in form.xml, giving 11.
			const string Qty10 = R + "my:items[0]/my:item[10]/my:qty[0]";
			Assert.Equal(Qty10, MigrationPattern.StandardPath(Qty10, TSVType.Field, Form()));
			Assert.Equal(R + "my:items[0]/my:item[10]", MigrationPattern.StandardPath(Qty10, TSVType.Row, form));
			Assert.Equal(R + "my:items[0]/my:item[0]", MigrationPattern.StandardPath(Qty10, TSVType.Table, form));
			Assert.Equal(Item0 + "my:qty[0]", MigrationPattern.StandardPath(Qty10, TSVType.Column, form));
			Assert.Null(MigrationPattern.StandardPath(R + "my:name[0]", TSVType.Column, form));
		}

		[Fact]
		public void PatternSavesAndLoadsEveryOption()
		{
			MigrationPattern m = new MigrationPattern { HtmlFilePath = "s.csv", FormFilePath = "f.xml", SourceIsTableCSV = true, from = 2, to = 5, headings = true, encoding = 65001 };
			m.addMapping("a[0]/b[0]", "field_x", TSVType.Field, new Hashtable { { "type", "check" }, { "destOnValue", "1" }, { "destOffValue", "0" } });
			m.addMapping("a[0]/c[0]", "field_y", TSVType.Field, null);
			m.SetLastMappingInfo(new Hashtable { { "type", "special text" }, { "format", "txtNoBlanks" }, { "decSeparator", "dot" } });
			m.saveToFile(P("o.mtpl"));
			MigrationPattern n = new MigrationPattern();
			n.loadFromFile(P("o.mtpl"));
			Assert.Equal(new object[] { "s.csv", "f.xml", true, 2, 5, true, 65001, 2 }, new object[] { n.HtmlFilePath, n.FormFilePath, n.SourceIsTableCSV, n.from, n.to, n.headings, n.encoding, n.Count });
			Assert.Equal("1", n.GetMapping("a[0]/b[0]", "field_x", TSVType.Field)["destOnValue"]);
			Assert.Equal("text", n.GetMapping("a[0]/c[0]", "field_y")["type"]);
			Assert.Equal("number", n.GetLastMappingInfo("special text")["format"]);

			// Options that are misnamed or not lower-case "true" read as false, while the encoding
			// is still read. The id "x" is found as field_x, and a mapping with no type counts as
			// text.
			File.WriteAllText(P("p.mtpl"), "<mappingfile><htmlpath>s.html</htmlpath><xmlpath>f.xml</xmlpath><mappings><mapping id='x'>a[0]</mapping></mappings>"
				+ "<options SrcIsTableCSV='true' headings='TRUE' encoding='1250'/></mappingfile>");
			n = new MigrationPattern();
			n.loadFromFile(P("p.mtpl"));
			Assert.Equal(new object[] { false, false, 1250 }, new object[] { n.SourceIsTableCSV, n.headings, n.encoding });
			Assert.NotNull(n.GetMapping("a[0]", "field_x"));
		}

		[Fact]
		public void DeleteMappingsBySideMatchesEachMappingsType()
		{
			MigrationPattern m = new MigrationPattern();
			m.addMapping(Item1 + "my:desc[0]", Ink, TSVType.Column, Form(), null);
			m.addMapping(R + "my:name[0]", Ink, TSVType.Field, form, null);
			m.addMapping(R + "my:amount[0]", Total, TSVType.Field, form, null);
			// Record 7 of column 1 matches the column mapping but not the field mapping on record
			// 2, so only one of the three goes.
			Assert.True(m.DeleteMappings("src", "rectbl_1_rec_nr_7_field_1", form));
			Assert.Equal(2, m.Count);
			Assert.True(m.DeleteMappings("dest", R + "my:amount[0]", form));
			Assert.False(m.DeleteMappings("dest", R + "my:date[0]", form));
			Assert.Null(m.GetMapping(R + "my:amount[0]", Total));
			// Empty side and value delete everything. The call returns false once nothing is left.
			Assert.True(m.DeleteMappings("", "", form));
			Assert.False(m.DeleteMappings("", "", form));
		}

		[Theory]
		[InlineData("check", "srcOffValue=no;destOnValue=1;destOffValue=0", null)]
		[InlineData("check", "srcOnValue=Yes;srcOnCaseIns=y;srcOffValue=yes;srcOffCaseIns=y;destOnValue=1;destOffValue=0", "Source on and off values are case-insensitive-equal.")]
		[InlineData("date", "srcValue=dd/MM/yyyy;destValue=yyyy-MM-dd", null)]
		[InlineData("date", "srcValue=hh:mm;destValue=yyyy-MM-dd", "All required destination elements are missing in the source field.")]
		[InlineData("special", "format=number;decSeparator=comma", null)]
		[InlineData("special", "format=number;decSeparator=semicolon", "Wrong decimal separator: semicolon .")]
		public void CheckMappingOfEachMappingForm(string aForm, string aAttrs, string aError)
		{
			Hashtable attrs = new Hashtable();
			// Each case is written as "key=value;key=value".
			foreach (string a in aAttrs.Split(';')) attrs[a.Split('=')[0]] = a.Split('=')[1];
			Hashtable r = aForm == "check" ? frmMapAsCheckBox.CheckMapping(attrs, null)
				: aForm == "date" ? frmMapAsDateTime.CheckMapping(attrs, null) : frmMapAsSpecialText.CheckMapping(attrs, null);
			Assert.Equal(aError, r["error"]);
			Assert.Null(r["warnings"]);
		}

		[Theory]
		[InlineData(true, "field_Note", "say \"a\"", 4)]
		[InlineData(false, "field_field_5", "Anna Smith", 8)]
		[InlineData(false, "field_field_7", "\u00A0", 8)]
		public void ConvertCSVGivesOneFieldPerValue(bool aHeadings, string aId, string aValue, int aCount)
		{
			// The row holds an escaped quote, an empty heading, an empty quoted value and a quoted
			// comma. Without headings, ids count across both rows: 5 is the first data cell, and 7
			// is the empty value, shown as a non-breaking space.
			File.WriteAllText(P("q.csv"), "Name,Note,,Amount\nAnna Smith,\"say \"\"a\"\"\",\"\",\"1,250.50\"\n");
			XmlDocument doc = PelnoFenCode.ConvertCSV(P("q.csv"), 1252, aHeadings);
			Assert.Equal(aValue, doc.SelectSingleNode("//td[@id='" + aId + "']").InnerText);
			Assert.Equal(aCount, doc.SelectNodes("//td").Count);
		}

		[Theory]
		[InlineData("<fields><field name='Name'><value>Anna</value></field><field name='Off'><value>Off</value></field></fields>", null)]
		[InlineData("<fields><field name='Name'/><field name='Name'/></fields>", "Duplicate field name \"Name\".")]
		[InlineData("<fields><field name=' '/></fields>", "Field with empty name attribute.")]
		public void ConvertXFDFTakesTheFieldsByName(string aFields, string aError)
		{
			File.WriteAllText(P("q.xfdf"), "<xfdf xmlns='http://ns.adobe.com/xfdf/'>" + aFields + "</xfdf>");
			// The name " " is treated as empty.
			if (aError != null) Assert.Equal(aError, Assert.Throws<Exception>(() => PelnoFenCode.ConvertXFDF(P("q.xfdf"))).Message);
			else Assert.Equal("Anna", PelnoFenCode.ConvertXFDF(P("q.xfdf")).SelectSingleNode("//td[@id='field_Name']").InnerText);
		}

		[Theory]
		[InlineData("<field name='A'>1</field><recordtable name='T'><record><field name='x'>2</field></record></recordtable>", null)]
		[InlineData("<field name='A'/><field name=' A '/>", "field element with duplicate name \"A\".")]
		[InlineData("<recordtable name='T'><record><field name='x'/></record><record><field name='y'/></record></recordtable>", "Wrong field name y in record no. 2 in recordtable T .")]
		public void ConvertXMLChecksTheDtdAndTheNames(string aContent, string aError)
		{
			File.WriteAllText(P("q.xml"), "<form>" + aContent + "</form>");
			// Names are trimmed, so " A " duplicates "A". Every record must repeat the first
			// record's field names.
			if (aError != null) Assert.StartsWith(aError, Assert.Throws<Exception>(() => PelnoFenCode.ConvertXML(P("q.xml"))).Message);
			else {
				XmlDocument doc = PelnoFenCode.ConvertXML(P("q.xml"));
				Assert.Equal(new[] { "1", "x", "2" }, doc.SelectNodes("//td").Cast<XmlNode>().Select(n => n.InnerText));
				// The first tr holds the heading cell "x", and the first record follows it.
				Assert.Equal("rectbl_T_rec_nr_1_x", doc.SelectSingleNode("//table[@id='rectbl_T']/tr[2]/td/@id").Value);
			}
		}

		[Fact]
		public void ImportHTMLNumbersTheCellsOfInnermostTables()
		{
			Hashtable fields = new Hashtable();
			PelnoFenCode.ImportHTML(P("order.html"), fields);
			Assert.Equal(new[] { "", "12/03/2024", "2", "7 & more", "Ink", "Pen", "Total" }, fields.Values.Cast<string>().OrderBy(v => v, StringComparer.Ordinal));
			// The table keeps an empty cell as "", while the document shows it as a non-breaking
			// space.
			Assert.Equal("", fields["rectbl_1_rec_nr_2_field_2"]);
			IHTMLDocument3 doc = PelnoFenCode.ImportHTML(P("order.html"), null);
			Assert.Equal("Ink", doc.getElementById(Ink).innerText);
			Assert.Equal("\u00A0", doc.getElementById("rectbl_1_rec_nr_2_field_2").innerText);
			// Only the innermost tables get ids. The outer table has none.
			Assert.Equal(new[] { "", "rectbl_1", "rectbl_2" }, doc.getElementsByTagName("table").Cast<IHTMLElement>().Select(t => t.id));
		}

		[Theory]
		[InlineData("a,b\n1,2,3\n\n", 3, 3, 2, "diff_row_length")]
		[InlineData("x, x\n1,2\n", 2, 2, 2, "dupl_headings")]
		[InlineData("x,,y\n\"1,5\",2,3", 2, 3, 2, "empty_headings")]
		public void AnalyzeCSVCountsRowsColumnsAndFlagsHeadings(string aContent, int aRows, int aCols, int aLastFull, string aFlag)
		{
			File.WriteAllText(P("q.csv"), aContent);
			Hashtable r = PelnoFenCode.AnalyzeCSV(P("q.csv"), 1252);
			Assert.Equal(new object[] { aRows, aCols, aLastFull }, new[] { r["nr_rows"], r["nr_cols"], r["last_full_row"] });
			// "x, x" is trimmed before the duplicate check. The quoted "1,5" is one value, so that
			// case has 3 columns.
			Assert.Equal(new[] { aFlag }, new[] { "diff_row_length", "dupl_headings", "empty_headings" }.Where(f => r[f] != null));
		}

		public void Dispose()
		{
			// Stop answers No to the save prompt. The form is closed before its file's directory
			// is deleted.
			Stop();
			if (form != null) form.Close();
			Directory.Delete(dir, true);
		}

		// helpers

		string P(string aName) => Path.Combine(dir, aName);

		/// <summary>The test form with 11 items in its repeating group.</summary>
		InfoPathXDocument Form()
		{
			if (form != null) return form;
			// The 9 empty items are inserted after <my:items>, giving 11 rows. The result is
			// cached in form.
			File.WriteAllText(P("big.xml"), File.ReadAllText(P("form.xml")).Replace("<my:items>", "<my:items>" + string.Concat(Enumerable.Repeat("<my:item><my:desc/><my:qty/></my:item>", 9))));
			return form = new InfoPathXDocument(P("big.xml"));
		}

		IDocument Doc => (IDocument)typeof(frmMain).GetField("_openedDocument", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);

		HTMLDocumentClass Html => (HTMLDocumentClass)((AxWebBrowser)typeof(frmMain).GetField("axWebViewer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).Document;

		IHTMLElement Cell(string aId) => ((IHTMLDocument3)Html).getElementById(aId);

		/// <summary>A new main window (answering the start messages), as the program starts with aArgs.</summary>
		void Start(Action<Form> aFill = null, params string[] aArgs)
		{
			Stop();
			main = new frmMain(aArgs);
			Run(() => { main.Show(); Application.DoEvents(); }, null, aFill);
		}

		void Stop()
		{
			if (main != null && !main.IsDisposed) Ui.Run(main.Close, t => DialogResult.No);
			if (main != null) Ui.Forget(main);
			main = null;
		}

		/// <summary>Runs aAction; message boxes are answered by aAnswer, each dialog is filled by aFill and then OKed.</summary>
		static List<string> Run(Action aAction, Func<string, DialogResult> aAnswer = null, Action<Form> aFill = null)
		{
			return Ui.Run(aAction, aAnswer, d => {
				if (aFill != null) aFill(d);
				// OK is queued with BeginInvoke so that it runs inside the dialog's own loop. A
				// result that the fill step set, such as Cancel, is left alone.
				if (d.DialogResult == DialogResult.None) d.BeginInvoke((Action)(() => { if (d.AcceptButton != null) d.AcceptButton.PerformClick(); else d.DialogResult = DialogResult.OK; }));
			});
		}

		/// <summary>Calls a frmMain method as its menu item or browser event does.</summary>
		List<string> Call(string aMethod, object[] aArgs, Func<string, DialogResult> aAnswer = null, Action<Form> aFill = null)
		{
			// The method is matched by parameter count as well as name, because names can be
			// overloaded.
			MethodInfo m = typeof(frmMain).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(x => x.Name == aMethod && x.GetParameters().Length == aArgs.Length);
			return Run(() => m.Invoke(main, aArgs), aAnswer, aFill);
		}

		/// <summary>Maps as check box, its destination values set in the form window and taken with the dialog's buttons.</summary>
		List<string> MapCheck(string aId, string aPath, string aOn, string aOff = "false")
		{
			Pick(aPath);
			return Call("MapAsCheckBox", new object[] { aId, TSVType.Field }, null, d => {
				TypeValue(aOn);
				((IButtonControl)d.Controls["btnTakeIPathOnValue"]).PerformClick();
				TypeValue(aOff);
				((IButtonControl)d.Controls["btnTakeIPathOffValue"]).PerformClick();
				// values not taken: the dialog would refuse OK and stay open
				if (((frmMapAsCheckBox)d).txtDestinationOffValue.Text != aOff) d.DialogResult = DialogResult.Cancel;
			});
		}

		/// <summary>Types the picked field's value in the form window, as the user does in InfoPath.</summary>
		void TypeValue(string aValue)
		{
			Form window = (Form)typeof(Microsoft.Office.Interop.InfoPath.View).GetField("form", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Doc.InfoPathDocument.Doc.View);
			if (window.Enabled) window.Controls.OfType<TextBox>().Single().Text = aValue;		// a window that a dialog disabled takes no typing
		}

		/// <summary>File / New onto aForm; a file dialog (saving a new form as XML) is given aSaveAs.</summary>
		List<string> New(string aSource, Action<frmCSVOptions> aOptions = null, string aForm = "form.xml", string aSaveAs = null)
		{
			return Call("mnuFileMenuNew_Click", new object[2], null, d => {
				if (d is frmNewMappingTemplate n) {
					n.txtFieldsTemplate.Text = P(aSource);
					n.txtInfoPathTemplate.Text = P(aForm);
				}
				if (d is frmCSVOptions c && aOptions != null) aOptions(c);
				// "DialogForm" is the type name of the window hosting the file dialog.
				if (aSaveAs != null && d.GetType().Name == "DialogForm") FileName(aSaveAs)(d);
			});
		}

		/// <summary>Types aPath as the file name of a file dialog.</summary>
		static Action<Form> FileName(string aPath) => d => All(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = aPath;

		static IEnumerable<Control> All(Control aControl) => aControl.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		List<string> Fire(string aEvent, IHTMLElement aCell, Func<string, DialogResult> aAnswer = null) => Run(() => Html.FireEvent(aEvent, aCell, 0, 0), aAnswer);

		/// <summary>Picks a field (or a repeated group) of the open form as the user does in InfoPath.</summary>
		void Pick(string aPath, bool aGroup = false)
		{
			InfoPathXDocument ip = Doc.InfoPathDocument;
			IXMLDOMNode node = frmMain.GetNodeByPath(ip.DOM, aPath);
			Assert.True(aGroup ? PelnoFenCode.IsVTSRow(ip.Doc, node) : PelnoFenCode.IsFieldNode(ip.Doc, node));
		}

		/// <summary>The status bar after the main window's sync timer ticked.</summary>
		string Status()
		{
			// The timer handler is called directly, with null sender and event arguments.
			Call("TimerEventProcessor", new object[2]);
			return ((StatusBar)typeof(frmMain).GetField("sbMain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).Text;
		}

		string[] Mappings()
		{
			IMigrationPattern m = Doc.MigrationTemplateSchema;
			string[,] a = m.GetMappings();
			// Each row of GetMappings holds the destination path, the source id and the type name.
			// Sorting makes the comparison independent of order.
			return Enumerable.Range(0, a.GetLength(0)).Select(i => a[i, 2] + " " + a[i, 0] + " " + a[i, 1] + " "
				+ m.GetMapping(a[i, 1], a[i, 0], MigrationPattern.TSVTypeFromString(a[i, 2]))["type"]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}
	}
}
