namespace Evnevo.MLAM.Models
{
    /// <summary>
    /// Service search condition: bCode is sent as bracd, cCode as comcd, iCode as indcd and sCode
    /// as svccd; an empty code is left out.
    /// </summary>
    public class BusinessInfo
    {
        public string bCode { get; set; }

        public string cCode { get; set; }

        public string iCode { get; set; }

        public string sCode { get; set; }
    }

    /// <summary>
    /// Transaction detail condition; a value of 0 is not sent.
    /// </summary>
    public class MeisaiCondInfo
    {
        public int enddate { get; set; }

        public int gdsid { get; set; }

        public int logininfoSid { get; set; }

        public int settledate { get; set; }

        public int settlemonth { get; set; }

        public int startdate { get; set; }

        public int transkind { get; set; }
    }
}
