/*
 * Describes a document that loads from a source path, saves, and carries an InfoPathXDocument
 * along with a migration template whose mappings can be deleted. The template is set as a file
 * path and read back as an IMigrationPattern, with MappingsChanged as a settable flag.
 */
using System.Collections;
using TelleRia;

namespace ContentViewer
{
	public interface IDocument
	{
		string SourcePath { get; set; }
		string DestinationPath { get; }
		string getInfoPathSelectedNode();
		void Load(string aPath);
		void Save(string aPath);
		InfoPathXDocument InfoPathDocument { get; }
		void Close();
		string DestDocURI { get; }
		bool DestDocOpenedByTelleRia
		{
			get;
			set;
		}
		string MigrationTemplateFile 
		{
			get;
			set;
		}
		IMigrationPattern MigrationTemplateSchema
		{
			get;
		}
		/// <summary>
		/// Unlike IMigrationPattern's matching overload, this one takes no InfoPathXDocument.
		/// </summary>
		bool DeleteMappings(string aSrcDest, string aField);
		bool DeleteMappings(ICollection aMappings);
		bool DeleteMapping(string aMapping);
		bool MappingsChanged
		{
			get;
			set;
		}
		string InfoPathFormExtension
		{
			get;
		}
		string FieldTemplateFilterPattern
		{
			get;
		}
		string InfoPathTemplateFilterPattern
		{
			get;
		}
		string InfoPathFormFilterPattern
		{
			get;
		}
		string MigrationTemplateFilterPattern
		{
			get;
		}
		void SetInfoPathDocument(InfoPathXDocument aDoc, string aPath);
		void SetInfoPathDocument(InfoPathXDocument aDoc);

	}
}
