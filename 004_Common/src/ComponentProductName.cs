/*
 * Lists the product kinds a component can report, and gives the hardware models a display text
 * through DescriptionAttribute from System.ComponentModel. Code that shows a model to a user must
 * read that attribute rather than the member name, because the two often differ in spacing, case
 * or wording entirely. Members after Unknown carry no attribute, so a lookup of their description
 * finds none. No member sets an explicit number, so values follow declaration order from zero.
 * Inserting a member in the middle therefore shifts every later value, which matters wherever the
 * number is stored or sent.
 */
using System.ComponentModel;

namespace Common
{
    public enum ComponentProductName
    {
        [Description("EC700")]
        EC700,
        [Description("EWT PLUS")]
        EWTPLUS,
        [Description("RS 700")]
        RS700,
        [Description("RSX 700")]
        RSX700,
        [Description("RCE 700")]
        RCE700,
        [Description("R80 RDC 700")]
        R80RDC700,
        [Description("R80 RDC 700 LST")]
        R80RDC700LST,
        [Description("Serie 18")]
        Serie18, 
        /// <summary>
        /// A member name cannot start with a digit, so this member spells out the leading digit
        /// that its display text uses.
        /// </summary>
        [Description("2NC9-700")]
        TWONC9,
        [Description("Safir")]
        RegS16700,
        [Description("R80 TXF 700")]
        R80TXF700,
        [Description("R80 RXC 700")]
        R80RXC700,
        [Description("R80 RSC 700")]
        R80RSC700,
        [Description("TRB36 700")]
        TRB36700,
        [Description("TR36 700")]
        TR36700,
        [Description("TCU 700 BTT")]
        TCU700BTT,
        [Description("TCU 700 PWR")]
        TCU700PWR,
        [Description("TCU 700 DGH")]
        TCU700DGH,
        [Description("TCU 700 EXT")]
        TCU700EXT,
        [Description("THB 700")]
        THB700,
        [Description("TXB 700")]
        TXB700,
        [Description("ECOSWITCH")]
        SW4,
        [Description("ECOHUB")]
        EC800EH,
        [Description("ECHOHUB GPRS")]
        EC800EHGPRS,
        [Description("Quantum hub 868,4MHz")]
        EC800Q868,
        [Description("Quantum hub 915MHz")]
        EC800Q915,
        [Description("ECOSENSE")]
        MSW,
        [Description("NCU 2R")]
        NCU2R,
        [Description("NCU 1R")]
        NCU1R,
        [Description("NCU ER")]
        NCUER,
        [Description("DCU 2R")]
        DCU2R,
        [Description("DCU 1R")]
        DCU1R,
        [Description("DCU ER")]
        DCUER,
        [Description("NTB 2R")]
        NTB2R,
        /// <summary>
        /// Unknown is the last member with display text of its own; everything below it has none.
        /// </summary>
        [Description("Unknown")]
        Unknown,
        // Names the logic classes and the app use; they carry no display text.
        None,
        TCU,
        SUT,
        RDG4,
        TBS,
        SellazaSenseBox,
        Switch,
        SellazaOnOffSwitch,
        SellazaPowerSocket,
        SellazaWaterHeater,
        SellazaThermostat,
        SellazaWirelessThermostat,
        SellazaWirelessAdapter,
        BridgeAIn,
        BridgeBIn,
        TxbClassic,
        TxbKitNewProduct,
        TxbKitExistingProduct,
        TxbReplacement,
        TcuClassic,
        Beanbag,
        Bookshelf,
        Chair,
        HangingLamp,
        Saga,
        Bed,
        SofaArmLeft,
        SofaArmRight,
        Table,
        MotherWallLampLeft,
        MotherWallLampRight,
        WallLampLeftVariant,
        WallLampRightVariant,
        WallLampLeftFixed,
        WallLampRightFixed,
        Lustra,
        FlowerTable,
        FloorLamp,
        ShelfLeft,
        ShelfMiddle,
        ShelfRight,
        CabinetLeft,
        CabinetMiddle,
        CabinetRight,
        Carpet,
        Mirror,
    }
}
