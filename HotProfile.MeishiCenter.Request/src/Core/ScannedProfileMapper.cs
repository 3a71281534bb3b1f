/*
 * CsvHelper class map that fixes the column order of ScannedProfile rows: owner user id, front
 * image name, back image name, then DevideOption written as 0 or 1.
 */
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using HotProfile.MeishiCenter.Request.Data;
using System;
using System.Globalization;

namespace HotProfile.MeishiCenter.Request.Core
{
    internal class ScannedProfileMapper : ClassMap<ScannedProfile>
    {
        public class BooleanToIntConverter : DefaultTypeConverter
        {
            public override string ConvertToString(object value, CsvHelper.IWriterRow row, MemberMapData memberMapData)
            {
                // Null or non-bool values count as false, so true is written as "1" and everything
                // else as "0".
                bool b = (value != null && value is bool) ? (bool)value : default;
                return Convert.ToInt32(b).ToString(CultureInfo.InvariantCulture);
            }
        }

        public ScannedProfileMapper()
        {
            // Column 0 gets an empty header name.
            Map(x => x.OwnerUserId).Index(0).Name("");
            Map(x => x.FrontImageName).Index(1).Name("UpperSide");
            Map(x => x.BackImageName).Index(2).Name("UnderSide");
            Map(x => x.DevideOption).Index(3).Name(nameof(ScannedProfile.DevideOption)).TypeConverter<BooleanToIntConverter>();
        }
    }
}
