/*
 * Payload for a resource tooltip. The three numeric fields are nullable, so an omitted bonus
 * storage, hourly rate or base storage stays null rather than zero.
 */
namespace Frontend.UI.Windows.Main
{
    public struct BasicToolTipResourceData
    {
        public int? BonusStorage;
        public double? ResPerHour;
        public double? ResStorage; // base storage
        public string ResourceIcon;
        public string Description;
        public string StorageFullWarning;
        public string ProductionPerHourTitle;
    }
}
