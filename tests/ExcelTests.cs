using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TelleRia;
using Xunit;

namespace Tests
{
	/// <summary>Excel sheets as sources, through PelnoFenCode and the link_excel helper next to the program.</summary>
	public class ExcelTests
	{
		static readonly string Book = Path.Combine(Path.GetDirectoryName(typeof(ExcelTests).Assembly.Location), "data", "book.xls");

		[Fact]
		public void SheetInfoGivesBothSheetNames()
		{
			PelnoFenCode.SheetInfo si = PelnoFenCode.GetSheetInfo(Book, true);
			Assert.Equal(0, si.wbStatus);
			Assert.Equal(new[] { "People", "Stock" }, si.sheets);
		}

		[Fact]
		public void SheetShowsAsFields()
		{
			// The sheet is read in the ANSI code page, whatever encoding is asked for (here UTF-16).
			XmlDocument doc = PelnoFenCode.ConvertSourceForm(Book + "::People", 1200, false);
			string[] values = doc.SelectNodes("//td[@class='field_value']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
			string city = Encoding.Default.GetString(Encoding.Default.GetBytes("Zürich"));
			Assert.Equal(new[] { "Name", "City", "Smith, Anna", city, "Bob", "Paris" }, values);
		}

		[Fact]
		public void SheetShowsAsTable()
		{
			Hashtable info = new Hashtable();
			string html = PelnoFenCode.ConvertCSVTable(Book + "::Stock", info, 1252, true);
			Assert.Contains("<td id=\"field_Item_1\">Pens</td>", html);
			Assert.Contains("<td id=\"field_Count_2\">30</td>", html);
			Assert.Equal(2, info["nr_rows"]);
			Assert.Equal(2, info["nr_cols"]);
		}

		[Fact]
		public void SheetExistsOnlyForASheetOfTheWorkbook()
		{
			try {
				Assert.False(PelnoFenCode.ExcelSheetExists(Book + "::Nope", true));
				Assert.False(PelnoFenCode.ExcelSheetExists(Path.Combine(Path.GetTempPath(), "none.xls") + "::People", true));
				Assert.True(PelnoFenCode.ExcelSheetExists(Book + "::Stock", true));
				// a workbook that cannot be read: the helper's error code is no sheet
				string bad = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xls");
				File.WriteAllText(bad, "no workbook");
				try { Assert.False(PelnoFenCode.ExcelSheetExists(bad + "::People", false)); }
				finally { File.Delete(bad); }
			} finally { PelnoFenCode.SetWbkToBeClosed(null); }
		}

		[Fact]
		public void MissingSheetOrWorkbookIsReported()
		{
			Assert.Equal("Sheet not found.", Assert.Throws<Exception>(() => PelnoFenCode.ConvertSourceForm(Book + "::Nope", 1252, false)).Message);
			Assert.Equal("File not found.", Assert.Throws<Exception>(() => PelnoFenCode.GetSheetInfo(Path.Combine(Path.GetTempPath(), "none.xls"), true)).Message);
		}
	}
}
