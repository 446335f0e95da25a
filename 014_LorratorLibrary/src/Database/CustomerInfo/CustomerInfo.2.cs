/*
 * Serializable data holders for a customer's sample submission. CustomerInfo groups the standard
 * fluid details, the contamination breakdown, the sample method and date, the requested analyses,
 * and the result, membrane, filterability and counting sections. The value properties are
 * nullable, so any field can stay unset instead of defaulting to zero or false. The classes hold
 * no logic, and callers set and read the properties directly.
 */
using System;

namespace Lorrator.Library.Database.CustomerInfo
{
    /// <summary>
    /// Each flag has three states: null when unset, or an explicit true or false.
    /// </summary>
    [Serializable]
    public class CustomerInfoAnalysisRequested
    {
        public Boolean? Counting { get; set; }

        public Boolean? Water { get; set; }

        public Boolean? Filterability { get; set; }

        public Boolean? Membrane { get; set; }
        public Boolean? Photography { get; set; }

        public Boolean? Viscosity { get; set; }

        public Boolean? TAN { get; set; }
    }

    [Serializable]
    public class CustomerInfoSample
    {
        public int? MethodID { get; set; }
        public DateTime? Date { get; set; }
    }
    
    [Serializable]
    public class CustomerInfoContamination
    {
        /// <summary>
        /// A free-text description sits alongside a numeric amount for each contamination category,
        /// with no units or totals enforced.
        /// </summary>
        public String Description { get; set; }
        public Double? LightMetal { get; set; }
        public Double? DarkMetal { get; set; }
        public Double? YellowMetal { get; set; }
        public Double? Silica { get; set; }
        public Double? RubberPlastic { get; set; }
        public Double? Fibre { get; set; }
        public Double? Other { get; set; }
        
    }
    
    [Serializable]
    public class CustomerInfoStandard
    {
        public String Fluid { get; set; }
        public Double? TankVolume { get; set; }
        public Double? WorkingHours { get; set; }
        public Double? Viscosity { get; set; }
        public int? ReferenceID { get; set; }
    }

    [Serializable]
    public class CustomerInfo
    {
        public CustomerInfoStandard StandardInfo { get; set; }
        public CustomerInfoContamination Contamination { get; set; }
        public CustomerInfoSample Sample { get; set; }
        public CustomerInfoAnalysisRequested AnalysisRequested { get; set; }
        public CustomerInfoResult Result { get; set; }
        public CustomerInfoMembrane Membrane { get; set; }
        public CustomerInfoFilterability Filterability { get; set; }
        public CustomerInfoCounting Counting { get; set; }
    }
}
