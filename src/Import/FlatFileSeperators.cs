/*
 * Names the field separators a flat file may use: comma, tab or pipe.
 */
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public enum FlatFileSeperators
    {
        Comma,
        Tab,
        Pipe
    }
}
