using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// Builds the ordered list of compressed scripts that are numbered above the current database
	/// version.
	/// </summary>
	public sealed class DatabaseWorkItemHelper
    {
        static DatabaseWorkItemHelper() { }

        /// <summary>
        /// Return a list of database work items that need to be applied to a database.
        /// </summary>
        /// <param name="path">Full path to a directory including the .sql.gz files to be included.</param>
        /// <param name="version">Current version number of the database under contruction.</param>
        public static List<DatabaseWorkItem> GetWorkItems(string path, int version)
        {			
            List<DatabaseWorkItem> items = new List<DatabaseWorkItem>();

            // Only top-level builddb_*.sql.gz files become items. Their .dat and .alt companions
            // are found per item, not listed here.
            foreach (string s in Directory.GetFiles(path, "builddb_*.sql.gz", System.IO.SearchOption.TopDirectoryOnly))
            {
                items.Add(new DatabaseWorkItem(s));
            }

            // Sorts by the number in the file name rather than by the text, so 9 comes before 10.
            // Items with equal numbers have no defined order.
            items.Sort();

            // Drops every item whose number is at or below the version.
            return new DatabaseWorkItemFinder(items, version).GetWorkItems().ToList();
        }
    }

    /// <summary>
    /// A work item indicating a database script and possibly additional scripts and/or data files that need to be applied.
    /// </summary>
    public class DatabaseWorkItem : System.IComparable
    {
        /// <summary>
        /// Create a new DatabaseWorkItem from a script npath.
        /// </summary>
        /// <param name="script">Path to the script that the work item represents</param>
        public DatabaseWorkItem(string script)
        {
            this.Script = script;
            // Companion names swap ".sql" for ".dat" or ".alt" everywhere in the path, e.g.
            // builddb_1500.sql.gz pairs with builddb_1500.dat.gz.
            this.HasData = File.Exists(script.Replace(".sql", ".dat"));
            this.HasAltScript = File.Exists(script.Replace(".sql", ".alt"));
        }

        /// <summary>
        /// The script that gets applied to the temporary database, which is then backed up and shipped.
        /// </summary>
        public string Script { get; private set; } = string.Empty;

        /// <summary>
        /// Null when there is no .dat companion.
        /// </summary>
        public string Data
        {
            get
            {
                if (this.HasData)
                {
                    return this.Script.Replace(".sql", ".dat");
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Empty rather than null when there is no .alt companion, so callers test HasAltScript
        /// first.
        /// </summary>
        public string AltScript
        {
            get
            {
                if (this.HasAltScript)
                {
                    return this.Script.Replace(".sql", ".alt");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Does this work item have a comimanied .dat file which needs to be applied.? 
        /// </summary>
        public bool HasData { get; private set; }

        /// <summary>
        /// Is there more than one script associate with this work item, in addition to the data?
        /// </summary>
        public bool HasAltScript { get; private set; }

        /// <summary>
        /// The incremental build number of this work item.
        /// </summary>
        public int Number
        {
            get
            {
                // Takes the first run of digits in the name without its last extension:
                // builddb_1500.sql.gz gives 1500. With no digits, or digits too large for an int,
                // the result is 0, and such an item is never above a version of 0 or more.
                Match match = Regex.Match(Path.GetFileNameWithoutExtension(this.Script), @"\d+");
                if (match.Success)
                {
                    int result;
                    if (int.TryParse(match.Value, out result))
                    {
                        return result;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Orders by Number. Any argument that is not a DatabaseWorkItem, including null, throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            DatabaseWorkItem other = obj as DatabaseWorkItem;
            if (other == null)
            {
                throw new System.ArgumentException("obj is not a BuildUnit");
            }

            return this.Number.CompareTo(other.Number);
        }
    }

	public class DatabaseWorkItemFinder
	{
		protected readonly System.Collections.Generic.IEnumerable<DatabaseWorkItem> items;
		protected System.Collections.Generic.Dictionary<int, int> equivalenceMap = new System.Collections.Generic.Dictionary<int, int>();

		/// <summary>
		///		Initializes a new instance of the DatabaseWorkItemFinder class.
		/// </summary>
		/// <param name="items">All of the database work items about which we are concerned.</param>
		/// <param name="currentVersionNumber">The current version number of the database per rstSystem.</param>
		public DatabaseWorkItemFinder(IEnumerable<DatabaseWorkItem> items, int currentVersionNumber)
		{
			this.items = items;
			this.CurrentVersionNumber = currentVersionNumber;
		}

		/// <summary>
		///		Retrieves work items that we need to apply in order to bring the databse up to date.
		/// </summary>
		/// <returns>Work item enumerator</returns>
		public IEnumerable<DatabaseWorkItem> GetWorkItems()
		{
			// Lazy. The filter runs again on every enumeration, and Number re-parses the file name
			// on each access.
			return this.items.Where((x) => x.Number > this.CurrentVersionNumber);
		}

		/// <summary>
		///		Gets or sets the current database version number.
		/// </summary>
		public int CurrentVersionNumber { get; protected set; }
	}
}
