/*
 * Json.NET converter that writes a DataSet as one JSON object: the first table's first-row columns
 * become top-level string properties, and the second table's rows become objects in a "Menus"
 * array; reading is unsupported.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StaffAppWebService
{
    class CustomDataSetConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Exact type match, so subclasses of DataSet are not handled by this converter.
            return objectType == typeof(DataSet);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DataSet dSet = (DataSet)value;
            JObject mainObj = new JObject();

            // Requires two tables and a row in table 0, else indexing throws; further rows of
            // table 0 are ignored.
            DataTable loginTable = dSet.Tables[0];
            foreach (DataColumn col in loginTable.Columns)
            {
                // DBNull becomes an empty string; two captions equal after lowercasing make Add
                // throw.
                mainObj.Add(col.Caption.ToLower(), loginTable.Rows[0][col].ToString());
            }

            JArray arrData = new JArray();
            foreach (DataRow row in dSet.Tables[1].Rows)
            {
                DataTable optTable = dSet.Tables[1];
                JObject rowObj = new JObject();
                foreach (DataColumn col in optTable.Columns)
                {
                    rowObj.Add(col.Caption.ToLower(), row[col].ToString());
                }
                arrData.Add(rowObj);
            }
            
            mainObj.Add("Menus", arrData);
            mainObj.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
