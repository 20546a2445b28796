namespace ContentViewer
{
	using System;
	using System.IO;
	using System.Collections;
	using MSXML2;

	using Code = TelleRia.PelnoFenCode;
	using InfoPathXDocument = TelleRia.InfoPathXDocument;

	public partial class Migration
	{
		// strFolderFrom == null -> folder of the source in the MTPL used in constructor;
		// every file with the extension of that source (table CSV: every CSV / Excel file) is migrated
		// into strFolderTo; aDoc: for speeding up in bulk migration mode
		public void MigrateFolderContent(string strFolderFrom, string strFolderTo, InfoPathXDocument aDoc)
		{
			if (strFolderFrom == null) strFolderFrom = Path.GetDirectoryName(Code.WbkPathOrPath(_migrationPattern.HtmlFilePath));
			progress.SetSource(strFolderFrom);
			TestDestinationDir(strFolderTo);

			bool tableCSV = _migrationPattern.SourceIsTableCSV;
			string extension = Code.GetExtension(_migrationPattern.HtmlFilePath).ToUpper();
			ArrayList files = new ArrayList();
			foreach (string file in Directory.GetFiles(strFolderFrom))
			{
				string ext = Path.GetExtension(file).ToUpper();
				if (tableCSV ? ext.Equals(".CSV") || ext.Equals(".XLS") : ext.Equals(extension))
					files.Add(file);
			}
			files.Sort();

			// table CSV: the progress counts the rows of all files
			int[] nrRows = new int[files.Count];
			int nrAllRows = 0;
			if (tableCSV)
				for (int i = 0; i < files.Count; i++)
				{
					try
					{
						nrRows[i] = (int)Code.AnalyzeCSV(TemplateSheetOf((string)files[i]), _migrationPattern.encoding)["nr_rows"];
						if (_migrationPattern.headings && nrRows[i] > 1) nrRows[i]--;	// as in Code.ConvertCSVTable
					}
					catch
					{
						nrRows[i] = 1;
					}
					nrAllRows += nrRows[i];
				}

			_folderMigration = true;
			IXMLDOMDocument dom = XMLForMigration(aDoc);	// can (/should) throw exceptions
			GetAndTestMappings();

			int rowsDone = 0;
			for (int i = 0; i < files.Count && !progress.interrupted; i++)
			{
				string file = (string)files[i];
				if (tableCSV)
				{
					MigrateTableCSVFile(file, strFolderTo, null, dom, rowsDone, nrAllRows, null);
					rowsDone += nrRows[i];
				}
				else
				{
					ProgressFile(file, i + 1, files.Count);
					MigrateFileContent(TemplateSheetOf(file), strFolderTo + "\\" + Path.GetFileNameWithoutExtension(file) + ".xml", dom);
				}
			}
		}

		// a workbook given for a template whose source is an Excel sheet: that sheet of it; else the file itself
		string TemplateSheetOf(string aFile)
		{
			return Code.IsExcelSheetPath(_migrationPattern.HtmlFilePath) ? aFile + @"::" + Code.SheetName(_migrationPattern.HtmlFilePath) : aFile;
		}
	}
}
