/*
 * Transit file layouts, where Short is an alias sharing Simple's value.
 */
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public enum TransitFileFormat
    {
        Simple,
        Detailed,
        Short = Simple
    }   


   
}
