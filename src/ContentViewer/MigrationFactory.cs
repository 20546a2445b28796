/*
 * Maps a MigrationType to an IMigrationPattern implementation: allowMultipleIDMapping yields a new
 * MigrationPattern, and every other value throws MigrationFactoryException, so a successful call
 * never returns null.
 */
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using Microsoft.Office.Interop.InfoPath.Xml;
using TelleRia;

namespace ContentViewer
{
#region MigrationFactory

	public class MigrationFactory
	{
		public static IMigrationPattern getMigration(MigrationType migrationType)
		{
			IMigrationPattern migrationPattern = null;

			switch (migrationType)
			{
				case MigrationType.allowMultipleIDMapping:
				{
					migrationPattern = new MigrationPattern();
					break;
				}
				default:
				{
					throw new MigrationFactoryException("This MigrationType is not implemented.");
				}
			}

			return migrationPattern;
		}
	}
#endregion


}
