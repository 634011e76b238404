/*
 * Defines integer codes for measurement units, for how a value is formatted and for its precision.
 * Units are laid out in blocks: each quantity has a group member at a round base value, and its
 * units follow at base + 1, base + 2 and so on, with no offset reaching 1000. Integer division
 * therefore gives back the group of a unit: eUnitLiter is 3003, and 3003 / 1000 * 1000 = 3000,
 * which is eUnitGroupVolumen. EUnitFormat and EUnitPrec are small sequential ranges with no group
 * structure.
 */
namespace pelriVio.UtilsMirror.General.Enums
{
    public enum EUnit
    {
        /// <summary>
        /// 0 is also the value an unset EUnit field holds. Both 0 and 1 divide down to 0, which no
        /// group uses, so neither belongs to a quantity.
        /// </summary>
        eUnitUndefined = 0, // always first
        eUnitRevitInternal = 1, // always second

        /// <summary>
        /// Group bases step by 1000 from here up to 28000, then jump to 80000, 81000, 90000, 100000
        /// and 1000000. A new quantity needs a base whose block of 1000 values is still unused.
        /// </summary>
        eUnitGroupLaenge = 1000,
        /// <summary>
        /// Each unit is written as base plus offset, so moving a group to another base moves all
        /// its units with it. Offsets in every group run from 1 upward without gaps. A new unit
        /// takes the next free offset, and because all values are explicit, adding one shifts no
        /// other member.
        /// </summary>
        eUnitMeter = eUnitGroupLaenge + 1,
        eUnitDecimeter = eUnitGroupLaenge + 2,
        eUnitCentimeter = eUnitGroupLaenge + 3,
        eUnitMillimeter = eUnitGroupLaenge + 4,
        eUnitYard = eUnitGroupLaenge + 5,
        eUnitFeet = eUnitGroupLaenge + 6,
        eUnitInch = eUnitGroupLaenge + 7,

        // group
        eUnitGroupFlaeche = 2000,
        /// <summary>
        /// Area units list their offsets in the same order as the length units, so 2004 and 1004
        /// both sit at offset 4.
        /// </summary>
        eUnitMeter2 = eUnitGroupFlaeche + 1,
        eUnitDecimeter2 = eUnitGroupFlaeche + 2,
        eUnitCentimeter2 = eUnitGroupFlaeche + 3,
        eUnitMillimeter2 = eUnitGroupFlaeche + 4,
        eUnitYard2 = eUnitGroupFlaeche + 5,
        eUnitFeet2 = eUnitGroupFlaeche + 6,
        eUnitInch2 = eUnitGroupFlaeche + 7,

        // group
        eUnitGroupVolumen = 3000,
        eUnitMeter3 = eUnitGroupVolumen + 1,
        eUnitDecimeter3 = eUnitGroupVolumen + 2,
        /// <summary>
        /// Liter takes offset 3, so from here on volume offsets no longer line up with length and
        /// area: eUnitCentimeter3 is 3004, while eUnitCentimeter is 1003.
        /// </summary>
        eUnitLiter = eUnitGroupVolumen + 3,
        eUnitCentimeter3 = eUnitGroupVolumen + 4,
        eUnitMillimeter3 = eUnitGroupVolumen + 5,
        eUnitYard3 = eUnitGroupVolumen + 6,
        eUnitFeet3 = eUnitGroupVolumen + 7,
        eUnitInch3 = eUnitGroupVolumen + 8,
        eUnitGalUS = eUnitGroupVolumen + 9,
        eUnitGalImp = eUnitGroupVolumen + 10,

        // group
        eUnitGroupGewicht = 4000,
        eUnitKilogramm = eUnitGroupGewicht + 1,
        eUnitGramm = eUnitGroupGewicht + 2,
        eUnitTonne = eUnitGroupGewicht + 3,
        eUnitPound = eUnitGroupGewicht + 4,
        eUnitOunce = eUnitGroupGewicht + 5,

        // group
        eUnitGroupTemperatur = 5000,
        /// <summary>
        /// Absolute temperatures (block 5000) and temperature differences (block 6000) are separate
        /// groups, so the division rule never puts a unit of one into the other.
        /// </summary>
        eUnitAbsKelvin = eUnitGroupTemperatur + 1,
        eUnitAbsGradCelsius = eUnitGroupTemperatur + 2,
        eUnitAbsFahrenheit = eUnitGroupTemperatur + 3,
        eUnitAbsGradRankine = eUnitGroupTemperatur + 4,

        // group
        eUnitGroupTemperaturDifferenz = 6000,
        eUnitDiffKelvin = eUnitGroupTemperaturDifferenz + 1,
        eUnitDiffGradCelsius = eUnitGroupTemperaturDifferenz + 2,
        eUnitDiffFahrenheit = eUnitGroupTemperaturDifferenz + 3,
        eUnitDiffGradRankine = eUnitGroupTemperaturDifferenz + 4,

        // group
        eUnitGroupLeistung = 7000,
        eUnitW = eUnitGroupLeistung + 1,
        eUnitKW = eUnitGroupLeistung + 2,
        eUnitMW = eUnitGroupLeistung + 3,
        eUnitKCALpH = eUnitGroupLeistung + 4,
        eUnitCALpS = eUnitGroupLeistung + 5,
        eUnitBTUpH = eUnitGroupLeistung + 6,
        eUnitBTUpS = eUnitGroupLeistung + 7,

        // group
        eUnitGroupWaermeStromDichte = 8000,
        eUnitWpM2 = eUnitGroupWaermeStromDichte + 1,
        eUnitKWpM2 = eUnitGroupWaermeStromDichte + 2,
        eUnitWpCM2 = eUnitGroupWaermeStromDichte + 3,
        eUnitKCALpM2xH = eUnitGroupWaermeStromDichte + 4,
        eUnitKCALpFT2xH = eUnitGroupWaermeStromDichte + 5,
        eUnitBTUpFT2xH = eUnitGroupWaermeStromDichte + 6,
        eUnitBTUpFT2xS = eUnitGroupWaermeStromDichte + 7,

        // group
        eUnitGroupWaermeLeitFaehigkeit = 9000,
        eUnitWpMxK = eUnitGroupWaermeLeitFaehigkeit + 1,
        eUnitCALpCMxSxC = eUnitGroupWaermeLeitFaehigkeit + 2,
        eUnitKCALpMxHxC = eUnitGroupWaermeLeitFaehigkeit + 3,
        eUnitKCALpFTxHxC = eUnitGroupWaermeLeitFaehigkeit + 4,
        eUnitBTUpFTxHxF = eUnitGroupWaermeLeitFaehigkeit + 5,
        eUnitBTUpFTxSxF = eUnitGroupWaermeLeitFaehigkeit + 6,

        // group
        eUnitGroupWaermeDurchgangsKoeffizient = 10000,
        eUnitWpM2xK = eUnitGroupWaermeDurchgangsKoeffizient + 1,
        eUnitKCALpM2xHxC = eUnitGroupWaermeDurchgangsKoeffizient + 2,
        eUnitKCALpFT2xHxC = eUnitGroupWaermeDurchgangsKoeffizient + 3,
        eUnitBTUpFT2xHxF = eUnitGroupWaermeDurchgangsKoeffizient + 4,
        eUnitBTUpFT2xSxF = eUnitGroupWaermeDurchgangsKoeffizient + 5,

        // group
        eUnitGroupWaermeWiderstandsKoeffizient = 11000,
        eUnitM2xKpW = eUnitGroupWaermeWiderstandsKoeffizient + 1,
        eUnitM2xHxCpKCAL = eUnitGroupWaermeWiderstandsKoeffizient + 2,
        eUnitFT2xHxCpKCAL = eUnitGroupWaermeWiderstandsKoeffizient + 3,
        eUnitFT2xHxFpBTU = eUnitGroupWaermeWiderstandsKoeffizient + 4,
        eUnitFT2xSxFpBTU = eUnitGroupWaermeWiderstandsKoeffizient + 5,

        // group
        eUnitGroupZeit = 12000,
        eUnitSecond = eUnitGroupZeit + 1,
        eUnitMinute = eUnitGroupZeit + 2,
        eUnitHour = eUnitGroupZeit + 3,
        /// <summary>
        /// Units are appended at the next offset rather than sorted by size: millisecond is 12004,
        /// after hour at 12003.
        /// </summary>
        eUnitMillisecond = eUnitGroupZeit + 4,


        // group
        eUnitGroupKapazitaet = 13000,
        eUnitKJpKGxK = eUnitGroupKapazitaet + 1,
        eUnitKJpKGxC = eUnitGroupKapazitaet + 2,
        eUnitWHpKGxK = eUnitGroupKapazitaet + 3,
        eUnitWHpKGxC = eUnitGroupKapazitaet + 4,
        eUnitBTUpLBxF = eUnitGroupKapazitaet + 5,
        eUnitBTUpLBxR = eUnitGroupKapazitaet + 6,

        // group
        eUnitGroupVolumenSpezifischeLeistung = 14000,
        eUnitWpM3 = eUnitGroupVolumenSpezifischeLeistung + 1,
        eUnitWpFT3 = eUnitGroupVolumenSpezifischeLeistung + 2,
        eUnitKJpM3xS = eUnitGroupVolumenSpezifischeLeistung + 3,
        eUnitKJpFT3xS = eUnitGroupVolumenSpezifischeLeistung + 4,
        eUnitBTUpM3xH = eUnitGroupVolumenSpezifischeLeistung + 5,
        eUnitBTUpFT3xH = eUnitGroupVolumenSpezifischeLeistung + 6,


        // group
        eUnitGroupVolumenStrom = 15000,
        eUnitM3pH = eUnitGroupVolumenStrom + 1,
        eUnitM3pS = eUnitGroupVolumenStrom + 2,
        eUnitLpS = eUnitGroupVolumenStrom + 3,
        eUnitLpMin = eUnitGroupVolumenStrom + 4,
        eUnitLpH = eUnitGroupVolumenStrom + 5,
        eUnitFT3pH = eUnitGroupVolumenStrom + 6,
        eUnitFT3pS = eUnitGroupVolumenStrom + 7,
        eUnitYD3pH = eUnitGroupVolumenStrom + 8,
        eUnitYD3pS = eUnitGroupVolumenStrom + 9,
        eUnitGALUSpH = eUnitGroupVolumenStrom + 10,
        eUnitGALUSpMIN = eUnitGroupVolumenStrom + 11,
        eUnitGALUSpS = eUnitGroupVolumenStrom + 12,
        eUnitGALUKpH = eUnitGroupVolumenStrom + 13,
        eUnitGALUKpMIN = eUnitGroupVolumenStrom + 14,
        eUnitGALUKpS = eUnitGroupVolumenStrom + 15,


        // group
        eUnitGroupMassenStrom = 16000,
        eUnitKGpH = eUnitGroupMassenStrom + 1,
        eUnitKGpMIN = eUnitGroupMassenStrom + 2,
        eUnitKGpS = eUnitGroupMassenStrom + 3,
        eUnitLBpH = eUnitGroupMassenStrom + 4,
        eUnitLBpMIN = eUnitGroupMassenStrom + 5,
        eUnitLBpS = eUnitGroupMassenStrom + 6,
        eUnitTpH = eUnitGroupMassenStrom + 7,
        eUnitTpMIN = eUnitGroupMassenStrom + 8,
        eUnitTpS = eUnitGroupMassenStrom + 9,

        // group
        eUnitGroupVolumenStromSpezifisch = 17000,
        /// <summary>
        /// A group may hold a single unit; 17001 is the only member of block 17000.
        /// </summary>
        eUnitLpSHa = eUnitGroupVolumenStromSpezifisch + 1,

        // group
        eUnitGroupRWert = 18000,
        eUnitPaM = eUnitGroupRWert + 1,
        eUnitHPapM = eUnitGroupRWert + 2,
        eUnitMbarpM = eUnitGroupRWert + 3,


        // group
        eUnitGroupDruck = 19000,
        eUnitPascal = eUnitGroupDruck + 1,
        eUnitHPascal = eUnitGroupDruck + 2,
        eUnitMBar = eUnitGroupDruck + 3,
        eUnitKPascal = eUnitGroupDruck + 4,
        eUnitNpM2 = eUnitGroupDruck + 5,
        eUnitBar = eUnitGroupDruck + 6,
        eUnitTorr = eUnitGroupDruck + 7,
        eUnitPsi = eUnitGroupDruck + 8,
        eUnitMPascal = eUnitGroupDruck + 9,
        eUnitMmWassersaeule = eUnitGroupDruck + 10,
        eUnitMWassersaeule = eUnitGroupDruck + 11,

        // group
        eUnitGroupDichte = 20000,
        eUnitKGpM3 = eUnitGroupDichte + 1,
        eUnitKGpCM3 = eUnitGroupDichte + 2,
        eUnitKGpL = eUnitGroupDichte + 3,
        eUnitLBpFT3 = eUnitGroupDichte + 4,
        eUnitLBpYD3 = eUnitGroupDichte + 5,

        // group
        eUnitGroupGeschwindigkeit = 21000,
        eUnitMpS = eUnitGroupGeschwindigkeit + 1,
        eUnitMpH = eUnitGroupGeschwindigkeit + 2,
        eUnitFTpS = eUnitGroupGeschwindigkeit + 3,
        eUnitYDpS = eUnitGroupGeschwindigkeit + 4,

        // group
        eUnitGroupProzent = 22000,
        eUnitProzent = eUnitGroupProzent + 1,
        eUnitPromille = eUnitGroupProzent + 2,
        eUnitEins = eUnitGroupProzent + 3,

        // group
        eUnitGroupWinkel = 23000,
        eUnitAltGrad = eUnitGroupWinkel + 1,
        eUnitNeuGrad = eUnitGroupWinkel + 2,
        eUnitBogenmass = eUnitGroupWinkel + 3,

        // group
        eUnitGroupGefaelle = 24000,
        eUnitMMpM = eUnitGroupGefaelle + 1,
        eUnitCMpM = eUnitGroupGefaelle + 2,
        eUnitMpM = eUnitGroupGefaelle + 3,

        // group
        eUnitGroupSchall = 25000,
        eUnitDb = eUnitGroupSchall + 1,
        eUnitDbA = eUnitGroupSchall + 2,

        // group
        eUnitGroupElektro = 26000,
        eUnitAmpere = eUnitGroupElektro + 1,
        eUnitVolt = eUnitGroupElektro + 2,
        eUnitOhm = eUnitGroupElektro + 3,
        eUnitCoulomb = eUnitGroupElektro + 4,
        eUnitHenry = eUnitGroupElektro + 5,
        eUnitSiemens = eUnitGroupElektro + 6,
        eUnitApM = eUnitGroupElektro + 7,
        eUnitHertz = eUnitGroupElektro + 8,
        eUnitTesla = eUnitGroupElektro + 9,
        /// <summary>
        /// eUnitJoule (26010) and eUnitJ (27001) are different values, so an equality test on one
        /// never matches the other, and the division rule places them in different groups.
        /// </summary>
        eUnitJoule = eUnitGroupElektro + 10,
        eUnitFarad = eUnitGroupElektro + 11,

        // group
        eUnitGroupeEnergy = 27000,
        eUnitJ = eUnitGroupeEnergy + 1,
        eUnitkJ = eUnitGroupeEnergy + 2,
        eUnitMJ = eUnitGroupeEnergy + 3,
        eUnitNm = eUnitGroupeEnergy + 4,
        eUnitWs = eUnitGroupeEnergy + 5,
        eUnitWh = eUnitGroupeEnergy + 6,
        eUnitkWh = eUnitGroupeEnergy + 7,
        eUnitCal = eUnitGroupeEnergy + 8,
        eUnitkCal = eUnitGroupeEnergy + 9,
        eUnitBTU = eUnitGroupeEnergy + 10,
        eUnitftlb = eUnitGroupeEnergy + 11,

        // group
        eUnitGroupWaermeVerlust = 28000,
        eUnitWpM = eUnitGroupWaermeVerlust + 1,
        eUnitkWpM = eUnitGroupWaermeVerlust + 2,

        /// <summary>
        /// The range 29000 to 79999 holds no member. The blocks from here on still follow the
        /// base-plus-offset rule, e.g. eUnitLpM is 80004, and 80004 / 1000 * 1000 = 80000.
        /// </summary>
        eUnitGroupPipeSpecific = 80000,
        eUnitMMpMpK = eUnitGroupPipeSpecific + 1,
        eUnitKGpM = eUnitGroupPipeSpecific + 2,
        eUnitKNpM2 = eUnitGroupPipeSpecific + 3,
        eUnitLpM = eUnitGroupPipeSpecific + 4,

        eUnitGroupPipeDimensions = 81000,
        eUnitDN = eUnitGroupPipeDimensions + 1,
        eUnitNPS = eUnitGroupPipeDimensions + 2,

        eUnitGroupOther = 90000,
        eUnitKWHpD = eUnitGroupOther + 1, // power / day for solar equipment


        // group
        eUnitGroupKvsCv = 100000,
        /// <summary>
        /// Block 100000 is the first six-digit base; 100002 / 1000 * 1000 = 100000 still recovers
        /// it.
        /// </summary>
        eUnitM3pHAt1bar = eUnitGroupKvsCv + 1,
        eUnitUSgpmAt1psi = eUnitGroupKvsCv + 2,

        /// <summary>
        /// The division rule still holds at this base: 1000003 / 1000 * 1000 = 1000000.
        /// </summary>
        eUnitGroupDimensionslos = 1000000, // z.B. Porportionen
        /// <summary>
        /// These are written as literals but equal eUnitGroupDimensionslos + 1 to + 3, so changing
        /// that base alone would not move them.
        /// </summary>
        eUnitText = 1000001,
        eUnitInteger = 1000002,
        eUnitFloat = 1000003,
        /// <summary>
        /// Every other member is below 3000000, so every unit value v satisfies v &lt;
        /// (int)eLAST_ENTRY.
        /// </summary>
        eLAST_ENTRY = 3000000,
    }

    /// <summary>
    /// These are plain sequential values 0 to 5, not flags: combining 1 and 2 with | would give 3,
    /// which is eUnitFormatFeetInchFraction.
    /// </summary>
    public enum EUnitFormat
    {
        /// <summary>
        /// As 0, this is the value an unset EUnitFormat field holds.
        /// </summary>
        eUnitFormatDecimal = 0,
        eUnitFormatFraction = 1,
        eUnitFormatFeetInchDecimal = 2,
        eUnitFormatFeetInchFraction = 3,
        eUnitFormatDecimalOmitDecimalPlaces = 4,
        eUnitFormatNone = 5,

    }

    /// <summary>
    /// Each value n from 0 to 8 carries in its name both the count n and a fraction step of 1/2^n,
    /// e.g. 3 with 1/8 and 8 with 1/256, so one value stands for either a decimal or a fractional
    /// precision.
    /// </summary>
    public enum EUnitPrec
    {
        /// <summary>
        /// -1 sits below the range and 9 above it, so 0 to 8 are the only values that name a
        /// precision.
        /// </summary>
        eUnitPrecInvalid = -1,
        /// <summary>
        /// An unset EUnitPrec field holds 0, which is this member and not eUnitPrecInvalid.
        /// </summary>
        eUnitPrecZero = 0,
        eUnitPrecOneOr1by2 = 1,
        eUnitPrecTwoOr1by4 = 2,
        eUnitPrecThreeOr1by8 = 3,
        eUnitPrecFourOr1by16 = 4,
        eUnitPrecFiveOr1by32 = 5,
        eUnitPrecSixOr1by64 = 6,
        eUnitPrecSevenOr1by128 = 7,
        eUnitPrecEightOr1by256 = 8,
        eUnitPrecNone = 9,
    }
}
