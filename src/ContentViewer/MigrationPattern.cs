using System;
using System.Xml;
using System.Collections;
using Microsoft.Office.Interop.InfoPath;
using TelleRia;

namespace ContentViewer
{
////////////////////////////////////  MigrationPattern ///////////////////////////

/// <summary>Bean class mapping conentpane types to IP types.</summary>
public class MigrationPattern : IMigrationPattern
{
	// properties

	public string HtmlFilePath
	{
		get { return (_strHtmlFilePath); }
		set { _strHtmlFilePath = value; }
	}

	public string FormFilePath
	{
		get { return (_strFormFilePath); }
		set { _strFormFilePath = value; }
	}

    public bool SourceIsTableCSV
    {
        get
        {
            // Getting the flag checks that a set flag goes with a CSV or Excel sheet source path;
            // the setter never checks.
            if (_srcIsTableCSV && (HtmlFilePath != null))
                PelnoFenUtils.Assert(PelnoFenCode.IsCSVOrExcelSheetPath(HtmlFilePath));
            return _srcIsTableCSV;
        }
        set { _srcIsTableCSV = value; }
    }

	public int from
	{
        get
        {
            // A positive start row is only meaningful for a CSV or Excel sheet source; zero means
            // the option is unset.
            if ((_from > 0) && (HtmlFilePath != null))
                PelnoFenUtils.Assert(PelnoFenCode.IsCSVOrExcelSheetPath(HtmlFilePath));
            return _from;
        }
        set { _from = value; }
	}

	public int to
	{
        get
        {
            // A positive end row is only meaningful for a CSV or Excel sheet source; zero means
            // the option is unset.
            if ((_to > 0) && (HtmlFilePath != null))
                PelnoFenUtils.Assert(PelnoFenCode.IsCSVOrExcelSheetPath(HtmlFilePath));
            return _to;
        }
        set { _to = value; }
	}

	public bool headings
	{
        get
        {
            if (_headings && (HtmlFilePath != null))
                PelnoFenUtils.Assert(PelnoFenCode.IsCSVOrExcelSheetPath(HtmlFilePath));
            return _headings;
        }
        set { _headings = value; }
    }

	public int encoding
	{
		get { return (_encoding); }
		set { _encoding = value; }
	}

    /// <summary>
    /// Splits a key built by Mapping into [id, path, type]. "[Row]a|*|**|*|b" gives {"a", "b",
    /// "Row"}; a key with no bracket prefix leaves index 2 null, which stands for a Field.
    /// </summary>
    public static String[] Fields(String aMapping)
    {
        PelnoFenUtils.Assert(aMapping != null);
		String[] strArrayMapping = new String[3];
		int intPos;
        if (aMapping.StartsWith("["))
        {
            intPos = aMapping.IndexOf("]");
            PelnoFenUtils.Assert(intPos > 0);
            strArrayMapping[2]
                = aMapping.Substring(1, intPos - 1);
            aMapping = aMapping.Substring(intPos + 1);
        }
		// The split uses the first separator, so ids must never contain SEPARATOR or the path
		// would absorb part of the id.
		intPos =  aMapping.IndexOf(SEPARATOR); 
        PelnoFenUtils.Assert(intPos >= 0);
		strArrayMapping[0]
            = aMapping.Substring(0, intPos);
		strArrayMapping[1]
            = aMapping.Substring(intPos + SEPARATOR.Length);
		return (strArrayMapping);
	}

    public static String Mapping(String aId, String aIPPath, TSVType aTSVType)
    {
        PelnoFenUtils.Assert(aId != null);
        // An id holding the separator would make Fields split the key in the wrong place.
        PelnoFenUtils.Assert(aId.IndexOf(SEPARATOR) == -1);
        PelnoFenUtils.Assert(aIPPath != null);
        PelnoFenUtils.Assert(aTSVType != TSVType.WrongValue);
        // Field keys carry no prefix, so Field keys look the same as keys written without any
        // type.
        String strTemp = ((aTSVType == TSVType.Field) ? "" :
                        "[" + aTSVType.ToString() + "]");
		return (strTemp + aId + SEPARATOR + aIPPath);
	}

	public String[,] GetMappings()
	{
		// Rows come out in Hashtable order, which is unspecified; callers must not rely on
		// insertion order.
		String[,] strArrayRet = new String[_mappings.Count,3];
        int intCount = 0;
        foreach (object objTemp in _mappings.Values)
        {
            strArrayRet[intCount, 0] = ((String[])objTemp)[0];
            strArrayRet[intCount, 1] = ((String[])objTemp)[1];
            strArrayRet[intCount, 2] = ((String[])objTemp)[2];
            intCount++;
        }
		return (strArrayRet);
	}

    public String[,] GetMappings(String aSrcDest, String aField, TSVType aTSVType, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aField != null);
        PelnoFenUtils.Assert(aSrcDest.Equals("src") || (aSrcDest.Equals("dest")));
        ArrayList arrayAux = new ArrayList();
        foreach (object objTemp in _mappings.Values)
        {
            String[] strArrayAux = (String[])objTemp;
            // WrongValue acts as a wildcard here, matching mappings of every type.
            if ((aTSVType != TSVType.WrongValue)
                && (!aTSVType.ToString().Equals(strArrayAux[2])))
                continue;
            // The query value is normalised for each stored entry's own type, so one field can
            // match table, row and column mappings alike.
            String strTemp = StandardIdOrPath(aSrcDest, aField, strArrayAux[2], aDoc);
            String strFieldToCheck = aSrcDest.Equals("src") ?
                                    strArrayAux[0] : strArrayAux[1];
            if (strFieldToCheck.Equals(strTemp))
                arrayAux.Add(strArrayAux);
        }

        String[,] strArrayRet = new String[arrayAux.Count, 3];
        for (int intCount = 0; intCount < arrayAux.Count; intCount++)
        {
            strArrayRet[intCount, 0] = ((String[])arrayAux[intCount])[0];
            strArrayRet[intCount, 1] = ((String[])arrayAux[intCount])[1];
            strArrayRet[intCount, 2] = ((String[])arrayAux[intCount])[2];
        }
        return (strArrayRet);
    }

    public String[,] GetMappings(String aSrcDest, String aField, InfoPathXDocument aDoc)
    {
        return GetMappings(aSrcDest, aField, TSVType.WrongValue, aDoc);
    }

	public Hashtable GetMapping(String strIpKey, String strHtmlKey, TSVType aTSVType)
	{
        String strTemp = Mapping(strHtmlKey, strIpKey, aTSVType);
        // The key must be built the same way addMapping built it, with already standardised id and
        // path, or the lookup misses.
        return ((Hashtable)_mappingAttributes[strTemp]);
    }

    public Hashtable GetMapping(String strIpKey, String strHtmlKey,
                                TSVType aTSVType, InfoPathXDocument aDoc)
	{
		// A null return means the id or path has no table form for this type; the lookup then
		// yields null and no exception is thrown.
		String strIdToSearch = StandardId(strHtmlKey, aTSVType);
        if (strIdToSearch == null)
            return (null);
		String strPathToSearch = StandardPath(strIpKey, aTSVType, aDoc);
        if (strPathToSearch == null)
            return (null);
        return GetMapping(strPathToSearch, strIdToSearch, aTSVType);
	}

    public Hashtable GetMapping(String strIpKey, String strHtmlKey)
	{
        return GetMapping(strIpKey, strHtmlKey, TSVType.Field, null);
    }

    private String StandardIdOrPath(String aSrcDest, String aField, String aTSVType, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aSrcDest.Equals("src") || (aSrcDest.Equals("dest")));
        TSVType aTSVTypeTyped = TSVTypeFromString(aTSVType);
        PelnoFenUtils.Assert(aTSVTypeTyped != TSVType.WrongValue);
        return (aSrcDest.Equals("src") ? 
                StandardId(aField, aTSVTypeTyped) :
                StandardPath(aField, aTSVTypeTyped, aDoc));
    }

    public int GetNrMappings(String aSrcDest, String aField, TSVType aTSVType, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aField != null);
        // Allows "src", "dest" or "", where "" counts every mapping regardless of field.
        PelnoFenUtils.Assert(!(!aSrcDest.Equals("src")
                        && (!aSrcDest.Equals("dest")))
                        || (aSrcDest.Equals("")));
        if (aSrcDest.Equals(""))
            return (Count);
        int intCount = 0;
        foreach (object objTemp in _mappings.Values)
        {
            String[] strArrayAux = (String[])objTemp;
            if ((aTSVType != TSVType.WrongValue)
                && (!aTSVType.ToString().Equals(strArrayAux[2])))
                continue;
            String strTemp = StandardIdOrPath(aSrcDest, aField, strArrayAux[2], aDoc);
            String strFieldToCheck = aSrcDest.Equals("src") ?
                                    strArrayAux[0] : strArrayAux[1];
            if (strFieldToCheck.Equals(strTemp))
                intCount++;
        }
        return (intCount);
    }

    public int GetNrMappings(String aSrcDest, String aField, InfoPathXDocument aDoc)
    {
        return GetNrMappings(aSrcDest, aField, TSVType.WrongValue, aDoc);
    }

    public int Count
	{
		get { return (_mappings.Count); }
	}

    public bool AnyMappingForField(String aSrcDest, String aField, TSVType aTSVType, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aField != null);
        PelnoFenUtils.Assert(aSrcDest.Equals("src") || (aSrcDest.Equals("dest")));
        foreach (object objTemp in _mappings.Values)
        {
            String[] strArrayAux = (String[])objTemp;
            if ((aTSVType != TSVType.WrongValue)
                && (!aTSVType.ToString().Equals(strArrayAux[2])))
                continue;
            String strTemp = StandardIdOrPath(aSrcDest, aField, strArrayAux[2], aDoc);
            String strFieldToCheck = aSrcDest.Equals("src") ?
                                    strArrayAux[0] : strArrayAux[1];
            if (strFieldToCheck.Equals(strTemp))
                return (true);
        }
        return (false);
    }

    public bool AnyMappingForField(String aSrcDest, String aField, InfoPathXDocument aDoc)
    {
        return AnyMappingForField(aSrcDest, aField, TSVType.WrongValue, aDoc);
    }

    /// <summary>
    /// Null or blank text counts as Field so entries without a TSVType attribute still load;
    /// unknown text gives WrongValue.
    /// </summary>
    public static TSVType TSVTypeFromString(String aTSVTypeString)
    {
        if (aTSVTypeString == null)
            return (TSVType.Field);
        if (aTSVTypeString.Trim().Equals(""))
            return (TSVType.Field);
        foreach (TSVType aTemp in Enum.GetValues(typeof(TSVType)))
            if (aTemp.ToString().Equals(aTSVTypeString))
                return (aTemp);
        return TSVType.WrongValue;
    }

    /// <summary>
    /// Reduces a rectable id to the form stored for its type. For "rectbl_T_rec_nr_5_C": Table
    /// gives "rectbl_T", Row gives "rectbl_T_rec_nr_5", Column gives "rectbl_T_rec_nr_1_C", so
    /// every row's cell maps to one column key.
    /// </summary>
    public static String StandardId(String aId, TSVType aTSVType)
    {
        PelnoFenUtils.Assert(aId != null);
        PelnoFenUtils.Assert(aTSVType != TSVType.WrongValue);
        if (aTSVType == TSVType.Field)
            return (aId);
        if (!aId.StartsWith("rectbl_"))
            return (null);
        String strRep = "_rec_nr_";
        // LastIndexOf lets the table name itself contain "_rec_nr_".
        int intRepPos = aId.LastIndexOf(strRep);
        if (intRepPos < 0)
            return (null);
        String strTableId = aId.Substring(0, intRepPos);
        if (aTSVType == TSVType.Table)
            return (strTableId);
        // For a Row or Column id with no "_" after the record number, intAux is -1 and Substring
        // throws.
        int intAux = aId.IndexOf("_", intRepPos + strRep.Length);
        if (aTSVType == TSVType.Row)
            return (aId.Substring(0, intAux));
        String strColumnOnlyId = aId.Substring(intAux);
        return (strTableId + strRep + "1" + strColumnOnlyId);
    }

    /// <summary>
    /// Splits "rectbl_T_rec_nr_5_C" into {"T", "5", "C"}; the record number must be followed by
    /// "_".
    /// </summary>
    public static String[] GetRectableElements(String aId)
    {
        String strPrefix = "rectbl_";
        String strRep = "_rec_nr_";
        PelnoFenUtils.Assert(aId != null);
        PelnoFenUtils.Assert(aId.StartsWith(strPrefix));
        String[] strArrayAux = new String[3];
        int intRepPos = aId.LastIndexOf(strRep);
        PelnoFenUtils.Assert(intRepPos > 0);
        strArrayAux[0] = aId.Substring(strPrefix.Length,
                                    intRepPos - strPrefix.Length);
        int intAux = intRepPos + strRep.Length;
        int intRepPos1 = aId.IndexOf("_", intAux);
        strArrayAux[1] = aId.Substring(intAux, intRepPos1 - intAux);
        strArrayAux[2] = aId.Substring(intRepPos1 + 1);
        return (strArrayAux);
    }

    public static String StandardPath(String aIPPath, TSVType aTSVType, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aIPPath != null);
        PelnoFenUtils.Assert(aTSVType != TSVType.WrongValue);
        if (aTSVType == TSVType.Field)
            return (aIPPath);
        PelnoFenUtils.Assert(aDoc != null);
        String strRowPath = aDoc.RowNodePath(aIPPath);
        if (strRowPath == null)
            return (null);
        if (aTSVType == TSVType.Row)
            return (strRowPath);
        // The row path ends in an index; swapping it for "[0]" gives one table path shared by
        // every row.
        int intPos = strRowPath.LastIndexOf("[");
        String strTablePath = strRowPath.Substring(0, intPos) + "[0]";
        if (aTSVType == TSVType.Table)
            return (strTablePath);
        PelnoFenUtils.Assert(aTSVType == TSVType.Column);
        // A column path is the table path plus the part of the field path below its row.
        return (strTablePath + aIPPath.Substring(strRowPath.Length));
    }

    public static int Level(TSVType aTSVType)
    {
        PelnoFenUtils.Assert(aTSVType != TSVType.WrongValue);
        // Ranks types Table 1, Column 2, Row 3, Field 4.
        int intRet = (aTSVType == TSVType.Table ? 1 :
                        (aTSVType == TSVType.Row ? 3 :
                        (aTSVType == TSVType.Column ? 2 : 4)));
        return (intRet);
    }

    /// <summary>
    /// Add a new mapping to the collection.
    /// </summary>
    /// <param name="aIPathKey">TIP simplified path (relative or absolute).</param>
    /// <param name="aHTMLKey">Link/map/object/etc. Id.</param>
    /// <param name="aTSVType">TSV type of the mapping: a field, a (TSV) row, a (TSV) column or a (TSV) table.</param>
    /// <param name="aAttributes">Special attributes (that depend on the target contentpane element) of the mapping.</param>
	public void addMapping(String aIPathKey, String aHTMLKey,
                            TSVType aTSVType, Hashtable aAttributes)
	{
        PelnoFenUtils.Assert(aHTMLKey != null);
        PelnoFenUtils.Assert(aIPathKey != null);
        PelnoFenUtils.Assert(aTSVType != TSVType.WrongValue);
        Hashtable hashTemp = aAttributes;
		// without attributes the mapping is a plain text mapping
		if(hashTemp == null)
		{
			hashTemp = new Hashtable();
			hashTemp.Add("type", "text");
		}
	
		try
		{
			// Both tables use the same key, and an existing key is overwritten, so adding a
			// duplicate replaces its attributes.
			String[] strArraySimple = new String[3] { aHTMLKey, aIPathKey,
                                                aTSVType.ToString()};
            String strKey = Mapping(aHTMLKey, aIPathKey, aTSVType);
            _mappings[strKey] = strArraySimple;
			_mappingAttributes[strKey] = hashTemp;
		}
		catch(NotSupportedException except)
		{
			// The collection is read-only and cannot be added to.
			throw new MigrationPatternException(
				"Cannot add new mapping to the collection.", except);
		}
	}

    public void addMapping(String aIPathKey, String aHTMLKey,
                            TSVType aTSVType,
                            InfoPathXDocument aDoc, Hashtable aAttributes)
    {
        // Keys are standardised before storing so that lookups through the standardising overloads
        // find them; a null from either call reaches the asserts in the inner overload.
        String strIpathKey = StandardPath(aIPathKey, aTSVType, aDoc);
        String strHtmlKey = StandardId(aHTMLKey, aTSVType);
        addMapping(strIpathKey, strHtmlKey, aTSVType, aAttributes);
    }

	public void addMapping(String aIPathKey, String aHTMLKey, Hashtable aAttributes)
	{
        addMapping(aIPathKey, aHTMLKey, TSVType.Field, null, aAttributes);
    }

    public bool DeleteMappings(String aSrcDest, String aField, InfoPathXDocument aDoc)
    {
        PelnoFenUtils.Assert(aSrcDest != null);
        try
        {
            if (aSrcDest.Equals(""))
            {
                bool boolTemp = _mappings.Count > 0;
                _mappings.Clear();
                _mappingAttributes.Clear();
                return boolTemp;
            }
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || (aSrcDest.Equals("dest")));
            Hashtable hashTempMappings = new Hashtable();
            Hashtable hashTempAttributes = new Hashtable();
            foreach (object objTemp in _mappings.Values)
            {
                String[] strArrayAux = (String[])objTemp;
                // Stored types always parse, since entries are only added with a valid type.
                String strTemp = StandardIdOrPath(aSrcDest, aField, strArrayAux[2], aDoc);
                String strFieldToCheck = aSrcDest.Equals("src") ?
                                        strArrayAux[0] : strArrayAux[1];
                if (strFieldToCheck.Equals(strTemp))
                    continue;
                String strKey = Mapping(strArrayAux[0], strArrayAux[1],
                                        TSVTypeFromString(strArrayAux[2]));
                hashTempMappings.Add(strKey, strArrayAux);
                // The attribute table is rebuilt beside the entry table so both keep exactly the
                // same keys.
                hashTempAttributes.Add(strKey, _mappingAttributes[strKey]);
            }
            // True only if at least one mapping was dropped.
            bool boolRet = hashTempMappings.Count < _mappings.Count;
            _mappings.Clear();
            _mappingAttributes.Clear();
            _mappings = hashTempMappings;
            _mappingAttributes = hashTempAttributes;
            return (boolRet);
        }
        catch (NotSupportedException except)
        {
            // The collection is read-only and cannot be modified.
            throw new MigrationPatternException(
                "Cannot remove mappings from the collection.", except);
        }
    }

    /// <summary>
    /// Takes full keys as built by Mapping; keys with no match are ignored.
    /// </summary>
    public bool DeleteMappings(System.Collections.ICollection aMappings)
    {
        PelnoFenUtils.Assert(aMappings != null);
		try
		{
            if (aMappings.Count == 0)
                return (false);
            Hashtable hashTempMappings = new Hashtable();
            Hashtable hashTempAttributes = new Hashtable();
            foreach (object obj in _mappings.Values)
            {
                String[] strArrayAux = (String[])obj;
                String strKey = Mapping(strArrayAux[0], strArrayAux[1],
                                        TSVTypeFromString(strArrayAux[2]));
                bool booldel = false;
                foreach (String strTemp in aMappings)
                {
                    PelnoFenUtils.Assert(strTemp != null);
                    if (strTemp.Equals(strKey))
                    {
                        booldel = true;
                        break;
                    }
                }
                if (!booldel)
                {
                    hashTempMappings.Add(strKey, strArrayAux);
                    hashTempAttributes.Add(strKey, _mappingAttributes[strKey]);
                }
            }
            bool boolRet = hashTempMappings.Count < _mappings.Count;
            _mappings.Clear();
            _mappingAttributes.Clear();
            _mappings = hashTempMappings;
            _mappingAttributes = hashTempAttributes;
            return (boolRet);
		}
		catch(NotSupportedException except)
		{
			// The collection is read-only and cannot be modified.
			throw new MigrationPatternException(
				"Cannot remove mappings from the collection.", except);
		}
	}

	public bool DeleteMapping(String aMapping)
	{
        // Deletes by full key, not by id or path alone.
        return DeleteMappings(new String[]{aMapping});
    }

    private static Hashtable _lastMappingTypes = null;

	private String _strHtmlFilePath = null;
	private String _strFormFilePath = null;
    private bool _srcIsTableCSV = false;
    private int _from = 0;
    private int _to = 0;
    private bool _headings = false;
    private int _encoding = 0;

    private Hashtable _mappings = new Hashtable();
    /// <summary>
    /// Attribute tables per mapping, keyed the same as _mappings.
    /// </summary>
    private Hashtable _mappingAttributes = new Hashtable();
    private Hashtable _lastMapping = new Hashtable();

    /// <summary>
    /// Must not appear in any id, as Fields splits on its first occurrence.
    /// </summary>
    private static String SEPARATOR = "|*|**|*|";

    public MigrationPattern()
	{
    }

    private static Hashtable GetLastMappingTypes()
    {
        if (_lastMappingTypes == null)
        {
            _lastMappingTypes = new Hashtable();
            _lastMappingTypes["last_check_mapping"] = "check";
            _lastMappingTypes["last_date_time_mapping"] = "date / time";
            _lastMappingTypes["last_special_text_mapping"] = "special text";
        }
        return (_lastMappingTypes);
    }

    public void loadFromFile(String strFilePath)
	{
		// Load document.
		XmlDocument xmldoc = new XmlDocument();
        try
        {
            xmldoc.Load(strFilePath);
        }
        catch (XmlException except)
        {
            throw (new MigrationPatternException(
                        "MTPL file is XML-invalid: " + except.Message, except));
        }
		// Verify whether it is a MTPL file.
		XmlElement xmlelemDocElement = xmldoc.DocumentElement;
		if(!xmlelemDocElement.Name.Equals("mappingfile"))
			throw new XmlException("Invalid MTPL file: wrong document element name \""
				+ xmlelemDocElement.Name + "\".");
		// Grab html and xml paths from file.
		XmlNodeList xmlNodelist = xmlelemDocElement.GetElementsByTagName("htmlpath");
		if(xmlNodelist.Count == 0)
			throw new XmlException("Invalid MTPL file: cannot find \"htmlpath\" child of document element.");
		HtmlFilePath = xmlNodelist[0].InnerText.Trim();
		xmlNodelist = xmlelemDocElement.GetElementsByTagName("xmlpath");
		if(xmlNodelist.Count == 0)
			throw new XmlException("Invalid MTPL file: cannot find \"xmlpath\" child of document element.");
		FormFilePath = xmlNodelist[0].InnerText.Trim();
        xmlNodelist = xmlelemDocElement.GetElementsByTagName("options");
        XmlElement xmlelemOptionsList = (xmlNodelist.Count == 0) ?
                xmldoc.CreateElement("options") :
                (XmlElement) xmlNodelist[0];    // first get "default" options
        // Table options are read only for CSV or Excel sheet sources, so the property getter
        // checks hold after loading.
        if (PelnoFenCode.IsCSVOrExcelSheetPath(HtmlFilePath))
        {
            String strBoolAux = xmlelemOptionsList.GetAttribute("SrcIsTableCSV");
            SourceIsTableCSV = (strBoolAux != null)
                            && strBoolAux.Trim().ToUpper().Equals("TRUE");
            if (SourceIsTableCSV)
            {
                String strTemp = xmlelemOptionsList.GetAttribute("from");
                if (!PelnoFenUtils.IsNullOrEmpty(strTemp))
                    from = PelnoFenUtils.AtoI(strTemp, "Error in \"from\" option.");
                strTemp = xmlelemOptionsList.GetAttribute("to");
                if (!PelnoFenUtils.IsNullOrEmpty(strTemp))
                    to = PelnoFenUtils.AtoI(strTemp, "Error in \"to\" option.");
            }
            String strHeadings = xmlelemOptionsList.GetAttribute("headings");
            // Any non-empty value turns headings on, even "FALSE".
            headings = !PelnoFenUtils.IsNullOrEmpty(strHeadings);
        }
        String strEncoding = xmlelemOptionsList.GetAttribute("encoding");
        if (!PelnoFenUtils.IsNullOrEmpty(strEncoding))
            encoding = PelnoFenUtils.AtoI(strEncoding, "Error in \"encoding\" option.");
        // Grab current mappings.
		XmlNodeList xmlnodelistMappings = xmlelemDocElement.GetElementsByTagName("mapping");
        foreach (XmlElement xmlelemTemp in xmlnodelistMappings)
        {
			Hashtable hashattribtemp = new Hashtable();
            // grab attributes corresponding to this mapping
            foreach (XmlAttribute xmlattribTemp in xmlelemTemp.Attributes)
            {
				String attribname = xmlattribTemp.Name.Trim();
                // id and TSVType are structural attributes; every other attribute is kept as a
                // mapping attribute.
                if (attribname.Equals("id") || attribname.Equals("TSVType")) continue;
				hashattribtemp.Add(attribname, xmlattribTemp.Value.Trim());
			}
            String strId = xmlelemTemp.Attributes["id"].Value;
            // Bare ids get the "field_" prefix, so ids written without it load under the same key
            // as current ones.
            if (!strId.StartsWith("field_")
                && (!strId.StartsWith("rectbl_")))
                strId = "field_" + strId;
            TSVType aTSVType = TSVTypeFromString(xmlelemTemp.GetAttribute("TSVType"));
			// The inner text is the form path; it is stored as written, without standardising.
			addMapping(xmlelemTemp.InnerText, strId, aTSVType, hashattribtemp);
		}
        // get last mapping info
        _lastMapping = new Hashtable();
        Hashtable hashTypesAux = GetLastMappingTypes();
        foreach (String strType in hashTypesAux.Keys)
        {
            String strTypeName = (String)(hashTypesAux[strType]);
			xmlnodelistMappings = xmlelemDocElement.GetElementsByTagName(strType);
            if (xmlnodelistMappings.Count == 0)
                continue;
            XmlElement xmlelemAux = (XmlElement)(xmlnodelistMappings[0]);
			Hashtable hashatribMappingInfo = new Hashtable();
			foreach (XmlAttribute xmlattribTemp in xmlelemAux.Attributes)
				hashatribMappingInfo[xmlattribTemp.Name.Trim()]
                    = xmlattribTemp.Value.Trim();
            SetLastMappingInfo(strTypeName, hashatribMappingInfo);
        }
	}

	/// <summary>
	/// Throws if either file path is unset. Option attributes are written only when they differ
	/// from the defaults that loadFromFile assumes.
	/// </summary>
	public void saveToFile(String strFilePath)
	{
		try
		{
            PelnoFenUtils.Assert(FormFilePath != null);
            PelnoFenUtils.Assert(HtmlFilePath != null);
			// Create the XML document.
			XmlDocument  xmldocMapping = new XmlDocument();
			XmlElement xmlelemDocElement = xmldocMapping.CreateElement("mappingfile");
			XmlNode xmlnodeThisMapping = xmldocMapping.AppendChild(xmlelemDocElement);
			// Save source and destination paths in file.
			XmlElement xmlelemFileNameNode = xmldocMapping.CreateElement("htmlpath");
            xmlelemFileNameNode.InnerText = HtmlFilePath;
			xmlnodeThisMapping.AppendChild(xmlelemFileNameNode);
			xmlelemFileNameNode = xmldocMapping.CreateElement("xmlpath");
            xmlelemFileNameNode.InnerText = FormFilePath;
			xmlnodeThisMapping.AppendChild(xmlelemFileNameNode);
            // Save current mappings.
			XmlElement xmlElemMappings = xmldocMapping.CreateElement("mappings");
            XmlNode xmlnodeMappings = xmlnodeThisMapping.AppendChild(xmlElemMappings);
            foreach (object objTemp in _mappings.Values)
            {
                XmlElement xmlelemMapping = xmldocMapping.CreateElement("mapping");
                String [] strArrayAux = (String [])objTemp;
				String strHtmlKey = strArrayAux[0];
				String strIpKey = strArrayAux[1];
                String strMappingType = strArrayAux[2];
				xmlelemMapping.SetAttribute("id", strHtmlKey);
				xmlelemMapping.InnerText = strIpKey;
                // Entries always hold a type here; the check keeps entries without one readable as
                // Field.
                if (strMappingType != null)     // for upgrade compatibility
				    xmlelemMapping.SetAttribute("TSVType", strMappingType);
                // Every stored entry has an attribute table, at least {type=text}, so hashAux is
                // not null.
                Hashtable hashAux = GetMapping(strIpKey, strHtmlKey,
                                            TSVTypeFromString(strMappingType));
				foreach (object objKey in hashAux.Keys)
				{
					xmlelemMapping.SetAttribute(objKey.ToString(),
                                                hashAux[objKey].ToString());
				}
				xmlnodeMappings.AppendChild(xmlelemMapping);
			}
            Hashtable hashTypesAux = GetLastMappingTypes();
            foreach (String strType in hashTypesAux.Keys)
            {
                String strTypeName = (String)(hashTypesAux[strType]);
                Hashtable hashTemp = GetLastMappingInfo(strTypeName);
                if (hashTemp == null)
                    continue;
			    XmlElement xmlelemLastMapping = xmldocMapping.CreateElement(strType);
                foreach (object objKey in hashTemp.Keys)
				    xmlelemLastMapping.SetAttribute(objKey.ToString(),
                                                    hashTemp[objKey].ToString());
				xmlnodeThisMapping.AppendChild(xmlelemLastMapping);
            }
            // Save options
			XmlElement xmlelemOptionsList = xmldocMapping.CreateElement("options");
            if (SourceIsTableCSV)
            {
    			xmlelemOptionsList.SetAttribute("SrcIsTableCSV", "TRUE");
                if (from > 0)
    			    xmlelemOptionsList.SetAttribute("from", from.ToString());
                if (to > 0)
    			    xmlelemOptionsList.SetAttribute("to", to.ToString());
            }
            if (headings)
			    xmlelemOptionsList.SetAttribute("headings", "TRUE");
            if (encoding != 0)
			    xmlelemOptionsList.SetAttribute("encoding", encoding.ToString());
			xmlnodeThisMapping.AppendChild(xmlelemOptionsList);
			xmldocMapping.Save(strFilePath);
		}
		catch(XmlException except)
		{
			throw new MigrationPatternException("Error saving migration pattern to file.", except);
		}
	}

    public Hashtable GetLastMappingInfo(String aType)
    {
        PelnoFenUtils.Assert(Migration.SpecialMappingType(aType));
        return ((Hashtable)_lastMapping[aType]);
    }

    private void SetLastMappingInfo(String aType, Hashtable aMapping)
    {
        PelnoFenUtils.Assert((aMapping != null) || (aType != null));
        // With no explicit type, the type comes from the mapping's own "type" attribute.
        String strType = (aType != null) ? aType : (String)aMapping["type"];
        PelnoFenUtils.Assert(Migration.SpecialMappingType(strType));
        // Stores a clone so later edits by the caller do not change the saved info; a null mapping
        // deletes it.
        Hashtable hashLastMapping = (aMapping == null) ?
                        null : (Hashtable)aMapping.Clone();
        _lastMapping[strType] = hashLastMapping;
        // The format change is made on the stored clone after storing it, so only the stored copy
        // holds "number".
        if (strType.Equals("special text") && (hashLastMapping != null)
            && "txtNoBlanks".Equals(hashLastMapping["format"]))
            hashLastMapping["format"] = "number";   // transform from internal style format
    }

    public void SetLastMappingInfo(Hashtable aMapping)
    {
        SetLastMappingInfo(null, aMapping);
    }

    public void DeleteLastMappingInfo(String aType)
    {
        SetLastMappingInfo(aType, null);
    }
}
}
