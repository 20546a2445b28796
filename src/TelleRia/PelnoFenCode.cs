/*
 * Turns source forms into HTML built on the program directory's HTML_skeleton.html: XML in a
 * recordtable/record/field layout, XFDF, CSV files, and Excel sheets that the external link_excel
 * helper first exports to a temporary CSV. Each value lands in a cell whose id encodes its field
 * name and, for tables, its record number, so later steps can find values by id. CSV text passes
 * through ProcessCSVStep1 before splitting and ProcessCSVStep2 after, which hide quoted commas and
 * newlines behind marker words and then restore them. Static fields carry state between calls: a
 * workbook left open for a later export, the sheet already exported during a new mapping template,
 * a flag for temporary files, and a counter naming migration threads whose temp CSV lives in its
 * own subdirectory. The remaining members are InfoPath helpers: a change table keyed by node path,
 * retried view queries, and view-type decisions for XML nodes.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Collections;
using Microsoft.Win32;
using Microsoft.Office.Interop.InfoPath;
using Microsoft.Office.Interop.InfoPath.Xml;
using mshtml;
using DOMDocument = MSXML2.DOMDocument;
using IXMLDOMDocument2 = MSXML2.IXMLDOMDocument2;
using IXMLDOMDocument = MSXML2.IXMLDOMDocument;
using IXMLDOMSelection = MSXML2.IXMLDOMSelection;
using IXMLDOMElement = MSXML2.IXMLDOMElement;
using IXMLDOMNode = MSXML2.IXMLDOMNode;
using IXMLDOMNodeList = MSXML2.IXMLDOMNodeList;
using IXMLDOMNamedNodeMap = MSXML2.IXMLDOMNamedNodeMap;
using IXMLDOMAttribute = MSXML2.IXMLDOMAttribute;
using DOMNodeType = MSXML2.DOMNodeType;
using SAXXMLReader = MSXML2.SAXXMLReader;
using System.Runtime.InteropServices;
namespace TelleRia{
	/// <summary>
	/// All members are static, so the fields below are shared by every caller and every thread.
	/// </summary>
	public class PelnoFenCode
	{
		/// <summary>
		/// Classifies how an InfoPath node is treated; MayBeGroup counts every value except Field
		/// as a possible group.
		/// </summary>
		public enum NodeViewType {
			Field=0,
			VarItem=1,
			OptSection=2,
			VarItemOrOptSection=3,
			Body=4,
			Hidden=5,
			UnknownNode=6
		}
		/// <summary>
		/// Workbook the helper left open that still has to be closed; SetWbkToBeClosed closes any
		/// earlier one before storing a new one, and a successful SaveSheetAsCSV clears it because
		/// it used the closing export command.
		/// </summary>
		public static string wbkToBeClosed=null;
		/// <summary>
		/// While true, SaveSheetAsCSV remembers the exported sheet in excelCSV and skips exporting
		/// that same sheet again.
		/// </summary>
		public static bool inNewMappingTemplate=false;
		/// <summary>
		/// Sheet path (workbook::sheet) whose export currently sits in TempCSV; only set while
		/// inNewMappingTemplate, cleared by ClearExcelCSV.
		/// </summary>
		private static string excelCSV=null;
		/// <summary>
		/// Set whenever a temp path is handed out, so DeleteTemporaries only tries to delete once
		/// something may have been written.
		/// </summary>
		private static bool temporariesExist=false;		
		/// <summary>
		/// Counter behind AssignMigrationThreadId; its values become thread name suffixes and,
		/// through TempCSVDirectory, subdirectory names.
		/// </summary>
		private static int migrationThreadId=0;

		/// <summary>
		/// Counts calls to GetContextNodes, not the retries inside a call.
		/// </summary>
		public static int _GetContextNodes_calls=0;

		/// <summary>
		/// Checks one record's field elements against the first record. For record 0 it collects
		/// names into aNames in order and rejects a repeated name through aNamesFound; later
		/// records are compared by position. Example: first record a,b; a later record a,c fails
		/// with "Wrong field name c", a,b,c with "Too many fields", and a alone with "Too few
		/// fields". Non-element children such as whitespace text are skipped.
		/// </summary>
		private static void CheckRecord(XmlNode aRec,ArrayList aNames,Hashtable aNamesFound,int aRecNr){
			PelnoFenUtils.Assert(aRec!=null);
			PelnoFenUtils.Assert(aNames!=null);
			// The record number is shown 1-based, and the table name comes from the parent
			// recordtable's name attribute.
			string field_string=" in record no. "+(aRecNr+1).ToString()+" in recordtable "+(aRec.ParentNode.Attributes["name"].Value)+" .";			
			int nr_fields=0;
			for(int i=0;i<aRec.ChildNodes.Count;i++){
				XmlNode chi= aRec.ChildNodes[i];
				string id=chi.Name;				
				if(chi.NodeType.Equals(XmlNodeType.Element)){
					PelnoFenUtils.Assert(id.Equals("field"));
					XmlAttribute attr=chi.Attributes["name"];
					if(attr==null) throw new Exception("Field without name "+field_string);
					string attr_val=chi.Attributes["name"].Value.Trim();					
					// nr_fields only advances in the else branch, so for record 0 it stays 0 and
					// the final count check applies only to later records.
					if(aRecNr==0){
						PelnoFenUtils.Assert(aNamesFound!=null);
						if(aNamesFound[attr_val]!=null) throw new Exception("Duplicate name \""+attr_val+"\""+field_string);
						aNamesFound[attr_val]="found";
						aNames.Add(attr_val);
					}
					else{ // check consistency with expected names
						string error=null;
						if(nr_fields>=aNames.Count) error="Too many fields"+field_string;
						else{ // check name
							string expect=aNames[nr_fields++].ToString();
							if(!expect.Equals(attr_val)) error="Wrong field name "+attr_val+field_string;
						}
						if(error!=null) throw new Exception(error);
					}
				}
			}
			if(aRecNr>0&&nr_fields!=aNames.Count) throw new Exception("Too few fields"+field_string);
		}
		/// <summary>
		/// Runs CheckRecord over the record elements in order with one shared names list and set,
		/// so record 0 fixes the expected field names and their order for all later records.
		/// </summary>
		private static void CheckRecordTable(XmlNode aNode){
			PelnoFenUtils.Assert(aNode!=null);			
			Hashtable names_found=new Hashtable();
			ArrayList names=new ArrayList();			
			int record_nr=0;
			for(int i=0;i<aNode.ChildNodes.Count;i++){
				XmlNode chi= aNode.ChildNodes[i];
				if(!chi.NodeType.Equals(XmlNodeType.Element)) continue;
				string id=chi.Name;
				PelnoFenUtils.Assert(id.Equals("record"));
				CheckRecord(chi,names,names_found,record_nr++);
			}
		}
		/// <summary>
		/// Validates against FormData.dtd in the program directory first, rewrapping any failure,
		/// then requires every top-level field and recordtable to have a name that is non-empty
		/// after trimming and unique across both kinds. Example: a field and a recordtable both
		/// named items fail as a duplicate. Each recordtable then gets its per-record consistency
		/// check.
		/// </summary>
		private static void CheckFormDataXML(XmlDocument aDoc){			
			try{											// check DTD
				PelnoFenUtils.ValidateDoc(aDoc,PelnoFenUtils.ProgramDirectory()+"\\FormData.dtd");			   
			}
			catch(Exception e){
				throw new Exception("Invalid TelleRia XML document. "+e.Message);	 
			}
			Hashtable names_found=new Hashtable();
			XmlElement root = aDoc.DocumentElement;
			foreach(XmlNode chi in root.ChildNodes){
				if(!chi.NodeType.Equals(XmlNodeType.Element)) continue;
				string id=chi.Name;				
				if(id.Equals("recordtable")||id.Equals("field")){
					string error=null;
					string attr_val=null;
					XmlAttribute attr=chi.Attributes["name"];
					if(attr==null) error="with no name.";
					else{
						attr_val=attr.Value.Trim();
						if(attr_val.Equals(""))	error="with empty name.";
						else if(names_found[attr_val]!=null) error="with duplicate name \""+attr_val+"\".";
					}
					if(error!=null) throw new Exception(id+" element "+error);
					names_found[attr_val]="found";						
					if(id.Equals("recordtable")) CheckRecordTable(chi);
				}
			}
		}

		/// <summary>
		/// Appends to aBody a label div and a one-cell table holding aInnerText, and returns that
		/// cell. The cell id is "field_" plus aName, and a value that is empty after trimming
		/// becomes a non-breaking space so the cell is never empty. Example: ("age"," 42 ") gives
		/// the label "age:" and a td with id field_age and text 42.
		/// </summary>
		private static XmlElement AppendField(string aName,string aInnerText,XmlElement aBody){
			PelnoFenUtils.Assert(aName!=null);
			PelnoFenUtils.Assert(aInnerText!=null);
			PelnoFenUtils.Assert(aBody!=null);

			// create table
			XmlNode scratch=aBody.AppendChild(aBody.OwnerDocument.CreateElement("doc"));
			scratch.InnerXml="<div class=\"field_name_pos\"><p class=\"field_name\">firstname:</p></div><table class=\"field_value\"><tr><td id=\"firstname\" class=\"field_value\"></td></tr></table>";
			scratch.FirstChild.FirstChild.InnerText=aName+":";
			XmlNode td=scratch.ChildNodes[1].FirstChild.FirstChild;
			td.Attributes["id"].Value="field_"+aName;
			string str=aInnerText.Trim();
			td.InnerText=(str.Equals(""))?"\u00A0":str;
			// Each call moves the scratch element's current first child, so these two lines move
			// the div and then the table, leaving scratch empty before it is removed.
			aBody.AppendChild(scratch.FirstChild);
			aBody.AppendChild(scratch.FirstChild);
			aBody.RemoveChild(scratch);
			return (XmlElement)td;
		}
		/// <summary>
		/// Appends a label and an HTML table for one recordtable element. The first record's field
		/// names become the header row; each record becomes a row whose cells get ids
		/// rectbl_&lt;table&gt;_rec_nr_&lt;n&gt;_&lt;field&gt;, with n counted from 1 over record
		/// elements only. Example: table items, second record, field qty gives
		/// rectbl_items_rec_nr_2_qty. A recordtable with no record gets a single explanatory cell.
		/// </summary>
		private static void AppendRectable(XmlElement aRectable,XmlElement aBody){
			PelnoFenUtils.Assert(aRectable!=null);
			PelnoFenUtils.Assert(aBody!=null);
			// create table
			XmlNode scratch=aBody.AppendChild(aBody.OwnerDocument.CreateElement("doc"));
			scratch.InnerXml="<div class=\"field_name_pos\"><p class=\"field_name\">firstname:</p></div><table class=\"field_value\"></table>";
			XmlNode name_div=aBody.AppendChild(scratch.FirstChild);
			XmlElement table_el=(XmlElement)aBody.AppendChild(scratch.FirstChild);
			aBody.RemoveChild(scratch);
			string recordtable_name=aRectable.GetAttribute("name");
			name_div.FirstChild.InnerText=recordtable_name+":";
			table_el.SetAttribute("id","rectbl_"+recordtable_name);
			// Headers come from the first record alone; CheckFormDataXML has already required
			// later records to repeat its field names in the same order.
			XmlNode first_record=aRectable.SelectSingleNode("descendant::record");			
			if(first_record==null) table_el.InnerXml="<tr><td class=\"field_value\">(empty recordtable)</td></tr>";
			else{															// headings from first record
				XmlNode headings=table_el.AppendChild(aBody.OwnerDocument.CreateElement("tr"));
				foreach(XmlNode chi in first_record.ChildNodes){
					if(!chi.NodeType.Equals(XmlNodeType.Element)) continue;
					string id=chi.Name;
					PelnoFenUtils.Assert(id.Equals("field"));
					XmlElement th=(XmlElement)headings.AppendChild(aBody.OwnerDocument.CreateElement("td"));
					th.SetAttribute("class","table_header");
					th.InnerText=chi.Attributes["name"].Value;
				}
				int rec_nr=0;
				foreach(XmlNode rec in aRectable.ChildNodes){
					if(!rec.NodeType.Equals(XmlNodeType.Element)) continue;
					string id=rec.Name;
					PelnoFenUtils.Assert(id.Equals("record"));
					rec_nr++;
					XmlNode row=table_el.AppendChild(aBody.OwnerDocument.CreateElement("tr"));
					foreach(XmlNode chi in rec.ChildNodes){
						if(!chi.NodeType.Equals(XmlNodeType.Element)) continue;
						string id2=chi.Name;
						PelnoFenUtils.Assert(id2.Equals("field"));
						XmlElement td=(XmlElement)row.AppendChild(aBody.OwnerDocument.CreateElement("td"));
						td.SetAttribute("class","field_value");
						string content=chi.InnerText.Trim();
						td.InnerText=content.Equals("")?"\u00A0":content;
						string id_val="rectbl_"+recordtable_name+"_rec_nr_"+rec_nr.ToString()+"_"+chi.Attributes["name"].Value.Trim();
						td.SetAttribute("id",id_val);
					}
				}
			}
		}
		/// <summary>
		/// Loads a form XML file, validates it with CheckFormDataXML and fills the skeleton body in
		/// document order: top-level field elements through AppendField, recordtable elements
		/// through AppendRectable. Other nodes such as text and comments match neither name and are
		/// skipped.
		/// </summary>
		public static XmlDocument ConvertXML(string aDocPath){
			PelnoFenUtils.Assert(aDocPath!=null);
			string program_dir=PelnoFenUtils.ProgramDirectory();
			XmlDocument doc=new XmlDocument();
			// With no resolver the loader does not fetch external resources such as a referenced
			// DTD; validation against FormData.dtd is done separately.
			doc.XmlResolver=null;
			doc.Load(aDocPath);
			CheckFormDataXML(doc);
			XmlDocument html_doc=new XmlDocument();
			html_doc.Load(program_dir+"\\HTML_skeleton.html");
			// The skeleton's root element must have body as its second child node (for example
			// head, then body); anything else is reported as a broken skeleton.
			XmlElement body=(XmlElement)html_doc.DocumentElement.ChildNodes[1];

			if(!body.Name.Equals("body")) throw new Exception("Errors in "+program_dir+"\\HTML_skeleton.html .");

			foreach(XmlNode chi in doc.DocumentElement.ChildNodes){
				if(chi.Name==null) continue;
				if(chi.Name.Equals("field")) AppendField(chi.Attributes["name"].Value,chi.InnerText,body);
				else if(chi.Name.Equals("recordtable")) AppendRectable((XmlElement)chi,body);
			}
			return html_doc;
		}
		/// <summary>
		/// Reads the first fields element under the XFDF root and turns each of its direct field
		/// children into an AppendField entry, named by the name attribute and valued by the
		/// field's whole inner text. Missing or blank names and repeated names (compared untrimmed)
		/// throw. Without a fields element the body stays as in the skeleton.
		/// </summary>
		public static XmlDocument ConvertXFDF(string aDocPath){
			string program_dir=PelnoFenUtils.ProgramDirectory();
			XmlDocument doc=new XmlDocument();
			doc.XmlResolver=null;
			doc.Load(aDocPath);
			XmlDocument html_doc=new XmlDocument();
			html_doc.Load(program_dir+"\\HTML_skeleton.html");
			XmlElement body=(XmlElement)html_doc.DocumentElement.ChildNodes[1];

			if(!body.Name.Equals("body")) throw new Exception("Errors in "+program_dir+"\\HTML_skeleton.html .");

			Hashtable names=new Hashtable();			
			XmlElement root = doc.DocumentElement;
			XmlNode fields=null;
			foreach(XmlNode chi in root.ChildNodes){
				if(chi.Name!=null&&chi.Name.Equals("fields")) { fields=chi; break;	}
			}
			if(fields!=null){
				foreach(XmlNode field in fields.ChildNodes){
					if(field.Name!=null&&field.Name.Equals("field")){
						XmlAttribute name=field.Attributes["name"];
						if(name==null) throw new Exception("Field with no name attribute.");
						string name_val=name.Value;
						if(name_val.Trim().Equals("")) throw new Exception("Field with empty name attribute.");
						if(names[name_val]!=null) throw new Exception("Duplicate field name \""+name_val+"\".");
						names[name_val]="found";						
						AppendField(name_val,field.InnerText,body);						
					}
				}
			}
			return html_doc;
		}
		/// <summary>
		/// Pairs quotes from left to right, copies text outside quotes unchanged and, inside each
		/// quoted run including its quotes, replaces newlines with "anewline" and commas with
		/// "asemicolon", so later splits on ',' and '\n' cannot cut a value. Example: x,"1,2"
		/// becomes x,"1asemicolon2". An odd number of quotes throws.
		/// </summary>
		private static string ReplaceSemicolonsInQuotes(string aLine){ // aLine==null not allowed
			PelnoFenUtils.Assert(aLine!=null); // aLine==null not allowed
			string result="";
			int pos=0;							// position of next copied char in aLine
			while(pos<aLine.Length){
				int quote=aLine.IndexOf("\"",pos); // next quote>=pos or -1
				if(quote<0) quote=aLine.Length; // process all of aLine next
				result+=aLine.Substring(pos,quote-pos); // copy to next quote
				if(quote<aLine.Length){		// found quote in next iteration
					int quote_2=aLine.IndexOf("\"",quote+1);// closing quote or -1 
					if(quote_2<0) throw new Exception("Missing ending \" character.");
					string quoted=aLine.Substring(quote,quote_2+1-quote);
					quoted=quoted.Replace("\n","anewline");
					result+=quoted.Replace(",","asemicolon");
					pos=quote_2+1;
				}
				else pos=quote;
			}
			return result;
		}
		/// <summary>
		/// Prepares CSV text for plain splitting on ',' and '\n'. Every "a" first becomes "areal",
		/// so the marker words inserted afterwards, which all start with "a", cannot be mistaken
		/// for real text. Example: x,"a,b" becomes x,"areal,b", then x,"arealasemicolonb", and
		/// after quote removal x,arealasemicolonb; ProcessCSVStep2 later turns that value back into
		/// a,b.
		/// </summary>
		private static string ProcessCSVStep1(string aCSV,bool aDeleteLastEmptyLine){
			PelnoFenUtils.Assert(aCSV!=null);
			// A final line holding only whitespace, as a trailing newline leaves behind, is
			// dropped so it does not become an extra empty record.
			if(aDeleteLastEmptyLine){
				int newline=aCSV.LastIndexOf("\n");
				if(newline>=0){
					string empty=aCSV.Substring(newline+1);
					if(empty.Trim().Equals("")) aCSV=aCSV.Substring(0,newline);
				}
			}
			string result=aCSV.Replace("a","areal");
			// A doubled quote "" inside a quoted CSV value stands for one literal quote. Quote
			// pairing splits such a value into two adjacent quoted parts, so its commas and
			// newlines are masked all the same. Then an empty quoted value "" between delimiters
			// is dropped, and every other doubled quote is hidden as "aquote".
			result=ReplaceSemicolonsInQuotes(result);
			result=System.Text.RegularExpressions.Regex.Replace(result,"(?<=^|[,\n])\"\"(?=[,\r\n]|$)","");
			result=result.Replace("\"\"","aquote");
			// The quotes still left are the delimiters of quoted values; they can only be stripped
			// now because literal quotes were parked as "aquote".
			result=result.Replace("\"","");
			result=result.Replace("aquote","\"");
			return result;
		}
		/// <summary>
		/// Reverses the masking of ProcessCSVStep1 after splitting, turning masked newlines into
		/// &lt;br /&gt; line breaks. "areal" must be undone last: undone first, escaped real text
		/// such as arealsemicolon would turn into asemicolon and then wrongly into a comma.
		/// </summary>
		private static string ProcessCSVStep2(string aCSV){
			PelnoFenUtils.Assert(aCSV!=null);
			string result=aCSV.Replace("asemicolon",",");
			result=result.Replace("anewline","<br />");
			result=result.Replace("areal","a");
			return result;
		}
		/// <summary>
		/// Makes aWbk the workbook to close later, first closing any workbook already pending; null
		/// just closes and forgets the pending one. Only workbook paths are accepted, not
		/// workbook::sheet paths.
		/// </summary>
		public  static void SetWbkToBeClosed(string aWbk){
			if(aWbk!=null) PelnoFenUtils.Assert(!IsExcelSheetPath(aWbk));
			if(wbkToBeClosed!=null) CloseWorkbook(wbkToBeClosed);
			wbkToBeClosed=aWbk;
		}
		/// <summary>
		/// For a workbook::sheet path, exports the sheet to the temp CSV, throwing on helper
		/// errors, and returns the temp CSV path; other paths come back unchanged.
		/// </summary>
		private static string ProcessExcelSheetPath(string aDocPath){
			if(IsExcelSheetPath(aDocPath)){
				SaveSheetAsCSV(aDocPath,true);
				aDocPath=TempCSV();
			}
			return aDocPath;
		}
		/// <summary>
		/// Exported sheets are read with the system default ANSI code page, whatever encoding the
		/// caller passed; other files keep aEncoding.
		/// </summary>
		private static int ExcelSheetEncoding(string aDocPath,int aEncoding){
			return IsExcelSheetPath(aDocPath)?Encoding.Default.CodePage:aEncoding;
		}

		/// <summary>
		/// Converts a CSV file or sheet into one record of fields: the whole text is masked, handed
		/// to ConvertCSVRecord, and the finished body markup is unmasked in one go. Unmasking the
		/// body's InnerXml instead of each value also restores heading names inside ids and labels,
		/// and lets "anewline" become a real &lt;br /&gt; element.
		/// </summary>
		public static XmlDocument ConvertCSV(string aDocPath,int aEncoding,bool aHeadings){
			PelnoFenUtils.Assert(aDocPath!=null);
			PelnoFenUtils.Assert(aEncoding>0);
			aEncoding=ExcelSheetEncoding(aDocPath,aEncoding);
			aDocPath=ProcessExcelSheetPath(aDocPath);
			// false turns off byte-order-mark detection, so the given encoding is always used.
			StreamReader sr=new StreamReader(aDocPath,Encoding.GetEncoding(aEncoding),false);
			string content=sr.ReadToEnd();
			sr.Close();
			content=ProcessCSVStep1(content,true);
			string program_dir=PelnoFenUtils.ProgramDirectory();
			XmlDocument html_doc=new XmlDocument();
			html_doc.Load(program_dir+"\\HTML_skeleton.html");
			XmlElement body=(XmlElement)html_doc.DocumentElement.ChildNodes[1];
			if(!body.Name.Equals("body")) throw new Exception("Errors in "+program_dir+"\\HTML_skeleton.html .");
			ConvertCSVRecord(body,content,aHeadings);
			body.InnerXml=ProcessCSVStep2(body.InnerXml);
			return html_doc; 
		}
		/// <summary>
		/// Treats the masked CSV text as a single record. With aHeadings the first line gives the
		/// field names and all remaining lines are joined with commas into one value list, value i
		/// going to heading i; headings beyond the values get empty values. Without headings the
		/// names are field_1, field_2 and so on. Example: "id,city\n7,Rome" with headings gives
		/// field_id=7 and field_city=Rome.
		/// </summary>
		public static void ConvertCSVRecord(XmlElement aBody,string aContent,bool aHeadings){
			PelnoFenUtils.Assert(aBody!=null);
			PelnoFenUtils.Assert(aContent!=null);
			string[] names=null;
			// use first line of document as headings, if appropriate
			if(aHeadings){
				int newline=aContent.IndexOf("\n");
				if(newline<0) newline=aContent.Length;
				string headings=aContent.Substring(0,newline);
				names=headings.Split(',');
				aContent=(newline==aContent.Length)?"":aContent.Substring(newline+1);
			}
			// TrimEnd without arguments removes all trailing whitespace, including a final \r or
			// \n, so the join adds no empty value at the end.
			aContent=aContent.TrimEnd();					// trim end without parameter!
			aContent=aContent.Replace("\n",",");
			string[] fields=aContent.Split(',');
			// More values than headings counts as a broken precondition instead of being cut off.
			if(aHeadings) PelnoFenUtils.Assert(names.Length>=fields.Length);
			int length=(aHeadings)?names.Length:fields.Length;
			for(int i=0;i<length;i++)
				AppendField((aHeadings)?names[i].Trim():"field_"+(i+1).ToString(),(i>=fields.Length)?"":fields[i],aBody);
		}
		/// <summary>
		/// Builds the HTML of a CSV file or sheet shown as one table, as a string, by inserting
		/// generated markup before the skeleton's &lt;/body&gt;. Each kept line becomes a row led
		/// by a row-number cell; cells get ids field_&lt;heading&gt;_&lt;row&gt;, header cells
		/// field_&lt;heading&gt;_0, and each column a col element with id field_&lt;heading&gt;.
		/// aFrom and aTo choose a 1-based inclusive line range after the heading line; aFrom 0
		/// keeps all lines. aInfo, when given, receives nr_rows and nr_cols.
		/// </summary>
		public static string ConvertCSVTable(string aDocPath,Hashtable aInfo,int aEncoding,bool aHeadings,int aFrom,int aTo){
			PelnoFenUtils.Assert(aDocPath!=null);
			PelnoFenUtils.Assert(aFrom>=0);
			PelnoFenUtils.Assert(aTo>=aFrom);
			aEncoding=ExcelSheetEncoding(aDocPath,aEncoding);
			aDocPath=ProcessExcelSheetPath(aDocPath);
			StreamReader sr=new StreamReader(aDocPath,Encoding.GetEncoding(aEncoding),false);
			string content=sr.ReadToEnd();
			sr.Close();
			content=ProcessCSVStep1(content,true);
			string program_dir=PelnoFenUtils.ProgramDirectory();
			sr=File.OpenText(program_dir+"\\HTML_skeleton.html");
			string html=sr.ReadToEnd();
			sr.Close();
			int pos=html.IndexOf("</body>");
			if(pos<0) throw new Exception("Errors in "+program_dir+"\\HTML_skeleton.html .");
			string html_pfx=html.Substring(0,pos);
			string html_sfx=html.Substring(pos);
			
			string[] lines=content.Split(new Char[] {'\n'});
			string[] names= new string[0];
			if(aHeadings){ // parse 1st line in order to get columns
				names=lines[0].Split(new Char[] {','});
				for(int i=0;i<names.Length;i++) names[i]=names[i].Trim();
				// A file with only the heading line still yields one data line, since the new
				// array keeps at least one slot and that slot is set to "".
				string[] new_lines=new string[lines.Length==1?1:lines.Length-1];
				for(int i=1;i<lines.Length;i++) new_lines[i-1]=lines[i];
				if(new_lines[0]==null) new_lines[0]=""; // make sure not null!
				lines=new_lines;
			}
			// Example: aFrom=2, aTo=4 gives from=1 and to=4, keeping the 2nd to 4th data lines;
			// aFrom=0 keeps every line whatever aTo is.
			int from=(aFrom>0)?(aFrom-1):0; // here from starts from 0
			int to=(aFrom>0)?aTo:lines.Length;
			if(to>lines.Length) throw new Exception("Table CSV inconsistent with selected mapping range; possibly file altered after selection.");
			ArrayList table_lines=new ArrayList();
			int nr_cols=0;
			// The column count is the widest line in the whole file, not just the chosen range,
			// and is raised to the number of headings when that is larger, so every row gets the
			// same number of cells.
			for(int i=0;i<lines.Length;i++){
				string[] cols=lines[i].Split(new Char[] {','});
				if(nr_cols<cols.Length) nr_cols=cols.Length;
				if(i>=from&&i<to) table_lines.Add(cols);
			}
			PelnoFenUtils.Assert(nr_cols>=1);
			nr_cols=(names.Length>nr_cols)?names.Length:nr_cols;
			
			if(aInfo!=null) { aInfo["nr_rows"]=lines.Length; aInfo["nr_cols"]=nr_cols; }
			
			if(names.Length==0){ // use defaults if necessary
				names=new string[nr_cols];
				for(int i=0;i<nr_cols;i++) names[i]="field_"+(i+1).ToString();
			}
			// Slot 0 holds the prefix with the header row, the next table_lines.Count slots the
			// rows, and the last slot the suffix; slots in between stay null, which String.Join
			// treats as empty strings.
			string[] segm_html=new string[lines.Length+2];
			html_pfx+="<div class=\"field_name_pos\" />\n";				
			html_pfx+="<table class=\"field_value\" />\n";
			html_pfx+="<col />\n";
			for(int i=0;i<nr_cols;i++) html_pfx+="<col id=\""+SecurityElement.Escape("field_"+names[i])+"\" />\n";
			// One MSHTML cell is reused for every header, so its outerHTML gives each header with
			// text and id escaped by the HTML engine.
			HTMLDocumentClass document=new HTMLDocumentClass();
			PelnoFenUtils.LoadHTMLString(document,"<html><body><table><tr><td id=id /></tr></table></body></html>");
			IHTMLElement el=((IHTMLDocument3)document).getElementById("id");
			string tab_heading="<tr>\n<td class=\"table_header\" />\n";
			for(int i=0;i<nr_cols;i++){
				el.id="field_"+names[i]+"_0";				
				el.innerText=names[i];
				el.className="table_header";
				tab_heading+=el.outerHTML+"\n";
			}
			tab_heading+="</tr>\n";
			html_pfx+=tab_heading;
			segm_html[0]=html_pfx;
			for(int ln=0;ln<table_lines.Count;ln++){
				string row="<tr>\n";
				row+="<td class=\"row_number\">"+(ln+1).ToString()+"&nbsp;</td>\n"; 
				string[] cols=(string[])table_lines[ln];
				for(int col=0;col<nr_cols;col++){
					string col_val=(col<cols.Length)?cols[col].Trim():"";
					string col_id=SecurityElement.Escape("field_"+names[col]+"_"+(ln+1).ToString());
					string td="<td id=\""+col_id+"\">"+PelnoFenUtils.XMLText(col_val)+"</td>";
					// An empty cell gets a non-breaking space in front of its closing tag.
					if(col_val.Equals("")) td=td.Replace("</td>","\u00A0</td>");
					row+=td;
				}
				segm_html[ln+1]=row;
			}
			segm_html[segm_html.Length-1]=html_sfx;
			content=String.Join("",segm_html);
			// Unmasking runs over the whole HTML, so masked commas, newlines and "a" escapes in
			// ids, headings and values are all restored.
			return ProcessCSVStep2(content);
		}
		public static string ConvertCSVTable(string aDocPath,Hashtable aInfo,int aEncoding,bool aHeadings){
			return ConvertCSVTable(aDocPath,aInfo,aEncoding,aHeadings,0,0);
		}
		/// <summary>
		/// Scans a masked CSV and reports nr_rows (lines), nr_cols (widest line), nr_fields (cells
		/// over all lines), nr_headings (cells on the first line) and last_full_row (1-based number
		/// of the last non-blank line). Flag keys exist only when triggered: diff_row_length when a
		/// line's width differs from the widest line before it, empty_headings and dupl_headings
		/// for blank or repeated trimmed first-line cells. Example: lines of 3, 2 and 3 cells set
		/// diff_row_length at the second line.
		/// </summary>
		public static Hashtable AnalyzeCSV(string aDocPath,int aEncoding){
			PelnoFenUtils.Assert(aDocPath!=null);
			PelnoFenUtils.Assert(aEncoding>0);
			aEncoding=ExcelSheetEncoding(aDocPath,aEncoding);
			aDocPath=ProcessExcelSheetPath(aDocPath);
			StreamReader sr=new StreamReader(aDocPath,Encoding.GetEncoding(aEncoding),false);
			string content=sr.ReadToEnd();
			sr.Close();
			content=ProcessCSVStep1(content,true);
			Hashtable result=new Hashtable();
			string[] lines=content.Split(new Char[] {'\n'});
			result["nr_rows"]=lines.Length;
			string[] headings=null;

			int max_nr_cols=0;
			int nr_fields=0;
			for(int i=0;i<lines.Length;i++){
				if(!lines[i].Trim().Equals("")) result["last_full_row"]=i+1; 
				string[] cols=lines[i].Split(new Char[] {','});
				if(i==0) headings=cols;
				if(max_nr_cols>0&&max_nr_cols!=cols.Length) result["diff_row_length"]="";
				if(max_nr_cols<cols.Length) max_nr_cols=cols.Length;
				nr_fields+=cols.Length;
			}
			PelnoFenUtils.Assert(max_nr_cols>=1);
			result["nr_cols"]=max_nr_cols;
			result["nr_fields"]=nr_fields;
			result["nr_headings"]=headings.Length;
			foreach(string hd in headings) if(hd.Trim().Equals("")){ result["empty_headings"]=true; break; }

			Hashtable heads=new Hashtable();
			foreach(string hd in headings){
				string hdt=hd.Trim();
				if(heads[hdt]!=null) { result["dupl_headings"]=true; break; }
				heads[hdt]="";
			}

			return result;
		}
		/// <summary>
		/// Strips the last "_" part of a cell id, so a ConvertCSVTable cell id such as field_city_3
		/// maps to its column id field_city; an id without an underscore gives null.
		/// </summary>
		public static string TableCSVId(string aId){
			PelnoFenUtils.Assert(aId!=null);
			int pos=aId.LastIndexOf("_");
			return (pos<0)?null:aId.Substring(0,pos);
		}
		/// <summary>
		/// Chooses the converter by extension, case-insensitively: workbook::sheet paths count as
		/// CSV, then .xfdf, .csv and .xml; anything else throws.
		/// </summary>
		public static XmlDocument ConvertSourceForm(string aDocPath,int aEncoding,bool aHeadings){
			string ext=IsExcelSheetPath(aDocPath)?".csv":Path.GetExtension(aDocPath).ToLower();
			if(ext.Equals(".xfdf")) return ConvertXFDF(aDocPath);
			else if(ext.Equals(".csv")) return ConvertCSV(aDocPath,aEncoding,aHeadings);
			else if(ext.Equals(".xml")) return ConvertXML(aDocPath);
			else throw new Exception("Unknown extension.");
		}
		
		/// <summary>
		/// Maps the helper's exit statuses 1000 to 1005 to messages; any other status gives null,
		/// which callers read as no error.
		/// </summary>
		public static string ExcelErrorString(int aError){
			string result=null;
			switch(aError){
				case 1000: result="Excel not installed."; break;
				case 1001: result="Cannot start Excel."; break;
				case 1002: result="File not found."; break;
				case 1003: result="Sheet not found."; break;
				case 1004: result="Unknown action.";break;
				case 1005: result="Excel application open. Please close all Excel windows then continue.\nSee documentation for detail.";break;	// visible
			}
			return result;
		}
		public static string ExcelHelperPath(){
			return Path.Combine(PelnoFenUtils.ProgramDirectory(),"link_excel");
		}
		/// <summary>
		/// Forgets the exported sheet so the next SaveSheetAsCSV exports again, and tries to delete
		/// the temp CSV and its per-thread directory, ignoring failures.
		/// </summary>
		public static void ClearExcelCSV(){
			excelCSV=null;
			try{
				File.Delete(TempCSV());
				DeleteTempCSVDirIfNecessary();
			}
			catch{}
		}
		/// <summary>
		/// Asks the helper whether an Excel window is visible (status 1); if so, returns 1005 or,
		/// with aThrow, throws its message. Otherwise returns 0.
		/// </summary>
		public static int ExcelVisibleErrCode(bool aThrow){
			bool visible=GetExcelInfo(true)==1;
			if(visible&&aThrow) throw new Exception(ExcelErrorString(1005));
			return visible?1005:0;
		}
		/// <summary>
		/// wbStatus holds the helper status, or 1005 when Excel is visible; wbId and sheets stay
		/// null unless the helper succeeded.
		/// </summary>
		public class SheetInfo {
			public int wbStatus=-1;
			public string wbId=null;
			public string[] sheets=null;
		}
		/// <summary>
		/// For an .xls path, runs the helper's GetSheetInfo command, which writes sheetinfo.txt
		/// into the program directory; the first line is read as the workbook id and each further
		/// line as a sheet name. A visible Excel window or a helper error is stored in wbStatus
		/// and, without aThrow, returned with no sheets.
		/// </summary>
		public static SheetInfo GetSheetInfo(string aFilePath,bool aThrow){
			PelnoFenUtils.Assert(aFilePath!=null);
			PelnoFenUtils.Assert(aFilePath.ToUpper().EndsWith(".XLS"));
			SheetInfo sheetInfo=new SheetInfo();
			int err=ExcelVisibleErrCode(aThrow);
			if(err!=0) { sheetInfo.wbStatus=err; return sheetInfo; };
			int status=PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),"GetSheetInfo "+PelnoFenUtils.Quote(PelnoFenUtils.ProgramDirectory())
				+" "+PelnoFenUtils.Quote(aFilePath));
			sheetInfo.wbStatus=status;
			string error_string=ExcelErrorString(status);
			if(error_string!=null){
				if(aThrow) throw new Exception(error_string);
				return sheetInfo;
			}
			StreamReader sr=new StreamReader(PelnoFenUtils.ProgramDirectory()+"\\sheetinfo.txt",Encoding.UTF8);
			string content=sr.ReadToEnd();
			sr.Close();
			// CRLF is normalized first so no \r ends up in the id or the sheet names.
			content=content.Replace("\r\n","\n");
			string[] tokens=content.Split(new Char[] { '\n' } );
			sheetInfo.wbId=tokens[0];
			sheetInfo.sheets=new string[tokens.Length-1];
			for(int i=0;i<sheetInfo.sheets.Length;i++) sheetInfo.sheets[i]=tokens[i+1];
			return sheetInfo;
		}
		/// <summary>
		/// Same path as TempHTMLPathForReading, but marks that temporaries exist so
		/// DeleteTemporaries removes the file.
		/// </summary>
		public static string TempHTMLPathForWriting(){
			temporariesExist=true;
			return TempHTMLPathForReading();
		}
		public static string TempHTMLPathForReading(){
			return PelnoFenUtils.ProgramDirectory()+"\\temp.html";
		}
		public static string FakeHTMLPath(){ // used in case of conversion error so VSC can still be used, no write permission needed!
			return PelnoFenUtils.ProgramDirectory()+"\\fake.html";
		}
		/// <summary>
		/// temp.csv inside the current thread's temp directory; merely asking for the path sets
		/// temporariesExist.
		/// </summary>
		private static string TempCSV(){
			temporariesExist=true;
			return TempCSVDirectory()+"\\temp.csv";
		}
		/// <summary>
		/// Deletes temp.html, temp.csv and the per-thread directory in that order; the first
		/// failure skips the rest and is swallowed, and the flag is cleared either way.
		/// </summary>
		public static void DeleteTemporaries(){
			try {
				if(temporariesExist) { File.Delete(TempHTMLPathForReading()); File.Delete(TempCSV()); DeleteTempCSVDirIfNecessary(); }
			}
			catch{}
			temporariesExist=false;
		}
		/// <summary>
		/// Overwrites temp.html with aContents and closes the writer even when writing throws.
		/// </summary>
		public  static void WriteTempHTML(string aContents,Encoding aEncoding){
			// (re)create file if it exists and overwrite content in file
			StreamWriter sw=null;
			try {
				sw=new StreamWriter(TempHTMLPathForWriting(),false,aEncoding);
				sw.Write(aContents);
			} finally { if(sw!=null) sw.Close(); }
		}
		/// <summary>
		/// Only a per-thread subdirectory is removed, never the program directory itself; a
		/// non-recursive Directory.Delete needs it empty, so temp.csv has to be deleted first.
		/// </summary>
		private static void DeleteTempCSVDirIfNecessary(){
			string csvDir=TempCSVDirectory();
			if(!csvDir.Equals(PelnoFenUtils.ProgramDirectory()))
				Directory.Delete(csvDir);
		}
		private static string MigrationThreadPrefix(){
			return "TelleRiaMigrationThread:";
		}
		/// <summary>
		/// Names aThread with the shared prefix and the next counter value, e.g.
		/// TelleRiaMigrationThread:3, which TempCSVDirectory later turns into subdirectory 3 for
		/// that thread's temp CSV.
		/// </summary>
		public static void AssignMigrationThreadId(Thread aThread){
			PelnoFenUtils.Assert(aThread!=null);
			migrationThreadId++;
			aThread.Name=MigrationThreadPrefix()+migrationThreadId;
		}
		/// <summary>
		/// Unnamed threads and threads with other names share the program directory; migration
		/// threads get ProgramDirectory\&lt;number&gt;, so parallel exports do not overwrite each
		/// other's temp.csv.
		/// </summary>
		private static string TempCSVDirectory(){
			string name=Thread.CurrentThread.Name;
			if(name==null) return PelnoFenUtils.ProgramDirectory();
			if(!name.StartsWith(MigrationThreadPrefix())) return PelnoFenUtils.ProgramDirectory();
			return PelnoFenUtils.ProgramDirectory()+"\\"+name.Substring(MigrationThreadPrefix().Length);
		}
		/// <summary>
		/// A sheet path is a workbook path followed by ::sheetname, e.g. C:\data\book.xls::Sheet1;
		/// the match ignores case and must not start at index 0.
		/// </summary>
		public static bool IsExcelSheetPath(string aDocPath){
			PelnoFenUtils.Assert(aDocPath!=null);
			return aDocPath.ToUpper().IndexOf(".XLS::")>0;
		}
		/// <summary>
		/// For book.xls::Sheet1 returns book.xls, splitting at the first "::".
		/// </summary>
		public static string WorkbookPath(string aSheetPath){ // trailing "::sheetname" deleted
			PelnoFenUtils.Assert(IsExcelSheetPath(aSheetPath));
			return aSheetPath.Substring(0,aSheetPath.IndexOf("::"));
		}
		public static string WbkPathOrPath(string aPath){
			return IsExcelSheetPath(aPath)?WorkbookPath(aPath):aPath;
		}
		/// <summary>
		/// For book.xls::Sheet1 returns Sheet1, everything after the first "::".
		/// </summary>
		public static string SheetName(string aSheetPath){
			PelnoFenUtils.Assert(IsExcelSheetPath(aSheetPath));
			return aSheetPath.Substring(aSheetPath.IndexOf("::")+2);
		}
		public static bool IsCSVOrExcelSheetPath(string aDocPath){
			return aDocPath.ToUpper().EndsWith(".CSV")||IsExcelSheetPath(aDocPath);
		}
		public  static string GetExtension(string aPath){
			return Path.GetExtension(WbkPathOrPath(aPath)); // deletes sheet name and "::"
		}
		
		/// <summary>
		/// Exports the sheet of a workbook::sheet path to TempCSV through the helper and returns
		/// the status, or 1005 when Excel is visible. While inNewMappingTemplate a repeat request
		/// for the remembered sheet returns 0 at once. A pending workbook must be this sheet's
		/// workbook, and then the closing export command is used; on success the pending workbook
		/// is cleared and, in a new mapping template, the sheet is remembered.
		/// </summary>
		public static int SaveSheetAsCSV(string aSheet,bool aThrow){ // to TempCSVPath
			PelnoFenUtils.Assert(aSheet!=null);
			int err=ExcelVisibleErrCode(aThrow);
			if(err!=0) return err;
			int pos=aSheet.IndexOf("::");
			PelnoFenUtils.Assert(pos>0);
			// Outside a new mapping template nothing may be remembered, and inside it only the
			// remembered sheet may be requested again.
			PelnoFenUtils.Assert(excelCSV==null||aSheet.Equals(excelCSV));
			PelnoFenUtils.Assert(excelCSV==null||inNewMappingTemplate);
			if(inNewMappingTemplate&&aSheet.Equals(excelCSV)) return 0;
			string workbook=aSheet.Substring(0,pos);
			string sheet=aSheet.Substring(pos+2);
			
			PelnoFenUtils.Assert(wbkToBeClosed==null||wbkToBeClosed==workbook);
			string cmd=(wbkToBeClosed==null)?"SaveSheetAsCSV ":"SaveSheetAsCSVAndClose ";
			string csvDirectory=TempCSVDirectory();
			// An existing directory only needs the old temp.csv removed; a missing one is created,
			// and a failure there is reported as an error opening the Excel file.
			if(Directory.Exists(csvDirectory)) File.Delete(TempCSV());
			else {
				try{
					Directory.CreateDirectory(csvDirectory);
				}
				catch (Exception e){
					throw new Exception("Error opening Excel file: "+e.Message);
				}
			}
			int status=PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),cmd
				+PelnoFenUtils.Quote(csvDirectory)+" "+PelnoFenUtils.Quote(workbook)+" "+PelnoFenUtils.Quote(sheet));
			string error_string=ExcelErrorString(status);
			if(aThrow&&error_string!=null) throw new Exception(error_string);
			if(error_string==null) {
				wbkToBeClosed=null;
				if(inNewMappingTemplate) excelCSV=aSheet;
			}
			return status;
		}
		/// <summary>
		/// Asks the helper whether the sheet exists in the workbook, then closes the workbook or
		/// leaves it pending according to the status. Paths without "::" after position 0 give
		/// false without calling the helper.
		/// </summary>
		public static bool ExcelSheetExists(string aSheet,bool aThrow){
			PelnoFenUtils.Assert(aSheet!=null);
			ExcelVisibleErrCode(aThrow);
			int pos=aSheet.IndexOf("::");
			if(pos<=0) return false;
			string workbook=aSheet.Substring(0,pos);
			string sheet=aSheet.Substring(pos+2);
			int status=PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),"SheetExists "
								+PelnoFenUtils.Quote(PelnoFenUtils.ProgramDirectory())+" "+PelnoFenUtils.Quote(workbook)+" "+PelnoFenUtils.Quote(sheet));
			string error_string=ExcelErrorString(status);
			if(aThrow&&error_string!=null) throw new Exception(error_string);
			if(status==0) CloseWorkbook(workbook);
			else if(status==2) SetWbkToBeClosed(workbook);
			// Status 0 closes the workbook now. Status 2 keeps it open as pending for a later
			// export. Only statuses above 1 that are no error count as existing.
			return status>1&&error_string==null;
		}
		/// <summary>
		/// Returns the helper's raw status; no error mapping is applied here.
		/// </summary>
		public static int CloseWorkbook(string aWorkbookId){
			PelnoFenUtils.Assert(aWorkbookId!=null);
			return PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),"CloseWorkbook "
				+PelnoFenUtils.Quote(PelnoFenUtils.ProgramDirectory())+" "+PelnoFenUtils.Quote(aWorkbookId));
		}
		/// <summary>
		/// Runs GetWorkbookInfo on the workbook part of the path; mapped errors throw only with
		/// aThrow, and the status is returned either way.
		/// </summary>
		public static int GetWorkbookInfo(string aWbkOrSheet,bool aThrow){
			PelnoFenUtils.Assert(aWbkOrSheet!=null);
			int status=PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),"GetWorkbookInfo "
				+PelnoFenUtils.Quote(PelnoFenUtils.ProgramDirectory())+" "+PelnoFenUtils.Quote(WbkPathOrPath(aWbkOrSheet)));
			string error_string=ExcelErrorString(status);
			if(error_string!=null){
				if(aThrow) throw new Exception(error_string);
			}
			return status;
		}
		public static int GetExcelInfo(bool aThrow){
			int status=PelnoFenUtils.ExecuteCommand(ExcelHelperPath(),"GetExcelInfo "
				+PelnoFenUtils.Quote(PelnoFenUtils.ProgramDirectory()));
			string error_string=ExcelErrorString(status);
			if(error_string!=null){
				if(aThrow) throw new Exception(error_string);
			}
			return status;
		}
		/// <summary>
		/// Walks up from a table to the nearest enclosing table element, or null when it is not
		/// nested.
		/// </summary>
		private static IHTMLElement AncTable(IHTMLElement aTable){
			PelnoFenUtils.Assert(aTable!=null);
			PelnoFenUtils.Assert(aTable.tagName.ToLower().Equals("table"));
			IHTMLElement curr=aTable.parentElement;
			while(curr!=null){
				if(curr.tagName.ToLower().Equals("table")) return curr;
				curr=curr.parentElement;
			}
			return null;
		}
		/// <summary>
		/// Drops each table whose next list entry has it as nearest enclosing table, keeping the
		/// others in order. Only neighbours are compared, so the list must be in document order
		/// with a nested table directly after its parent. Example: [outer, inner, other] gives
		/// [inner, other].
		/// </summary>
		private static ArrayList LeafTables(ArrayList aTables){
			PelnoFenUtils.Assert(aTables!=null);
			bool[] leaves=new bool[aTables.Count];
			for(int i=0;i<aTables.Count;i++) leaves[i]=true;
			for(int i=1;i<aTables.Count;i++){
				IHTMLElement anc=AncTable((IHTMLElement)aTables[i]);
				if(anc!=null&&anc.Equals(aTables[i-1])) leaves[i-1]=false;
			}
			ArrayList result=new ArrayList ();
			for(int i=0;i<aTables.Count;i++) if(leaves[i]) result.Add(aTables[i]);
			return result;
		}
		private static IHTMLElementCollection Children(IHTMLElement aElem){
			return (IHTMLElementCollection) aElem.children;
		}
		/// <summary>
		/// Loads an HTML file and numbers its innermost tables, those containing no table, in
		/// document order. Rows holding th cells are skipped, and every other cell is addressed as
		/// rectbl_&lt;t&gt;_rec_nr_&lt;r&gt;_field_&lt;f&gt;, all counted from 1. With aFields
		/// null, cells get these ids and empty cells a non-breaking space; otherwise only the table
		/// ids are set and aFields maps each cell id to its trimmed text.
		/// </summary>
		public static HTMLDocumentClass ImportHTML(string aDocPath,Hashtable aFields){
			HTMLDocumentClass document=PelnoFenUtils.LoadHTML(aDocPath);
			IHTMLDocument3 doc3=(IHTMLDocument3)document;
			int rtbl_counter=0;
			foreach(IHTMLElement2 table in doc3.getElementsByTagName("table")){
				if(table.getElementsByTagName("table").length>0) continue; // non-leaf
				rtbl_counter++;
				((IHTMLElement)table).setAttribute("id","rectbl_"+rtbl_counter.ToString(),1);
				int rec_counter=0;
				foreach(IHTMLElement2 tr in table.getElementsByTagName("tr")){
					int th=tr.getElementsByTagName("th").length;
					if(th>0) continue;
					rec_counter++;
					int field_counter=0;
					foreach(IHTMLElement td in tr.getElementsByTagName("td")){
						field_counter++;
						string id="rectbl_"+rtbl_counter.ToString()+"_rec_nr_"+rec_counter.ToString()
							+"_field_"+field_counter.ToString();
						string content=td.innerText;
						content=(content==null)?"":content.Trim();
						if(content.Equals("")&&aFields==null) td.innerText="\u00A0";
						if(aFields==null) td.setAttribute("id",id,1);
						else aFields[id]=content;
					}
				}
			}
			return document;
		}
		/// <summary>
		/// HTML sources are loaded directly; any other source is converted to an XmlDocument whose
		/// markup is loaded into a new MSHTML document.
		/// </summary>
		public static HTMLDocumentClass ImportSource(string aDocPath,int aEncoding,bool aHeadings){
			PelnoFenUtils.Assert(aDocPath!=null);
			string ext=GetExtension(aDocPath).ToLower();
			if(ext.Equals(".htm")||ext.Equals(".html")) return ImportHTML(aDocPath,null);
			XmlDocument doc=ConvertSourceForm(aDocPath,aEncoding,aHeadings);
			HTMLDocumentClass result=new HTMLDocumentClass();
			PelnoFenUtils.LoadHTMLString(result,doc.OuterXml);
			// Once its markup is copied, the converted document is reduced to a trivial root.
			doc.LoadXml("<a></a>");
			return result;
		}
		/// <summary>
		/// Attributes get the text directly. For elements, a non-empty text removes the xsi:nil
		/// attribute, then every text-related and entity-reference child is removed and one new
		/// text node is inserted first, so child elements keep their places. Empty text leaves
		/// xsi:nil as it is.
		/// </summary>
		public  static void SetIPathNodeText(IXMLDOMNode aNode,string aText){
			PelnoFenUtils.Assert(aNode!=null);
			PelnoFenUtils.Assert(aText!=null);
			bool isElem=PelnoFenUtils.IsElement(aNode);			
			if(isElem&&!aText.Equals("")) aNode.attributes.removeNamedItem("xsi:nil");
			if(!isElem) aNode.text=aText;
			else{
				IXMLDOMNode chi=aNode.firstChild;
				while(chi!=null){
					// The next sibling is read before the current child may be detached, so the
					// walk can continue.
					IXMLDOMNode next=chi.nextSibling;
					if(PelnoFenUtils.IsTextRelatedNode(chi)||chi.nodeType.Equals(DOMNodeType.NODE_ENTITY_REFERENCE))
						aNode.removeChild(chi);
					chi=next;
				}
				aNode.insertBefore(aNode.ownerDocument.createTextNode(aText),aNode.firstChild);
			}
		}
		/// <summary>
		/// Joins two optional warnings with a newline, returning the other when one is null:
		/// (null,"b") gives "b", ("a","b") gives "a\nb".
		/// </summary>
		public  static string AddWarnings(string aWarning1,string aWarning2){
			return (aWarning1==null)?aWarning2:(aWarning2==null)?aWarning1:aWarning1+'\n'+aWarning2;
		}
		private static string List(XMLNodesCollection aNodes){
			if(aNodes==null) return "<null>";
			if(aNodes.Count==0) return "";
			string result=aNodes[0].nodeName;
			for(int i=1;i<aNodes.Count;i++) result+=", "+aNodes[i].nodeName;
			return result;
		}
		public  static void ShowSelectedNodes(_XDocument aDoc){
			if(aDoc==null) return; 
			XMLNodesCollection nodes=aDoc.View.GetSelectedNodes();
			MessageBox.Show("selected nodes:\n"+List(nodes),"Testing",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
		public  static void ShowContextNodes(_XDocument aDoc,IXMLDOMNode aNode){
			if(aDoc==null) return; 
			XMLNodesCollection nodes=GetContextNodes(aDoc,aNode);
			MessageBox.Show("context nodes:\n"+List(nodes),"Testing",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
		public  static void ShowContextNodes(_XDocument aDoc){
			ShowContextNodes(aDoc,null);
		}
		/// <summary>
		/// Recursively removes repeating items nobody changed: an element goes when it is a
		/// VarItem, has an immediate sibling of the same name, and its path has no entry in
		/// aChanged. Other elements whose view type may be a group are searched further.
		/// </summary>
		public  static void RemoveUnchangedVarItems(IXMLDOMElement aElem,Hashtable aChanged){
			PelnoFenUtils.Assert(aElem!=null);
			int len=aElem.childNodes.length;
			// Children are visited from last to first, so a removal does not shift indices still
			// to be visited.
			for(int realPos=0;realPos<len;realPos++){
				int i=len-1-realPos; // go backwards
				IXMLDOMNode chi=aElem.childNodes.get_item(i);
				if(chi.nodeType!=DOMNodeType.NODE_ELEMENT) continue;
				InfoPathXDocument.MarkedNodeInfo info=InfoPathXDocument.GetMarkedNodeInfo(chi);
				bool remove=false;
				if(InfoPathXDocument.VarItem(info,chi)
					&&PelnoFenUtils.HasImmediateSiblingElemOfSameName(chi)
					&&Changed(ContentViewer.frmMain.PathString(chi),aChanged)==-1)
					remove=true;
				if(remove) aElem.removeChild(chi);
				else if(MayBeGroup(info.viewType))
					RemoveUnchangedVarItems((IXMLDOMElement)chi,aChanged);
			}
		}
		/// <summary>
		/// Entry of the change table: level is the level given to SetChanged, or -2 for an ancestor
		/// that only contains a change; type is "text" or starts with "check".
		/// </summary>
		private class ChangedInfo {
			public int level=-1;
			public string type=null;
			public ChangedInfo(int aLevel,string aType){
				PelnoFenUtils.Assert(aLevel>=0||aLevel==-2);
				PelnoFenUtils.Assert(aType!=null);
				level=aLevel;
				type=aType;
			}
		}
		/**
		 * No call to this method for nodes inside recordtables.
		 * Sets information in hashtable aChanged.
		 * It makes no sense for a node marked by the user as 'end of ITR entry in spreadsheet'
		 *  to be changed, because it can never have a sibling corresponding to a new record.  
		 */
		public  static void SetChanged(string aNodePath,Hashtable aChanged,
				string aType,int aLevel){
			PelnoFenUtils.Assert(aNodePath!=null);
			PelnoFenUtils.Assert(aChanged!=null);
			PelnoFenUtils.Assert(aType!=null);
			PelnoFenUtils.Assert(aType.Equals("text")||aType.StartsWith("check"));
			PelnoFenUtils.Assert(aLevel>0);
			// Records the node itself; for text changes each ancestor path not yet in the table is
			// added with level -2, while ancestors that already hold a positive level keep it.
			// Example: a text change two levels below a node adds its parent and grandparent paths
			// as -2 entries.
			aChanged[aNodePath]=new ChangedInfo(aLevel,aType);
			// Check-type changes are recorded on the node alone, without marking ancestors.
			if(aType.StartsWith("check")) return;
			for(string ancestors=ContentViewer.frmMain.ParentPath(aNodePath);ancestors!=null;
						ancestors=ContentViewer.frmMain.ParentPath(ancestors))
				if(Changed(ancestors,aChanged)<0) aChanged[ancestors]=new ChangedInfo(-2,aType);
		}
		private static ChangedInfo ChgInfo(string aNodePath,Hashtable aChanged){
			PelnoFenUtils.Assert(aNodePath!=null);
			return (aChanged==null)?null:(ChangedInfo)aChanged[aNodePath];
		}
		/**
		 * Returns -2 if there is some change in the subtree hanging under node identified by aNodePath.
		 * Returns -1 if there is no change.
		 * It makes no sense to call this function for a node under some ITR entry
		 * 	or for the node in the definition of such a ITR entry.
		 */
		public  static int Changed(string aNodePath,Hashtable aChanged){
			// Gives the stored level, so a directly changed node yields its own positive level; -1
			// means no entry or no table.
			ChangedInfo info=ChgInfo(aNodePath,aChanged);
			return (info==null)?-1:info.level;
		}
		public  static string ChangeType(string aNodePath,Hashtable aChanged){
			ChangedInfo info=ChgInfo(aNodePath,aChanged);
			return (info==null)?null:info.type;
		}
		public  static bool InTSV(InfoPathXDocument aDoc,IXMLDOMNode aNode){
			// assume node exists in (or not if indices exceed length) TSV and has same node id as node in form
			return aDoc.RowNodePath(ContentViewer.frmMain.PathString(aNode))!=null;
		}
		/**
		 * aNode is an element or attribute.
		 */
		public  static NodeViewType NotNeeded_ViewType(InfoPathXDocument aDoc,IXMLDOMNode aNode){
			PelnoFenUtils.Assert(aDoc!=null);
			PelnoFenUtils.Assert(aNode!=null);
			PelnoFenUtils.Assert(aNode.nodeType==DOMNodeType.NODE_ELEMENT||aNode.nodeType==DOMNodeType.NODE_ATTRIBUTE);
			// Turns UnknownNode into an exception, so callers never receive that value.
			NodeViewType result=aDoc.NotNeeded_NodeType(aNode);
			if(result==NodeViewType.UnknownNode)
				throw new Exception("Unknown XML Node, possibly InfoPath document changed during mapping.");
			return result;
		}
		/// <summary>
		/// A group beside a sibling element of the same name is repeating (VarItem); a lone one
		/// could be either a repeating item or an optional section.
		/// </summary>
		public static NodeViewType DecideGroupViewType(IXMLDOMNode aNode){
			PelnoFenUtils.Assert(aNode!=null);
			PelnoFenUtils.Assert(aNode.parentNode!=null);
			if(PelnoFenUtils.HasImmediateSiblingElemOfSameName(aNode))
				return NodeViewType.VarItem;
			else return NodeViewType.VarItemOrOptSection;
		}
		/// <summary>
		/// Every view type except Field, including Body, Hidden and UnknownNode, counts as possibly
		/// a group.
		/// </summary>
		public static bool MayBeGroup(NodeViewType aViewType){
			return aViewType!=NodeViewType.Field;
		}
		public static int NrChildElements(IXMLDOMNode aNode){
			if(aNode==null) return 0;
			int nr=0;
			foreach(IXMLDOMNode child in aNode.childNodes)
				if(child.nodeType==DOMNodeType.NODE_ELEMENT) nr++;
			return nr;
		}
		/// <summary>
		/// Asks the InfoPath view for context nodes of aNode, or of the current selection when
		/// aNode is null, with up to four attempts 100 ms apart. If every attempt fails, the last
		/// exception is thrown in the selection case, while for an explicit node null is returned.
		/// </summary>
		public  static XMLNodesCollection GetContextNodes(_XDocument aDoc,IXMLDOMNode aNode){
			PelnoFenUtils.Assert(aDoc!=null);
			_GetContextNodes_calls++;
			XMLNodesCollection result=null;
			Exception exc=null;
			for(int i=0;i<4;i++){
				try{
					exc=null;
					if(aNode==null) result=aDoc.View.GetContextNodes(Missing.Value,Missing.Value);
					else result=aDoc.View.GetContextNodes(aNode,Missing.Value);
				}
				catch(Exception e){
					exc=e;
					Thread.Sleep(100);
					continue;
				}
				break;
			}
			if(exc!=null&&aNode==null) throw exc;
			return result;
		}
		/// <summary>
		/// A successful SelectText call on the node is taken as the node being a field, any
		/// exception as not.
		/// </summary>
		public  static bool IsFieldNode(_XDocument aDoc,IXMLDOMNode aNode){
			PelnoFenUtils.Assert(aDoc!=null);
			PelnoFenUtils.Assert(aNode!=null);
			DOMNodeType type=aNode.nodeType;
			PelnoFenUtils.Assert(type==DOMNodeType.NODE_ELEMENT||type==DOMNodeType.NODE_ATTRIBUTE);
			try{
				aDoc.View.SelectText((Microsoft.Office.Interop.InfoPath.Xml.IXMLDOMNode)aNode,Missing.Value);
				// it appears to be fields are those that can be actually selected here
				return true;
			}
			catch{
				return false;
			}
		}
		/// <summary>
		/// Attributes are never rows; for elements, a successful SelectNodes call on the view
		/// counts as a row and any exception as not.
		/// </summary>
		public  static bool IsVTSRow(_XDocument aDoc,IXMLDOMNode aNode){
			PelnoFenUtils.Assert(aDoc!=null);
			PelnoFenUtils.Assert(aNode!=null);
			DOMNodeType type=aNode.nodeType;
			PelnoFenUtils.Assert(type==DOMNodeType.NODE_ELEMENT||type==DOMNodeType.NODE_ATTRIBUTE);
			if(type==DOMNodeType.NODE_ATTRIBUTE) return false;
			try{
				aDoc.View.SelectNodes((Microsoft.Office.Interop.InfoPath.Xml.IXMLDOMNode)aNode,Missing.Value,Missing.Value);
				return true;
			}
			catch{
				return false;
			}
		}

		/// <summary>
		/// Reads the view's selection with up to four attempts 100 ms apart, rethrowing the fourth
		/// failure.
		/// </summary>
		public  static XMLNodesCollection GetSelectedNodes(_XDocument aDoc){
			PelnoFenUtils.Assert(aDoc!=null);
			XMLNodesCollection result=null;
			for(int i=0;i<4;i++){
				try{
					result=aDoc.View.GetSelectedNodes();
					break;
				}
				catch(Exception e){
					if(i==3) throw e;
					Thread.Sleep(100);
				}
			}
			return result;
		}

		/// <summary>
		/// True only when the list has an entry at index pos and that entry equals aNode; a null
		/// list or an index past the end gives false.
		/// </summary>
		public  static bool PositionInList(IXMLDOMNode aNode,XMLNodesCollection aNodesList,int pos){
			PelnoFenUtils.Assert(aNode!=null);
			PelnoFenUtils.Assert(pos>=0);
			if(aNodesList==null) return false;
			if(pos>=aNodesList.Count) return false;
			return aNodesList[pos].Equals(aNode);
		}

		/// <summary>
		/// Timing aid: 1000 GetContextNodes calls on the selection; a tick is 100 ns, so dividing
		/// by 10,000,000 gives seconds.
		/// </summary>
		public  static void TestGetCtxtNodesDuration(_XDocument aDoc){
			PelnoFenUtils.Assert(aDoc!=null);
			long start=DateTime.Now.Ticks;
			for(int i=0;i<1000;i++)
				aDoc.View.GetContextNodes(Missing.Value,Missing.Value);
			float dur=(float)(DateTime.Now.Ticks-start)/10000000;
			MessageBox.Show(dur.ToString()+" seconds","Testing",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}

		public  static void TestGetCtxtNodesDuration_1(_XDocument aDoc){
			PelnoFenUtils.Assert(aDoc!=null);
			TestGetCtxtNodesDuration_1(aDoc,(IXMLDOMElement)aDoc.DOM.documentElement);
		}

		public  static void TestGetCtxtNodesDuration_1(_XDocument aDoc,IXMLDOMElement aElem){
			PelnoFenUtils.Assert(aDoc!=null);
			PelnoFenUtils.Assert(aElem!=null);
			long start=DateTime.Now.Ticks;
			DoGetCtxtNodesOnSubtree(aDoc,aElem);
			float dur=(float)(DateTime.Now.Ticks-start)/10000000;
			MessageBox.Show(dur.ToString()+" seconds","Testing",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}

		/// <summary>
		/// Calls GetContextNodes for the element, then each of its attributes, then each child
		/// element recursively, depth first.
		/// </summary>
		private static void DoGetCtxtNodesOnSubtree(_XDocument aDoc,IXMLDOMElement aElem){
			PelnoFenUtils.Assert(aDoc!=null);
			PelnoFenUtils.Assert(aElem!=null);
			GetContextNodes(aDoc,aElem);
			foreach(IXMLDOMAttribute attr in aElem.attributes) GetContextNodes(aDoc,attr);
			for(int i=0;i<aElem.childNodes.length;i++){
				IXMLDOMNode chi=aElem.childNodes.get_item(i);
				if(chi.nodeType==DOMNodeType.NODE_ELEMENT)
					DoGetCtxtNodesOnSubtree(aDoc,(IXMLDOMElement)chi);
			}
		}

		/// <summary>
		/// Builds a message for one source value: a last_error entry wins and warnings are then
		/// ignored; otherwise each warning goes on its own line indented by four spaces. Example:
		/// warnings w1 and w2 for value 5 give "Warnings converting source value 5:\n    w1\n
		/// w2".
		/// </summary>
		public  static string FormatErrorsAndWarnings(Hashtable aErrors,string aSrcValue){
			PelnoFenUtils.Assert(aErrors!=null);
			PelnoFenUtils.Assert(aSrcValue!=null);
			string result=PelnoFenUtils.String(aErrors["last_error"]);
			if(result!=null) result="Error converting source value "+aSrcValue+":\n    "+result;
			else {
				ArrayList warnings=(ArrayList)aErrors["warnings"];
				if(warnings!=null){
					result="Warnings converting source value "+aSrcValue+":";
					for(int i=0;i<warnings.Count;i++) result=AddWarnings(result,"    "+((string)warnings[i]));
				}
			}
			return result;
		}

		/// <summary>
		/// Path of errors.txt once EnableLog has run; while null, LogError writes nothing.
		/// </summary>
		private static string errFileName=null;
		/// <summary>
		/// May be enabled only once; deletes any previous errors.txt so the log starts empty.
		/// </summary>
		public  static void EnableLog(){
			PelnoFenUtils.Assert(errFileName==null);
			errFileName=PelnoFenUtils.ProgramDirectory()+"\\errors.txt";
			File.Delete(errFileName);
		}
		/// <summary>
		/// Appends one line with the time of day and the message, opening and closing the file on
		/// every call.
		/// </summary>
		public  static void LogError(string aErrMsg){
			PelnoFenUtils.Assert(aErrMsg!=null);
			if(errFileName==null) return;
			StreamWriter sw=new StreamWriter(errFileName,true);
			sw.Write(DateTime.Now.TimeOfDay.ToString()+": "+aErrMsg+"\r\n");
			sw.Close();
		}

	}
}
