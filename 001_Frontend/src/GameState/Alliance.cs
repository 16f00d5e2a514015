/*
 * Holds the client-side copy of an alliance that mirrors the shadow object passed to the
 * constructor. Loading code writes fields directly through the internal SetX, Insert and Remove
 * methods. The public setters and the changeable RemoveMembers instead require an open
 * Transaction.Current, and they bump m_SyncCounter whenever that transaction accepts this object.
 * ISync.Sync decrements the counter; on the call that brings it to zero, it copies each scalar
 * from the shadow and lets the shadow sync the member and relation dictionaries whose flags are
 * set, reporting whether anything changed. FireChange forwards a ChangeReason to OnChange
 * observers.
 */
using System;
using System.Collections.Generic;
using GameState.Shadow;
using SyraLin.Network;


namespace GameState
{
    /// <summary>
    /// Every IAlliance getter is an explicit interface member, so reading Id, Name, Rank and the
    /// rest needs an IAlliance-typed reference. Name, Description and JoinMinLevel also have public
    /// write-only setters on the class itself.
    /// </summary>
    public class Alliance 
        : IAllianceChangeable
    {
        private long m_Id;

        private string m_Name;

        private int m_Rank;

        private string m_Description;

        private short m_JoinMinLevel;

        /// <summary>
        /// Members keyed by a long id. Only ISync.Sync passes this dictionary to the shadow, and
        /// only while m_SyncMembers is set.
        /// </summary>
        private Dictionary<long, AllianceMember> m_Members = new Dictionary<long, AllianceMember>();

        private Dictionary<long, AllianceRelation> m_Relations = new Dictionary<long, AllianceRelation>();

        /// <summary>
        /// The three super weapon arrays are replaced whole through their SetX methods and are only
        /// readable through public getters.
        /// </summary>
        private byte[] m_SuperWeaponTypes;

        private byte[] m_SuperWeaponLevels;

        private long[] m_SuperWeaponProductionEndSteps;

        /// <summary>
        /// Set by ForceMembersSync or the changeable RemoveMembers; cleared by Sync once the shadow
        /// has been asked to sync the members.
        /// </summary>
        private bool m_SyncMembers;

        private bool m_SyncRelations;


        private GameState.Shadow.Alliance m_ShadowObject;

        /// <summary>
        /// Counts accepted registrations with the current transaction. Sync counts it back down,
        /// and CanSync is true only at zero.
        /// </summary>
        private int m_SyncCounter;

        public Alliance(GameState.Shadow.Alliance shadow)
        {
            m_ShadowObject = shadow;
        }

        public GameState.Shadow.Alliance Shadow
        {
            get { return m_ShadowObject; }
        }


        /// <summary>
        /// Internal setters skip the transaction and only report change. For example, SetId(5) on
        /// an alliance whose id is already 5 returns false and leaves the field alone.
        /// </summary>
        internal bool SetId(long value)
        {
            if(m_Id == value)
                return false;
            m_Id = value;
            return true;
        }

        long IAlliance.Id
        {
            get { return m_Id; }
        }

        internal bool SetName(string value)
        {
            if(m_Name == value)
                return false;
            m_Name = value;
            return true;
        }

        public string Name
        {
            set
            {
                // String == compares contents, so assigning the same text leaves the counter and
                // the transaction untouched.
                if (m_Name == value)
                    return;
    
                if(Transaction.Current == null)
                    throw new Exception("No Transaction");
                // The counter only rises when AddObject returns true. That keeps one increment per
                // accepted registration, matching the single decrement each Sync call makes.
                if(Transaction.Current.AddObject(this))
                    m_SyncCounter++;
    
                m_Name = value;
            }
        }

        string IAlliance.Name
        {
            get { return m_Name; }
        }

        internal bool SetRank(int value)
        {
            if(m_Rank == value)
                return false;
            m_Rank = value;
            return true;
        }

        int IAlliance.Rank
        {
            get { return m_Rank; }
        }

        internal bool SetDescription(string value)
        {
            if(m_Description == value)
                return false;
            m_Description = value;
            return true;
        }

        public string Description
        {
            set
            {
                if (m_Description == value)
                    return;
    
                if(Transaction.Current == null)
                    throw new Exception("No Transaction");
                if(Transaction.Current.AddObject(this))
                    m_SyncCounter++;
    
                m_Description = value;
            }
        }

        string IAlliance.Description
        {
            get { return m_Description; }
        }

        internal bool SetJoinMinLevel(short value)
        {
            if(m_JoinMinLevel == value)
                return false;
            m_JoinMinLevel = value;
            return true;
        }

        public short JoinMinLevel
        {
            set
            {
                if (m_JoinMinLevel == value)
                    return;
    
                if(Transaction.Current == null)
                    throw new Exception("No Transaction");
                if(Transaction.Current.AddObject(this))
                    m_SyncCounter++;
    
                m_JoinMinLevel = value;
            }
        }

        short IAlliance.JoinMinLevel
        {
            get { return m_JoinMinLevel; }
        }

        /// <summary>
        /// The indexer assignment overwrites an existing entry with the same key. It does not set
        /// m_SyncMembers, so the shadow only sees it after ForceMembersSync.
        /// </summary>
        internal void InsertMembers(long index, AllianceMember element)
        {
            m_Members[index] = element;
        }

        internal void RemoveMembers(long index)
        {
            m_Members.Remove(index);
        }

        internal void ForceMembersSync()
        {
            m_SyncMembers = true;
        }

        /// <summary>
        /// An unknown key yields null rather than throwing.
        /// </summary>
        public AllianceMember GetMembers(long index)
        {
            AllianceMember currentValue;

            if (m_Members.TryGetValue(index, out currentValue))
                return currentValue;

            return null;
        }

        IEnumerable<GameState.IAllianceMember> IAlliance.AllMembers
        {
            // Returns the dictionary's live Values view. Inserting or removing members while a
            // caller enumerates it makes the enumeration throw.
            get { return m_Members.Values; }
        }

        /// <summary>
        /// Unlike the internal RemoveMembers, this path registers with the transaction and flags
        /// the members for the next Sync. Removing a missing key is a no-op for the dictionary but
        /// still registers and flags.
        /// </summary>
        void IAllianceChangeable.RemoveMembers(long index)
        {
            if(Transaction.Current == null)
                throw new Exception("No Transaction");
            if(Transaction.Current.AddObject(this))
                m_SyncCounter++;

            m_SyncMembers = true;
            m_Members.Remove(index);

        }

        internal void InsertRelations(long index, AllianceRelation element)
        {
            m_Relations[index] = element;
        }

        internal void RemoveRelations(long index)
        {
            m_Relations.Remove(index);
        }

        internal void ForceRelationsSync()
        {
            m_SyncRelations = true;
        }

        public AllianceRelation GetRelations(long index)
        {
            AllianceRelation currentValue;

            if (m_Relations.TryGetValue(index, out currentValue))
                return currentValue;

            return null;
        }

        IEnumerable<GameState.IAllianceRelation> IAlliance.AllRelations
        {
            get { return m_Relations.Values; }
        }

        internal bool SetSuperWeaponTypes(byte[] value)
        {
            // Cloning means later edits to the caller's array do not reach the stored copy. There
            // is no equality check, so the result is always true, and null clears the field.
            m_SuperWeaponTypes = value != null ? (byte[]) value.Clone() : null;
            return true;
        }

        public byte[] SuperWeaponTypes
        {
            get { return m_SuperWeaponTypes; }
        }

        internal bool SetSuperWeaponLevels(byte[] value)
        {
            m_SuperWeaponLevels = value != null ? (byte[]) value.Clone() : null;
            return true;
        }

        public byte[] SuperWeaponLevels
        {
            get { return m_SuperWeaponLevels; }
        }

        internal bool SetSuperWeaponProductionEndSteps(long[] value)
        {
            m_SuperWeaponProductionEndSteps = value != null ? (long[]) value.Clone() : null;
            return true;
        }

        public long[] SuperWeaponProductionEndSteps
        {
            get { return m_SuperWeaponProductionEndSteps; }
        }


        internal bool CanSync
        {
            get
            {
                return m_SyncCounter == 0;
            }
        }

        internal void FireChange(ChangeReason reason)
        {
            // Copying the delegate first means that a handler detaching between the null test and
            // the call cannot cause a null invocation.
            var oldOnChange = OnChange;
            if(oldOnChange != null)
                oldOnChange(reason);
        }

        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            this.FireChange(reason);
        }


        /// <summary>
        /// Each call undoes one increment. With two accepted registrations, the first call leaves
        /// the counter at 1 and returns false, and the second reaches 0 and runs the copy.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
                return false;


            bool isDirty = false;

            // The shadow's value always wins. Any value set locally since the last sync is
            // overwritten here whenever the two differ.
            if (m_Id != ((IAlliance) m_ShadowObject).Id)
            {
                m_Id = ((IAlliance) m_ShadowObject).Id;
                isDirty = true;
            }

            if (m_Name != ((IAlliance) m_ShadowObject).Name)
            {
                m_Name = ((IAlliance) m_ShadowObject).Name;
                isDirty = true;
            }

            if (m_Rank != ((IAlliance) m_ShadowObject).Rank)
            {
                m_Rank = ((IAlliance) m_ShadowObject).Rank;
                isDirty = true;
            }

            if (m_Description != ((IAlliance) m_ShadowObject).Description)
            {
                m_Description = ((IAlliance) m_ShadowObject).Description;
                isDirty = true;
            }

            if (m_JoinMinLevel != ((IAlliance) m_ShadowObject).JoinMinLevel)
            {
                m_JoinMinLevel = ((IAlliance) m_ShadowObject).JoinMinLevel;
                isDirty = true;
            }

            // Collections are compared only when flagged. The shadow's SyncMembers result is ORed
            // in so that a collection change alone also reports dirty.
            if (m_SyncMembers)
            {
                isDirty |= m_ShadowObject.SyncMembers(m_Members);
                m_SyncMembers = false;
            }

            if (m_SyncRelations)
            {
                isDirty |= m_ShadowObject.SyncRelations(m_Relations);
                m_SyncRelations = false;
            }

            return isDirty;
        }

        /// <summary>
        /// Gives write access as IAllianceChangeable, but only inside a transaction; without one it
        /// throws before returning.
        /// </summary>
        public IAllianceChangeable Changeable
        {
            get
            {
                if (Transaction.Current == null)
                    throw new Exception("No Transaction");
                return this;
            }
        }

        /// <summary>
        /// A observer can attach for any property change to the current item.
        /// </summary>
        public event Change OnChange;
    }
}
