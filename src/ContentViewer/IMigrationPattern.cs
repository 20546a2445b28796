/*
 * Defines the contract for mappings between an strIpKey and an strHtmlKey. Each mapping carries an
 * attributes Hashtable and, optionally, a TSVType. Mappings are added, counted, queried, fetched
 * and deleted through overloads, and can be loaded from and saved to a file. The interface also
 * holds from, to, headings and encoding settings.
 */
using System.Collections;
using TelleRia;

namespace ContentViewer
{
    /// <summary>
    /// Selects the kind in the overloads that take a TSVType; the other overloads take no kind.
    /// </summary>
    public enum TSVType
    {
        Field,
        Row,
        Column,
        Table,
		WrongValue
    }
    
    public enum MigrationType
    {
        haveUniqueIDMapping,
        allowMultipleIDMapping
    }

	public interface IMigrationPattern
	{
        bool SourceIsTableCSV
		{
			get;
			set;
		}
		string HtmlFilePath
		{
			get;
			set;
		}
        string FormFilePath
        {
            get;
            set;
        }
        /// <summary>
        /// Each query comes as a pair of overloads, one with a TSVType and one without. Both are
        /// scoped by aSrcDest, aField and an InfoPathXDocument.
        /// </summary>
        int GetNrMappings(string aSrcDest, string aField, InfoPathXDocument aDoc);
        int GetNrMappings(string aSrcDest, string aField, TSVType aTSVType, InfoPathXDocument aDoc);
		bool AnyMappingForField(string aSrcDest, string aField, TSVType aTSVType, InfoPathXDocument aDoc);
		bool AnyMappingForField(string aSrcDest, string aField, InfoPathXDocument aDoc);
		/// <summary>
		/// The parameterless overload takes no filter arguments; every overload returns a
		/// two-dimensional string array.
		/// </summary>
		string[,] GetMappings();
		string[,] GetMappings(string aSrcDest, string aField, InfoPathXDocument aDoc);
        string[,] GetMappings(string aSrcDest, string aField, TSVType aTSVType, InfoPathXDocument aDoc);
		Hashtable GetMapping(string strIpKey, string strHtmlKey, TSVType aTSVType);
		Hashtable GetMapping(string strIpKey, string strHtmlKey, TSVType aTSVType, InfoPathXDocument aDoc);
		Hashtable GetMapping(string strIpKey, string strHtmlKey);
		/// <summary>
		/// All three overloads take both keys and an attributes Hashtable; the kind and the
		/// document are extra.
		/// </summary>
		void addMapping(string strIpKey, 
                        string strHtmlKey,
                        TSVType aTSVType,
						Hashtable attributes);
        void addMapping(string strIpKey,
                        string strHtmlKey,
                        TSVType aTSVType,
                        InfoPathXDocument aDoc,
                        Hashtable attributes);
		void addMapping(string strIpKey, 
			            string strHtmlKey,			
			            Hashtable attributes);
        bool DeleteMappings(string aSrcDest, string aField, InfoPathXDocument aDoc);
        bool DeleteMappings(ICollection aMappings);
        bool DeleteMapping(string aMapping);
		void loadFromFile(string strFilePath);
		void saveToFile(string strFilePath);
		int Count
		{
			get;
		}
		int from
		{
			get;
			set;
		}
		int to
		{
			get;
			set;
		}
		bool headings
		{
			get;
			set;
		}
		int encoding
		{
			get;
			set;
		}
        /// <summary>
        /// Get and Delete select by a type string, while Set takes a whole Hashtable.
        /// </summary>
        Hashtable GetLastMappingInfo(string aType);
        void SetLastMappingInfo(Hashtable aMapping);
        void DeleteLastMappingInfo(string aType);
    }
}
