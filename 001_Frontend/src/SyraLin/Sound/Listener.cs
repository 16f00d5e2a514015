using SyraLin.Math;
using FMOD.Studio;

namespace SyraLin.Sound
{
    /// <summary>
    /// Copies position, velocity per second and orientation into FMOD Studio's listener on each Update.
    /// </summary>
    public class Listener
    {
        public interface IListenerPropertyModifierCarrier
        {
            FMOD.Studio.System PropertyModifier { get; }
        }

        FMOD.Studio.System PropertyModifier;

        FMOD.Studio._3D_ATTRIBUTES m_3DAttributes;

        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }

        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }

        public Listener(IListenerPropertyModifierCarrier _propertyModifierCarrier)
        {
            PropertyModifier = _propertyModifierCarrier.PropertyModifier;
        }

        public void Update(float _fDeltaTime)
        {
            m_3DAttributes.position.x = Position._X;
            m_3DAttributes.position.y = Position._Y;
            m_3DAttributes.position.z = Position._Z;

            // Velocity holds the move since the last update; it is divided by the frame time, so
            // FMOD gets units per second, e.g. 0.16 over 0.016 s gives 10 units/s.
            float perSecond = _fDeltaTime > 0f ? 1f / _fDeltaTime : 0f;
            m_3DAttributes.velocity.x = Velocity._X * perSecond;
            m_3DAttributes.velocity.y = Velocity._Y * perSecond;
            m_3DAttributes.velocity.z = Velocity._Z * perSecond;

            m_3DAttributes.forward.x = Forward._X;
            m_3DAttributes.forward.y = Forward._Y;
            m_3DAttributes.forward.z = Forward._Z;

            m_3DAttributes.up.x = Up._X;
            m_3DAttributes.up.y = Up._Y;
            m_3DAttributes.up.z = Up._Z;

            // Always writes listener 0, and a failed result is not returned to the caller.
            Manager.IsResultOk( PropertyModifier.setListenerAttributes( 0, m_3DAttributes ) );
        }
    }
}
