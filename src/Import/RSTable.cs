/*
 * Turns one import CSV file into a DataTable ready for bulk copy. Each builder asks Factory for an
 * empty table with the destination's layout and skips the first line as a header. Every later line
 * is split at each comma, with no handling of quotes, and fills a row by column position. Because
 * of this, the destination's column order must match these indexes. Fields are assigned as strings
 * and the DataTable converts them to each column's type; text that will not convert throws and
 * aborts the whole import.
 */
using System;
using System.IO;
using System.Data;

namespace WeltaZo.Setup.Database.Import
{
   public abstract class RSTable
    {
       /// <summary>
       /// tableName names the destination whose layout is copied, and path is the CSV file. Only
       /// the builders that need originZip and serviceID use them.
       /// </summary>
       public abstract DataTable GetTable(string tableName, string path, string originZip, string serviceID);
    }

   public class RouteTable : RSTable
   {
       public override DataTable GetTable(string tableName, string path, string originZip, string serviceID)
       {
           DataTable dt = Factory.GetTableDefinition(tableName);
           DataRow dr;
           using (StreamReader sr = new StreamReader(path))
           {
               String line = String.Empty;               
               int counter = 0;
               while ((line = sr.ReadLine()) != null)
               {
                   // Each line needs at least 14 fields, because fields 0, 1, 4 and 13 are read. A
                   // shorter line, even a blank one, throws IndexOutOfRangeException.
                   string[] record = line.Split(new char[] { ',' });
                   
                   if (counter != 0)
                   {
                       dr = dt.NewRow();
                       dr[0] = record[0]; //ZipCode
                       dr[1] = record[1]; //AreaCode
                       // The effective date goes into column 2 and null into column 3, and the
                       // same pattern recurs in the other builders' date columns.
                       dr[2] = PITHelper.EffectiveDate;
                       dr[3] = DBNull.Value;
                       dr[4] = record[4]; //ZoneID
                       dr[5] = record[13]; //TerritoryID

                       dt.Rows.Add(dr);
                   }
                   counter += 1;
               }
               sr.Close();
           }
           return dt;
       }
   }

   public class ZoneTable : RSTable
   {
       public override DataTable GetTable(string tableName, string path, string originZip, string serviceID)
       {
           DataTable dt = Factory.GetTableDefinition(tableName);
           DataRow dr;
           using (StreamReader sr = new StreamReader(path))
           {
               String line = String.Empty;               
               int counter = 0;
               while ((line = sr.ReadLine()) != null)
               {
                   // Field 2 must be an integer, or Convert.ToInt32 throws FormatException.
                   // Example: "10000,10999,5" gives ZoneID 5, DestinationZip 10000 and
                   // DestinationZipThrough 10999. The one origin ZIP fills both origin columns.
                   string[] record = line.Split(new char[] { ',' });
                   
                   if (counter != 0)
                   {
                       dr = dt.NewRow();

                       dr[0] = Convert.ToInt32(record[2]); //ZoneID
                       dr[1] = serviceID; //Carrier_Service_ID
                       dr[2] = 223; //CarrierSiteID
                       dr[3] = originZip; //OriginZip
                       dr[4] = originZip; //OriginZipThrough
                       dr[5] = 223; //DestinationCarrierSiteID                       
                       dr[6] = record[0]; //DestinationZip
                       dr[7] = record[1]; //DestinationZipThrough                       
                       dt.Rows.Add(dr);
                   }
                   counter += 1;
               }
               sr.Close();
           }
           return dt;
       }
   }

   public class SpecialServiceRateTable : RSTable
   {
       public override DataTable GetTable(string tableName, string path, string originZip, string serviceID)
       {
           DataTable dt = Factory.GetTableDefinition(tableName);
           DataRow dr;
           using (StreamReader sr = new StreamReader(path))
           {
               String line = String.Empty;
               
               // headerRead is false only while the header is read. It is set after each line, so
               // every later line is used.
               bool headerRead = false;
               while ((line = sr.ReadLine()) != null)
               {
                   string[] record = line.Split(new char[] { ',' });
                   
                   if (headerRead )
                   {
                       dr = dt.NewRow();
                       // Field 1 is the service name. Quotes become spaces and are trimmed, so a
                       // quoted COD becomes COD, which the name map turns into Collect On Delivery
                       // before the accessorial search.
                       int carrierSpecialServiceID = GetCarrierSpecialServiceID(record[1].Replace('"',' ').Trim());

                       // Zero means no accessorial matched, so the line is skipped and the new row
                       // is never added. Skipping the headerRead update changes nothing, since
                       // headerRead is already true.
                       if(carrierSpecialServiceID == 0)
                           continue;
                       dr[0] = PITHelper.SiteAccountID;
                       dr[1] = carrierSpecialServiceID;
                       dr[3] = -1;


                       // This test ignores case, but a name only gets here after it matched a map
                       // key exactly. Declared Value rows differ from the rest only in columns 4,
                       // 6 and 9.
                       if (record[1].Replace('"', ' ').Trim().Equals("Declared Value", StringComparison.CurrentCultureIgnoreCase))
                       {
                           dr[2] = -1;
                           dr[4] = 'P';
                           dr[9] = "rstPackageSpecialServices.SSAmount";
                           dr[6] = 100;                           
                       }
                       else
                       {
                           dr[2] = -1;
                           dr[4] = 'F';
                           dr[9] = DBNull.Value;
                           dr[6] = -1;                          
                       }

                       // Field 2 is the rate, parsed as a double with the current culture. A blank
                       // or non-numeric value throws FormatException.
                       dr[5] = Convert.ToDouble(record[2].Trim());
                       dr[7] = -1;
                       dr[8] = -1;
                       dr[10] = PITHelper.EffectiveDate;
                       dr[11] = DBNull.Value;
                       dt.Rows.Add(dr);
                   }
                   headerRead = true;
               }
               sr.Close();
           }
           return dt;
       }

       private int GetCarrierSpecialServiceID(string specialServiceName)
       {
           // The indexer throws KeyNotFoundException for a name not in SpecialServiceNames, which
           // aborts the import. A known name with no matching accessorial returns 0. Find takes
           // the first accessorial with that exact name.
           string actualSpecialServiceName = Manager.SpecialServiceNames[specialServiceName];
           AccessorialInfo info = Manager.Accessorials.Find(a => a.AccessorialName.Equals(actualSpecialServiceName));
           if (info == null)
               return 0;
           return info.CarrierServiceSpecialServiceID;
       }
   }

   public class RateTable : RSTable
   {

       public override DataTable GetTable(string tableName, string path, string originZip, string serviceID)
       {

           DataTable dt = Factory.GetTableDefinition(tableName);
           DataRow dr;
           using (StreamReader sr = new StreamReader(path))
           {
               String line = String.Empty;               
               bool headerRead = false;
               while ((line = sr.ReadLine()) != null)
               {
                   if (headerRead)
                   {
                       // Each line needs at least three fields. Fields 0 to 2 are copied as text
                       // into columns 3 to 5, and every row gets serviceID in column 1 and a fixed
                       // 1 in column 2.
                       string[] record = line.Split(new char[] { ',' });
                       dr = dt.NewRow();
                       dr[0] = PITHelper.SiteAccountID;
                       dr[1] = serviceID;
                       dr[2] = 1;
                       dr[3] = record[0];
                       dr[4] = record[1];
                       dr[5] = record[2];
                       dr[6] = PITHelper.EffectiveDate;
                       dr[7] = DBNull.Value;
                       dt.Rows.Add(dr);
                   }
                   headerRead = true;   
               }
               sr.Close();
           }
           return dt;
       }
   }   
}
