/*
 * Competition record whose fields map to short JSON keys for the LeopotamGroup serializer. The
 * dates stay as raw strings.
 */
using LeopotamGroup.Serialization;
using System.Text;
using UnityEngine;

namespace Data
{
    public class CompetitionData
    {
        [JsonName("sdt")]
        public string StartDate;

        [JsonName("edt")]
        public string EndDate;

        [JsonName("prz")]
        public string Prize;

        [JsonName("cry")]
        public string Country;

        [JsonName("cty")]
        public string City;

        [JsonName("wnr")]
        public string Winner;

        [JsonName("act")]
        public bool Active;

        [JsonName("num")]
        public int Number;

        /// <summary>
        /// A single shared competition; it stays null until some other code assigns it.
        /// </summary>
        public static CompetitionData Current = null;

		public CompetitionData ()
		{
		}

        /// <summary>
        /// Writes one "Label:value" line per field; a null string shows as an empty value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Start Date:" + StartDate);
            sb.AppendLine("End Date:" + EndDate);
            sb.AppendLine("Prize:" + Prize);
            sb.AppendLine("Country:" + Country);
            sb.AppendLine("City:" + City);
            sb.AppendLine("Winner:" + Winner);
            sb.AppendLine("Active:" + Active);
            sb.AppendLine("Number:" + Number);

            return sb.ToString();
        }
    }
}
