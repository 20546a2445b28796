using System;
using System.Collections.Generic;

using System.Management;
using TelleRia;
using System.Windows.Forms;
using KeyGen;

namespace ContentViewer
{
    /// <summary>
    /// Summary description for HtmlDocument.
    /// </summary>

    #region Exceptions

    [Serializable()]
	public class HtmlDocumentException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public HtmlDocumentException() {}
		public HtmlDocumentException(string message) : base(message) {}
		public HtmlDocumentException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected HtmlDocumentException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}


	[Serializable()]
	public class ChooseInfoPathTemplateException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public ChooseInfoPathTemplateException() {}
		public ChooseInfoPathTemplateException(string message) : base(message) {}
		public ChooseInfoPathTemplateException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected ChooseInfoPathTemplateException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}



	[Serializable()]
	public class FileMigrationParameterException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public FileMigrationParameterException() {}
		public FileMigrationParameterException(string message) : base(message) {}
		public FileMigrationParameterException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected FileMigrationParameterException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}


	[Serializable()]
	public class FolderMigrationParameterException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public FolderMigrationParameterException() {}
		public FolderMigrationParameterException(string message) : base(message) {}
		public FolderMigrationParameterException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected FolderMigrationParameterException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}



	[Serializable()]
	public class HtmlFormException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public HtmlFormException() {}
		public HtmlFormException(string message) : base(message) {}
		public HtmlFormException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected HtmlFormException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}



	[Serializable()]
	public class NewMappingFormException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public NewMappingFormException() {}
		public NewMappingFormException(string message) : base(message) {}
		public NewMappingFormException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected NewMappingFormException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}



	[Serializable()]
	public class MigrationFactoryException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public MigrationFactoryException() {}
		public MigrationFactoryException(string message) : base(message) {}
		public MigrationFactoryException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected MigrationFactoryException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}



	[Serializable()]
	public class MigrationPatternException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public MigrationPatternException() {}
		public MigrationPatternException(string message) : base(message) {}
		public MigrationPatternException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected MigrationPatternException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}


	[Serializable()]
	public class MigrationException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public MigrationException() {}
		public MigrationException(string message) : base(message) {}
		public MigrationException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected MigrationException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}


	#endregion


	/// <summary>
	/// Per-user settings stored as strings under one HKEY_CURRENT_USER key.
	/// </summary>
	public class Settings
	{
		private static string _keyName = @"Software\SELTALOR\TelleRia";
		private static string Get(string aSetting) 
		{
            // CreateSubKey opens the key or creates it, so a first run reads null instead of
            // failing.
            Microsoft.Win32.RegistryKey theKey = 
				Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_keyName);
			object theValue = theKey.GetValue(aSetting);
			theKey.Close();
			return theValue == null ? null : theValue.ToString();
		}
		private static void Set(string aSetting, string aValue)
		{
			Microsoft.Win32.RegistryKey theKey = 
				Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_keyName);
			// A null value deletes the setting. The false argument keeps a value that is already
			// absent from throwing.
			if (aValue != null)
				theKey.SetValue(aSetting, aValue);
	 		else
				theKey.DeleteValue(aSetting, false);
			theKey.Close();
		}

		public static string NewMappingFieldsTemplate 
		{ 
			get{ return Get("NewMappingFieldsTemplate"); }
			set{ Set("NewMappingFieldsTemplate", value); }
		}
		public static string NewMappingInfoPathTemplate 
		{ 
			get{ return Get("NewMappingInfoPathTemplate"); }
			set{ Set("NewMappingInfoPathTemplate", value); }
		}

		public static string MigrationTemplateFile
		{ 
			get{ return Get("MigrationTemplateFile"); }
			set{ Set("MigrationTemplateFile", value); }
		}
		public static string FileMigrationSourceFile
		{ 
			get{ return Get("FileMigrationSourceFile"); }
			set{ Set("FileMigrationSourceFile", value); }
		}
		public static string FileMigrationDestinationFile
		{ 
			get{ return Get("FileMigrationDestinationFile"); }
			set{ Set("FileMigrationDestinationFile", value); }
		}
		public static string FolderMigrationSourceFolder
		{ 
			get{ return Get("FolderMigrationSourceFolder"); }
			set{ Set("FolderMigrationSourceFolder", value); }
		}
		public static string FolderMigrationDestinationFolder
		{ 
			get{ return Get("FolderMigrationDestinationFolder"); }
			set{ Set("FolderMigrationDestinationFolder", value); }
		}

		public static bool OpenDestinationFile
		{
			// A missing or unexpected value reads as false.
			get{ return (Get("OpenDestinationFile") == "true"); }
			set{ Set("OpenDestinationFile", (value ? "true" : "false"));}
		}
		public static bool OpenDestinationDir
		{
			get{ return (Get("OpenDestinationDir") == "true"); }
			set{ Set("OpenDestinationDir", (value ? "true" : "false"));}
		}




		public static string License
		{ 
			get{ return Get("License"); }
			set{ Set("License", value); }
		}
		public static string ActLicense
		{ 
			get{ return Get("ActLicense"); }
			set{ Set("ActLicense", value); }
		}

		public static string CompId
		{ 
			get{ return Get("CompId"); }
			set{ Set("CompId", value); }
		}
		public static string ActRandomizer
		{ 
			get{ return Get("ActRandomizer"); }
			set{ Set("ActRandomizer", value); }
		}
		public static string DC
		{ 
			get{ return Get("DC"); }
			set{ Set("DC", value); }
		}


		//Window position
		public static int[] MainWindowPosition
		{
			get
			{
				try
				{
				string theSetting = Get("MainWindowPosition");
				if (theSetting == null) 
					return null;

				int[] thePosition = new int[4];
				// The added space ends the last token, so all four are cut the same way. Too few
				// tokens make Substring throw. So does a number outside -32768..32767 in
				// Convert.ToInt16. Either way the getter gives null.
				theSetting += " ";
				int nextStart = 0;
				int position = 0;
				for (int i = 0; i < 4; i++)
				{
					int nextEnd = theSetting.IndexOf(" ", nextStart);
					string theToken = theSetting.Substring(nextStart, nextEnd - nextStart);
					thePosition[position++] = Convert.ToInt16(theToken);
					nextStart = nextEnd + 1;
				}
				return thePosition;
				}
				catch
				{
					return null;
				}
			}
			set
			{
				try
				{
				PelnoFenUtils.Assert(value.Length == 4);
				string theSetting = "";
				for (int i = 0; i < 4; i++)
					theSetting += (Convert.ToString(value[i]) + " ");
                Set("MainWindowPosition", theSetting);
				}
				catch{} 
			}
		}

		public static string Encodings
		{ 
			get{ return Get("Encodings"); }
			set{ Set("Encodings", value); }
		}


	}




	public class HtmlDocument : IDocument
	{
		// Data members
		private string _sourcePath								= null;
		private string _destinationPath							= null;
		private InfoPathXDocument _infoPathDocument				= null;
		private string _migrationTemplateFile					= null;

		private bool _DestDocOpenedByTelleRia = false;

		private string _InfoPathTemplateFilterPattern			= "InfoPath form files (*.xml, *.xsn)|*.xml;*.xsn";
		private string _InfoPathFormFilterPattern				= "InfoPath form files (*.xml)|*.xml";
		private string _migrationTemplateFilterPattern			= "migration template files (*.mtpl)|*.mtpl";
		private string _infoPathFormExtension					= ".xml";

		private IMigrationPattern _migrationPattern				= null;
		private bool _mappingsChanged							= false;

		private static string[] _fieldTemplateFilterPatterns = {"CSV files|*.CSV", "MS Excel files|*.XLS",
			"Acrobat XFDF files|*.XFDF", "HTML files|*.HTM;*.HTML", "TelleRia XML files|*.XML"};

        // Constructor
        public HtmlDocument() {}

		public string SourcePath 
		{	
			get{ return _sourcePath; }
			set{ _sourcePath = value; }
		}
		
		public InfoPathXDocument InfoPathDocument 
		{	
			get{ return _infoPathDocument;}
		}

		public string DestinationPath
		{		
			get{ return _destinationPath; }
		}

		/// <summary>
		/// With no path, the document's own URI becomes the destination, and it must not be a
		/// temporary InfoPath URI. With a path, the path must not be temporary. It must equal the
		/// document URI unless that URI is temporary.
		/// </summary>
		public void SetInfoPathDocument(InfoPathXDocument aDoc, string aPath)
		{
			PelnoFenUtils.Assert(aDoc != null);
			_infoPathDocument = aDoc;
			if (aPath == null)
			{
				_destinationPath = aDoc.Doc.URI;
				PelnoFenUtils.Assert(!frmMain.IsTempIPathURI(_destinationPath));
			}
			else
			{
				string theInfoPathDocURI = aDoc.Doc.URI;
				if (!frmMain.IsTempIPathURI(theInfoPathDocURI))
					PelnoFenUtils.Assert(aPath.Equals(theInfoPathDocURI));
				PelnoFenUtils.Assert(!frmMain.IsTempIPathURI(aPath));
				_destinationPath = aPath;
			}
		}
		public void SetInfoPathDocument(InfoPathXDocument aDoc)
		{
			SetInfoPathDocument(aDoc, null);
		}

		/// <summary>
		/// For a temporary InfoPath URI, the real destination path is shown with the temporary URI
		/// in brackets.
		/// </summary>
		public string DestDocURI
		{
			get
			{
				string uri = _infoPathDocument.Doc.URI;
				if (frmMain.IsTempIPathURI(uri))
					uri = _destinationPath + " [" + uri + "]";
				return uri;
			}
		}

		public bool DestDocOpenedByTelleRia
		{
			get{ return _DestDocOpenedByTelleRia; }
			set{ _DestDocOpenedByTelleRia = value; }
		}

		public string MigrationTemplateFile
		{
			get{ return _migrationTemplateFile; }
			set{ _migrationTemplateFile = value; }
		}


		public string FieldTemplateFilterPattern 
		{ 
			get{ return FieldTemplateFilterPttrn(PelnoFenCode.GetExtension(_sourcePath)); }
		}

		public string InfoPathTemplateFilterPattern 
		{ 
			get{ return _InfoPathTemplateFilterPattern; }
		}

		public string InfoPathFormFilterPattern 
		{ 
			get{ return _InfoPathFormFilterPattern; }
		}

		public string MigrationTemplateFilterPattern
		{ 
			get{ return _migrationTemplateFilterPattern; }
		}

		public string InfoPathFormExtension
		{	
			get{ return _infoPathFormExtension; }
		}

		public static bool ValidFieldTemplateExtension(string aExt)
		{
			if (aExt == null) return false;
			string[] theExts = {".XFDF", ".CSV", ".XLS", ".XML", ".HTM", ".HTML"};
			string theUpperExt = aExt.ToUpper();
			foreach (String theExt in theExts)
				if (theUpperExt.Equals(theExt))
					return true;
			return false;
		}
			
		/// <summary>
		/// A match counts only if the "*.EXT" token ends the pattern or is followed by ';'. So
		/// ".HTM" picks "HTML files" (followed by ';'), while ".HT" matches nothing. An unknown
		/// extension falls back to the first entry, CSV. A null aExt throws.
		/// </summary>
		public static string FieldTemplateFilterPttrn(string aExt)
		{
			string theUpperExt = "*" + aExt.ToUpper();
			int i, theFoundPos;
			for (i = 0; i < _fieldTemplateFilterPatterns.Length; ++i)
			{
				theFoundPos = _fieldTemplateFilterPatterns[i].IndexOf(theUpperExt);
				if (theFoundPos >= 0)
				{
					if (theFoundPos + theUpperExt.Length
						== _fieldTemplateFilterPatterns[i].Length)
						break;						
					else
						if (_fieldTemplateFilterPatterns[i][theFoundPos+theUpperExt.Length]
							== ';')
							break;
				}
			}
			if (i == _fieldTemplateFilterPatterns.Length)
				i = 0;

			// Move "winning" option to first position
			String result;
			result = _fieldTemplateFilterPatterns[i];
			for (int j = 0; j < _fieldTemplateFilterPatterns.Length; ++j)
			{
				if (j == i)
					continue;
				result += "|" + _fieldTemplateFilterPatterns[j];
			}
			return result;
		}


		public string getInfoPathSelectedNode()
		{
			return frmMain.PathString(frmMain.GetCurrentInfoPathNode(_infoPathDocument));
		}


		public bool DeleteMappings(string aSrcDest, string aField)
		{
			bool aDeleteResult = MigrationTemplateSchema.DeleteMappings(aSrcDest, aField, _infoPathDocument);
			if (aDeleteResult)
				_mappingsChanged = true;
			return aDeleteResult;
		}

		public bool DeleteMappings(System.Collections.ICollection aMappings)
		{
			bool deleteResult = MigrationTemplateSchema.DeleteMappings(aMappings);
			if (deleteResult)
				_mappingsChanged = true;
			return deleteResult;
		}

		public bool DeleteMapping(string aMapping)
		{
			String[] theMapping = new String[] {aMapping};
			return DeleteMappings(theMapping);
		}

		public bool MappingsChanged
		{ 
			get{ return _mappingsChanged; } 
			// Only true may be set here; Save is what clears the flag.
			set{ PelnoFenUtils.Assert(value);
				_mappingsChanged = value;}
		}

		/// <summary>
		/// The pattern must be loaded before the source and destination paths are read from it. A
		/// fresh pattern replaces any earlier one, including unsaved mappings.
		/// </summary>
		public void Load(string aPath)
		{
			PelnoFenUtils.Assert(aPath != null);
			_migrationTemplateFile = aPath;
			_migrationPattern = MigrationFactory.getMigration(ApplicationSettings.getMigrationType());
			_migrationPattern.loadFromFile(_migrationTemplateFile);
			_sourcePath = _migrationPattern.HtmlFilePath;
			_destinationPath = _migrationPattern.FormFilePath;
		}

		public void Save(string aPath)
		{
			MigrationTemplateSchema.saveToFile(aPath);
			MigrationTemplateFile = aPath;
			_mappingsChanged = false;
		}

		/// <summary>
		/// Closes the InfoPath document only if this tool opened it, so a form the user already had
		/// open stays open.
		/// </summary>
		public void Close()
		{
			if (_DestDocOpenedByTelleRia && _infoPathDocument != null)
				_infoPathDocument.Close();
		}

		/// <summary>
		/// Created on first use with the configured migration type.
		/// </summary>
		public IMigrationPattern MigrationTemplateSchema
		{
			get
			{
				if (_migrationPattern == null)
					_migrationPattern = MigrationFactory.getMigration(ApplicationSettings.getMigrationType());
				return _migrationPattern;
			}	
		}
	}
}
