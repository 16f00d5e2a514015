/*
 * Exposes four audio buses as static properties, each pairing a bus path with an identifier string
 * and resolving it through the shared sound manager.
 */
namespace Frontend.Sound
{
    using SyraLin.Sound;

    public static class AudioChannels
    {
        /// <summary>
        /// Each getter builds a new Identifier and calls GetChannel on every read, and nothing is
        /// cached here.
        /// </summary>
        public static IChannel SfxCombat => Manager.Instance.GetChannel(new Identifier("bus:/SFX_MenuVolumeControl/SFX/SFX_Diegetic/SFX_Combat", "3967a789-23a6-45e9-81d5-fe2ea48f4439"));

        public static IChannel Sfx => Manager.Instance.GetChannel(new Identifier("bus:/SFX_MenuVolumeControl/SFX", "588512b8-8070-42fc-b7c7-0c5cbf42c2ba"));

        public static IChannel Music => Manager.Instance.GetChannel(new Identifier("bus:/Music_MenuVolumeControl/Music", "d42258d6-4dca-40d0-aec3-db127ef4428a"));

        /// <summary>
        /// Uses the root bus path, which the other three paths sit beneath.
        /// </summary>
        public static IChannel Master => Manager.Instance.GetChannel(new Identifier("bus:/", "e684f723-5bc8-4cd9-a382-1c32833b50ce"));
    }
}
