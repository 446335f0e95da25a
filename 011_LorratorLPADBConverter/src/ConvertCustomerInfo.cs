/*
 * Turns one access-log row into a customer-info XML string, or into null when the row carries no
 * customer information. GenerateCustomerInfo creates an empty CustomerInfo and passes it, with the
 * row, to eight section fillers in turn. Each filler creates its section object only when the row
 * holds at least one value for that section, then copies those values across. The filled object is
 * serialized with XmlHelper.ToString and compared with the serialized empty object, which the
 * static constructor caches once. An exact match means no filler wrote anything, and null is
 * returned.
 */
using System;
using Lorrator.Library.Database.CustomerInfo;
using ALRITRA.Library.Helpers;

namespace Lorrator.LPADBConverter
{
    /// <summary>
    /// Instances keep no fields of their own, so one instance can be reused for any number of rows.
    /// The only shared state is the static baseline string, which is written once and then only
    /// read.
    /// </summary>
    class ConvertCustomerInfo
    {
        /// <summary>
        /// Holds the serialized form of a CustomerInfo with nothing set. GenerateCustomerInfo
        /// compares against it to detect a row that produced no data.
        /// </summary>
        static string noInformation;

        /// <summary>
        /// Runs once before the class is first used, so the baseline exists before any conversion.
        /// It is built with the same XmlHelper.ToString call as each result. That keeps the
        /// comparison true to like-for-like, whatever that serializer emits for an empty object.
        /// </summary>
        static ConvertCustomerInfo()
        {
            noInformation = XmlHelper.ToString(new CustomerInfo());
        }

        /// <summary>
        /// Returns the XML for one row, or null when nothing was copied. For example, a row with
        /// only Fluid set gets a StandardInfo section holding Fluid, so its XML differs from the
        /// baseline and is returned. A row with every nullable field null and every analysis flag
        /// false creates no section, serializes to exactly the baseline, and yields null.
        /// </summary>
        internal string GenerateCustomerInfo(AccessLogRow accessLogRow)
        {
            // A fresh object is created for every call, so values from an earlier row can never
            // leak into this one.
            CustomerInfo customerInfo = new CustomerInfo();

            // Each filler assigns only its own section property on the CustomerInfo, and none
            // reads another section. The order of these eight calls therefore does not change
            // which values end up set.
            StandardInfo(customerInfo, accessLogRow);
            ContaminationInfo(customerInfo, accessLogRow);
            SampleInfo(customerInfo, accessLogRow);
            AnalysisRequestedInfo(customerInfo, accessLogRow);
            ResultInfo(customerInfo, accessLogRow);
            MembraneInfo(customerInfo, accessLogRow);
            FilterbilityInfo(customerInfo, accessLogRow);
            CountingInfo(customerInfo, accessLogRow);

            // Serialization happens only after all fillers have run, so the string reflects every
            // section that was created.
            string xml = XmlHelper.ToString(customerInfo);

            // If there is no customer information then don't pass customer info back
            if (xml == noInformation)
            {
                // This is ordinal string equality, so any difference from the baseline counts as
                // information and the XML is kept. Callers must be ready to receive null here.
                xml = null;
            }

            return xml;
        }

        /// <summary>
        /// Copies Fluid, TankVolume, WorkingHours, Viscosity and ReferenceID into StandardInfo. The
        /// section is created by the first non-null field and reused by the rest. A null field is
        /// skipped rather than written, so its property keeps the default of a new
        /// CustomerInfoStandard.
        /// </summary>
        void StandardInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            // Fluid
            if (accessLogRow.Fluid != null)
            {
                // The same existence check guards every field, because any one of the five may be
                // the first non-null value and must create the section.
                if (info.StandardInfo == null)
                {
                    info.StandardInfo = new CustomerInfoStandard();
                }
                info.StandardInfo.Fluid = accessLogRow.Fluid;
            }

            // Tank Volume
            if (accessLogRow.TankVolume != null)
            {
                if (info.StandardInfo == null)
                {
                    info.StandardInfo = new CustomerInfoStandard();
                }
                info.StandardInfo.TankVolume = accessLogRow.TankVolume;
            }

            // Working Hours
            if (accessLogRow.WorkingHours != null)
            {
                if (info.StandardInfo == null)
                {
                    info.StandardInfo = new CustomerInfoStandard();
                }
                info.StandardInfo.WorkingHours = accessLogRow.WorkingHours;
            }

            // Viscosity
            if (accessLogRow.Viscosity != null)
            {
                if (info.StandardInfo == null)
                {
                    info.StandardInfo = new CustomerInfoStandard();
                }
                info.StandardInfo.Viscosity = accessLogRow.Viscosity;
            }

            // Reference ID
            if (accessLogRow.ReferenceID != null)
            {
                if (info.StandardInfo == null)
                {
                    info.StandardInfo = new CustomerInfoStandard();
                }
                info.StandardInfo.ReferenceID = accessLogRow.ReferenceID;
            }
        }

        /// <summary>
        /// Fills the Contamination section from eight row fields, creating it on the first non-null
        /// one. The row's plain Contamination value goes into Description. The other seven map to
        /// properties whose names drop the Contamination prefix.
        /// </summary>
        void ContaminationInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.Contamination != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.Description = accessLogRow.Contamination;
            }

            // Each field is tested on its own. A row with only ContaminationSilica set therefore
            // still gets a section, holding Silica alone.
            if (accessLogRow.ContaminationLightMetal != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.LightMetal = accessLogRow.ContaminationLightMetal;
            }

            if (accessLogRow.ContaminationDarkMetal != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.DarkMetal = accessLogRow.ContaminationDarkMetal;
            }

            if (accessLogRow.ContaminationYellowMetal != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.YellowMetal = accessLogRow.ContaminationYellowMetal;
            }

            if (accessLogRow.ContaminationSilica != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.Silica = accessLogRow.ContaminationSilica;
            }

            if (accessLogRow.ContaminationRubberPlastic != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.RubberPlastic = accessLogRow.ContaminationRubberPlastic;
            }

            if (accessLogRow.ContaminationFibre != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.Fibre = accessLogRow.ContaminationFibre;
            }

            if (accessLogRow.ContaminationOther != null)
            {
                if (info.Contamination == null)
                {
                    info.Contamination = new CustomerInfoContamination();
                }
                info.Contamination.Other = accessLogRow.ContaminationOther;
            }
        }

        /// <summary>
        /// Copies SampleMethodID into MethodID and SampleDate into Date. The Sample section exists
        /// only if at least one of the two is non-null.
        /// </summary>
        void SampleInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.SampleMethodID != null)
            {
                if (info.Sample == null)
                {
                    info.Sample = new CustomerInfoSample();
                }
                info.Sample.MethodID = accessLogRow.SampleMethodID;
            }

            if (accessLogRow.SampleDate != null)
            {
                if (info.Sample == null)
                {
                    info.Sample = new CustomerInfoSample();
                }
                info.Sample.Date = accessLogRow.SampleDate;
            }
        }

        /// <summary>
        /// These flags are tested for truth rather than for null. The outer guard skips all the
        /// inner checks only when every flag is false. Each inner block repeats its own test, so a
        /// false flag is never written, and the section is created only by a true one. For example,
        /// with only AnalysisRequestedWater true, the section is created in the Water block, Water
        /// is set to true, and the other six properties keep their defaults.
        /// </summary>
        void AnalysisRequestedInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.AnalysisRequestedCounting ||
                accessLogRow.AnalysisRequestedFilterability ||
                accessLogRow.AnalysisRequestedMembrane ||
                accessLogRow.AnalysisRequestedPhotography ||
                accessLogRow.AnalysisRequestedTAN ||
                accessLogRow.AnalysisRequestedViscosity ||
                accessLogRow.AnalysisRequestedWater)
            {
                // Inside this branch the flag has just tested true, so the assignment below always
                // stores true.
                if (accessLogRow.AnalysisRequestedCounting)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Counting = accessLogRow.AnalysisRequestedCounting;
                }

                if (accessLogRow.AnalysisRequestedWater)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Water = accessLogRow.AnalysisRequestedWater;
                }

                if (accessLogRow.AnalysisRequestedFilterability)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Filterability = accessLogRow.AnalysisRequestedFilterability;
                }

                if (accessLogRow.AnalysisRequestedMembrane)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Membrane = accessLogRow.AnalysisRequestedMembrane;
                }

                if (accessLogRow.AnalysisRequestedPhotography)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Photography = accessLogRow.AnalysisRequestedPhotography;
                }

                if (accessLogRow.AnalysisRequestedViscosity)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.Viscosity = accessLogRow.AnalysisRequestedViscosity;
                }

                if (accessLogRow.AnalysisRequestedTAN)
                {
                    if (info.AnalysisRequested == null)
                    {
                        info.AnalysisRequested = new CustomerInfoAnalysisRequested();
                    }
                    info.AnalysisRequested.TAN = accessLogRow.AnalysisRequestedTAN;
                }
            }
        }

        /// <summary>
        /// Fills the Result section from five row fields, creating it on the first non-null one.
        /// ResultViscosityTemp is stored under the longer name ViscosityTemperature. The other four
        /// keep their names without the Result prefix.
        /// </summary>
        void ResultInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.ResultWater != null)
            {
                if (info.Result == null)
                {
                    info.Result = new CustomerInfoResult();
                }
                info.Result.Water = accessLogRow.ResultWater;
            }

            if (accessLogRow.ResultFilterability != null)
            {
                if (info.Result == null)
                {
                    info.Result = new CustomerInfoResult();
                }
                info.Result.Filterability = accessLogRow.ResultFilterability;
            }

            if (accessLogRow.ResultViscosity != null)
            {
                if (info.Result == null)
                {
                    info.Result = new CustomerInfoResult();
                }
                info.Result.Viscosity = accessLogRow.ResultViscosity;
            }

            if (accessLogRow.ResultViscosityTemp != null)
            {
                if (info.Result == null)
                {
                    info.Result = new CustomerInfoResult();
                }
                info.Result.ViscosityTemperature = accessLogRow.ResultViscosityTemp;
            }

            if (accessLogRow.ResultTAN != null)
            {
                if (info.Result == null)
                {
                    info.Result = new CustomerInfoResult();
                }
                info.Result.TAN = accessLogRow.ResultTAN;
            }
        }

        /// <summary>
        /// Copies MembraneSize, MembraneVolume and MembranePoreSize into Size, Volume and PoreSize.
        /// The section is created lazily in the same way as the other fillers.
        /// </summary>
        void MembraneInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.MembraneSize != null)
            {
                if (info.Membrane == null)
                {
                    info.Membrane = new CustomerInfoMembrane();
                }
                info.Membrane.Size = accessLogRow.MembraneSize;
            }

            if (accessLogRow.MembraneVolume != null)
            {
                if (info.Membrane == null)
                {
                    info.Membrane = new CustomerInfoMembrane();
                }
                info.Membrane.Volume = accessLogRow.MembraneVolume;
            }

            if (accessLogRow.MembranePoreSize != null)
            {
                if (info.Membrane == null)
                {
                    info.Membrane = new CustomerInfoMembrane();
                }
                info.Membrane.PoreSize = accessLogRow.MembranePoreSize;
            }
        }

        /// <summary>
        /// Copies the four Filterability row fields into the Filterability section, dropping the
        /// prefix from each name. The section is created by whichever field is first non-null.
        /// </summary>
        void FilterbilityInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            if (accessLogRow.FilterabilityVolume != null)
            {
                if (info.Filterability == null)
                {
                    info.Filterability = new CustomerInfoFilterability();
                }
                info.Filterability.Volume = accessLogRow.FilterabilityVolume;
            }

            if (accessLogRow.FilterabilityTime != null)
            {
                if (info.Filterability == null)
                {
                    info.Filterability = new CustomerInfoFilterability();
                }
                info.Filterability.Time = accessLogRow.FilterabilityTime;
            }

            if (accessLogRow.FilterabilityArea != null)
            {
                if (info.Filterability == null)
                {
                    info.Filterability = new CustomerInfoFilterability();
                }
                info.Filterability.Area = accessLogRow.FilterabilityArea;
            }

            if (accessLogRow.FilterabilityIndex != null)
            {
                if (info.Filterability == null)
                {
                    info.Filterability = new CustomerInfoFilterability();
                }
                info.Filterability.Index = accessLogRow.FilterabilityIndex;
            }
        }

        /// <summary>
        /// Counting uses CustomerInfoCounting from Lorrator.Library.Database rather than the
        /// CustomerInfo namespace. The fully qualified name selects that type.
        /// </summary>
        void CountingInfo(CustomerInfo info, AccessLogRow accessLogRow)
        {
            // Notes and FailureID are checked separately, so either one alone is enough to create
            // the Counting section.
            if (accessLogRow.CountingNotes != null)
            {
                if (info.Counting == null)
                {
                    info.Counting = new Lorrator.Library.Database.CustomerInfoCounting();
                }
                info.Counting.Notes = accessLogRow.CountingNotes;
            }
            // If CountingNotes was null, this block is the one that creates the section. That
            // happens whenever CountingFailureID is non-null.
            if (accessLogRow.CountingFailureID != null)
            {
                if (info.Counting == null)
                {
                    info.Counting = new Lorrator.Library.Database.CustomerInfoCounting();
                }
                info.Counting.FailureID = accessLogRow.CountingFailureID;
            }
        }
    }
}
