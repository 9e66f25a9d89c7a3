/*
 * Holds user-interface settings that are saved to and loaded from JSON with Newtonsoft.Json:
 * numeric tolerances and limits, unit labels, and a DataOutput object listing which output keys
 * each panel shows. DataOutput fills its four lists from built-in defaults when constructed.
 * EnsureDefaults merges those defaults into whatever lists it holds, keeping existing entries and
 * their order. Because the lists are marked to be replaced on deserialization, loaded values
 * overwrite the constructor's defaults instead of being appended to them; calling EnsureDefaults
 * after loading re-adds any default keys the saved file lacks.
 */
using Newtonsoft.Json;
using Rhino;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Printing;
using System.Linq;

namespace FenreDex
{
    /// <summary>
    /// Defines default settings for User Interface. Save in json file.
    /// </summary>
    public class SFSettings
    {
        public double WaterDensity { get; set; } = 1025;
        public double VolumeTolerance { get; set; } = 0.01; // % difference of volume between computational and actual
        public double DistanceTolerance { get; set; } = 0.01; // Absolute 
        public int SectionQualityIndex { get; set; } = 1;//0:rough, 1:medium, 2:fine 3:extrafine
        public int SectionQualityNumber { get; set; } = 100; // number of sections for curves
        public int BalanceMaxI { get; set; } = 100; // Max iterations for Balance
        public int StabilityMaxI { get; set; } = 1000; // Max iterations for Stability
        public int DecimalPlaces { get; set; } = 3; // Decimal places for all measurments
        public string Length { get; set; } = "m"; 
        public string Area { get; set; } = "m2";
        public string Volume { get; set; } = "m3";
        public string Mass { get; set; } = "kg";
        public string Moment { get; set; } = "kg*m";

        /// <summary>
        /// The DataOutput is created eagerly, so a new settings object starts with a DataOutput
        /// already filled by its constructor.
        /// </summary>
        public DataOutput DataOutput { get; set; } = new DataOutput();

    }

    /// <summary>
    /// Returns a list of strings for the data into the dataoutput panel, based on the chkboxlist
    /// This is coupled with the UserInterface().
    /// </summary>
    public class DataOutput
    {
        /// <summary>
        /// Default output variables. This is also used instead of Dictionaries to deserialize from the json file
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Default { get; set; } = new List<string>();

        /// <summary>
        /// Default, Hydrostatic, Balance and Stability all use Replace, which makes the
        /// deserializer assign the list read from JSON instead of adding its items to the list the
        /// constructor already filled, which would repeat every default key on each load.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Hydrostatic { get; set; }=  new List<string>();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Balance { get; set; } =  new List<string>();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Stability { get; set; } = new List<string>();

        /// <summary>
        /// Newtonsoft.Json also runs this constructor before assigning properties, so the defaults
        /// exist first and are then replaced by any list found in the file.
        /// </summary>
        public DataOutput()
        {
            EnsureDefaults();
        }

        /// <summary>
        /// A second call finds every default already present and leaves each list with the same
        /// contents.
        /// </summary>
        public void EnsureDefaults()
        {
            // Returns a new list: null becomes empty, each missing default is appended at the end,
            // and Distinct then drops repeats while keeping first occurrences. With current ["GZ",
            // "Vol", "GZ"] and defaults ["Vol", "Displ"], "Displ" is appended and the result is
            // ["GZ", "Vol", "Displ"].
            List<string> MergeMissing(List<string> current, List<string> defaults)
            {
                current ??= new List<string>();
                foreach (var f in defaults)
                {
                    // Contains compares strings case-sensitively, so "vol" does not count as
                    // "Vol", and both end up in the list.
                    if (!current.Contains(f))
                        current.Add(f);
                }
                return current.Distinct().ToList();
            }

            // Keys are added to an empty or null list in the order given here, while keys already
            // present keep their saved position.
            var defDefault = new List<string>
            {
                "Vol",
                "Displ",
                "LOA",
                "BOA",
                "LOAonBOA",
                "LWL",
                "BWL",
                "T",
                "WSA",
                "WPA",
                "Cp",
                "Cp_aft",
                "Cp_fwd",
                "Cb",
                "Cm",
                "Cwp",
                "LCB",
                "LCF",
                "LCB_perc",
                "LCF_perc",
                "LCB_LCF_perc",
                "TCB",
                "VCB",
                "BM_t",
                "BM_l",
                "PA",
                "LCP",
                "VCP",
                "TPc",
                "LWLonV13",
                "LWLonBWL",
                "LWLonT",
                "BWLonT",
                "BWLonBOA",
                "Trim",
                "Heel",
                "ZShift",
                "RM",
                "RMat1deg",
                "GZ",
                "FF",
                "FA",
                "FM",
                "GT"
            };
            // Unlike the general list, the hydrostatic defaults leave out Trim, Heel, ZShift, RM,
            // GZ, FF, FA and FM.
            var defHydro = new List<string>
            {
                "Vol",
                "Displ",
                "LOA",
                "BOA",
                "LOAonBOA",
                "LWL",
                "BWL",
                "T",
                "WSA",
                "WPA",
                "Cp",
                "Cp_aft",
                "Cp_fwd",
                "Cb",
                "Cm",
                "Cwp",
                "LCB",
                "LCF",
                "LCB_perc",
                "LCF_perc",
                "LCB_LCF_perc",
                "TCB",
                "VCB",
                "BM_t",
                "BM_l",
                "PA",
                "LCP",
                "VCP",
                "TPc",
                "LWLonV13",
                "LWLonBWL",
                "LWLonT",
                "BWLonT",
                "BWLonBOA",
                "RMat1deg",
                "GT"
            };
            var defBalance = new List<string>
            {
                "Vol",
                "Displ",
                "LOA",
                "BOA",
                "LOAonBOA",
                "LWL",
                "BWL",
                "T",
                "WSA",
                "WPA",
                "LCB",
                "LCF",
                "LCB_perc",
                "LCF_perc",
                "LCB_LCF_perc",
                "TCB",
                "VCB",
                "BM_t",
                "BM_l",
                "PA",
                "LCP",
                "VCP",
                "TPc",
                "LWLonV13",
                "LWLonBWL",
                "LWLonT",
                "BWLonT",
                "BWLonBOA",
                "Trim",
                "Heel",
                "ZShift",
                "RM",
                "RMat1deg",
                "GZ",
                "GT"
            };
            var defStab = new List<string>
            {
                "Vol",
                "Displ",
                "LWL", 
                "BWL", 
                "WSA",
                "LCB",
                "LCF",
                "LCB_perc",
                "LCF_perc",
                "LCB_LCF_perc",
                "TCB",
                "VCB",
                "BM_t",
                "BM_l",
                "Trim",
                "Heel",
                "ZShift",
                "RM",
                "GZ",
                "GT"
            };

            // Each property is reassigned to its merged list, so a default key removed from a
            // saved list comes back at its end whenever this method runs.
            Default = MergeMissing(Default, defDefault);
            Hydrostatic = MergeMissing(Hydrostatic, defHydro);
            Balance = MergeMissing(Balance, defBalance);
            Stability = MergeMissing(Stability, defStab);
        }
    }




}
