// Stand-in for Excel and the link_excel helper that PelnoFenCode runs, written from its callers:
// reads .xls workbooks with ExcelDataReader; no Excel window is ever open.
// Usage: link_excel <command> <directory> [<workbook> [<sheet>]]; exit codes as PelnoFenCode.ExcelErrorString.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

static class Program {
	static int Main(string[] args) {
		string cmd=args.Length>0?args[0]:"", dir=args.Length>1?args[1]:"";
		if(cmd=="GetExcelInfo"||cmd=="CloseWorkbook") return 0; // 0: no Excel window visible; nothing is kept open
		if(cmd!="GetSheetInfo"&&cmd!="SheetExists"&&cmd!="SaveSheetAsCSV"&&cmd!="SaveSheetAsCSVAndClose"&&cmd!="GetWorkbookInfo") return 1004;
		if(args.Length<3||!File.Exists(args[2])) return cmd=="SheetExists"?0:1002; // a sheet of a missing workbook does not exist
		var sheets=new List<string>();
		var rows=new List<string>();
		try {
			using(var stream=File.Open(args[2],FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
			using(var reader=ExcelReaderFactory.CreateReader(stream)) {
				do {
					sheets.Add(reader.Name);
					if(cmd.StartsWith("SaveSheetAsCSV")&&args.Length>3&&reader.Name==args[3])
						while(reader.Read()) rows.Add(string.Join(",",Enumerable.Range(0,reader.FieldCount).Select(i=>CsvValue(reader.GetValue(i)))));
				} while(reader.NextResult());
			}
		} catch { return 1001; }
		bool exists=args.Length>3&&sheets.Contains(args[3]);
		switch(cmd) {
			case "GetSheetInfo": // workbook id, then one sheet name a line
				File.WriteAllText(Path.Combine(dir,"sheetinfo.txt"),string.Join("\r\n",new[]{args[2]}.Concat(sheets)),Encoding.UTF8);
				return 0; // 0: the workbook was opened here (not already open in Excel)
			case "SheetExists": return exists?2:0; // 2: exists, 0: does not; the workbook was opened here
			case "GetWorkbookInfo": return 0;
		}
		if(!exists) return 1003;
		File.WriteAllBytes(Path.Combine(dir,"temp.csv"),Encoding.Default.GetBytes(string.Concat(rows.Select(r=>r+"\r\n"))));
		return 0;
	}
	static string CsvValue(object aValue) { // as Excel saves a CSV: quoted when it holds a comma, quote or line break
		string s=Convert.ToString(aValue);
		return s.IndexOfAny(new[]{',','"','\n','\r'})<0?s:"\""+s.Replace("\"","\"\"")+"\"";
	}
}
