/*
 * Holds one special service record: its name, the carrier service it belongs to, and the ID that
 * links the two. Manager.Accessorials keeps a list of these, which the accessorial import searches
 * by name.
 */
namespace WeltaZo.Setup.Database.Import
{
    public class AccessorialInfo
    {
        public AccessorialInfo()
        {
        }

        public AccessorialInfo(string accessorialName, int carrierServiceID, int specialServiceID, int carrierServiceSpecialServiceID,string serviceName)
        {
            AccessorialName = accessorialName;
            CarrierServiceID = carrierServiceID;
            SpecialServiceID = specialServiceID;
            CarrierServiceSpecialServiceID = carrierServiceSpecialServiceID;
            ServiceName = serviceName;
        }

        /// <summary>
        /// The accessorial import writes this value into each rate row. A value of zero there is
        /// treated as "not found".
        /// </summary>
        public int CarrierServiceSpecialServiceID { get; set; }
        public string AccessorialName { get; set; }
        public int SpecialServiceID { get; set; }
        public int CarrierServiceID { get; set; }
        public string ServiceName { get; set; }
    }
}
