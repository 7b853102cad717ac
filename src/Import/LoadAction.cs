/*
 * Chooses whether an import only stages data, only loads it, or does both.
 */
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public enum LoadAction
    {
        StageOnly,
        LoadOnly,
        StageAndLoad
    }

    
   
}
