/*
 * Names an FMOD Studio item by a GUID plus a display name. Equality compares both
 * case-insensitively, and the hash uses only the GUID string. These stay consistent because
 * Guid.ToString gives the same lowercase text for any one GUID.
 */
using System;
using FMOD.Studio;

namespace SyraLin.Sound
{
    public struct Identifier
    {
        internal static void VersionChangeReset()
        {
            // No static state to put back.
        }

        internal static void VersionChangeRestart()
        {
            // No static state to put back.
        }

        internal static void VersionChangeInit()
        {
            // No static state to put back.
        }

        private string m_Name;

        public static readonly Identifier Invalid = new Identifier("Default/Invalid", "00000000-0000-0000-0000-000000000000");

        public string Name
        {
            get
            {
                // A null or empty name is looked up through Manager by the GUID string and stored
                // in m_Name on this instance, so later reads on it skip the lookup.
                return m_Name = string.IsNullOrEmpty(m_Name) ? Manager.Instance.GetSoundIdByGuid( IdString ).m_Name : m_Name;
            }
        }
        public Guid Id;
        public string IdString
        {
            get
            {
                return Id.ToString();
            }
        }

        public Identifier(string _name, Guid _id)
        {
            m_Name = _name;
            Id = _id;
        }

        /// <summary>
        /// new Guid throws FormatException for a string that is not a GUID.
        /// </summary>
        public Identifier(string _name, string _idString)
            : this(_name, new Guid(_idString))
        {

        }

        /// <summary>
        /// Reading Name here can trigger the Manager lookup on either side.
        /// </summary>
        public bool Equals(Identifier _other)
        {
            return Name.Equals(_other.Name, StringComparison.OrdinalIgnoreCase) &&
                    IdString.Equals(_other.IdString, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(Object obj)
        {
            return obj is Identifier ? Equals((Identifier)obj) : false;
        }
        public override int GetHashCode()
        {
            try { return IdString.GetHashCode(); }
            catch { return base.GetHashCode(); }
        }
        public static bool operator ==(Identifier _left, Identifier _right)
        {
            return _left.Equals(_right);
        }
        public static bool operator !=(Identifier _left, Identifier _right)
        {
            return !_left.Equals(_right);
        }
    }
}
