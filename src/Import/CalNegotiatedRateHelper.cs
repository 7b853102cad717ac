/*
 * Converts a CSV rate sheet into a fixed 14-column grid and writes it to another CSV file.
 * ConvertToStandardFormat is the public entry point: FromOnTracFormat reads the input into a
 * ten-column string table, ToStandardFormat rearranges that table into the grid, and CsvWriter
 * writes the result. The grid opens with Carrier, Service and Zone label rows that tie each value
 * column to a service and a zone. After them come rows labelled 0 and 0.5, both built from the
 * first rate line, and then one row for each remaining rate line.
 */
using System;
using System.Data;
using System.IO;

namespace WeltaZo.Setup.Database.Import
{
    public class CalNegotiatedRateHelper
    {
        public CalNegotiatedRateHelper()
        {
        }

        /// <summary>
        /// Runs the read, reshape and write steps in that order, with nothing kept on the instance
        /// between calls.
        /// </summary>
        public void ConvertToStandardFormat(string inputFileName, string outputFileName)
        {
            DataTable raw = FromOnTracFormat(inputFileName);
            DataTable standardFormat = ToStandardFormat(raw);
            var writer = new CsvWriter();
            writer.WriteToFile(outputFileName,standardFormat,false,false);
        }

        /// <summary>
        /// Builds the grid from raw, whose row 0 is the first rate line after the input's header
        /// line. The output has 5 + (raw.Rows.Count - 1) rows, so 3 raw rows give 7. An empty raw
        /// table makes raw.Rows[0] throw IndexOutOfRangeException.
        /// </summary>
        private DataTable ToStandardFormat(DataTable raw)
        {
            var outputDataTable = new DataTable("OnTracOut");
            // Column A holds each row's label, and B to N hold the 13 value columns.
            outputDataTable.Columns.Add(new DataColumn("A", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("B", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("C", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("D", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("E", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("F", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("G", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("H", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("I", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("J", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("K", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("L", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("M", typeof(string)));
            outputDataTable.Columns.Add(new DataColumn("N", typeof(string)));

            //write carrier row
            var carrierRow = outputDataTable.NewRow();
            carrierRow[0] = "Carrier";
            carrierRow[1] = "CAL";
            carrierRow[2] = "CAL";
            carrierRow[3] = "CAL";
            carrierRow[4] = "CAL";
            carrierRow[5] = "CAL";
            carrierRow[6] = "CAL";
            carrierRow[7] = "CAL";
            carrierRow[8] = "CAL";
            carrierRow[9] = "CAL";
            carrierRow[10] = "CAL";
            carrierRow[11] = "CAL";
            carrierRow[12] = "CAL";
            carrierRow[13] = "CAL";
            outputDataTable.Rows.Add(carrierRow);

            //Write Service Name Row
            var serviceRow = outputDataTable.NewRow();
            serviceRow[0] = "Service";
            serviceRow[1] = "CAL1";
            serviceRow[2] = "CAL1";
            serviceRow[3] = "CAL1L";
            serviceRow[4] = "CAL1L";
            serviceRow[5] = "CAL1A";
            serviceRow[6] = "CAL1A";
            serviceRow[7] = "CAL1AL";
            serviceRow[8] = "CAL1AL";
            serviceRow[9] = "CALG";
            serviceRow[10] = "CALG";
            serviceRow[11] = "CALG";
            serviceRow[12] = "CALG";
            serviceRow[13] = "CALG";
            outputDataTable.Rows.Add(serviceRow);

            //Write Zone row
            DataRow zoneRow = outputDataTable.NewRow();
            zoneRow[0] = "Zone";
            zoneRow[1] = "1";
            zoneRow[2] = "2";
            zoneRow[3] = "1";
            zoneRow[4] = "2";
            zoneRow[5] = "1";
            zoneRow[6] = "2";
            zoneRow[7] = "1";
            zoneRow[8] = "2";
            zoneRow[9] = "2";
            zoneRow[10] = "3";
            zoneRow[11] = "4";
            zoneRow[12] = "5";
            zoneRow[13] = "6";
            outputDataTable.Rows.Add(zoneRow);

            //write header row
            var headerRow = outputDataTable.NewRow();
            // The row labelled 0 carries only the CALG values from raw row 0, copying its columns
            // 5 to 9 into J to N. That row's lbs value in column 0 is not written anywhere.
            headerRow[0]="0";
            headerRow[1]= "";
            headerRow[2]= "";
            headerRow[3]= "";
            headerRow[4]= "";
            headerRow[5]= "";
            headerRow[6]= "";
            headerRow[7]= "";
            headerRow[8]= "";
            headerRow[9]=  raw.Rows[0][5].ToString();
            headerRow[10]= raw.Rows[0][6].ToString();
            headerRow[11]= raw.Rows[0][7].ToString();
            headerRow[12]= raw.Rows[0][8].ToString();
            headerRow[13]= raw.Rows[0][9].ToString();
            outputDataTable.Rows.Add(headerRow);

            //write zero point row
            var zeroPointRow = outputDataTable.NewRow();
            // The 0.5 row copies raw row 0's columns 1 and 2 into the CAL1L columns D and E, and
            // its columns 3 and 4 into the CAL1AL columns H and I. Every other value cell stays
            // empty.
            zeroPointRow[0] = "0.5";
            zeroPointRow[1] = "";
            zeroPointRow[2] = "";
            zeroPointRow[3] = raw.Rows[0][1].ToString();
            zeroPointRow[4] = raw.Rows[0][2].ToString();
            zeroPointRow[5] = "";
            zeroPointRow[6] = "";
            zeroPointRow[7] = raw.Rows[0][3].ToString();
            zeroPointRow[8] = raw.Rows[0][4].ToString();
            zeroPointRow[9] = "";
            zeroPointRow[10] = "";
            zeroPointRow[11] = "";
            zeroPointRow[12] = "";
            zeroPointRow[13] = "";
            outputDataTable.Rows.Add(zeroPointRow);

            //write data rows
            for (int i=1; i<raw.Rows.Count; i++) {
                var dataRow = outputDataTable.NewRow();
                dataRow[0]=raw.Rows[i][0].ToString();
			    dataRow[1]=raw.Rows[i][1].ToString();
			    dataRow[2]=raw.Rows[i][2].ToString();
			    dataRow[3]="";
			    dataRow[4]="";
			    dataRow[5]=raw.Rows[i][3].ToString();
			    dataRow[6]=raw.Rows[i][4].ToString();
			    dataRow[7]="";
			    dataRow[8]="";
                dataRow[9] = raw.Rows[i][5].ToString();
                dataRow[10] = raw.Rows[i][6].ToString();
                dataRow[11] = raw.Rows[i][7].ToString();
                dataRow[12] = raw.Rows[i][8].ToString();
                // A missing tenth input field is DBNull, whose ToString gives an empty string, so
                // column N is blank for nine-column sheets.
                dataRow[13] = raw.Rows[i][9].ToString();
                outputDataTable.Rows.Add(dataRow);
            }
            return outputDataTable;
        }

        /// <summary>
        /// Reads fileName into the ten string columns. The first CSV row is only checked for having
        /// 9 or 10 fields and is not stored, so it acts as the header. Each later row is copied
        /// field by field until the stream ends or an empty row appears.
        /// </summary>
        private DataTable FromOnTracFormat(string fileName)
        {
            var inputDataTable = new DataTable("OnTracIn");
            inputDataTable.Columns.Add(new DataColumn("lbs", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_s1", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_s2", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_g1", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_g2", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_c2", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_c3", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_c4", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_c5", typeof(string)));
            inputDataTable.Columns.Add(new DataColumn("zone_c6", typeof(string)));

            using (var stream = new StreamReader(System.IO.File.OpenRead(fileName)))
            {
                var reader = new CsvReader(stream,0);
                string[] row = reader.GetNextRow();

                if (row.Length != 9 && row.Length !=10)
                {
                    throw new FormatException("OnTrac rates sheet must have 9 or 10 columns");
                }
                while (!reader.EndOfStream)
                {
                    row = reader.GetNextRow();
                    // Reading stops at the first empty row, such as the one after a final line break.
                    if (row.Length == 0)
                    {
                        break;
                    }
                    // Each stored row needs at least nine fields, or row[8] throws
                    // IndexOutOfRangeException. Fields beyond the tenth are ignored.
                    var dataRow = inputDataTable.NewRow();
                    dataRow[0] = row[0];
                    dataRow[1] = row[1];
                    dataRow[2] = row[2];
                    dataRow[3] = row[3];
                    dataRow[4] = row[4];
                    dataRow[5] = row[5];
                    dataRow[6] = row[6];
                    dataRow[7] = row[7];
                    dataRow[8] = row[8];
                    if (row.Length > 9)
                    {
                        dataRow[9] = row[9];
                    }

                    inputDataTable.Rows.Add(dataRow);
                }
            }

            return inputDataTable;
    }
    }
}
