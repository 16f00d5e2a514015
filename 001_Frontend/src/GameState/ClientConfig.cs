/*
 * Holds a player's client settings as plain fields that can change in two ways and are reconciled
 * against a shadow object. The public setters only work inside the current SyraLin.Network
 * transaction: each enlists this object with AddObject, counts a successful enlistment in
 * m_SyncCounter, then writes the field. The internal Set methods write a field directly and report
 * whether it changed, with no transaction and no counting. Each ISync.Sync call decrements the
 * counter, and only when it reaches zero are the fields overwritten from the shadow, returning
 * whether anything differed. FireChange raises OnChange with a reason the caller supplies.
 */
namespace GameState
{
	/// <summary>
	/// Values are read only through the explicit IClientConfig getters, so a ClientConfig reference
	/// must be cast to IClientConfig to read them, while the public properties are write-only.
	/// </summary>
	public class ClientConfig : IClientConfigChangeable, IClientConfig, SyraLin.Network.ISync
	{
		
		/// <summary>
		/// Has no public transactional setter: it changes only through SetPreferredLocale or when
		/// Sync copies it from the shadow.
		/// </summary>
		private string m_PreferredLocale;
		
		private bool m_PushNotifications;
		
		private bool m_PNSound;
		
		private bool m_PNVibration;
		
		private bool m_PNMessengerNewConversation;
		
		private bool m_PNMessengerConversationChannelDefault;
		
		private bool m_PNMessengerNewGroupChat;
		
		private bool m_PNMessengerGroupChatChannelDefault;
		
		/// <summary>
		/// The only long field, so its equality checks compare numbers rather than flags.
		/// </summary>
		private long m_AchievementLastVisitedDate;
		
		private bool m_MessengerBlockStrangers;
		
		private bool m_MessengerProfanityFilterEnabled;
		
		private bool m_PNMilitary;
		
		private bool m_PNEconomy;
		
		private bool m_PNArmyProductionFinished;
		
		private bool m_PNSupportProductionFinished;
		
		private bool m_PNBaseDestroyed;
		
		private bool m_PNSuperweaponReady;
		
		private bool m_PNBuildingFinished;
		
		private bool m_PNUnitOrTWFinished;
		
		private bool m_PNPowerProduction;
		
		private bool m_PNCoolantProduction;
		
		private bool m_MessengerPushNotifications;
		
		/// <summary>
		/// Like m_PreferredLocale, this string has no public setter and changes only through
		/// SetAttackUnitLayout or Sync.
		/// </summary>
		private string m_AttackUnitLayout;
		
		/// <summary>
		/// Sync copies this value from the shadow only on the path where
		/// Frontend.Version.UseOldVersion is false, and the same holds for
		/// m_RecoverResourceConfirmation.
		/// </summary>
		private bool m_RecoverAchievementsConfirmation;
		
		private bool m_RecoverResourceConfirmation;
		
		/// <summary>
		/// Sync compares every field against this object, read through IClientConfig. It is set
		/// once by the constructor and never replaced.
		/// </summary>
		private GameState.Shadow.ClientConfig m_ShadowObject;

		
		/// <summary>
		/// Counts transaction enlistments that no Sync has matched yet. A public setter increments
		/// it only when AddObject returns true, and each Sync decrements it. Example: two setters
		/// whose AddObject calls both return true raise it to 2; the first Sync brings it to 1 and
		/// copies nothing, and the second brings it to 0 and copies.
		/// </summary>
		private int m_SyncCounter;

		/// <summary>
		/// Stores only the shadow reference, so every field starts at its default (null strings,
		/// false flags, 0) until a Set method or Sync fills it. A null shadow is not checked here,
		/// so Sync would throw a NullReferenceException when it reaches its copy step.
		/// </summary>
		public ClientConfig(GameState.Shadow.ClientConfig shadow)
		{
			m_ShadowObject = shadow;
		}

		/// <summary>
		/// Writes the field directly, with no transaction and no change to m_SyncCounter. It
		/// returns true only when the value differs by string equality, so null replacing null, or
		/// equal text in a different instance, returns false.
		/// </summary>
		internal bool SetPreferredLocale(string value)
		{
			if (m_PreferredLocale == value)
			{
				return false;
			}
			m_PreferredLocale = value;
			return true;
		}

		string IClientConfig.PreferredLocale
		{
			get
			{
				return m_PreferredLocale;
			}
		}

		/// <summary>
		/// Follows the same pattern as the other Set methods and leaves the counter alone. A later
		/// Sync that brings the counter from 1 to 0 can still overwrite this value from the shadow.
		/// </summary>
		internal bool SetPushNotifications(bool value)
		{
			if (m_PushNotifications == value)
			{
				return false;
			}
			m_PushNotifications = value;
			return true;
		}

		/// <summary>
		/// Write-only property for transactional changes. The sequence is: ignore a no-op, require
		/// a transaction, enlist and count, then assign.
		/// </summary>
		public bool PushNotifications
		{
			set
			{
				// An equal value returns before the transaction check, so assigning the current
				// value works even with no transaction and enlists nothing.
				if (m_PushNotifications == value)
				{
					return;
				}
				// Transaction.Current must be non-null; otherwise a plain System.Exception is
				// thrown and the field keeps its old value.
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				// The counter rises only when AddObject returns true, so it records how many Sync
				// calls must arrive before the shadow values are copied back.
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				// The assignment comes after enlisting, so if AddObject throws, the field is left
				// unchanged.
				m_PushNotifications = value;
			}
		}

		/// <summary>
		/// Returns the local field, which can differ from the shadow until a Sync that reaches zero
		/// copies the shadow value over it.
		/// </summary>
		bool IClientConfig.PushNotifications
		{
			get
			{
				return m_PushNotifications;
			}
		}

		/// <summary>
		/// Bypasses the transaction in the same way as SetPushNotifications, and returns false when
		/// the flag already holds the value.
		/// </summary>
		internal bool SetPNSound(bool value)
		{
			if (m_PNSound == value)
			{
				return false;
			}
			m_PNSound = value;
			return true;
		}

		/// <summary>
		/// Follows the same guard, enlist, count and write sequence as PushNotifications. Setting
		/// both in one transaction adds one to the counter for each AddObject call that returns
		/// true.
		/// </summary>
		public bool PNSound
		{
			set
			{
				if (m_PNSound == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNSound = value;
			}
		}

		bool IClientConfig.PNSound
		{
			get
			{
				return m_PNSound;
			}
		}

		/// <summary>
		/// A direct write that a later Sync at zero may replace if the shadow holds the other
		/// value.
		/// </summary>
		internal bool SetPNVibration(bool value)
		{
			if (m_PNVibration == value)
			{
				return false;
			}
			m_PNVibration = value;
			return true;
		}

		/// <summary>
		/// The write is local at first; if the shadow still holds the old flag when Sync brings the
		/// counter to zero, this value is replaced by the shadow's.
		/// </summary>
		public bool PNVibration
		{
			set
			{
				if (m_PNVibration == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNVibration = value;
			}
		}

		bool IClientConfig.PNVibration
		{
			get
			{
				return m_PNVibration;
			}
		}

		internal bool SetPNMessengerNewConversation(bool value)
		{
			if (m_PNMessengerNewConversation == value)
			{
				return false;
			}
			m_PNMessengerNewConversation = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence. Outside a transaction, only setting the value it already
		/// has avoids the exception.
		/// </summary>
		public bool PNMessengerNewConversation
		{
			set
			{
				if (m_PNMessengerNewConversation == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNMessengerNewConversation = value;
			}
		}

		bool IClientConfig.PNMessengerNewConversation
		{
			get
			{
				return m_PNMessengerNewConversation;
			}
		}

		internal bool SetPNMessengerConversationChannelDefault(bool value)
		{
			if (m_PNMessengerConversationChannelDefault == value)
			{
				return false;
			}
			m_PNMessengerConversationChannelDefault = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other messenger flags; it changes the counter only
		/// through AddObject's result.
		/// </summary>
		public bool PNMessengerConversationChannelDefault
		{
			set
			{
				if (m_PNMessengerConversationChannelDefault == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNMessengerConversationChannelDefault = value;
			}
		}

		bool IClientConfig.PNMessengerConversationChannelDefault
		{
			get
			{
				return m_PNMessengerConversationChannelDefault;
			}
		}

		internal bool SetPNMessengerNewGroupChat(bool value)
		{
			if (m_PNMessengerNewGroupChat == value)
			{
				return false;
			}
			m_PNMessengerNewGroupChat = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence; a rejected value (equal to the current one) enlists nothing
		/// and leaves the counter as it was.
		/// </summary>
		public bool PNMessengerNewGroupChat
		{
			set
			{
				if (m_PNMessengerNewGroupChat == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNMessengerNewGroupChat = value;
			}
		}

		bool IClientConfig.PNMessengerNewGroupChat
		{
			get
			{
				return m_PNMessengerNewGroupChat;
			}
		}

		internal bool SetPNMessengerGroupChatChannelDefault(bool value)
		{
			if (m_PNMessengerGroupChatChannelDefault == value)
			{
				return false;
			}
			m_PNMessengerGroupChatChannelDefault = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the messenger flags above.
		/// </summary>
		public bool PNMessengerGroupChatChannelDefault
		{
			set
			{
				if (m_PNMessengerGroupChatChannelDefault == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNMessengerGroupChatChannelDefault = value;
			}
		}

		bool IClientConfig.PNMessengerGroupChatChannelDefault
		{
			get
			{
				return m_PNMessengerGroupChatChannelDefault;
			}
		}

		/// <summary>
		/// Compares longs with ==, so any different number, including 0 or a negative one, counts
		/// as a change and returns true.
		/// </summary>
		internal bool SetAchievementLastVisitedDate(long value)
		{
			if (m_AchievementLastVisitedDate == value)
			{
				return false;
			}
			m_AchievementLastVisitedDate = value;
			return true;
		}

		/// <summary>
		/// Any numeric difference enlists and writes. Example: a field of 0 set to 5 inside a
		/// transaction whose AddObject returns true raises the counter by one and stores 5.
		/// </summary>
		public long AchievementLastVisitedDate
		{
			set
			{
				if (m_AchievementLastVisitedDate == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_AchievementLastVisitedDate = value;
			}
		}

		long IClientConfig.AchievementLastVisitedDate
		{
			get
			{
				return m_AchievementLastVisitedDate;
			}
		}

		/// <summary>
		/// A direct write with the usual changed or unchanged result and no counting.
		/// </summary>
		internal bool SetMessengerBlockStrangers(bool value)
		{
			if (m_MessengerBlockStrangers == value)
			{
				return false;
			}
			m_MessengerBlockStrangers = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the push notification flags.
		/// </summary>
		public bool MessengerBlockStrangers
		{
			set
			{
				if (m_MessengerBlockStrangers == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_MessengerBlockStrangers = value;
			}
		}

		bool IClientConfig.MessengerBlockStrangers
		{
			get
			{
				return m_MessengerBlockStrangers;
			}
		}

		internal bool SetMessengerProfanityFilterEnabled(bool value)
		{
			if (m_MessengerProfanityFilterEnabled == value)
			{
				return false;
			}
			m_MessengerProfanityFilterEnabled = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence. Without a transaction the exception comes before the field
		/// is touched.
		/// </summary>
		public bool MessengerProfanityFilterEnabled
		{
			set
			{
				if (m_MessengerProfanityFilterEnabled == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_MessengerProfanityFilterEnabled = value;
			}
		}

		bool IClientConfig.MessengerProfanityFilterEnabled
		{
			get
			{
				return m_MessengerProfanityFilterEnabled;
			}
		}

		internal bool SetPNMilitary(bool value)
		{
			if (m_PNMilitary == value)
			{
				return false;
			}
			m_PNMilitary = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other push notification category flags.
		/// </summary>
		public bool PNMilitary
		{
			set
			{
				if (m_PNMilitary == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNMilitary = value;
			}
		}

		bool IClientConfig.PNMilitary
		{
			get
			{
				return m_PNMilitary;
			}
		}

		internal bool SetPNEconomy(bool value)
		{
			if (m_PNEconomy == value)
			{
				return false;
			}
			m_PNEconomy = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as PNMilitary.
		/// </summary>
		public bool PNEconomy
		{
			set
			{
				if (m_PNEconomy == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNEconomy = value;
			}
		}

		bool IClientConfig.PNEconomy
		{
			get
			{
				return m_PNEconomy;
			}
		}

		internal bool SetPNArmyProductionFinished(bool value)
		{
			if (m_PNArmyProductionFinished == value)
			{
				return false;
			}
			m_PNArmyProductionFinished = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence; the counter goes up only when AddObject returns true.
		/// </summary>
		public bool PNArmyProductionFinished
		{
			set
			{
				if (m_PNArmyProductionFinished == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNArmyProductionFinished = value;
			}
		}

		bool IClientConfig.PNArmyProductionFinished
		{
			get
			{
				return m_PNArmyProductionFinished;
			}
		}

		internal bool SetPNSupportProductionFinished(bool value)
		{
			if (m_PNSupportProductionFinished == value)
			{
				return false;
			}
			m_PNSupportProductionFinished = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as PNArmyProductionFinished.
		/// </summary>
		public bool PNSupportProductionFinished
		{
			set
			{
				if (m_PNSupportProductionFinished == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNSupportProductionFinished = value;
			}
		}

		bool IClientConfig.PNSupportProductionFinished
		{
			get
			{
				return m_PNSupportProductionFinished;
			}
		}

		internal bool SetPNBaseDestroyed(bool value)
		{
			if (m_PNBaseDestroyed == value)
			{
				return false;
			}
			m_PNBaseDestroyed = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other event flags.
		/// </summary>
		public bool PNBaseDestroyed
		{
			set
			{
				if (m_PNBaseDestroyed == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNBaseDestroyed = value;
			}
		}

		bool IClientConfig.PNBaseDestroyed
		{
			get
			{
				return m_PNBaseDestroyed;
			}
		}

		internal bool SetPNSuperweaponReady(bool value)
		{
			if (m_PNSuperweaponReady == value)
			{
				return false;
			}
			m_PNSuperweaponReady = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other event flags.
		/// </summary>
		public bool PNSuperweaponReady
		{
			set
			{
				if (m_PNSuperweaponReady == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNSuperweaponReady = value;
			}
		}

		bool IClientConfig.PNSuperweaponReady
		{
			get
			{
				return m_PNSuperweaponReady;
			}
		}

		internal bool SetPNBuildingFinished(bool value)
		{
			if (m_PNBuildingFinished == value)
			{
				return false;
			}
			m_PNBuildingFinished = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other event flags.
		/// </summary>
		public bool PNBuildingFinished
		{
			set
			{
				if (m_PNBuildingFinished == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNBuildingFinished = value;
			}
		}

		bool IClientConfig.PNBuildingFinished
		{
			get
			{
				return m_PNBuildingFinished;
			}
		}

		internal bool SetPNUnitOrTWFinished(bool value)
		{
			if (m_PNUnitOrTWFinished == value)
			{
				return false;
			}
			m_PNUnitOrTWFinished = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the other event flags.
		/// </summary>
		public bool PNUnitOrTWFinished
		{
			set
			{
				if (m_PNUnitOrTWFinished == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNUnitOrTWFinished = value;
			}
		}

		bool IClientConfig.PNUnitOrTWFinished
		{
			get
			{
				return m_PNUnitOrTWFinished;
			}
		}

		internal bool SetPNPowerProduction(bool value)
		{
			if (m_PNPowerProduction == value)
			{
				return false;
			}
			m_PNPowerProduction = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as PNCoolantProduction below.
		/// </summary>
		public bool PNPowerProduction
		{
			set
			{
				if (m_PNPowerProduction == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNPowerProduction = value;
			}
		}

		bool IClientConfig.PNPowerProduction
		{
			get
			{
				return m_PNPowerProduction;
			}
		}

		internal bool SetPNCoolantProduction(bool value)
		{
			if (m_PNCoolantProduction == value)
			{
				return false;
			}
			m_PNCoolantProduction = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as PNPowerProduction above.
		/// </summary>
		public bool PNCoolantProduction
		{
			set
			{
				if (m_PNCoolantProduction == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_PNCoolantProduction = value;
			}
		}

		bool IClientConfig.PNCoolantProduction
		{
			get
			{
				return m_PNCoolantProduction;
			}
		}

		internal bool SetMessengerPushNotifications(bool value)
		{
			if (m_MessengerPushNotifications == value)
			{
				return false;
			}
			m_MessengerPushNotifications = value;
			return true;
		}

		/// <summary>
		/// Same transactional sequence as the messenger flags.
		/// </summary>
		public bool MessengerPushNotifications
		{
			set
			{
				if (m_MessengerPushNotifications == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_MessengerPushNotifications = value;
			}
		}

		bool IClientConfig.MessengerPushNotifications
		{
			get
			{
				return m_MessengerPushNotifications;
			}
		}

		/// <summary>
		/// This method is the only way code outside Sync can change the layout string, since no
		/// public setter exists. It returns false when the string equals the current one by value.
		/// </summary>
		internal bool SetAttackUnitLayout(string value)
		{
			if (m_AttackUnitLayout == value)
			{
				return false;
			}
			m_AttackUnitLayout = value;
			return true;
		}

		string IClientConfig.AttackUnitLayout
		{
			get
			{
				return m_AttackUnitLayout;
			}
		}

		/// <summary>
		/// A direct write. Unlike the transactional setter, it does not depend on which Sync path
		/// runs.
		/// </summary>
		internal bool SetRecoverAchievementsConfirmation(bool value)
		{
			if (m_RecoverAchievementsConfirmation == value)
			{
				return false;
			}
			m_RecoverAchievementsConfirmation = value;
			return true;
		}

		/// <summary>
		/// Enlists like the other setters. However, when Frontend.Version.UseOldVersion is true,
		/// Sync does not copy this field back from the shadow, so the written value stays in place.
		/// </summary>
		public bool RecoverAchievementsConfirmation
		{
			set
			{
				if (m_RecoverAchievementsConfirmation == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_RecoverAchievementsConfirmation = value;
			}
		}

		bool IClientConfig.RecoverAchievementsConfirmation
		{
			get
			{
				return m_RecoverAchievementsConfirmation;
			}
		}

		internal bool SetRecoverResourceConfirmation(bool value)
		{
			if (m_RecoverResourceConfirmation == value)
			{
				return false;
			}
			m_RecoverResourceConfirmation = value;
			return true;
		}

		/// <summary>
		/// Same behaviour as RecoverAchievementsConfirmation: its only Sync copy happens on the
		/// path where UseOldVersion is false.
		/// </summary>
		public bool RecoverResourceConfirmation
		{
			set
			{
				if (m_RecoverResourceConfirmation == value)
				{
					return;
				}
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				if (SyraLin.Network.Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_RecoverResourceConfirmation = value;
			}
		}

		bool IClientConfig.RecoverResourceConfirmation
		{
			get
			{
				return m_RecoverResourceConfirmation;
			}
		}

		/// <summary>
		/// True only when no enlistment is waiting for its Sync. A counter pushed below zero by a
		/// Sync that had no matching increment also gives false.
		/// </summary>
		internal bool CanSync
		{
			get
			{
				return m_SyncCounter == 0;
			}
		}

		/// <summary>
		/// Invokes OnChange only when at least one handler is subscribed. The null check keeps an
		/// empty event from throwing.
		/// </summary>
		internal void FireChange(SyraLin.Network.ChangeReason reason)
		{
			if (OnChange != null)
			{
				OnChange.Invoke(reason);
			}
		}

		/// <summary>
		/// This ISync entry point forwards to the internal FireChange, so both paths raise the same
		/// event with the same reason.
		/// </summary>
		void SyraLin.Network.ISync.FireChange(SyraLin.Network.ChangeReason reason)
		{
			FireChange(reason);
		}

		/// <summary>
		/// Returns true only when the counter reaches zero and at least one field differed from the
		/// shadow. Example: counter 1, shadow PNSound true, local PNSound false: the counter
		/// becomes 0, PNSound becomes true, and true is returned. Starting from counter 2, the
		/// counter becomes 1 and false is returned with no field touched.
		/// </summary>
		bool SyraLin.Network.ISync.Sync()
		{
			// With this flag set, the same steps run over every field except
			// RecoverAchievementsConfirmation and RecoverResourceConfirmation, which keep their
			// local values.
			if (Frontend.Version.UseOldVersion)
			{
				m_SyncCounter--;
				// A nonzero counter means enlistments are still outstanding, so false is returned
				// before any field is read.
				if (m_SyncCounter != 0)
				{
					return false;
				}
				// Set to true by the first differing field and never reset. Every later field is
				// still checked, so each one is brought in line with the shadow.
				bool result = false;
				// String != compares text and handles null, so equal text in a different instance
				// is neither copied nor reported.
				if ((m_PreferredLocale != ((IClientConfig)m_ShadowObject).PreferredLocale))
				{
					m_PreferredLocale = ((IClientConfig)m_ShadowObject).PreferredLocale;
					result = true;
				}
				if ((m_PushNotifications != ((IClientConfig)m_ShadowObject).PushNotifications))
				{
					m_PushNotifications = ((IClientConfig)m_ShadowObject).PushNotifications;
					result = true;
				}
				if ((m_PNSound != ((IClientConfig)m_ShadowObject).PNSound))
				{
					m_PNSound = ((IClientConfig)m_ShadowObject).PNSound;
					result = true;
				}
				if ((m_PNVibration != ((IClientConfig)m_ShadowObject).PNVibration))
				{
					m_PNVibration = ((IClientConfig)m_ShadowObject).PNVibration;
					result = true;
				}
				if ((m_PNMessengerNewConversation != ((IClientConfig)m_ShadowObject).PNMessengerNewConversation))
				{
					m_PNMessengerNewConversation = ((IClientConfig)m_ShadowObject).PNMessengerNewConversation;
					result = true;
				}
				if ((m_PNMessengerConversationChannelDefault != ((IClientConfig)m_ShadowObject).PNMessengerConversationChannelDefault))
				{
					m_PNMessengerConversationChannelDefault = ((IClientConfig)m_ShadowObject).PNMessengerConversationChannelDefault;
					result = true;
				}
				if ((m_PNMessengerNewGroupChat != ((IClientConfig)m_ShadowObject).PNMessengerNewGroupChat))
				{
					m_PNMessengerNewGroupChat = ((IClientConfig)m_ShadowObject).PNMessengerNewGroupChat;
					result = true;
				}
				if ((m_PNMessengerGroupChatChannelDefault != ((IClientConfig)m_ShadowObject).PNMessengerGroupChatChannelDefault))
				{
					m_PNMessengerGroupChatChannelDefault = ((IClientConfig)m_ShadowObject).PNMessengerGroupChatChannelDefault;
					result = true;
				}
				// Compares numbers directly; any difference copies the shadow value over the local
				// one.
				if ((m_AchievementLastVisitedDate != ((IClientConfig)m_ShadowObject).AchievementLastVisitedDate))
				{
					m_AchievementLastVisitedDate = ((IClientConfig)m_ShadowObject).AchievementLastVisitedDate;
					result = true;
				}
				if ((m_MessengerBlockStrangers != ((IClientConfig)m_ShadowObject).MessengerBlockStrangers))
				{
					m_MessengerBlockStrangers = ((IClientConfig)m_ShadowObject).MessengerBlockStrangers;
					result = true;
				}
				if ((m_MessengerProfanityFilterEnabled != ((IClientConfig)m_ShadowObject).MessengerProfanityFilterEnabled))
				{
					m_MessengerProfanityFilterEnabled = ((IClientConfig)m_ShadowObject).MessengerProfanityFilterEnabled;
					result = true;
				}
				if ((m_PNMilitary != ((IClientConfig)m_ShadowObject).PNMilitary))
				{
					m_PNMilitary = ((IClientConfig)m_ShadowObject).PNMilitary;
					result = true;
				}
				if ((m_PNEconomy != ((IClientConfig)m_ShadowObject).PNEconomy))
				{
					m_PNEconomy = ((IClientConfig)m_ShadowObject).PNEconomy;
					result = true;
				}
				if ((m_PNArmyProductionFinished != ((IClientConfig)m_ShadowObject).PNArmyProductionFinished))
				{
					m_PNArmyProductionFinished = ((IClientConfig)m_ShadowObject).PNArmyProductionFinished;
					result = true;
				}
				if ((m_PNSupportProductionFinished != ((IClientConfig)m_ShadowObject).PNSupportProductionFinished))
				{
					m_PNSupportProductionFinished = ((IClientConfig)m_ShadowObject).PNSupportProductionFinished;
					result = true;
				}
				if ((m_PNBaseDestroyed != ((IClientConfig)m_ShadowObject).PNBaseDestroyed))
				{
					m_PNBaseDestroyed = ((IClientConfig)m_ShadowObject).PNBaseDestroyed;
					result = true;
				}
				if ((m_PNSuperweaponReady != ((IClientConfig)m_ShadowObject).PNSuperweaponReady))
				{
					m_PNSuperweaponReady = ((IClientConfig)m_ShadowObject).PNSuperweaponReady;
					result = true;
				}
				if ((m_PNBuildingFinished != ((IClientConfig)m_ShadowObject).PNBuildingFinished))
				{
					m_PNBuildingFinished = ((IClientConfig)m_ShadowObject).PNBuildingFinished;
					result = true;
				}
				if ((m_PNUnitOrTWFinished != ((IClientConfig)m_ShadowObject).PNUnitOrTWFinished))
				{
					m_PNUnitOrTWFinished = ((IClientConfig)m_ShadowObject).PNUnitOrTWFinished;
					result = true;
				}
				if ((m_PNPowerProduction != ((IClientConfig)m_ShadowObject).PNPowerProduction))
				{
					m_PNPowerProduction = ((IClientConfig)m_ShadowObject).PNPowerProduction;
					result = true;
				}
				if ((m_PNCoolantProduction != ((IClientConfig)m_ShadowObject).PNCoolantProduction))
				{
					m_PNCoolantProduction = ((IClientConfig)m_ShadowObject).PNCoolantProduction;
					result = true;
				}
				if ((m_MessengerPushNotifications != ((IClientConfig)m_ShadowObject).MessengerPushNotifications))
				{
					m_MessengerPushNotifications = ((IClientConfig)m_ShadowObject).MessengerPushNotifications;
					result = true;
				}
				// The last field this branch reconciles; the two Recover confirmation flags after
				// it in the default path are not checked here.
				if ((m_AttackUnitLayout != ((IClientConfig)m_ShadowObject).AttackUnitLayout))
				{
					m_AttackUnitLayout = ((IClientConfig)m_ShadowObject).AttackUnitLayout;
					result = true;
				}
				// A false result means either that the counter is still waiting or that the shadow
				// matched every checked field.
				return result;
			}
			// This is the path taken when UseOldVersion is false. It uses the same decrement and
			// zero check as above.
			m_SyncCounter--;
			if (m_SyncCounter != 0)
			{
				return false;
			}
			// Follows the same accumulate-and-continue rule as result above.
			bool result2 = false;
			if ((m_PreferredLocale != ((IClientConfig)m_ShadowObject).PreferredLocale))
			{
				m_PreferredLocale = ((IClientConfig)m_ShadowObject).PreferredLocale;
				result2 = true;
			}
			if ((m_PushNotifications != ((IClientConfig)m_ShadowObject).PushNotifications))
			{
				m_PushNotifications = ((IClientConfig)m_ShadowObject).PushNotifications;
				result2 = true;
			}
			if ((m_PNSound != ((IClientConfig)m_ShadowObject).PNSound))
			{
				m_PNSound = ((IClientConfig)m_ShadowObject).PNSound;
				result2 = true;
			}
			if ((m_PNVibration != ((IClientConfig)m_ShadowObject).PNVibration))
			{
				m_PNVibration = ((IClientConfig)m_ShadowObject).PNVibration;
				result2 = true;
			}
			if ((m_PNMessengerNewConversation != ((IClientConfig)m_ShadowObject).PNMessengerNewConversation))
			{
				m_PNMessengerNewConversation = ((IClientConfig)m_ShadowObject).PNMessengerNewConversation;
				result2 = true;
			}
			if ((m_PNMessengerConversationChannelDefault != ((IClientConfig)m_ShadowObject).PNMessengerConversationChannelDefault))
			{
				m_PNMessengerConversationChannelDefault = ((IClientConfig)m_ShadowObject).PNMessengerConversationChannelDefault;
				result2 = true;
			}
			if ((m_PNMessengerNewGroupChat != ((IClientConfig)m_ShadowObject).PNMessengerNewGroupChat))
			{
				m_PNMessengerNewGroupChat = ((IClientConfig)m_ShadowObject).PNMessengerNewGroupChat;
				result2 = true;
			}
			if ((m_PNMessengerGroupChatChannelDefault != ((IClientConfig)m_ShadowObject).PNMessengerGroupChatChannelDefault))
			{
				m_PNMessengerGroupChatChannelDefault = ((IClientConfig)m_ShadowObject).PNMessengerGroupChatChannelDefault;
				result2 = true;
			}
			if ((m_AchievementLastVisitedDate != ((IClientConfig)m_ShadowObject).AchievementLastVisitedDate))
			{
				m_AchievementLastVisitedDate = ((IClientConfig)m_ShadowObject).AchievementLastVisitedDate;
				result2 = true;
			}
			if ((m_MessengerBlockStrangers != ((IClientConfig)m_ShadowObject).MessengerBlockStrangers))
			{
				m_MessengerBlockStrangers = ((IClientConfig)m_ShadowObject).MessengerBlockStrangers;
				result2 = true;
			}
			if ((m_MessengerProfanityFilterEnabled != ((IClientConfig)m_ShadowObject).MessengerProfanityFilterEnabled))
			{
				m_MessengerProfanityFilterEnabled = ((IClientConfig)m_ShadowObject).MessengerProfanityFilterEnabled;
				result2 = true;
			}
			if ((m_PNMilitary != ((IClientConfig)m_ShadowObject).PNMilitary))
			{
				m_PNMilitary = ((IClientConfig)m_ShadowObject).PNMilitary;
				result2 = true;
			}
			if ((m_PNEconomy != ((IClientConfig)m_ShadowObject).PNEconomy))
			{
				m_PNEconomy = ((IClientConfig)m_ShadowObject).PNEconomy;
				result2 = true;
			}
			if ((m_PNArmyProductionFinished != ((IClientConfig)m_ShadowObject).PNArmyProductionFinished))
			{
				m_PNArmyProductionFinished = ((IClientConfig)m_ShadowObject).PNArmyProductionFinished;
				result2 = true;
			}
			if ((m_PNSupportProductionFinished != ((IClientConfig)m_ShadowObject).PNSupportProductionFinished))
			{
				m_PNSupportProductionFinished = ((IClientConfig)m_ShadowObject).PNSupportProductionFinished;
				result2 = true;
			}
			if ((m_PNBaseDestroyed != ((IClientConfig)m_ShadowObject).PNBaseDestroyed))
			{
				m_PNBaseDestroyed = ((IClientConfig)m_ShadowObject).PNBaseDestroyed;
				result2 = true;
			}
			if ((m_PNSuperweaponReady != ((IClientConfig)m_ShadowObject).PNSuperweaponReady))
			{
				m_PNSuperweaponReady = ((IClientConfig)m_ShadowObject).PNSuperweaponReady;
				result2 = true;
			}
			if ((m_PNBuildingFinished != ((IClientConfig)m_ShadowObject).PNBuildingFinished))
			{
				m_PNBuildingFinished = ((IClientConfig)m_ShadowObject).PNBuildingFinished;
				result2 = true;
			}
			if ((m_PNUnitOrTWFinished != ((IClientConfig)m_ShadowObject).PNUnitOrTWFinished))
			{
				m_PNUnitOrTWFinished = ((IClientConfig)m_ShadowObject).PNUnitOrTWFinished;
				result2 = true;
			}
			if ((m_PNPowerProduction != ((IClientConfig)m_ShadowObject).PNPowerProduction))
			{
				m_PNPowerProduction = ((IClientConfig)m_ShadowObject).PNPowerProduction;
				result2 = true;
			}
			if ((m_PNCoolantProduction != ((IClientConfig)m_ShadowObject).PNCoolantProduction))
			{
				m_PNCoolantProduction = ((IClientConfig)m_ShadowObject).PNCoolantProduction;
				result2 = true;
			}
			if ((m_MessengerPushNotifications != ((IClientConfig)m_ShadowObject).MessengerPushNotifications))
			{
				m_MessengerPushNotifications = ((IClientConfig)m_ShadowObject).MessengerPushNotifications;
				result2 = true;
			}
			if ((m_AttackUnitLayout != ((IClientConfig)m_ShadowObject).AttackUnitLayout))
			{
				m_AttackUnitLayout = ((IClientConfig)m_ShadowObject).AttackUnitLayout;
				result2 = true;
			}
			// Only this path reconciles the Recover confirmation flags with the shadow.
			if ((m_RecoverAchievementsConfirmation != ((IClientConfig)m_ShadowObject).RecoverAchievementsConfirmation))
			{
				m_RecoverAchievementsConfirmation = ((IClientConfig)m_ShadowObject).RecoverAchievementsConfirmation;
				result2 = true;
			}
			if ((m_RecoverResourceConfirmation != ((IClientConfig)m_ShadowObject).RecoverResourceConfirmation))
			{
				m_RecoverResourceConfirmation = ((IClientConfig)m_ShadowObject).RecoverResourceConfirmation;
				result2 = true;
			}
			// True when any of the fields, including both Recover confirmation flags, changed in
			// this pass.
			return result2;
		}

		/// <summary>
		/// Returns this same object typed as IClientConfigChangeable, but only while a transaction
		/// is current. The check runs on each get, not when the returned reference is used later.
		/// </summary>
		public IClientConfigChangeable Changeable
		{
			get
			{
				if (SyraLin.Network.Transaction.Current == null)
				{
					throw new System.Exception("No Transaction");
				}
				return this;
			}
		}

		/// <summary>
		/// Raised only through FireChange. Sync does not raise it itself, even when it returns
		/// true.
		/// </summary>
		public event SyraLin.Network.Change OnChange;
	}
}
