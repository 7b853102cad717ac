/*
 * Base Windows form for importers that work from a rate file. It stores the connection string and
 * the chosen file path, and it shows an open-file dialog that starts in the folder of the last
 * chosen file, or in the user's Personal folder when no file has been chosen. Subclasses can
 * override the filter, path and title properties and RateFileSelected to react to a new file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace WeltaZo.Setup.Database.Import
{
    public class ImportForm : Form
    {
        protected readonly string connectionString;
        private string rateFileFilter;
        private string rateFilePath;

        public ImportForm()
        { }

        public ImportForm(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public virtual void DoBrowseForRateFile()
        {
            DoBrowseForRateFile(InitialDirectoryPath());
        }

        /// <summary>
        /// The default directory is used only when no file has been chosen yet; otherwise the
        /// dialog reopens in that file's folder. Cancelling the dialog leaves FilePath unchanged.
        /// </summary>
        public virtual void DoBrowseForRateFile(string defaultInitialDirectory)
        {
            using OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.Title = Title;
            openFileDialog.Filter = Filter;

            if (String.IsNullOrEmpty(FilePath))
            {
                openFileDialog.InitialDirectory = defaultInitialDirectory;
            }
            else
            {
                FileInfo fi = new FileInfo(FilePath);
                openFileDialog.InitialDirectory = fi.DirectoryName;
            }
            

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                RateFileSelected(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Gives the parameterless browse the folder of the current FilePath, or
        /// Environment.SpecialFolder.Personal when no path is set.
        /// </summary>
        protected virtual string InitialDirectoryPath()
        {
            if (!String.IsNullOrEmpty(FilePath))
            {
                return new FileInfo(FilePath).DirectoryName;
            }
            else
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        public virtual string ConnectionString
        {
            get
            {
                return connectionString;
            }
        }

        protected virtual string Filter
        {
            get
            {
                return rateFileFilter;
            }

            set
            {
                rateFileFilter = value;
            }
        }

        protected virtual string FilePath
        {
            get
            {
                return rateFilePath;
            }

            set
            {
                rateFilePath = value;
            }
        }

        protected virtual string Title
        {
            get
            {
                return "Select a rate file";
            }
        }

        /// <summary>
        /// Only records the path. An override that skips this base call leaves FilePath unset, so
        /// later browses would not reopen in the chosen folder.
        /// </summary>
        public virtual void RateFileSelected(string path)
        {
           FilePath = path;
        }


        /// <summary>
        /// TryParse uses the current culture's date formats, so the same text can parse on one
        /// machine and fail on another.
        /// </summary>
        protected virtual bool IsDate(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result);
        }

        protected virtual void EnableButtons(List<Button> buttons, bool enable)
        {
            buttons.ForEach(item => { item.Enabled = enable; });
        }
    }
}
