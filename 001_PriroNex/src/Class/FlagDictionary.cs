using System;
using System.Collections.Generic;
using System.Globalization;

namespace PriroNex.Class
{
    /// <summary>
    /// Nation code (ISO or IOC three letters) to flag file name (ISO two letters, no extension), for the nation flags
    /// of SVDBText. App resource "FlagsConversion"; entries written in XAML (x:Key = code) add to or override these.
    /// </summary>
    public class FlagDictionary : Dictionary<string, string>
    {
        private const string IocCodes = "GER=DE SUI=CH NED=NL POR=PT DEN=DK CRO=HR SLO=SI GRE=GR RSA=ZA BUL=BG LAT=LV " +
            "CHI=CL INA=ID IRI=IR MAS=MY PHI=PH KSA=SA UAE=AE VIE=VN MGL=MN NGR=NG ALG=DZ ZIM=ZW ANG=AO URU=UY " +
            "PAR=PY GUA=GT HON=HN ESA=SV CRC=CR PUR=PR HAI=HT TPE=TW KUW=KW LIB=LB OMA=OM SRI=LK NEP=NP BAN=BD";

        public FlagDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    RegionInfo region = new RegionInfo(culture.Name);
                    this[region.ThreeLetterISORegionName] = region.TwoLetterISORegionName;
                }
                catch (ArgumentException) { }
            }
            foreach (string pair in IocCodes.Split(' '))
            {
                this[pair.Substring(0, 3)] = pair.Substring(4);
            }
        }
    }
}
