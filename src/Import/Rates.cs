/*
 * Enumerations for rates: how corporate rates are used, and whether a negotiated rate is domestic
 * or international.
 */
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
    public enum CorpRateUsage
    {
        Exclusive,
        Mixed,
        Shipment,
        Import
    }

    public enum NegotiatedRateType
    {
        Domestic,
        International
    }

   
}
