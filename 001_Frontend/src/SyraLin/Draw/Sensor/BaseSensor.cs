using SyraLin.Draw.Sensor;
using SyraLin.Math;

namespace SyraLin.Draw.Sensor
{
    /// <summary>
    /// Abstract base class for all sensor types
    /// </summary>
    public abstract class BaseSensor
    {
        /// <summary>
        /// Update the sensor, usually each frame
        /// </summary>
        internal abstract void Update();
    }
}
