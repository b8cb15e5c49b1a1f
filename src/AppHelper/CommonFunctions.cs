using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppHelper
{
    /// <summary>
    /// Writes a DataTable as a JSON array, one object a row, keyed by the lower-cased column captions.
    /// </summary>
    public class CommonFunctions
    {
        public string SerializeToJson(DataTable table)
        {
            JArray rows = new JArray();
            foreach (DataRow row in table.Rows)
            {
                JObject rowObj = new JObject();
                foreach (DataColumn col in table.Columns)
                {
                    // DBNull becomes an empty string.
                    rowObj.Add(col.Caption.ToLower(), row[col].ToString());
                }
                rows.Add(rowObj);
            }
            return rows.ToString(Formatting.None);
        }
    }
}
