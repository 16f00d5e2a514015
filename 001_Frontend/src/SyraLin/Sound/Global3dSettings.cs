/*
 * Copies the FMOD core system's current Doppler scale, distance factor and rolloff scale into
 * m_Settings at construction; nothing here reads them later or writes them back.
 */
using FMOD;

namespace SyraLin.Sound
{
    public class Global3dSettings
    {
        public struct SSettings
        {
            public float DopplerScale;
            public float DistanceFactor;
            public float RollOffScale;
        }

        FMOD.System m_System;

        SSettings m_Settings;

        public Global3dSettings( FMOD.System _system )
        {
            m_System = _system;

            m_System.get3DSettings(out m_Settings.DopplerScale, out m_Settings.DistanceFactor, out m_Settings.RollOffScale);
        }
    }
}
