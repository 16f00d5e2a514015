/*
 * Maps full sound event path strings, such as "event:/UI/2D/ui_confirm", to SyraLin.Sound
 * Identifier values, each built from that path and a GUID string. GetIdentifier is the entry
 * point. It reads Version.UseOldVersion on every call. When the flag is set, it passes the name to
 * oldIdentifier, which builds a fresh Identifier from string literals. Otherwise it returns one of
 * the static readonly fields, which are created once during type initialization. Both lookups are
 * exact string switches that fall back to Identifier.Invalid for any other input, including null.
 * Of the internal VersionChange hooks, VersionChangeInit raises VersionManager.ResetCounter by one
 * through DummyMethod3.
 */
using SyraLin.Sound;

namespace Frontend.Sound
{
    /// <summary>
    /// Being static, the class cannot be instantiated or inherited. Its only data is the static
    /// readonly fields below. The language allows those fields to be assigned only by their
    /// initializers, so once type initialization is done every caller of GetIdentifier reads the
    /// same fixed table.
    /// </summary>
    public static class AudioEvents
    {
        /// <summary>
        /// The argument must be the complete path, with the "event:/" prefix and every folder
        /// segment. A bare name such as "ui_confirm" or "Combat/inf_die" matches no case and yields
        /// Identifier.Invalid. The result comes from oldIdentifier or from a stored field,
        /// depending on the flag checked first. Either way the caller gets an Identifier built from
        /// the same path and GUID literals for a given key.
        /// </summary>
        public static Identifier GetIdentifier(string _sEventName){
            // The flag is read on each call and never cached here, so changing
            // Version.UseOldVersion at runtime switches the source for the very next lookup. On
            // that branch none of the stored fields is read or returned.
            if (Version.UseOldVersion){
                // Returns directly, so the switch below runs only when the flag is false. Unknown
                // names still end as Identifier.Invalid, because oldIdentifier has the same
                // default.
                return oldIdentifier(_sEventName);
            }else{ 		
                // A C# switch on a string uses ordinal, case-sensitive equality. Worked case:
                // "event:/UI/2D/ui_error" returns the ui_error field, while
                // "event:/ui/2d/ui_error", a trailing space or a trailing slash all fall to
                // default. A null argument matches no case label and also lands in default, so it
                // returns Identifier.Invalid instead of throwing.
                switch (_sEventName) {
                    // Cases are listed in case-insensitive alphabetical order of their path, but
                    // the order does not affect the result. The compiler rejects duplicate case
                    // labels, so each path maps to exactly one field. To add an event, add a case
                    // here, a field below and a matching case in oldIdentifier. Otherwise the
                    // answer for that path will depend on Version.UseOldVersion.
                    case "event:/Combat/Attack/air_infantry_off_attack":
                        return AudioEvents.air_infantry_off_attack;
                    case "event:/Combat/Attack/air_structure_off_attack":
                        return AudioEvents.air_structure_off_attack;
                    case "event:/Combat/Attack/air_vehicle_off_attack":
                        return AudioEvents.air_vehicle_off_attack;
                    case "event:/Combat/Attack/inf_infantry_def_attack":
                        return AudioEvents.inf_infantry_def_attack;
                    case "event:/Combat/Attack/inf_infantry_off_attack":
                        return AudioEvents.inf_infantry_off_attack;
                    case "event:/Combat/Attack/inf_structure_off_attack":
                        return AudioEvents.inf_structure_off_attack;
                    // The Combat/Attack paths and the fields they return share the text after the
                    // last slash. A field can therefore be found by taking the final path segment.
                    // That holds for every case in this switch.
                    case "event:/Combat/Attack/inf_vehicle_def_attack":
                        return AudioEvents.inf_vehicle_def_attack;
                    case "event:/Combat/Attack/infm_infantry_def_attack":
                        return AudioEvents.infm_infantry_def_attack;
                    case "event:/Combat/Attack/infm_vehicle_def_attack":
                        return AudioEvents.infm_vehicle_def_attack;
                    case "event:/Combat/Attack/str_air_def_attack":
                        return AudioEvents.str_air_def_attack;
                    case "event:/Combat/Attack/str_infantry_def_attack":
                        return AudioEvents.str_infantry_def_attack;
                    case "event:/Combat/Attack/str_vehicle_def_attack":
                        return AudioEvents.str_vehicle_def_attack;
                    case "event:/Combat/Attack/veh_infantry_off_attack":
                        return AudioEvents.veh_infantry_off_attack;
                    case "event:/Combat/Attack/veh_structure_off_attack":
                        return AudioEvents.veh_structure_off_attack;
                    case "event:/Combat/Attack/veh_vehicle_off_attack":
                        return AudioEvents.veh_vehicle_off_attack;
                    // The Explosion folder holds two events. A path with no folder segment, or
                    // with the folder in a different case, matches neither of these labels.
                    case "event:/Combat/Explosion/explosion_heavy":
                        return AudioEvents.explosion_heavy;
                    case "event:/Combat/Explosion/explosion_medium":
                        return AudioEvents.explosion_medium;
                    // These two paths sit directly under event:/Combat with no subfolder. So
                    // "event:/Combat/Movement/inf_die" would not match here, and the folder part
                    // of a key must be exactly as written.
                    case "event:/Combat/inf_cheer":
                        return AudioEvents.inf_cheer;
                    case "event:/Combat/inf_die":
                        return AudioEvents.inf_die;
                    // Movement events. Seven of these labels follow an air_/veh_ pattern and one
                    // is a plain inf_move, but the switch treats every label as an opaque whole
                    // string. No prefix or suffix is parsed.
                    case "event:/Combat/Movement/air_infantry_off_move":
                        return AudioEvents.air_infantry_off_move;
                    case "event:/Combat/Movement/air_structure_off_move":
                        return AudioEvents.air_structure_off_move;
                    case "event:/Combat/Movement/air_vehicle_off_move":
                        return AudioEvents.air_vehicle_off_move;
                    case "event:/Combat/Movement/inf_move":
                        return AudioEvents.inf_move;
                    case "event:/Combat/Movement/veh_infantry_def_move":
                        return AudioEvents.veh_infantry_def_move;
                    case "event:/Combat/Movement/veh_infantry_off_move":
                        return AudioEvents.veh_infantry_off_move;
                    case "event:/Combat/Movement/veh_vehicle_def_move":
                        return AudioEvents.veh_vehicle_def_move;
                    case "event:/Combat/Movement/veh_vehicle_off_move":
                        return AudioEvents.veh_vehicle_off_move;
                    // The Tactical folder. A caller that builds paths by joining a folder and a
                    // name must produce these strings exactly, because the switch does no
                    // normalisation of separators or case.
                    case "event:/Combat/Tactical/tactical_emp":
                        return AudioEvents.tactical_emp;
                    case "event:/Combat/Tactical/tactical_final_damage":
                        return AudioEvents.tactical_final_damage;
                    case "event:/Combat/Tactical/tactical_heal":
                        return AudioEvents.tactical_heal;
                    case "event:/Combat/Tactical/tactical_heavy_damage":
                        return AudioEvents.tactical_heavy_damage;
                    case "event:/Combat/Tactical/tactical_medium_damage":
                        return AudioEvents.tactical_medium_damage;
                    // The last Combat entry also sits directly under event:/Combat. It comes after
                    // the Tactical folder only because the list is sorted alphabetically ignoring
                    // case.
                    case "event:/Combat/veh_heli_pickup":
                        return AudioEvents.veh_heli_pickup;
                    // Environment events, all one folder below the "event:/" root. Their fields
                    // are the same kind of stored Identifier as the combat ones, and the switch
                    // draws no distinction between them.
                    case "event:/Environment/env_base_expansion_explosion":
                        return AudioEvents.env_base_expansion_explosion;
                    case "event:/Environment/env_combat_distant":
                        return AudioEvents.env_combat_distant;
                    case "event:/Environment/env_forest":
                        return AudioEvents.env_forest;
                    case "event:/Environment/env_height_noise":
                        return AudioEvents.env_height_noise;
                    case "event:/Environment/env_setting":
                        return AudioEvents.env_setting;
                    case "event:/Environment/env_water":
                        return AudioEvents.env_water;
                    // Music paths. Each label is matched as a complete string, so the package and
                    // suffix parts in the names carry no meaning for this lookup.
                    case "event:/Music/package1_music_intro":
                        return AudioEvents.package1_music_intro;
                    case "event:/Music/package1_music_l":
                        return AudioEvents.package1_music_l;
                    case "event:/Music/package2_music_h":
                        return AudioEvents.package2_music_h;
                    case "event:/Music/package2_music_l":
                        return AudioEvents.package2_music_l;
                    // The UI/2D folder. The "2D" segment is part of the key. A name that appears
                    // under one folder would not be found by giving the same event name under the
                    // other.
                    case "event:/UI/2D/ui_building_select_economy":
                        return AudioEvents.ui_building_select_economy;
                    case "event:/UI/2D/ui_building_select_environment":
                        return AudioEvents.ui_building_select_environment;
                    case "event:/UI/2D/ui_building_select_large_buildings":
                        return AudioEvents.ui_building_select_large_buildings;
                    case "event:/UI/2D/ui_building_select_military":
                        return AudioEvents.ui_building_select_military;
                    case "event:/UI/2D/ui_building_select_other":
                        return AudioEvents.ui_building_select_other;
                    case "event:/UI/2D/ui_button_click":
                        return AudioEvents.ui_button_click;
                    case "event:/UI/2D/ui_cancel":
                        return AudioEvents.ui_cancel;
                    case "event:/UI/2D/ui_combat_play_out_tactical":
                        return AudioEvents.ui_combat_play_out_tactical;
                    case "event:/UI/2D/ui_combat_select_new_card":
                        return AudioEvents.ui_combat_select_new_card;
                    case "event:/UI/2D/ui_combat_select_same_card":
                        return AudioEvents.ui_combat_select_same_card;
                    case "event:/UI/2D/ui_combat_use_oneshot_item":
                        return AudioEvents.ui_combat_use_oneshot_item;
                    case "event:/UI/2D/ui_combat_use_targeted_item":
                        return AudioEvents.ui_combat_use_targeted_item;
                    case "event:/UI/2D/ui_confirm":
                        return AudioEvents.ui_confirm;
                    case "event:/UI/2D/ui_counter":
                        return AudioEvents.ui_counter;
                    case "event:/UI/2D/ui_error":
                        return AudioEvents.ui_error;
                    case "event:/UI/2D/ui_generic_window_open":
                        return AudioEvents.ui_generic_window_open;
                    case "event:/UI/2D/ui_jingle_alliance_created_or_joined":
                        return AudioEvents.ui_jingle_alliance_created_or_joined;
                    case "event:/UI/2D/ui_jingle_alliance_left":
                        return AudioEvents.ui_jingle_alliance_left;
                    case "event:/UI/2D/ui_jingle_battle_report_concede":
                        return AudioEvents.ui_jingle_battle_report_concede;
                    case "event:/UI/2D/ui_jingle_battle_report_failure":
                        return AudioEvents.ui_jingle_battle_report_failure;
                    case "event:/UI/2D/ui_jingle_battle_report_success":
                        return AudioEvents.ui_jingle_battle_report_success;
                    // The jingle and message paths are ordinary keys like the rest. Nothing here
                    // groups, queues or treats them differently.
                    case "event:/UI/2D/ui_jingle_level_up":
                        return AudioEvents.ui_jingle_level_up;
                    case "event:/UI/2D/ui_jingle_speed_up_for_diamonds":
                        return AudioEvents.ui_jingle_speed_up_for_diamonds;
                    case "event:/UI/2D/ui_message_received":
                        return AudioEvents.ui_message_received;
                    case "event:/UI/2D/ui_message_sent":
                        return AudioEvents.ui_message_sent;
                    case "event:/UI/2D/ui_mission_completed":
                        return AudioEvents.ui_mission_completed;
                    case "event:/UI/2D/ui_mission_received":
                        return AudioEvents.ui_mission_received;
                    case "event:/UI/2D/ui_nuclear_power_finished":
                        return AudioEvents.ui_nuclear_power_finished;
                    case "event:/UI/2D/ui_nuclear_power_ready":
                        return AudioEvents.ui_nuclear_power_ready;
                    case "event:/UI/2D/ui_nuclear_power_start":
                        return AudioEvents.ui_nuclear_power_start;
                    case "event:/UI/2D/ui_poi_conquered":
                        return AudioEvents.ui_poi_conquered;
                    case "event:/UI/2D/ui_poi_lost":
                        return AudioEvents.ui_poi_lost;
                    case "event:/UI/2D/ui_region_attack":
                        return AudioEvents.ui_region_attack;
                    case "event:/UI/2D/ui_region_camp_found":
                        return AudioEvents.ui_region_camp_found;
                    case "event:/UI/2D/ui_region_scan":
                        return AudioEvents.ui_region_scan;
                    case "event:/UI/2D/ui_research_finished":
                        return AudioEvents.ui_research_finished;
                    case "event:/UI/2D/ui_research_start":
                        return AudioEvents.ui_research_start;
                    // Resource collection paths. One neighbouring key, ui_resource_coolant, lacks
                    // the "collect" segment, so it must be requested by its exact path and not by
                    // analogy with its neighbours.
                    case "event:/UI/2D/ui_resource_collect_army":
                        return AudioEvents.ui_resource_collect_army;
                    case "event:/UI/2D/ui_resource_collect_diamonds":
                        return AudioEvents.ui_resource_collect_diamonds;
                    case "event:/UI/2D/ui_resource_collect_energy":
                        return AudioEvents.ui_resource_collect_energy;
                    case "event:/UI/2D/ui_resource_collect_fuel":
                        return AudioEvents.ui_resource_collect_fuel;
                    case "event:/UI/2D/ui_resource_collect_metal":
                        return AudioEvents.ui_resource_collect_metal;
                    case "event:/UI/2D/ui_resource_collect_start":
                        return AudioEvents.ui_resource_collect_start;
                    case "event:/UI/2D/ui_resource_collect_tactical_weapon":
                        return AudioEvents.ui_resource_collect_tactical_weapon;
                    case "event:/UI/2D/ui_resource_collect_xp":
                        return AudioEvents.ui_resource_collect_xp;
                    case "event:/UI/2D/ui_resource_coolant":
                        return AudioEvents.ui_resource_coolant;
                    case "event:/UI/2D/ui_superweapon_moab_launch":
                        return AudioEvents.ui_superweapon_moab_launch;
                    case "event:/UI/2D/ui_superweapon_select":
                        return AudioEvents.ui_superweapon_select;
                    case "event:/UI/2D/ui_transition":
                        return AudioEvents.ui_transition;
                    // The UI/3D folder. These keys differ from the 2D ones only by their folder
                    // segment and their names, so "event:/UI/3D/ui_confirm" would fall to default.
                    case "event:/UI/3D/ui_base_spawn":
                        return AudioEvents.ui_base_spawn;
                    case "event:/UI/3D/ui_base_support_spawn":
                        return AudioEvents.ui_base_support_spawn;
                    case "event:/UI/3D/ui_building_construction_finished":
                        return AudioEvents.ui_building_construction_finished;
                    case "event:/UI/3D/ui_building_construction_start":
                        return AudioEvents.ui_building_construction_start;
                    case "event:/UI/3D/ui_building_drag":
                        return AudioEvents.ui_building_drag;
                    case "event:/UI/3D/ui_building_drop":
                        return AudioEvents.ui_building_drop;
                    case "event:/UI/3D/ui_building_upgrade_finished":
                        return AudioEvents.ui_building_upgrade_finished;
                    case "event:/UI/3D/ui_building_upgrade_power":
                        return AudioEvents.ui_building_upgrade_power;
                    case "event:/UI/3D/ui_building_upgrade_start":
                        return AudioEvents.ui_building_upgrade_start;
                    case "event:/UI/3D/ui_combat_pickup_unit":
                        return AudioEvents.ui_combat_pickup_unit;
                    case "event:/UI/3D/ui_combat_place_aircraft":
                        return AudioEvents.ui_combat_place_aircraft;
                    case "event:/UI/3D/ui_combat_place_unit":
                        return AudioEvents.ui_combat_place_unit;
                    case "event:/UI/3D/ui_combat_place_vehicle":
                        return AudioEvents.ui_combat_place_vehicle;
                    case "event:/UI/3D/ui_superweapon_moab_impact":
                        return AudioEvents.ui_superweapon_moab_impact;
                    // Unknown input never throws; it yields Identifier.Invalid. A misspelt or
                    // unregistered path therefore surfaces as that value, and the caller has to
                    // test for it.
                    default:
                        return Identifier.Invalid;
                }
            }
        }
		
		/// <summary>
		/// The field initializers run in textual order as part of the class's static
		/// initialization, which completes before any field is read. The first GetIdentifier call
		/// that reaches a case therefore always sees a built value. If the Identifier constructor
		/// were to throw for any entry, the whole type initialization would fail, and later
		/// accesses to AudioEvents would raise TypeInitializationException.
		/// </summary>
		public static readonly Identifier air_infantry_off_attack = new Identifier("event:/Combat/Attack/air_infantry_off_attack", "41bdb6f0-d6da-491c-a95b-7d3923a26d16");
		public static readonly Identifier air_structure_off_attack = new Identifier("event:/Combat/Attack/air_structure_off_attack", "f338b8d7-678e-4bdf-a1eb-64ca33812f20");
		public static readonly Identifier air_vehicle_off_attack = new Identifier("event:/Combat/Attack/air_vehicle_off_attack", "51f36d84-c687-44c8-aaad-ccda76477b17");
		public static readonly Identifier inf_infantry_def_attack = new Identifier("event:/Combat/Attack/inf_infantry_def_attack", "529f0d2b-d5cf-4e70-ba9c-049aee1ab38f");
		public static readonly Identifier inf_infantry_off_attack = new Identifier("event:/Combat/Attack/inf_infantry_off_attack", "7445c067-d790-4f38-93e6-910197f0d1b6");
		public static readonly Identifier inf_structure_off_attack = new Identifier("event:/Combat/Attack/inf_structure_off_attack", "ab7d533d-566d-48b3-82e4-6eedc9c61607");
		public static readonly Identifier inf_vehicle_def_attack = new Identifier("event:/Combat/Attack/inf_vehicle_def_attack", "45dba351-158d-4d36-b877-7251f9b01661");
		public static readonly Identifier infm_infantry_def_attack = new Identifier("event:/Combat/Attack/infm_infantry_def_attack", "288d6e0e-2fd2-4c9a-b403-62ed8a3ea7ac");
		public static readonly Identifier infm_vehicle_def_attack = new Identifier("event:/Combat/Attack/infm_vehicle_def_attack", "f1dfdf9e-5df9-4f1e-8a85-0608f7688224");
		public static readonly Identifier str_air_def_attack = new Identifier("event:/Combat/Attack/str_air_def_attack", "8ed1986c-5445-4aa4-8a15-2c1dacb1eda1");
		public static readonly Identifier str_infantry_def_attack = new Identifier("event:/Combat/Attack/str_infantry_def_attack", "bfed8437-0b44-4361-ba55-ed21902d1ced");
		public static readonly Identifier str_vehicle_def_attack = new Identifier("event:/Combat/Attack/str_vehicle_def_attack", "dbd44738-6c96-46c1-9000-b53c35962b5d");
		public static readonly Identifier veh_infantry_off_attack = new Identifier("event:/Combat/Attack/veh_infantry_off_attack", "32f6de9f-f0f3-4d39-98c9-dd32f3b964f3");
		public static readonly Identifier veh_structure_off_attack = new Identifier("event:/Combat/Attack/veh_structure_off_attack", "056e5073-6e01-431d-b27d-4e6c8b8cd812");
		public static readonly Identifier veh_vehicle_off_attack = new Identifier("event:/Combat/Attack/veh_vehicle_off_attack", "8912327d-8f0a-4966-838b-166c8db4fc81");
		/// <summary>
		/// Each field pairs a path with a GUID string. The GUID is an opaque literal passed
		/// straight to the constructor and is not parsed or checked in this class.
		/// </summary>
		public static readonly Identifier explosion_heavy = new Identifier("event:/Combat/Explosion/explosion_heavy", "17322b5e-e705-4b83-973b-139b1d239036");
		public static readonly Identifier explosion_medium = new Identifier("event:/Combat/Explosion/explosion_medium", "9bed82a9-5f27-469f-be30-7d4472430e79");
		/// <summary>
		/// The first constructor argument of each field equals the case label that returns it.
		/// Editing a path inside a field leaves the matching case label unchanged, so the old label
		/// would then return an Identifier carrying the new path.
		/// </summary>
		public static readonly Identifier inf_cheer = new Identifier("event:/Combat/inf_cheer", "7fa6aa7f-a3fe-4f7b-8f56-48993505adea");
		public static readonly Identifier inf_die = new Identifier("event:/Combat/inf_die", "ac982bb7-f7f4-4b70-8c9a-7695f136d95e");
		/// <summary>
		/// Renaming a field means also changing its return statement in GetIdentifier.
		/// oldIdentifier does not reference fields, so it is unaffected by a rename.
		/// </summary>
		public static readonly Identifier air_infantry_off_move = new Identifier("event:/Combat/Movement/air_infantry_off_move", "d9b945ad-68ed-4f0b-a457-f6b737c4ebc5");
		public static readonly Identifier air_structure_off_move = new Identifier("event:/Combat/Movement/air_structure_off_move", "370d5d30-a215-4fa4-b1c3-00e59fc0a023");
		public static readonly Identifier air_vehicle_off_move = new Identifier("event:/Combat/Movement/air_vehicle_off_move", "8f53c8ec-da87-492a-8dd5-a3bb5596b41e");
		public static readonly Identifier inf_move = new Identifier("event:/Combat/Movement/inf_move", "33bbba8f-b300-4cbd-809c-d1d1667b1bde");
		public static readonly Identifier veh_infantry_def_move = new Identifier("event:/Combat/Movement/veh_infantry_def_move", "892ac60c-4b3d-4b24-bf37-bc3e5e4f41f0");
		public static readonly Identifier veh_infantry_off_move = new Identifier("event:/Combat/Movement/veh_infantry_off_move", "7524d091-e17c-4568-a9d0-0b89a93ccca7");
		public static readonly Identifier veh_vehicle_def_move = new Identifier("event:/Combat/Movement/veh_vehicle_def_move", "fa0b3465-62fd-4a9b-82f2-05de90a2d213");
		public static readonly Identifier veh_vehicle_off_move = new Identifier("event:/Combat/Movement/veh_vehicle_off_move", "0557c5c0-1831-461e-90bc-cfe68a9b50a2");
		/// <summary>
		/// The GUID literals here are repeated verbatim in oldIdentifier. Changing a GUID in only
		/// one place makes the Identifier handed out depend on Version.UseOldVersion.
		/// </summary>
		public static readonly Identifier tactical_emp = new Identifier("event:/Combat/Tactical/tactical_emp", "57103c11-75ce-4166-b6df-4af7fb7faae0");
		public static readonly Identifier tactical_final_damage = new Identifier("event:/Combat/Tactical/tactical_final_damage", "262c3a0b-8991-4256-bd2b-8916c5386850");
		public static readonly Identifier tactical_heal = new Identifier("event:/Combat/Tactical/tactical_heal", "b3cbf9b3-af9f-4fca-ac6c-d56ef78f92a4");
		public static readonly Identifier tactical_heavy_damage = new Identifier("event:/Combat/Tactical/tactical_heavy_damage", "c162fd38-2fa6-486b-ba31-e40b3e3d538c");
		public static readonly Identifier tactical_medium_damage = new Identifier("event:/Combat/Tactical/tactical_medium_damage", "0309ddbe-ca48-47f5-a7f1-020eef268ebb");
		/// <summary>
		/// This field's path has no subfolder under Combat, which matches its case label in both
		/// switches.
		/// </summary>
		public static readonly Identifier veh_heli_pickup = new Identifier("event:/Combat/veh_heli_pickup", "48af4a46-99f4-4f51-9fed-9d79a39a42d6");
		/// <summary>
		/// Environment fields follow the same pattern: one path literal and one GUID literal. Each
		/// is created once during type initialization.
		/// </summary>
		public static readonly Identifier env_base_expansion_explosion = new Identifier("event:/Environment/env_base_expansion_explosion", "3ef33127-cb78-4847-8f0f-b1552548f56a");
		public static readonly Identifier env_combat_distant = new Identifier("event:/Environment/env_combat_distant", "d87537e0-d4da-4816-bebb-4cd268d3d74c");
		public static readonly Identifier env_forest = new Identifier("event:/Environment/env_forest", "f8b040f9-fd98-4c31-a4b2-8f72fc625d32");
		public static readonly Identifier env_height_noise = new Identifier("event:/Environment/env_height_noise", "7ab8f4ce-e93a-43cf-ad40-4e20f8d20500");
		public static readonly Identifier env_setting = new Identifier("event:/Environment/env_setting", "f777f2d3-5736-4405-9ceb-bfd2c321291d");
		public static readonly Identifier env_water = new Identifier("event:/Environment/env_water", "f3254520-c02b-469f-9ec4-3d6f1b4b10b7");
		/// <summary>
		/// Music fields are built during type initialization like all the others. Nothing here
		/// loads or plays them; they only carry the two strings handed to the constructor.
		/// </summary>
		public static readonly Identifier package1_music_intro = new Identifier("event:/Music/package1_music_intro", "c545fd8f-78ad-4358-bdfe-9fed1cb36bb1");
		public static readonly Identifier package1_music_l = new Identifier("event:/Music/package1_music_l", "a6e52887-e4c7-407f-bd75-e11d4cf6f183");
		public static readonly Identifier package2_music_h = new Identifier("event:/Music/package2_music_h", "410387a7-8327-4b39-9794-aae48c0b383c");
		public static readonly Identifier package2_music_l = new Identifier("event:/Music/package2_music_l", "27cf680b-a204-4eda-9b5d-44e0ba54f268");
		/// <summary>
		/// UI/2D fields. The field name mirrors the last path segment only by convention. The
		/// compiler checks neither the name nor the path against the case label, so a copy-paste
		/// slip would compile.
		/// </summary>
		public static readonly Identifier ui_building_select_economy = new Identifier("event:/UI/2D/ui_building_select_economy", "2fa7f021-033e-4e7e-aa57-4c7ff7ebffc3");
		public static readonly Identifier ui_building_select_environment = new Identifier("event:/UI/2D/ui_building_select_environment", "98f0741b-41e8-414a-a03a-2e7a43039caf");
		public static readonly Identifier ui_building_select_large_buildings = new Identifier("event:/UI/2D/ui_building_select_large_buildings", "c1ba4769-a7ff-4726-b2a3-29766ba8a1b8");
		public static readonly Identifier ui_building_select_military = new Identifier("event:/UI/2D/ui_building_select_military", "6c479b72-cc13-4a87-bd39-f3897ab9fe39");
		public static readonly Identifier ui_building_select_other = new Identifier("event:/UI/2D/ui_building_select_other", "47fee51e-ddf2-4921-8c32-37262a5b410e");
		public static readonly Identifier ui_button_click = new Identifier("event:/UI/2D/ui_button_click", "804f7530-2230-4c31-9423-1462c66841d8");
		public static readonly Identifier ui_cancel = new Identifier("event:/UI/2D/ui_cancel", "a461319f-481c-45ac-847f-f572b163da18");
		public static readonly Identifier ui_combat_play_out_tactical = new Identifier("event:/UI/2D/ui_combat_play_out_tactical", "754c799d-4e31-4a1b-88cf-f0ffb4c9875b");
		public static readonly Identifier ui_combat_select_new_card = new Identifier("event:/UI/2D/ui_combat_select_new_card", "f398fb79-fb33-4e24-bb83-e22e26356507");
		public static readonly Identifier ui_combat_select_same_card = new Identifier("event:/UI/2D/ui_combat_select_same_card", "c33ff136-981f-457d-bb62-0cbe7546d484");
		public static readonly Identifier ui_combat_use_oneshot_item = new Identifier("event:/UI/2D/ui_combat_use_oneshot_item", "fe99385e-2437-4c3b-8887-ea9f4ae73aff");
		public static readonly Identifier ui_combat_use_targeted_item = new Identifier("event:/UI/2D/ui_combat_use_targeted_item", "b90d6b62-b90d-4741-96b2-2302d39303d6");
		public static readonly Identifier ui_confirm = new Identifier("event:/UI/2D/ui_confirm", "fcb1624a-f9e8-406e-b344-9eb050ca5b00");
		public static readonly Identifier ui_counter = new Identifier("event:/UI/2D/ui_counter", "9919d8a1-292a-498c-a56d-3ea7835848d5");
		public static readonly Identifier ui_error = new Identifier("event:/UI/2D/ui_error", "54d7c4c7-be1c-4915-9520-e1b59c4c64b2");
		public static readonly Identifier ui_generic_window_open = new Identifier("event:/UI/2D/ui_generic_window_open", "b6561a2d-70e6-49be-9ceb-d4c07583c763");
		public static readonly Identifier ui_jingle_alliance_created_or_joined = new Identifier("event:/UI/2D/ui_jingle_alliance_created_or_joined", "479b9287-714d-4d2e-9db2-c16e1f2fe2b6");
		public static readonly Identifier ui_jingle_alliance_left = new Identifier("event:/UI/2D/ui_jingle_alliance_left", "c1e5eedd-9150-4bc5-8883-97a7f05c72fa");
		public static readonly Identifier ui_jingle_battle_report_concede = new Identifier("event:/UI/2D/ui_jingle_battle_report_concede", "697505a7-30d1-4fd5-b790-46bfc603191c");
		public static readonly Identifier ui_jingle_battle_report_failure = new Identifier("event:/UI/2D/ui_jingle_battle_report_failure", "30992042-e27c-4aaa-8a3b-bdb6104858bd");
		public static readonly Identifier ui_jingle_battle_report_success = new Identifier("event:/UI/2D/ui_jingle_battle_report_success", "3f9a73ba-69c7-473a-a8f9-1a3061cd5403");
		public static readonly Identifier ui_jingle_level_up = new Identifier("event:/UI/2D/ui_jingle_level_up", "85c98823-f64d-4215-9f9a-c7a6f859440c");
		public static readonly Identifier ui_jingle_speed_up_for_diamonds = new Identifier("event:/UI/2D/ui_jingle_speed_up_for_diamonds", "2287a22d-526c-441c-b98b-fa31fd2bcbea");
		public static readonly Identifier ui_message_received = new Identifier("event:/UI/2D/ui_message_received", "7b41bbd5-9dfa-480d-8eeb-45c8a2394964");
		public static readonly Identifier ui_message_sent = new Identifier("event:/UI/2D/ui_message_sent", "923e30a3-3202-40a2-bddb-3ea34cf0bff7");
		public static readonly Identifier ui_mission_completed = new Identifier("event:/UI/2D/ui_mission_completed", "6d608431-ae8b-4be4-a500-8da9017a64a8");
		public static readonly Identifier ui_mission_received = new Identifier("event:/UI/2D/ui_mission_received", "a2358c0a-d20f-41c9-964e-ad7d6135c6ca");
		public static readonly Identifier ui_nuclear_power_finished = new Identifier("event:/UI/2D/ui_nuclear_power_finished", "f4d837e6-a99a-4416-9d36-a7e77e8caa44");
		public static readonly Identifier ui_nuclear_power_ready = new Identifier("event:/UI/2D/ui_nuclear_power_ready", "a35cec7e-c991-419e-813a-61551e4bb147");
		public static readonly Identifier ui_nuclear_power_start = new Identifier("event:/UI/2D/ui_nuclear_power_start", "59f577c8-05e1-4dca-ac4a-634499c76636");
		public static readonly Identifier ui_poi_conquered = new Identifier("event:/UI/2D/ui_poi_conquered", "dcd83cf9-4e74-4162-aba4-e582e0caf096");
		public static readonly Identifier ui_poi_lost = new Identifier("event:/UI/2D/ui_poi_lost", "6d93f965-7a73-4d89-878b-c14b6ddedb39");
		public static readonly Identifier ui_region_attack = new Identifier("event:/UI/2D/ui_region_attack", "b9495046-60ae-46df-8143-5344354de351");
		public static readonly Identifier ui_region_camp_found = new Identifier("event:/UI/2D/ui_region_camp_found", "22cfda37-5408-4e7d-a0f8-b0a039bd7756");
		public static readonly Identifier ui_region_scan = new Identifier("event:/UI/2D/ui_region_scan", "8b585af8-4867-43df-a0fd-e7accf66f748");
		public static readonly Identifier ui_research_finished = new Identifier("event:/UI/2D/ui_research_finished", "58063a15-e2b5-4d2b-ab79-836f26c408c1");
		public static readonly Identifier ui_research_start = new Identifier("event:/UI/2D/ui_research_start", "a748d634-3d65-4ed2-9df6-7350a8a7f996");
		public static readonly Identifier ui_resource_collect_army = new Identifier("event:/UI/2D/ui_resource_collect_army", "3ffe9c26-6b65-4fe3-8b8f-d36de679b69c");
		public static readonly Identifier ui_resource_collect_diamonds = new Identifier("event:/UI/2D/ui_resource_collect_diamonds", "6d4ca105-1e21-4ab2-a15b-4be3aaab5447");
		public static readonly Identifier ui_resource_collect_energy = new Identifier("event:/UI/2D/ui_resource_collect_energy", "3de96ba5-a60b-464e-8f23-79f866b8573c");
		public static readonly Identifier ui_resource_collect_fuel = new Identifier("event:/UI/2D/ui_resource_collect_fuel", "065e1b62-aee3-425f-b1e4-1ef3db8bf267");
		public static readonly Identifier ui_resource_collect_metal = new Identifier("event:/UI/2D/ui_resource_collect_metal", "d7f3fe04-b5f4-45e6-8f6d-c7d9db8ad607");
		public static readonly Identifier ui_resource_collect_start = new Identifier("event:/UI/2D/ui_resource_collect_start", "d138ad0c-9045-425a-9de4-8b216911e264");
		public static readonly Identifier ui_resource_collect_tactical_weapon = new Identifier("event:/UI/2D/ui_resource_collect_tactical_weapon", "b4124f4e-4c0d-42b7-9e78-9b0f0e6937e4");
		public static readonly Identifier ui_resource_collect_xp = new Identifier("event:/UI/2D/ui_resource_collect_xp", "686286a7-b013-478c-a0d0-8d7e0f263399");
		public static readonly Identifier ui_resource_coolant = new Identifier("event:/UI/2D/ui_resource_coolant", "0f24f900-9e69-4c92-b3d2-83d04b8448e1");
		public static readonly Identifier ui_superweapon_moab_launch = new Identifier("event:/UI/2D/ui_superweapon_moab_launch", "4f6df788-5157-428c-8745-25a1c46f6fe0");
		public static readonly Identifier ui_superweapon_select = new Identifier("event:/UI/2D/ui_superweapon_select", "a1100e4e-8973-4210-9ba4-b095cfc318cf");
		public static readonly Identifier ui_transition = new Identifier("event:/UI/2D/ui_transition", "51d13173-e1bb-4f12-81ab-f0c5bcf53393");
		/// <summary>
		/// UI/3D fields. Together with the UI/2D block, these complete the set that GetIdentifier
		/// can return.
		/// </summary>
		public static readonly Identifier ui_base_spawn = new Identifier("event:/UI/3D/ui_base_spawn", "bc28db68-4fd0-445a-9fb5-f00753884f2f");
		public static readonly Identifier ui_base_support_spawn = new Identifier("event:/UI/3D/ui_base_support_spawn", "3cc382a7-0f4a-4302-b2be-e1cfd45bab20");
		public static readonly Identifier ui_building_construction_finished = new Identifier("event:/UI/3D/ui_building_construction_finished", "dabe200d-09d5-453d-b2bb-39cfd1e99993");
		public static readonly Identifier ui_building_construction_start = new Identifier("event:/UI/3D/ui_building_construction_start", "576ff0ac-3fd9-4d83-9703-7e2e325b424f");
		public static readonly Identifier ui_building_drag = new Identifier("event:/UI/3D/ui_building_drag", "ba91c764-97e3-4d4d-9737-bab972714900");
		public static readonly Identifier ui_building_drop = new Identifier("event:/UI/3D/ui_building_drop", "586673f9-1689-4204-b4fe-4d2d9d9ade3e");
		public static readonly Identifier ui_building_upgrade_finished = new Identifier("event:/UI/3D/ui_building_upgrade_finished", "c9662b59-7cb0-44b2-90b0-6695f47f5ea0");
		public static readonly Identifier ui_building_upgrade_power = new Identifier("event:/UI/3D/ui_building_upgrade_power", "eacaa750-9952-4c54-a66f-41b082e118d9");
		public static readonly Identifier ui_building_upgrade_start = new Identifier("event:/UI/3D/ui_building_upgrade_start", "d8ef2582-f90b-4be8-9b09-465380f86dda");
		public static readonly Identifier ui_combat_pickup_unit = new Identifier("event:/UI/3D/ui_combat_pickup_unit", "a7799a3c-bcb9-45e6-927b-3b99d0958f72");
		public static readonly Identifier ui_combat_place_aircraft = new Identifier("event:/UI/3D/ui_combat_place_aircraft", "38bd2f87-178a-4906-83f5-fe2c62b36693");
		public static readonly Identifier ui_combat_place_unit = new Identifier("event:/UI/3D/ui_combat_place_unit", "0f8467b6-671c-4211-856a-c535922cd86f");
		public static readonly Identifier ui_combat_place_vehicle = new Identifier("event:/UI/3D/ui_combat_place_vehicle", "a2dc6a69-8946-4e4e-8d2e-348f3d5d2189");
		/// <summary>
		/// Last stored field. A new field added after it still initializes before any lookup, since
		/// all static field initializers finish as one step.
		/// </summary>
		public static readonly Identifier ui_superweapon_moab_impact = new Identifier("event:/UI/3D/ui_superweapon_moab_impact", "b74e4646-55b4-4d96-9a9a-a2cab04342ab");
		
        /// <summary>
        /// Public, so it can be called directly whatever the flag says. It reads none of the stored
        /// fields. Instead, each matching case constructs a new Identifier from literals that
        /// repeat the path and GUID of the field with the same name. Repeated calls with the same
        /// path therefore build a new value each time, where GetIdentifier's other branch returns
        /// the stored field.
        /// </summary>
        public static Identifier oldIdentifier(string _sEventName){
            // Matching follows the same rules as in GetIdentifier: exact, case-sensitive, ordinal
            // comparison, with null falling to default. The keys listed here are the same set as
            // in GetIdentifier's switch.
            switch (_sEventName) {
                // Both constructor arguments are duplicated literals. For the path argument, the
                // first literal is the case label itself, so the label and the built path agree by
                // construction here.
                case "event:/Combat/Attack/air_infantry_off_attack":
                    return new Identifier("event:/Combat/Attack/air_infantry_off_attack", "41bdb6f0-d6da-491c-a95b-7d3923a26d16");
                case "event:/Combat/Attack/air_structure_off_attack":
                    return new Identifier("event:/Combat/Attack/air_structure_off_attack", "f338b8d7-678e-4bdf-a1eb-64ca33812f20");
                case "event:/Combat/Attack/air_vehicle_off_attack":
                    return new Identifier("event:/Combat/Attack/air_vehicle_off_attack", "51f36d84-c687-44c8-aaad-ccda76477b17");
                case "event:/Combat/Attack/inf_infantry_def_attack":
                    return new Identifier("event:/Combat/Attack/inf_infantry_def_attack", "529f0d2b-d5cf-4e70-ba9c-049aee1ab38f");
                case "event:/Combat/Attack/inf_infantry_off_attack":
                    return new Identifier("event:/Combat/Attack/inf_infantry_off_attack", "7445c067-d790-4f38-93e6-910197f0d1b6");
                case "event:/Combat/Attack/inf_structure_off_attack":
                    return new Identifier("event:/Combat/Attack/inf_structure_off_attack", "ab7d533d-566d-48b3-82e4-6eedc9c61607");
                case "event:/Combat/Attack/inf_vehicle_def_attack":
                    return new Identifier("event:/Combat/Attack/inf_vehicle_def_attack", "45dba351-158d-4d36-b877-7251f9b01661");
                case "event:/Combat/Attack/infm_infantry_def_attack":
                    return new Identifier("event:/Combat/Attack/infm_infantry_def_attack", "288d6e0e-2fd2-4c9a-b403-62ed8a3ea7ac");
                case "event:/Combat/Attack/infm_vehicle_def_attack":
                    return new Identifier("event:/Combat/Attack/infm_vehicle_def_attack", "f1dfdf9e-5df9-4f1e-8a85-0608f7688224");
                case "event:/Combat/Attack/str_air_def_attack":
                    return new Identifier("event:/Combat/Attack/str_air_def_attack", "8ed1986c-5445-4aa4-8a15-2c1dacb1eda1");
                case "event:/Combat/Attack/str_infantry_def_attack":
                    return new Identifier("event:/Combat/Attack/str_infantry_def_attack", "bfed8437-0b44-4361-ba55-ed21902d1ced");
                case "event:/Combat/Attack/str_vehicle_def_attack":
                    return new Identifier("event:/Combat/Attack/str_vehicle_def_attack", "dbd44738-6c96-46c1-9000-b53c35962b5d");
                case "event:/Combat/Attack/veh_infantry_off_attack":
                    return new Identifier("event:/Combat/Attack/veh_infantry_off_attack", "32f6de9f-f0f3-4d39-98c9-dd32f3b964f3");
                case "event:/Combat/Attack/veh_structure_off_attack":
                    return new Identifier("event:/Combat/Attack/veh_structure_off_attack", "056e5073-6e01-431d-b27d-4e6c8b8cd812");
                case "event:/Combat/Attack/veh_vehicle_off_attack":
                    return new Identifier("event:/Combat/Attack/veh_vehicle_off_attack", "8912327d-8f0a-4966-838b-166c8db4fc81");
                // Explosion entries. Each returns a freshly constructed value whose contents equal
                // the stored field of the same name.
                case "event:/Combat/Explosion/explosion_heavy":
                    return new Identifier("event:/Combat/Explosion/explosion_heavy", "17322b5e-e705-4b83-973b-139b1d239036");
                case "event:/Combat/Explosion/explosion_medium":
                    return new Identifier("event:/Combat/Explosion/explosion_medium", "9bed82a9-5f27-469f-be30-7d4472430e79");
                // Paths directly under event:/Combat. Again, the missing subfolder is part of the
                // exact key.
                case "event:/Combat/inf_cheer":
                    return new Identifier("event:/Combat/inf_cheer", "7fa6aa7f-a3fe-4f7b-8f56-48993505adea");
                case "event:/Combat/inf_die":
                    return new Identifier("event:/Combat/inf_die", "ac982bb7-f7f4-4b70-8c9a-7695f136d95e");
                // Movement entries. A GUID edit here has to be copied to the matching field
                // declaration, and the reverse also holds.
                case "event:/Combat/Movement/air_infantry_off_move":
                    return new Identifier("event:/Combat/Movement/air_infantry_off_move", "d9b945ad-68ed-4f0b-a457-f6b737c4ebc5");
                case "event:/Combat/Movement/air_structure_off_move":
                    return new Identifier("event:/Combat/Movement/air_structure_off_move", "370d5d30-a215-4fa4-b1c3-00e59fc0a023");
                case "event:/Combat/Movement/air_vehicle_off_move":
                    return new Identifier("event:/Combat/Movement/air_vehicle_off_move", "8f53c8ec-da87-492a-8dd5-a3bb5596b41e");
                case "event:/Combat/Movement/inf_move":
                    return new Identifier("event:/Combat/Movement/inf_move", "33bbba8f-b300-4cbd-809c-d1d1667b1bde");
                case "event:/Combat/Movement/veh_infantry_def_move":
                    return new Identifier("event:/Combat/Movement/veh_infantry_def_move", "892ac60c-4b3d-4b24-bf37-bc3e5e4f41f0");
                case "event:/Combat/Movement/veh_infantry_off_move":
                    return new Identifier("event:/Combat/Movement/veh_infantry_off_move", "7524d091-e17c-4568-a9d0-0b89a93ccca7");
                case "event:/Combat/Movement/veh_vehicle_def_move":
                    return new Identifier("event:/Combat/Movement/veh_vehicle_def_move", "fa0b3465-62fd-4a9b-82f2-05de90a2d213");
                case "event:/Combat/Movement/veh_vehicle_off_move":
                    return new Identifier("event:/Combat/Movement/veh_vehicle_off_move", "0557c5c0-1831-461e-90bc-cfe68a9b50a2");
                // Tactical entries. Construction happens on every hit, so a caller that looks up
                // the same tactical event often runs the Identifier constructor each time.
                case "event:/Combat/Tactical/tactical_emp":
                    return new Identifier("event:/Combat/Tactical/tactical_emp", "57103c11-75ce-4166-b6df-4af7fb7faae0");
                case "event:/Combat/Tactical/tactical_final_damage":
                    return new Identifier("event:/Combat/Tactical/tactical_final_damage", "262c3a0b-8991-4256-bd2b-8916c5386850");
                case "event:/Combat/Tactical/tactical_heal":
                    return new Identifier("event:/Combat/Tactical/tactical_heal", "b3cbf9b3-af9f-4fca-ac6c-d56ef78f92a4");
                case "event:/Combat/Tactical/tactical_heavy_damage":
                    return new Identifier("event:/Combat/Tactical/tactical_heavy_damage", "c162fd38-2fa6-486b-ba31-e40b3e3d538c");
                case "event:/Combat/Tactical/tactical_medium_damage":
                    return new Identifier("event:/Combat/Tactical/tactical_medium_damage", "0309ddbe-ca48-47f5-a7f1-020eef268ebb");
                // Sorted after the Tactical folder for the same reason as in GetIdentifier.
                case "event:/Combat/veh_heli_pickup":
                    return new Identifier("event:/Combat/veh_heli_pickup", "48af4a46-99f4-4f51-9fed-9d79a39a42d6");
                // Environment entries, same literals as the Environment field block.
                case "event:/Environment/env_base_expansion_explosion":
                    return new Identifier("event:/Environment/env_base_expansion_explosion", "3ef33127-cb78-4847-8f0f-b1552548f56a");
                case "event:/Environment/env_combat_distant":
                    return new Identifier("event:/Environment/env_combat_distant", "d87537e0-d4da-4816-bebb-4cd268d3d74c");
                case "event:/Environment/env_forest":
                    return new Identifier("event:/Environment/env_forest", "f8b040f9-fd98-4c31-a4b2-8f72fc625d32");
                case "event:/Environment/env_height_noise":
                    return new Identifier("event:/Environment/env_height_noise", "7ab8f4ce-e93a-43cf-ad40-4e20f8d20500");
                case "event:/Environment/env_setting":
                    return new Identifier("event:/Environment/env_setting", "f777f2d3-5736-4405-9ceb-bfd2c321291d");
                case "event:/Environment/env_water":
                    return new Identifier("event:/Environment/env_water", "f3254520-c02b-469f-9ec4-3d6f1b4b10b7");
                // Music entries. The switch treats them like every other key; no case has extra
                // logic.
                case "event:/Music/package1_music_intro":
                    return new Identifier("event:/Music/package1_music_intro", "c545fd8f-78ad-4358-bdfe-9fed1cb36bb1");
                case "event:/Music/package1_music_l":
                    return new Identifier("event:/Music/package1_music_l", "a6e52887-e4c7-407f-bd75-e11d4cf6f183");
                case "event:/Music/package2_music_h":
                    return new Identifier("event:/Music/package2_music_h", "410387a7-8327-4b39-9794-aae48c0b383c");
                case "event:/Music/package2_music_l":
                    return new Identifier("event:/Music/package2_music_l", "27cf680b-a204-4eda-9b5d-44e0ba54f268");
                // UI/2D entries. Adding one requires a label here and a matching label, field and
                // return in GetIdentifier, or the two branches will disagree for that path.
                case "event:/UI/2D/ui_building_select_economy":
                    return new Identifier("event:/UI/2D/ui_building_select_economy", "2fa7f021-033e-4e7e-aa57-4c7ff7ebffc3");
                case "event:/UI/2D/ui_building_select_environment":
                    return new Identifier("event:/UI/2D/ui_building_select_environment", "98f0741b-41e8-414a-a03a-2e7a43039caf");
                case "event:/UI/2D/ui_building_select_large_buildings":
                    return new Identifier("event:/UI/2D/ui_building_select_large_buildings", "c1ba4769-a7ff-4726-b2a3-29766ba8a1b8");
                case "event:/UI/2D/ui_building_select_military":
                    return new Identifier("event:/UI/2D/ui_building_select_military", "6c479b72-cc13-4a87-bd39-f3897ab9fe39");
                case "event:/UI/2D/ui_building_select_other":
                    return new Identifier("event:/UI/2D/ui_building_select_other", "47fee51e-ddf2-4921-8c32-37262a5b410e");
                case "event:/UI/2D/ui_button_click":
                    return new Identifier("event:/UI/2D/ui_button_click", "804f7530-2230-4c31-9423-1462c66841d8");
                case "event:/UI/2D/ui_cancel":
                    return new Identifier("event:/UI/2D/ui_cancel", "a461319f-481c-45ac-847f-f572b163da18");
                case "event:/UI/2D/ui_combat_play_out_tactical":
                    return new Identifier("event:/UI/2D/ui_combat_play_out_tactical", "754c799d-4e31-4a1b-88cf-f0ffb4c9875b");
                case "event:/UI/2D/ui_combat_select_new_card":
                    return new Identifier("event:/UI/2D/ui_combat_select_new_card", "f398fb79-fb33-4e24-bb83-e22e26356507");
                case "event:/UI/2D/ui_combat_select_same_card":
                    return new Identifier("event:/UI/2D/ui_combat_select_same_card", "c33ff136-981f-457d-bb62-0cbe7546d484");
                case "event:/UI/2D/ui_combat_use_oneshot_item":
                    return new Identifier("event:/UI/2D/ui_combat_use_oneshot_item", "fe99385e-2437-4c3b-8887-ea9f4ae73aff");
                case "event:/UI/2D/ui_combat_use_targeted_item":
                    return new Identifier("event:/UI/2D/ui_combat_use_targeted_item", "b90d6b62-b90d-4741-96b2-2302d39303d6");
                case "event:/UI/2D/ui_confirm":
                    return new Identifier("event:/UI/2D/ui_confirm", "fcb1624a-f9e8-406e-b344-9eb050ca5b00");
                case "event:/UI/2D/ui_counter":
                    return new Identifier("event:/UI/2D/ui_counter", "9919d8a1-292a-498c-a56d-3ea7835848d5");
                case "event:/UI/2D/ui_error":
                    return new Identifier("event:/UI/2D/ui_error", "54d7c4c7-be1c-4915-9520-e1b59c4c64b2");
                case "event:/UI/2D/ui_generic_window_open":
                    return new Identifier("event:/UI/2D/ui_generic_window_open", "b6561a2d-70e6-49be-9ceb-d4c07583c763");
                case "event:/UI/2D/ui_jingle_alliance_created_or_joined":
                    return new Identifier("event:/UI/2D/ui_jingle_alliance_created_or_joined", "479b9287-714d-4d2e-9db2-c16e1f2fe2b6");
                case "event:/UI/2D/ui_jingle_alliance_left":
                    return new Identifier("event:/UI/2D/ui_jingle_alliance_left", "c1e5eedd-9150-4bc5-8883-97a7f05c72fa");
                case "event:/UI/2D/ui_jingle_battle_report_concede":
                    return new Identifier("event:/UI/2D/ui_jingle_battle_report_concede", "697505a7-30d1-4fd5-b790-46bfc603191c");
                case "event:/UI/2D/ui_jingle_battle_report_failure":
                    return new Identifier("event:/UI/2D/ui_jingle_battle_report_failure", "30992042-e27c-4aaa-8a3b-bdb6104858bd");
                case "event:/UI/2D/ui_jingle_battle_report_success":
                    return new Identifier("event:/UI/2D/ui_jingle_battle_report_success", "3f9a73ba-69c7-473a-a8f9-1a3061cd5403");
                case "event:/UI/2D/ui_jingle_level_up":
                    return new Identifier("event:/UI/2D/ui_jingle_level_up", "85c98823-f64d-4215-9f9a-c7a6f859440c");
                case "event:/UI/2D/ui_jingle_speed_up_for_diamonds":
                    return new Identifier("event:/UI/2D/ui_jingle_speed_up_for_diamonds", "2287a22d-526c-441c-b98b-fa31fd2bcbea");
                case "event:/UI/2D/ui_message_received":
                    return new Identifier("event:/UI/2D/ui_message_received", "7b41bbd5-9dfa-480d-8eeb-45c8a2394964");
                case "event:/UI/2D/ui_message_sent":
                    return new Identifier("event:/UI/2D/ui_message_sent", "923e30a3-3202-40a2-bddb-3ea34cf0bff7");
                case "event:/UI/2D/ui_mission_completed":
                    return new Identifier("event:/UI/2D/ui_mission_completed", "6d608431-ae8b-4be4-a500-8da9017a64a8");
                case "event:/UI/2D/ui_mission_received":
                    return new Identifier("event:/UI/2D/ui_mission_received", "a2358c0a-d20f-41c9-964e-ad7d6135c6ca");
                case "event:/UI/2D/ui_nuclear_power_finished":
                    return new Identifier("event:/UI/2D/ui_nuclear_power_finished", "f4d837e6-a99a-4416-9d36-a7e77e8caa44");
                case "event:/UI/2D/ui_nuclear_power_ready":
                    return new Identifier("event:/UI/2D/ui_nuclear_power_ready", "a35cec7e-c991-419e-813a-61551e4bb147");
                case "event:/UI/2D/ui_nuclear_power_start":
                    return new Identifier("event:/UI/2D/ui_nuclear_power_start", "59f577c8-05e1-4dca-ac4a-634499c76636");
                case "event:/UI/2D/ui_poi_conquered":
                    return new Identifier("event:/UI/2D/ui_poi_conquered", "dcd83cf9-4e74-4162-aba4-e582e0caf096");
                case "event:/UI/2D/ui_poi_lost":
                    return new Identifier("event:/UI/2D/ui_poi_lost", "6d93f965-7a73-4d89-878b-c14b6ddedb39");
                case "event:/UI/2D/ui_region_attack":
                    return new Identifier("event:/UI/2D/ui_region_attack", "b9495046-60ae-46df-8143-5344354de351");
                case "event:/UI/2D/ui_region_camp_found":
                    return new Identifier("event:/UI/2D/ui_region_camp_found", "22cfda37-5408-4e7d-a0f8-b0a039bd7756");
                case "event:/UI/2D/ui_region_scan":
                    return new Identifier("event:/UI/2D/ui_region_scan", "8b585af8-4867-43df-a0fd-e7accf66f748");
                case "event:/UI/2D/ui_research_finished":
                    return new Identifier("event:/UI/2D/ui_research_finished", "58063a15-e2b5-4d2b-ab79-836f26c408c1");
                case "event:/UI/2D/ui_research_start":
                    return new Identifier("event:/UI/2D/ui_research_start", "a748d634-3d65-4ed2-9df6-7350a8a7f996");
                case "event:/UI/2D/ui_resource_collect_army":
                    return new Identifier("event:/UI/2D/ui_resource_collect_army", "3ffe9c26-6b65-4fe3-8b8f-d36de679b69c");
                case "event:/UI/2D/ui_resource_collect_diamonds":
                    return new Identifier("event:/UI/2D/ui_resource_collect_diamonds", "6d4ca105-1e21-4ab2-a15b-4be3aaab5447");
                case "event:/UI/2D/ui_resource_collect_energy":
                    return new Identifier("event:/UI/2D/ui_resource_collect_energy", "3de96ba5-a60b-464e-8f23-79f866b8573c");
                case "event:/UI/2D/ui_resource_collect_fuel":
                    return new Identifier("event:/UI/2D/ui_resource_collect_fuel", "065e1b62-aee3-425f-b1e4-1ef3db8bf267");
                case "event:/UI/2D/ui_resource_collect_metal":
                    return new Identifier("event:/UI/2D/ui_resource_collect_metal", "d7f3fe04-b5f4-45e6-8f6d-c7d9db8ad607");
                case "event:/UI/2D/ui_resource_collect_start":
                    return new Identifier("event:/UI/2D/ui_resource_collect_start", "d138ad0c-9045-425a-9de4-8b216911e264");
                case "event:/UI/2D/ui_resource_collect_tactical_weapon":
                    return new Identifier("event:/UI/2D/ui_resource_collect_tactical_weapon", "b4124f4e-4c0d-42b7-9e78-9b0f0e6937e4");
                case "event:/UI/2D/ui_resource_collect_xp":
                    return new Identifier("event:/UI/2D/ui_resource_collect_xp", "686286a7-b013-478c-a0d0-8d7e0f263399");
                case "event:/UI/2D/ui_resource_coolant":
                    return new Identifier("event:/UI/2D/ui_resource_coolant", "0f24f900-9e69-4c92-b3d2-83d04b8448e1");
                case "event:/UI/2D/ui_superweapon_moab_launch":
                    return new Identifier("event:/UI/2D/ui_superweapon_moab_launch", "4f6df788-5157-428c-8745-25a1c46f6fe0");
                case "event:/UI/2D/ui_superweapon_select":
                    return new Identifier("event:/UI/2D/ui_superweapon_select", "a1100e4e-8973-4210-9ba4-b095cfc318cf");
                case "event:/UI/2D/ui_transition":
                    return new Identifier("event:/UI/2D/ui_transition", "51d13173-e1bb-4f12-81ab-f0c5bcf53393");
                // UI/3D entries, ending the set of recognised keys for this switch.
                case "event:/UI/3D/ui_base_spawn":
                    return new Identifier("event:/UI/3D/ui_base_spawn", "bc28db68-4fd0-445a-9fb5-f00753884f2f");
                case "event:/UI/3D/ui_base_support_spawn":
                    return new Identifier("event:/UI/3D/ui_base_support_spawn", "3cc382a7-0f4a-4302-b2be-e1cfd45bab20");
                case "event:/UI/3D/ui_building_construction_finished":
                    return new Identifier("event:/UI/3D/ui_building_construction_finished", "dabe200d-09d5-453d-b2bb-39cfd1e99993");
                case "event:/UI/3D/ui_building_construction_start":
                    return new Identifier("event:/UI/3D/ui_building_construction_start", "576ff0ac-3fd9-4d83-9703-7e2e325b424f");
                case "event:/UI/3D/ui_building_drag":
                    return new Identifier("event:/UI/3D/ui_building_drag", "ba91c764-97e3-4d4d-9737-bab972714900");
                case "event:/UI/3D/ui_building_drop":
                    return new Identifier("event:/UI/3D/ui_building_drop", "586673f9-1689-4204-b4fe-4d2d9d9ade3e");
                case "event:/UI/3D/ui_building_upgrade_finished":
                    return new Identifier("event:/UI/3D/ui_building_upgrade_finished", "c9662b59-7cb0-44b2-90b0-6695f47f5ea0");
                case "event:/UI/3D/ui_building_upgrade_power":
                    return new Identifier("event:/UI/3D/ui_building_upgrade_power", "eacaa750-9952-4c54-a66f-41b082e118d9");
                case "event:/UI/3D/ui_building_upgrade_start":
                    return new Identifier("event:/UI/3D/ui_building_upgrade_start", "d8ef2582-f90b-4be8-9b09-465380f86dda");
                case "event:/UI/3D/ui_combat_pickup_unit":
                    return new Identifier("event:/UI/3D/ui_combat_pickup_unit", "a7799a3c-bcb9-45e6-927b-3b99d0958f72");
                case "event:/UI/3D/ui_combat_place_aircraft":
                    return new Identifier("event:/UI/3D/ui_combat_place_aircraft", "38bd2f87-178a-4906-83f5-fe2c62b36693");
                case "event:/UI/3D/ui_combat_place_unit":
                    return new Identifier("event:/UI/3D/ui_combat_place_unit", "0f8467b6-671c-4211-856a-c535922cd86f");
                case "event:/UI/3D/ui_combat_place_vehicle":
                    return new Identifier("event:/UI/3D/ui_combat_place_vehicle", "a2dc6a69-8946-4e4e-8d2e-348f3d5d2189");
                case "event:/UI/3D/ui_superweapon_moab_impact":
                    return new Identifier("event:/UI/3D/ui_superweapon_moab_impact", "b74e4646-55b4-4d96-9a9a-a2cab04342ab");
                // Same fallback as GetIdentifier, so a null, empty or unknown path gives
                // Identifier.Invalid on both branches.
                default:
                    return Identifier.Invalid;
            }
        }
        public static void DummyMethod(){}
		public static void DummyMethod2(){}
		/// <summary>
		/// NoInlining keeps every call a real call into this method, and NoOptimization stops the
		/// JIT from optimising its body. The counter update below therefore stays a separate,
		/// unmerged step each time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void DummyMethod3(){
			// This is the only state the method touches. Each call adds one to the static
			// VersionManager.ResetCounter, so the counter reflects how many times the method has
			// run since that field was last set elsewhere.
			VersionManager.ResetCounter++;
		}

        /// <summary>
        /// Internal, so only code in the same assembly can reach it. It takes no arguments, returns
        /// nothing and touches no field of this class.
        /// </summary>
        internal static void VersionChangeReset()
        {
            DummyMethod();
        }

        /// <summary>
        /// Internal hook with the same shape as VersionChangeReset. It calls DummyMethod2 and reads
        /// no fields of this class.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            DummyMethod2();
        }

        /// <summary>
        /// Internal hook that forwards to DummyMethod3, so each call raises
        /// VersionManager.ResetCounter by one. For example, three calls from a starting value of 5
        /// leave it at 8.
        /// </summary>
        internal static void VersionChangeInit()
        {
            DummyMethod3();
        }
    }
}
