// Stand-in for the maker's utility library: the SMBIOS chassis types (System Enclosure, type 3).
namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model
{
    /// <summary>
    /// SMBIOS System Enclosure chassis types, numbered as in the SMBIOS specification.
    /// </summary>
    public enum EnclosureType
    {
        Other = 1,
        Unknown = 2,
        Desktop = 3,
        LowProfileDesktop = 4,
        PizzaBox = 5,
        MiniTower = 6,
        Tower = 7,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        HandHeld = 11,
        DockingStation = 12,
        AllInOne = 13,
        SubNotebook = 14,
        SpaceSaving = 15,
        LunchBox = 16,
        MainServerChassis = 17,
        ExpansionChassis = 18,
        SubChassis = 19,
        BusExpansionChassis = 20,
        PeripheralChassis = 21,
        RaidChassis = 22,
        RackMountChassis = 23,
        SealedCasePc = 24,
        MultiSystemChassis = 25,
        CompactPci = 26,
        AdvancedTca = 27,
        Blade = 28,
        BladeEnclosure = 29,
        Tablet = 30,
        Convertible = 31,
        Detachable = 32,
        IotGateway = 33,
        EmbeddedPc = 34,
        MiniPc = 35,
        StickPc = 36
    }
}
