/*
 * Names whether a custom script is supplied compressed or uncompressed.
 */
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public enum CustomScriptFormat
    {
        Compressed,
        UnCompressed
    }

   
}
