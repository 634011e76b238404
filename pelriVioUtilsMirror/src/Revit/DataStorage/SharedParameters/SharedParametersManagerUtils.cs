/*
 * Translates between the EUnit values used by this code and Revit ParameterType values for shared
 * parameters, in both directions, and checks whether a unit may be stored in a parameter of a
 * given type. The forward tables are built on the first MapUnitToParamType call by walking integer
 * ranges between group markers. A lookup tries a table specific to the parameter group first and
 * the general table second. The reverse table maps each listed ParameterType to a unit group, and
 * IsUnitAndParamTypeCompatible chains both lookups so that HVAC and piping variants of one
 * quantity compare equal. Two disposable helpers scope changes of Revit state: one turns the
 * manager's cache on and off, the other switches the shared-parameter file and restores the old
 * path.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit.LinMath;
using System;
using System.Collections.Generic;
using System.IO;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    // Macht SharedParametersManager.cs zu übersichtlich
    internal class SharedParametersManagerUtils
    {
        #region Mapping1: EUnit to ParameterType

        /// <summary>
        /// General unit-to-type table used for every parameter group, and the fallback when a
        /// group-specific table has no entry. It is null until the first MapUnitToParamType call,
        /// and its null state alone decides whether all three forward tables get built.
        /// </summary>
        private static Dictionary<EUnit, ParameterType> unitToParamType;

        /// <summary>
        /// Overrides consulted first when the group name equals LINEAR_BUILDING. It holds only
        /// temperature and temperature-difference units, mapped to HVAC types instead of the piping
        /// types the general table gives.
        /// </summary>
        private static Dictionary<EUnit, ParameterType> unitToParamType_Building;

        /// <summary>
        /// Overrides consulted first when the group name equals LINEAR_LUFTKANAL. Besides
        /// temperatures, it maps airflow, friction, pressure, velocity and slope units to their
        /// HVAC types.
        /// </summary>
        private static Dictionary<EUnit, ParameterType> unitToParamType_Luftkanal;

        /// <summary>
        /// Combinations of group name and unit that found no type, stored as strings of the form
        /// group|unit. The set is created on the first miss, and each combination is added once.
        /// </summary>
        private static HashSet <string> assertAlreadyShown;

        /// <summary>
        /// Names of ParameterType values for which the reverse lookup gave eUnitUndefined, each
        /// added once. The set is created on the first such result.
        /// </summary>
        private static HashSet<string> assertAlreadyShown_MapParamTypeToLinUnitGroup;

        /// <summary>
        /// Reverse table from ParameterType to a unit group, built on the first
        /// MapParamTypeToLinUnitGroup call. Several types share one group, so this mapping cannot
        /// be inverted.
        /// </summary>
        private static Dictionary<ParameterType, EUnit> paramTypeToUnitGroup;

        /// <summary>
        /// Adds every defined EUnit whose integer value lies in the half-open range from unitGroup
        /// up to, but not including, nextUnitGroup, all mapped to paramType. With bounds 100 and
        /// 200, the defined values among 100 to 199 are added, including the group marker itself,
        /// and 200 is left for the next range. If nextUnitGroup is not above unitGroup, nothing is
        /// added.
        /// </summary>
        private static void FillDicts(Dictionary<EUnit, ParameterType> targetDict, EUnit unitGroup, EUnit nextUnitGroup, ParameterType paramType)
        {
            // An integer can only be cast to a defined EUnit member, so values not named in the
            // enum are skipped. Dictionary.Add throws on a key already present, so ranges given to
            // one table must not overlap.
            for (int iEUnit = (int) unitGroup; iEUnit < (int) nextUnitGroup; ++iEUnit)
                if (
                    // Form the appropriate enum-type (iteger to enum).
                    Enum.IsDefined(typeof(EUnit), iEUnit))
                    targetDict.Add((EUnit)iEUnit, paramType);
        }

        /// <summary>
        /// Looks up the Revit parameter type for a unit and writes it to paramType. A null unit
        /// gives ParameterType.Invalid. Otherwise, for LINEAR_BUILDING or LINEAR_LUFTKANAL the
        /// group-specific table is tried first and the general table second; any other group name
        /// uses only the general table. When neither table has the unit, paramType ends as
        /// default(ParameterType), the value TryGetValue writes on a miss.
        /// </summary>
        public static void MapUnitToParamType(EUnit? unit, string sParamGroupName, ref ParameterType paramType)
        {
            if (unitToParamType == null)
            {
                // Builds all three forward tables once, on the first call; later calls skip this
                // block because unitToParamType is no longer null. The capacities come from
                // PrimeNumbers and only presize the tables.
                unitToParamType = new Dictionary<EUnit, ParameterType>(PrimeNumbers.GetBiggerPrime(1000));

                unitToParamType_Building = new Dictionary<EUnit, ParameterType>(PrimeNumbers.GetBiggerPrime(100));
                // The group tables use the same range bounds as the general table below. A
                // temperature unit therefore gets HVACTemperature for LINEAR_BUILDING but
                // PipingTemperature from the general table for other groups.
                unitToParamType_Luftkanal = new Dictionary<EUnit, ParameterType>(PrimeNumbers.GetBiggerPrime(100));
                //
                // Building Full-Names to Unit-Group mit PERIODEN
                //
                FillDicts(unitToParamType_Building, 
                          EUnit.eUnitGroupTemperatur, 
                          EUnit.eUnitGroupTemperaturDifferenz,
                          ParameterType.HVACTemperature);
                // This temperature-difference range ends at the power marker, the same bound the
                // general table uses, so every defined temperature-difference unit has an override
                // here.
                FillDicts(unitToParamType_Building,
                          EUnit.eUnitGroupTemperaturDifferenz,
                          EUnit.eUnitGroupLeistung,
                          ParameterType.HVACTemperatureDifference);

                //
                // Luft-Kanal Full-Names to Unit-Group mit PERIODEN
                //              
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupTemperatur,
                          EUnit.eUnitGroupTemperaturDifferenz,
                          ParameterType.HVACTemperature);
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupTemperaturDifferenz,
                          EUnit.eUnitGroupLeistung,
                          ParameterType.HVACTemperatureDifference);
                // The airflow override covers only the volume-flow range. Mass-flow units are not
                // in this table, so they fall back to the general table, which maps them to
                // Number.
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupVolumenStrom,
                          EUnit.eUnitGroupMassenStrom,
                          ParameterType.HVACAirflow);  
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupRWert,
                          EUnit.eUnitGroupDruck,
                          ParameterType.HVACFriction);  
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupDruck,
                          EUnit.eUnitGroupDichte,
                          ParameterType.HVACPressure);   
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupGeschwindigkeit,
                          EUnit.eUnitGroupProzent,
                          ParameterType.HVACVelocity);      
                // For LINEAR_LUFTKANAL a slope unit gives HVACSlope, while the general table gives
                // PipingSlope.
                FillDicts(unitToParamType_Luftkanal,
                          EUnit.eUnitGroupGefaelle,
                          EUnit.eUnitGroupSchall,
                          ParameterType.HVACSlope);   

                // 1. SPEZIAL WERTE DIE BASIS-EINHEITEN (oben nicht enthalten)
                unitToParamType.Add(EUnit.eUnitDN, SharedParametersManager.linText);
                // These five single units are added by hand, not by range. Because Dictionary.Add
                // throws on duplicates, none of them may fall inside a range filled below. DN, NPS
                // and Text all map to SharedParametersManager.linText.
                unitToParamType.Add(EUnit.eUnitNPS, SharedParametersManager.linText);
                unitToParamType.Add(EUnit.eUnitText, SharedParametersManager.linText);
                unitToParamType.Add(EUnit.eUnitInteger, ParameterType.Integer);
                unitToParamType.Add(EUnit.eUnitFloat, ParameterType.Number);

                // 2. NORMALE GRUPPEN (von rechts/ganz-innen nach links/aussen)
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupLaenge,
                          EUnit.eUnitGroupFlaeche, 
                          ParameterType.Length);
                // Each call's upper bound is the next call's lower bound, so from Laenge through
                // Elektro the ranges join without gaps or overlaps. This holds only while the
                // group markers ascend in the listed order; a marker out of order makes its range
                // empty.
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupFlaeche,
                          EUnit.eUnitGroupVolumen, 
                          ParameterType.Area);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupVolumen,
                          EUnit.eUnitGroupGewicht, 
                          ParameterType.Volume);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupGewicht, 
                          EUnit.eUnitGroupTemperatur, 
                          ParameterType.Mass);
                // In the general table, temperatures map to the piping types; the HVAC temperature
                // types come only from the two group tables.
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupTemperatur,
                          EUnit.eUnitGroupTemperaturDifferenz, 
                          ParameterType.PipingTemperature);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupTemperaturDifferenz,
                          EUnit.eUnitGroupLeistung,
                          ParameterType.PipingTemperatureDifference);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupLeistung,
                          EUnit.eUnitGroupWaermeStromDichte,
                          ParameterType.HVACPower);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWaermeStromDichte,
                          EUnit.eUnitGroupWaermeLeitFaehigkeit,
                          ParameterType.HVACPowerDensity);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWaermeLeitFaehigkeit,
                          EUnit.eUnitGroupWaermeDurchgangsKoeffizient,
                          ParameterType.ThermalConductivity);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWaermeDurchgangsKoeffizient,
                          EUnit.eUnitGroupWaermeWiderstandsKoeffizient,
                          ParameterType.HVACCoefficientOfHeatTransfer);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWaermeWiderstandsKoeffizient,
                          EUnit.eUnitGroupZeit,
                          ParameterType.HVACThermalResistance);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupZeit,
                          EUnit.eUnitGroupKapazitaet,
                          ParameterType.Period);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupKapazitaet,
                          EUnit.eUnitGroupVolumenSpezifischeLeistung,
                          ParameterType.SpecificHeat);
                // Ranges with no matching Revit quantity type map to plain Number: this one, mass
                // flow, specific volume flow, sound and the last range.
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupVolumenSpezifischeLeistung,
                          EUnit.eUnitGroupVolumenStrom,
                          ParameterType.Number);  // FOL
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupVolumenStrom,
                          EUnit.eUnitGroupMassenStrom,
                          ParameterType.PipingFlow);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupMassenStrom,
                          EUnit.eUnitGroupVolumenStromSpezifisch,
                          ParameterType.Number);  // kg/h
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupVolumenStromSpezifisch,
                          EUnit.eUnitGroupRWert,
                          ParameterType.Number);  // m/h
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupRWert,
                          EUnit.eUnitGroupDruck,
                          ParameterType.PipingFriction);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupDruck,
                          EUnit.eUnitGroupDichte,
                          ParameterType.PipingPressure);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupDichte,
                          EUnit.eUnitGroupGeschwindigkeit,
                          ParameterType.MassDensity);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupGeschwindigkeit,
                          EUnit.eUnitGroupProzent,
                          ParameterType.PipingVelocity);
                // Percent units map to HVACFactor. The reverse table maps HVACFactor back to the
                // percent group, so the round trip in IsUnitAndParamTypeCompatible returns
                // HVACFactor again.
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupProzent, 
                          EUnit.eUnitGroupWinkel, 
                          ParameterType.HVACFactor);  // % bis Winkel
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWinkel,
                          EUnit.eUnitGroupGefaelle,
                          ParameterType.Angle);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupGefaelle,
                          EUnit.eUnitGroupSchall,
                          ParameterType.PipingSlope);
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupSchall,
                          EUnit.eUnitGroupElektro,
                          ParameterType.Number);
                // This last range starts at the heat-loss marker, not at Elektro. Defined units
                // from Elektro up to that marker therefore get no entry from any range and end in
                // the not-found branch below, unless they are among the five added by hand.
                FillDicts(unitToParamType,
                          EUnit.eUnitGroupWaermeVerlust, 
                          EUnit.eUnitGroupPipeSpecific, 
                          ParameterType.Number);
            }

            // Reset before the null check, so a null unit returns Invalid rather than whatever
            // value the caller passed in.
            paramType = ParameterType.Invalid;
            if (!unit.HasValue)
                return;

            // The two linear group names select a table with HVAC overrides. A miss there leaves
            // bFound false and paramType at its default, so the general table is tried next.
            Boolean bFound = false;

            //
            // Erst mal die Luft/Building-Fälle mit den PERIODEN
            //
            if (sParamGroupName == SharedParamDefs.ParamGroups.LINEAR_BUILDING)
                bFound = unitToParamType_Building.TryGetValue(unit.Value, out paramType);
            else if (sParamGroupName == SharedParamDefs.ParamGroups.LINEAR_LUFTKANAL)
                bFound = unitToParamType_Luftkanal.TryGetValue(unit.Value, out paramType);

            // Fallback to the general table, which also serves every group name other than the two
            // linear ones. Example: an airflow unit with LINEAR_LUFTKANAL is found at the group
            // step as HVACAirflow, while with any other group it arrives here and gives
            // PipingFlow.
            if (!bFound)
                bFound = unitToParamType.TryGetValue(unit.Value, out paramType);

            // No table knew the unit, so paramType keeps default(ParameterType) from the last
            // TryGetValue. Misses for eUnitUndefined are not recorded.
            if (!bFound)
            {
                if ((unit.HasValue) && (unit.Value != EUnit.eUnitUndefined))
                {
                    if (assertAlreadyShown == null )
                        assertAlreadyShown = new HashSet<string>();

                    // The key joins group name and enum name, so a group G and unit eUnitFloat
                    // give G|eUnitFloat. The same unit is therefore recorded separately for each
                    // group in which it misses.
                    string kombi = sParamGroupName + "|";
                    if (unit.HasValue)
                        kombi += unit.Value.ToString();
                    if (!assertAlreadyShown.Contains(kombi))
                    {
                        assertAlreadyShown.Add(kombi);
                    }
                }
            }
        }

        //
        // Rückwärtsmapping von ParamType to LinUnitGroup
        //
        public static EUnit? MapParamTypeToLinUnitGroup(ParameterType paramType)
        {
            // Built once, on the first call, guarded only by a null check. Dictionary.Add throws
            // on a repeated key, so each ParameterType may be listed only once.
            if (paramTypeToUnitGroup == null)
            {
                paramTypeToUnitGroup = new Dictionary<ParameterType, EUnit>(PrimeNumbers.GetBiggerPrime(100));
                paramTypeToUnitGroup.Add(ParameterType.Invalid, EUnit.eUnitUndefined);        // 0,
                paramTypeToUnitGroup.Add(ParameterType.Text, EUnit.eUnitText);                 // 1,
                paramTypeToUnitGroup.Add(ParameterType.Integer, EUnit.eUnitInteger);              // 2,
                paramTypeToUnitGroup.Add(ParameterType.Number, EUnit.eUnitFloat);                // 3,
                // YesNo maps to the integer unit, so in the compatibility check it round-trips to
                // Integer and matches units whose type is Integer.
                paramTypeToUnitGroup.Add(ParameterType.YesNo, EUnit.eUnitInteger);               // 10,
                paramTypeToUnitGroup.Add(ParameterType.Length, EUnit.eUnitGroupLaenge);           // 4,
                paramTypeToUnitGroup.Add(ParameterType.Area, EUnit.eUnitGroupFlaeche);            // 5,
                paramTypeToUnitGroup.Add(ParameterType.Volume, EUnit.eUnitGroupVolumen);           // 6,
                paramTypeToUnitGroup.Add(ParameterType.Angle, EUnit.eUnitGroupWinkel);            // 7,
                paramTypeToUnitGroup.Add(ParameterType.URL, EUnit.eUnitText);                  // 8,
                // Types mapped to eUnitUndefined have no unit group; the lookup at the end records
                // their names and returns eUnitUndefined.
                paramTypeToUnitGroup.Add(ParameterType.Material, EUnit.eUnitUndefined);       // 9,
                paramTypeToUnitGroup.Add(ParameterType.Force, EUnit.eUnitUndefined);          // 11,
                paramTypeToUnitGroup.Add(ParameterType.LinearForce, EUnit.eUnitUndefined);    // 12,
                paramTypeToUnitGroup.Add(ParameterType.AreaForce, EUnit.eUnitUndefined);      // 13,
                paramTypeToUnitGroup.Add(ParameterType.Moment, EUnit.eUnitUndefined);         // 14,
                paramTypeToUnitGroup.Add(ParameterType.NumberOfPoles, EUnit.eUnitUndefined);  // 15,
                paramTypeToUnitGroup.Add(ParameterType.FixtureUnit, EUnit.eUnitUndefined);    // 16,
                paramTypeToUnitGroup.Add(ParameterType.FamilyType, EUnit.eUnitUndefined);     // 17,
                paramTypeToUnitGroup.Add(ParameterType.LoadClassification, EUnit.eUnitUndefined);   // 18,
                paramTypeToUnitGroup.Add(ParameterType.Image, EUnit.eUnitUndefined);          // 19,
                paramTypeToUnitGroup.Add(ParameterType.MultilineText, EUnit.eUnitText);       // 20,
                paramTypeToUnitGroup.Add(ParameterType.HVACDensity, EUnit.eUnitUndefined);    // 107,
                paramTypeToUnitGroup.Add(ParameterType.HVACEnergy, EUnit.eUnitGroupeEnergy);     // 108,
                paramTypeToUnitGroup.Add(ParameterType.HVACFriction, EUnit.eUnitGroupRWert);    // 109,
                paramTypeToUnitGroup.Add(ParameterType.HVACPower, EUnit.eUnitGroupLeistung);        // 110,
                paramTypeToUnitGroup.Add(ParameterType.HVACPowerDensity, EUnit.eUnitGroupWaermeStromDichte);         // 111,
                paramTypeToUnitGroup.Add(ParameterType.HVACPressure, EUnit.eUnitGroupDruck);        // 112,
                // HVACTemperature and PipingTemperature both map to the temperature group. Feeding
                // that group back into MapUnitToParamType with a non-linear group name gives
                // PipingTemperature, which makes both variants comparable.
                paramTypeToUnitGroup.Add(ParameterType.HVACTemperature, EUnit.eUnitGroupTemperatur);     // 113,
                paramTypeToUnitGroup.Add(ParameterType.HVACVelocity, EUnit.eUnitGroupGeschwindigkeit);     // 114,
                paramTypeToUnitGroup.Add(ParameterType.HVACAirflow, EUnit.eUnitGroupVolumenStrom);      // 115,
                paramTypeToUnitGroup.Add(ParameterType.HVACDuctSize, EUnit.eUnitUndefined);       // 116,
                paramTypeToUnitGroup.Add(ParameterType.HVACCrossSection, EUnit.eUnitUndefined);   // 117,
                paramTypeToUnitGroup.Add(ParameterType.HVACHeatGain, EUnit.eUnitUndefined);       // 118,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalCurrent, EUnit.eUnitUndefined);  // 119,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalPotential, EUnit.eUnitUndefined);       // 120,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalFrequency, EUnit.eUnitUndefined);       // 121,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalIlluminance, EUnit.eUnitUndefined);     // 122,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalLuminousFlux, EUnit.eUnitUndefined);    // 123,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalPower, EUnit.eUnitUndefined);       // 124,
                paramTypeToUnitGroup.Add(ParameterType.HVACRoughness, EUnit.eUnitUndefined);         // 125,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalApparentPower, EUnit.eUnitUndefined);   // 134,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalPowerDensity, EUnit.eUnitUndefined);    // 135,
                paramTypeToUnitGroup.Add(ParameterType.PipingDensity, EUnit.eUnitGroupDichte);        // 136,
                paramTypeToUnitGroup.Add(ParameterType.PipingFlow, EUnit.eUnitGroupVolumenStrom);  // 137,
                paramTypeToUnitGroup.Add(ParameterType.PipingFriction, EUnit.eUnitGroupRWert);    // 138,
                paramTypeToUnitGroup.Add(ParameterType.PipingPressure, EUnit.eUnitGroupDruck);        // 139,
                paramTypeToUnitGroup.Add(ParameterType.PipingTemperature, EUnit.eUnitGroupTemperatur);      // 140,
                paramTypeToUnitGroup.Add(ParameterType.PipingVelocity, EUnit.eUnitGroupGeschwindigkeit);      // 141,
                paramTypeToUnitGroup.Add(ParameterType.PipingViscosity, EUnit.eUnitUndefined);  // 142,
                paramTypeToUnitGroup.Add(ParameterType.PipeSize, EUnit.eUnitUndefined);  // 143,
                paramTypeToUnitGroup.Add(ParameterType.PipingRoughness, EUnit.eUnitUndefined);  // 144,
                paramTypeToUnitGroup.Add(ParameterType.Stress, EUnit.eUnitUndefined);        // 145,
                paramTypeToUnitGroup.Add(ParameterType.UnitWeight, EUnit.eUnitUndefined);  // 146,
                paramTypeToUnitGroup.Add(ParameterType.ThermalExpansion, EUnit.eUnitUndefined);     // 147,
                paramTypeToUnitGroup.Add(ParameterType.LinearMoment, EUnit.eUnitUndefined);  // 148,
                paramTypeToUnitGroup.Add(ParameterType.ForcePerLength, EUnit.eUnitUndefined);           // 150,
                paramTypeToUnitGroup.Add(ParameterType.ForceLengthPerAngle, EUnit.eUnitUndefined);      // 151,
                paramTypeToUnitGroup.Add(ParameterType.LinearForcePerLength, EUnit.eUnitUndefined);            // 152,
                paramTypeToUnitGroup.Add(ParameterType.LinearForceLengthPerAngle, EUnit.eUnitUndefined);  // 153,
                paramTypeToUnitGroup.Add(ParameterType.AreaForcePerLength, EUnit.eUnitUndefined);      // 154,
                paramTypeToUnitGroup.Add(ParameterType.PipingVolume, EUnit.eUnitUndefined); // 155,
                paramTypeToUnitGroup.Add(ParameterType.HVACViscosity, EUnit.eUnitUndefined); // 156,
                paramTypeToUnitGroup.Add(ParameterType.HVACCoefficientOfHeatTransfer, EUnit.eUnitGroupWaermeDurchgangsKoeffizient);   // 157,
                paramTypeToUnitGroup.Add(ParameterType.HVACAirflowDensity,EUnit.eUnitUndefined);       // 158,
                paramTypeToUnitGroup.Add(ParameterType.Slope, EUnit.eUnitGroupGefaelle);           // 159,
                paramTypeToUnitGroup.Add(ParameterType.HVACCoolingLoad, EUnit.eUnitUndefined); // 160,
                paramTypeToUnitGroup.Add(ParameterType.HVACCoolingLoadDividedByArea, EUnit.eUnitUndefined);        // 161,
                paramTypeToUnitGroup.Add(ParameterType.HVACCoolingLoadDividedByVolume, EUnit.eUnitUndefined);     // 162,
                paramTypeToUnitGroup.Add(ParameterType.HVACHeatingLoad, EUnit.eUnitUndefined);               // 163,
                paramTypeToUnitGroup.Add(ParameterType.HVACHeatingLoadDividedByArea, EUnit.eUnitUndefined);           // 164,
                paramTypeToUnitGroup.Add(ParameterType.HVACHeatingLoadDividedByVolume, EUnit.eUnitUndefined);     // 165,
                paramTypeToUnitGroup.Add(ParameterType.HVACAirflowDividedByVolume, EUnit.eUnitUndefined);     // 166,
                paramTypeToUnitGroup.Add(ParameterType.HVACAirflowDividedByCoolingLoad, EUnit.eUnitUndefined);       // 167,
                paramTypeToUnitGroup.Add(ParameterType.HVACAreaDividedByCoolingLoad, EUnit.eUnitUndefined); // 168,
                paramTypeToUnitGroup.Add(ParameterType.WireSize, EUnit.eUnitUndefined);      // 169,
                paramTypeToUnitGroup.Add(ParameterType.HVACSlope, EUnit.eUnitGroupGefaelle);         // 170,
                paramTypeToUnitGroup.Add(ParameterType.PipingSlope, EUnit.eUnitGroupGefaelle); // 171,
                paramTypeToUnitGroup.Add(ParameterType.Currency, EUnit.eUnitUndefined); // 172,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalEfficacy, EUnit.eUnitUndefined);      // 173,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalWattage, EUnit.eUnitUndefined);   // 174,
                paramTypeToUnitGroup.Add(ParameterType.ColorTemperature, EUnit.eUnitUndefined); // 175,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalLuminousIntensity, EUnit.eUnitUndefined);    // 177,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalLuminance, EUnit.eUnitUndefined);     // 178,
                paramTypeToUnitGroup.Add(ParameterType.HVACAreaDividedByHeatingLoad, EUnit.eUnitUndefined); // 179,
                paramTypeToUnitGroup.Add(ParameterType.HVACFactor, EUnit.eUnitGroupProzent);     // 180,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalTemperature, EUnit.eUnitUndefined);          // 181,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalCableTraySize, EUnit.eUnitUndefined);      // 182,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalConduitSize, EUnit.eUnitUndefined);  // 183,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementVolume, EUnit.eUnitUndefined);          // 184,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementLength, EUnit.eUnitUndefined);         // 185,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalDemandFactor, EUnit.eUnitUndefined);      // 186,
                // Unlike the lining and pipe insulation thickness types below, this type maps to
                // the length group, so a length unit is compatible with it.
                paramTypeToUnitGroup.Add(ParameterType.HVACDuctInsulationThickness, EUnit.eUnitGroupLaenge);              // 187,
                paramTypeToUnitGroup.Add(ParameterType.HVACDuctLiningThickness, EUnit.eUnitUndefined);             // 188,
                paramTypeToUnitGroup.Add(ParameterType.PipeInsulationThickness, EUnit.eUnitUndefined); // 189,
                paramTypeToUnitGroup.Add(ParameterType.HVACThermalResistance, EUnit.eUnitGroupWaermeWiderstandsKoeffizient);  // 190,
                paramTypeToUnitGroup.Add(ParameterType.HVACThermalMass, EUnit.eUnitUndefined);  // 191,
                paramTypeToUnitGroup.Add(ParameterType.Acceleration, EUnit.eUnitUndefined);  // 192,
                paramTypeToUnitGroup.Add(ParameterType.BarDiameter, EUnit.eUnitUndefined);  // 193,
                paramTypeToUnitGroup.Add(ParameterType.CrackWidth, EUnit.eUnitUndefined);        // 194,
                paramTypeToUnitGroup.Add(ParameterType.DisplacementDeflection, EUnit.eUnitUndefined);  // 195,
                paramTypeToUnitGroup.Add(ParameterType.Energy, EUnit.eUnitGroupeEnergy);             // 196,
                paramTypeToUnitGroup.Add(ParameterType.StructuralFrequency, EUnit.eUnitUndefined);         // 197,
                paramTypeToUnitGroup.Add(ParameterType.Mass, EUnit.eUnitGroupGewicht);           // 198,
                paramTypeToUnitGroup.Add(ParameterType.MassPerUnitLength, EUnit.eUnitUndefined);              // 199,
                paramTypeToUnitGroup.Add(ParameterType.MomentOfInertia, EUnit.eUnitUndefined);        // 200,
                paramTypeToUnitGroup.Add(ParameterType.SurfaceArea, EUnit.eUnitGroupFlaeche);             // 201,
                // Period and TimeInterval both map to the time group, which maps forward to
                // Period.
                paramTypeToUnitGroup.Add(ParameterType.Period, EUnit.eUnitGroupZeit);             // 202,
                paramTypeToUnitGroup.Add(ParameterType.Pulsation, EUnit.eUnitUndefined); // 203,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementArea, EUnit.eUnitUndefined);                    // 204,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementAreaPerUnitLength, EUnit.eUnitUndefined);            // 205,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementCover, EUnit.eUnitUndefined);              // 206,
                paramTypeToUnitGroup.Add(ParameterType.ReinforcementSpacing, EUnit.eUnitUndefined); // 207,
                paramTypeToUnitGroup.Add(ParameterType.Rotation, EUnit.eUnitUndefined);   // 208,
                paramTypeToUnitGroup.Add(ParameterType.SectionArea, EUnit.eUnitUndefined);  // 209,
                paramTypeToUnitGroup.Add(ParameterType.SectionDimension, EUnit.eUnitUndefined); // 210,
                paramTypeToUnitGroup.Add(ParameterType.SectionModulus, EUnit.eUnitUndefined); // 211,
                paramTypeToUnitGroup.Add(ParameterType.SectionProperty, EUnit.eUnitUndefined);  // 212,
                paramTypeToUnitGroup.Add(ParameterType.StructuralVelocity, EUnit.eUnitUndefined);   // 213,
                paramTypeToUnitGroup.Add(ParameterType.WarpingConstant, EUnit.eUnitUndefined);         // 214,
                paramTypeToUnitGroup.Add(ParameterType.Weight, EUnit.eUnitUndefined); // 215,
                paramTypeToUnitGroup.Add(ParameterType.WeightPerUnitLength, EUnit.eUnitUndefined);            // 216,
                paramTypeToUnitGroup.Add(ParameterType.ThermalConductivity, EUnit.eUnitGroupWaermeLeitFaehigkeit);  // 217,
                paramTypeToUnitGroup.Add(ParameterType.SpecificHeat, EUnit.eUnitGroupKapazitaet);     // 218,
                paramTypeToUnitGroup.Add(ParameterType.SpecificHeatOfVaporization, EUnit.eUnitUndefined);   // 219,
                paramTypeToUnitGroup.Add(ParameterType.Permeability, EUnit.eUnitUndefined);      // 220,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalResistivity, EUnit.eUnitUndefined);              // 221,
                paramTypeToUnitGroup.Add(ParameterType.MassDensity, EUnit.eUnitGroupDichte);        // 222,
                paramTypeToUnitGroup.Add(ParameterType.MassPerUnitArea, EUnit.eUnitUndefined);         // 223,
                paramTypeToUnitGroup.Add(ParameterType.PipeDimension, EUnit.eUnitUndefined);  // 224,
                paramTypeToUnitGroup.Add(ParameterType.PipeMass, EUnit.eUnitGroupGewicht);  // 225,
                paramTypeToUnitGroup.Add(ParameterType.PipeMassPerUnitLength, EUnit.eUnitUndefined);  // 226,
                paramTypeToUnitGroup.Add(ParameterType.HVACTemperatureDifference, EUnit.eUnitGroupTemperaturDifferenz); // 227,
                paramTypeToUnitGroup.Add(ParameterType.PipingTemperatureDifference, EUnit.eUnitGroupTemperaturDifferenz); // 228,
                paramTypeToUnitGroup.Add(ParameterType.ElectricalTemperatureDifference, EUnit.eUnitGroupTemperaturDifferenz); // 229,
                paramTypeToUnitGroup.Add(ParameterType.TimeInterval, EUnit.eUnitGroupZeit); // 230,
                paramTypeToUnitGroup.Add(ParameterType.Speed, EUnit.eUnitGroupGeschwindigkeit); // 231
                                                                                                
            }


            EUnit resultEUnit = EUnit.eUnitUndefined;
            // TryGetValue writes its out value on every call, so the initialisation above is
            // always replaced. A type missing from the table yields default(EUnit).
            paramTypeToUnitGroup.TryGetValue(paramType, out resultEUnit);

            // Types listed with eUnitUndefined land here, and their names are added to the set
            // once each.
            if (resultEUnit == EUnit.eUnitUndefined)
            {
                if (assertAlreadyShown_MapParamTypeToLinUnitGroup == null)
                    assertAlreadyShown_MapParamTypeToLinUnitGroup = new HashSet<string>();

                string kombi =  paramType.ToString();
                if (!assertAlreadyShown_MapParamTypeToLinUnitGroup.Contains(kombi))
                {
                    assertAlreadyShown_MapParamTypeToLinUnitGroup.Add(kombi);
                }
            }
            
            // The result always carries a value despite the nullable return type, so it can go
            // straight into MapUnitToParamType.
            return resultEUnit;
        }

        /// <summary>
        /// Decides whether a value in unit eUnit may be stored in a parameter of type paramType.
        /// Both sides are normalised to a type from the general table: the unit directly, and the
        /// parameter type by mapping it to its unit group and forward again. Example: a temperature
        /// unit gives PipingTemperature; an HVACTemperature parameter maps to the temperature group
        /// and also gives PipingTemperature, so they match. A few type-specific rules run before
        /// that final comparison.
        /// </summary>
        public static bool IsUnitAndParamTypeCompatible(EUnit eUnit, ParameterType paramType)
        {
            // The Revit-internal unit passes for every parameter type without any lookup.
            if (eUnit == EUnit.eUnitRevitInternal)
                return true;

            ParameterType expectedParamType = ParameterType.Invalid;
            // With INVALID as the group name, only the general table is used, unless INVALID
            // equals one of the two linear group names.
            MapUnitToParamType(eUnit, SharedParamDefs.ParamGroups.INVALID, ref expectedParamType);

            // The round trip through the reverse table turns HVAC and piping variants of one
            // quantity into the same general type.
            var realEUnit = MapParamTypeToLinUnitGroup(paramType);
            ParameterType realParamType = ParameterType.Invalid;
            MapUnitToParamType(realEUnit, SharedParamDefs.ParamGroups.INVALID, ref realParamType);

            // A Number parameter accepts any unit whose expected type is neither Text nor
            // MultilineText. This includes units with no entry, whose expected type is the default
            // value.
            if ((paramType == ParameterType.Number) &&
                (expectedParamType != ParameterType.Text) &&
                (expectedParamType != ParameterType.MultilineText))
            {
                // Alles kann man als Zahl abspeichern.
                return true;
            }

            // A URL parameter accepts text units. Otherwise it falls through to the final
            // comparison, where URL round-trips through the text unit.
            if (paramType == ParameterType.URL)
            {
                // Wenn der Type = STRING ist, dann muss entweder Text oder MultilineText drin ein
                if ((expectedParamType == ParameterType.Text) ||
                    (expectedParamType == ParameterType.MultilineText))
                    return true;
            }

            // MassDensity and PipingDensity are accepted for each other in either direction.
            if ((paramType == ParameterType.MassDensity) && (expectedParamType == ParameterType.PipingDensity))
                return true;
            if ((paramType == ParameterType.PipingDensity) && (expectedParamType == ParameterType.MassDensity))
                return true;

            // Equal normalised types mean compatible. Example: a YesNo parameter normalises
            // through the integer unit to Integer and so matches the integer unit.
            return (expectedParamType == realParamType);  // oder OK, wenn z.B. param und abgefragter type=Number
        }
        #endregion

        #region Hilfsklasse(n)

        /// <summary>
        /// Scopes the shared-parameter manager's cache to a using block: the constructor enables it
        /// on the manager instance for uiApp, and Dispose disables it. Dispose runs at the end of
        /// the block even when an exception leaves it, so disableCache is reached.
        /// </summary>
        public class CacheEnabler : IDisposable
        {
            /// <summary>
            /// Kept so that Dispose asks getInstance for the manager of the same application the
            /// constructor used.
            /// </summary>
            private Autodesk.Revit.UI.UIApplication uiApp;

            public CacheEnabler(Autodesk.Revit.UI.UIApplication uiApp)
            {
                this.uiApp = uiApp;

                SharedParametersManager.getInstance(uiApp).enableCache();
            }

            public void Dispose()
            {
                SharedParametersManager.getInstance(uiApp).disableCache();
            }
        }

        /// <summary>
        /// Points Revit's shared-parameter file at a given path for the lifetime of a using block
        /// and restores the previous path on Dispose. The target file is created if it does not
        /// exist; if that fails, the old path is restored and the constructor throws.
        /// </summary>
        public class DefFileSwitcher : IDisposable
        {
            /// <summary>
            /// The path read from Revit before the switch; Dispose writes it back unchanged.
            /// </summary>
            private string sOldPath;
            private string sTargetPath;
            private Autodesk.Revit.UI.UIApplication uiApp = null;

            /// <summary>
            /// A null, empty or whitespace path selects the manager's linear shared-parameter
            /// definition file.
            /// </summary>
            public DefFileSwitcher(Autodesk.Revit.UI.UIApplication uiApp, string sSharedParamDefFilePath = "")
            {
                this.uiApp = uiApp;
                sTargetPath = sSharedParamDefFilePath;

                if (string.IsNullOrWhiteSpace(sTargetPath))
                    sTargetPath = SharedParametersManager.getLinearSharedParamsDefFilePath();

                // The old path is stored only after a successful switch. If SwitchToDefFile
                // throws, the constructor fails and there is no object left to dispose.
                sOldPath = SwitchToDefFile(sTargetPath);
            }

            /// <summary>
            /// Writes the earlier path back without condition, replacing any path set by other code
            /// inside the block.
            /// </summary>
            public void Dispose()
            {
                uiApp.Application.SharedParametersFilename = sOldPath;
            }

            private string SwitchToDefFile(string sTargetPath)
            {
                string sOldPath = uiApp.Application.SharedParametersFilename;
                // The new path is set before creation so that the existence check inside
                // CreateDefFileIfNecessary reads the target path.
                uiApp.Application.SharedParametersFilename = sTargetPath;

                // On any failure, the old path is put back before rethrowing, which leaves Revit's
                // setting as it was.
                try { CreateDefFileIfNecessary(); }
                catch { uiApp.Application.SharedParametersFilename = sOldPath; throw; }

                return sOldPath;
            }

            /// <summary>
            /// A null or empty filename counts as missing without touching the file system.
            /// </summary>
            private bool IsParamFileExisting() =>
                !string.IsNullOrEmpty(uiApp.Application.SharedParametersFilename) &&
                File.Exists(uiApp.Application.SharedParametersFilename);

            /// <summary>
            /// If the creation attempt below throws, the constructor fails. A using block then
            /// never calls Dispose, so SwitchToDefFile puts the previous shared-parameter file back.
            /// </summary>
            private void CreateDefFileIfNecessary()
            {
                // Only a missing file triggers creation; an existing target file is used as it is.
                if (!IsParamFileExisting())
                {
                    SharedParametersManager.CreateSharedParamsFile(false, sTargetPath);
                    // Sets the path again after creation, so the following check reads sTargetPath
                    // whatever the creation call did to this property.
                    uiApp.Application.SharedParametersFilename = sTargetPath;

                    // If the file still does not exist, a localised error is thrown.
                    // SwitchToDefFile catches it and restores the old path before rethrowing.
                    if (!IsParamFileExisting())
                        throw new Exception(i18n._TR("Fehler beim Erzeugen der Gemeinsam-Genutzte-Parameter-Datei"));
                }
            }
        }
        #endregion
    }
}
