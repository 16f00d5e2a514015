/*
 * Holds string fields, each marked ExternalFileReference, that name the icon files used by combat
 * display: the tactical weapon resource, valid and invalid targeting lines, unit markers, lane
 * parts and lane highlights, and one icon per numbered tactical weapon variant. The class has no
 * logic; callers read the fields directly.
 */
namespace GameStaticData
{
    public class MDCombatIcons
    {
        [ExternalFileReference]
        public string TacticalWeaponResourceIcon;
        /// <summary>
        /// Line icons come as a body piece and a separate end piece, once for the valid state and
        /// once for the invalid state.
        /// </summary>
        [ExternalFileReference] public string LineValid;
        [ExternalFileReference] public string LineValidEnd;
        [ExternalFileReference] public string LineInvalid;
        [ExternalFileReference] public string LineInvalidEnd;
        [ExternalFileReference] public string UnitValidCenter;
        [ExternalFileReference] public string UnitValidCirclePart;
        [ExternalFileReference] public string UnitValidArrow;
        [ExternalFileReference] public string LaneTop;
        [ExternalFileReference] public string LaneBottom;
        [ExternalFileReference] public string LaneMiddle;
        [ExternalFileReference] public string LaneHighlight;
        [ExternalFileReference] public string LaneHighlightArrow;
        [ExternalFileReference] public string LaneHighlightCross;

        /// <summary>
        /// Variants are separate numbered fields rather than a collection, so another variant needs
        /// another field here.
        /// </summary>
        [ExternalFileReference]
        public string TacticalWeaponAirstrike1;
        [ExternalFileReference] public string TacticalWeaponAirstrike2;
        [ExternalFileReference] public string TacticalWeaponAirstrike3;
        [ExternalFileReference] public string TacticalWeaponMissile1;
        [ExternalFileReference] public string TacticalWeaponMissile2;

        [ExternalFileReference]
        public string TacticalWeaponHeal1;
        [ExternalFileReference] public string TacticalWeaponHeal2;
        [ExternalFileReference] public string TacticalWeaponHeal3;
        [ExternalFileReference] public string TacticalWeaponEMP1;
        [ExternalFileReference] public string TacticalWeaponEMP2;
        [ExternalFileReference] public string TacticalWeaponEMP3;
        [ExternalFileReference] public string TacticalWeaponEMP4;
    }
}
