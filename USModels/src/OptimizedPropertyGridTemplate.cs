/*
 * Two flat holders of integer transmit and receive settings, one for B mode and one for PW mode
 * according to their summaries. Both use plain auto-properties with no logic, validation or shared
 * base type, so every value is an independent int that defaults to 0. Public get/set properties
 * are what reflection-based editors and serializers list by name, so renaming one changes what
 * those tools show and store.
 */
namespace USModels
{
    /// <summary>
    /// B模式下的电参结构体，包含 发射和接受
    /// </summary>
    public class TxRxParameters
    {
        /// <summary>
        /// Cycle period, count and receive shift lead the B-mode set; any int is accepted here,
        /// negatives included.
        /// </summary>
        public int CyclePeriod { get; set; }
        public int Count { get; set; }
        public int rxShift { get; set; }

        /// <summary>
        /// The ModeP values are grouped by letter, from PA to PQ, with a numbered property for each
        /// entry. Group sizes vary from one property (PP) to fourteen (PH).
        /// </summary>
        public int ModePA1 { get; set; }
        public int ModePA2 { get; set; }
        public int ModePA3 { get; set; }
        public int ModePA4 { get; set; }

        public int ModePB1 { get; set; }
        public int ModePB2 { get; set; }
        public int ModePB3 { get; set; }
        public int ModePB4 { get; set; }

        public int ModePC1 { get; set; }
        public int ModePC2 { get; set; }
        public int ModePC3 { get; set; }
        public int ModePC4 { get; set; }
        public int ModePC5 { get; set; }
        public int ModePC6 { get; set; }

        public int ModePD1 { get; set; }
        public int ModePD2 { get; set; }
        public int ModePD3 { get; set; }

        public int ModePE1 { get; set; }
        public int ModePE2 { get; set; }
        public int ModePE3 { get; set; }
        public int ModePE4 { get; set; }
        public int ModePE5 { get; set; }
        public int ModePE6 { get; set; }
        public int ModePE7 { get; set; }
        public int ModePE8 { get; set; }
        public int ModePE9 { get; set; }
        public int ModePE10 { get; set; }

        public int ModePF1 { get; set; }
        public int ModePF2 { get; set; }
        public int ModePF3 { get; set; }
        public int ModePF4 { get; set; }
        public int ModePF5 { get; set; }
        public int ModePF6 { get; set; }
        public int ModePF7 { get; set; }

        public int ModePG1 { get; set; }
        public int ModePG2 { get; set; }

        public int ModePH1 { get; set; }
        public int ModePH2 { get; set; }
        public int ModePH3 { get; set; }
        public int ModePH4 { get; set; }
        public int ModePH5 { get; set; }
        public int ModePH6 { get; set; }
        public int ModePH7 { get; set; }
        public int ModePH8 { get; set; }
        public int ModePH9 { get; set; }
        public int ModePH10 { get; set; }
        public int ModePH11 { get; set; }
        public int ModePH12 { get; set; }
        public int ModePH13 { get; set; }
        public int ModePH15 { get; set; }

        public int ModePJ1 { get; set; }
        public int ModePJ2 { get; set; }
        public int ModePJ3 { get; set; }
        public int ModePJ4 { get; set; }

        public int ModePK1 { get; set; }
        public int ModePK2 { get; set; }
        public int ModePK3 { get; set; }
        public int ModePK4 { get; set; }
        public int ModePK5 { get; set; }
        public int ModePK6 { get; set; }
        public int ModePK7 { get; set; }

        public int ModePM1 { get; set; }
        public int ModePM2 { get; set; }
        public int ModePM3 { get; set; }

        public int ModePP1 { get; set; }

        public int ModePQ1 { get; set; }
        public int ModePQ2 { get; set; }
        public int ModePQ3 { get; set; }
        public int ModePQ4 { get; set; }
    }


    /// <summary>
    /// PW模式下的电参
    /// </summary>
    public class PWTxRxParameters
    {
        /// <summary>
        /// The PW settings follow a similar pattern with an x prefix: pulse cycle, normal and long
        /// pulse counts and receive shift come first, then lettered groups A to F.
        /// </summary>
        public int xAPulseCycle { get; set; }

        public int xApulseCount { get; set; }

        public int xApulseLongCount { get; set; }

        public int xRxShift { get; set; }

        public int xModeA1 { get; set; }

        public int xModeA2 { get; set; }

        public int xModeA3 { get; set; }

        public int xModeA4 { get; set; }

        public int xModeB1 { get; set; }

        public int xModeB2 { get; set; }

        public int xModeB3 { get; set; }

        public int xModeB4 { get; set; }

        public int xModeC1 { get; set; }

        public int xModeC2 { get; set; }

        public int xModeC3 { get; set; }

        public int xModeC4 { get; set; }

        public int xModeC5 { get; set; }

        public int xModeC6 { get; set; }

        public int xModeD1 { get; set; }

        public int xModeD2 { get; set; }

        public int xModeD3 { get; set; }

        /// <summary>
        /// Group E has ten properties and F has nine. This class shares no type with
        /// TxRxParameters, so values move between the two only by copying each property.
        /// </summary>
        public int xModeE1 { get; set; }
        public int xModeE2 { get; set; }
        public int xModeE3 { get; set; }
        public int xModeE4 { get; set; }
        public int xModeE5 { get; set; }
        public int xModeE6 { get; set; }
        public int xModeE7 { get; set; }
        public int xModeE8 { get; set; }
        public int xModeE9 { get; set; }
        public int xModeE10 { get; set; }

        public int xModeF1 { get; set; }
        public int xModeF2 { get; set; }
        public int xModeF3 { get; set; }
        public int xModeF4 { get; set; }
        public int xModeF5 { get; set; }
        public int xModeF6 { get; set; }
        public int xModeF7 { get; set; }
        public int xModeF8 { get; set; }
        public int xModeF9 { get; set; }
        public int xModePGA { get; set; }
    }
}
