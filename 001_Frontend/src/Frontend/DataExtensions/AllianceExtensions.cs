/*
 * Wraps the alliance requests of the game-state channel, each as a Begin/End pair passed to
 * DataManager.GameStateCommand. The first delegate starts the request with the supplied
 * AsyncCallback, and the second finishes it, casts the result to an ESimulationErrorCode and
 * passes it to the optional callback. KickPlayer, PromoteDemotePLayer and the Set* methods change
 * the local Changeable object before sending the request, and the end delegate does not revisit
 * that change. Create, Join and the Set* methods flush the tracker request cache once the result
 * is in. LeaveAlliance reuses a lazily built BeginCommand delegate, which ClearCachedCommands and
 * VersionChangeReset drop. GetSuperWeaponLevel and GetAllianceRelation only read local alliance
 * data.
 */
using System;
using System.Linq;
using Frontend;
using Frontend.Data;
using GameStateServer;
using SyraLin.Localization;
using SyraLin.Network;
using Messenger.Shared;
using SimulationShared;

namespace Frontend.DataExtensions
{
	public static class AllianceExtensions
	{
		/// <summary>
		/// Built on the first LeaveAlliance call and reused after that. Set back to null by
		/// ClearCachedCommands.
		/// </summary>
		private static DataManager.BeginCommand cachedLeaveCommand;

		/// <summary>
		/// Null name and description are replaced by localized defaults inside the begin delegate,
		/// so the defaults are resolved at the moment the request starts rather than when this
		/// method is called.
		/// </summary>
		public static void CreateAlliance(string _sAllianceName = null, string _sAllianceDescription = null, Action<ESimulationErrorCode> _callback = null, GameState.Tracker.TrackerMethod _trackerMethod = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				if (Version.UseOldVersion)
				{
					// The captured parameters are passed by ref, so any defaults the old-version
					// helper fills in are written into the same captured variables.
					AllianceExtensions.BeginCreateAllianceOldVersion(a, ref _sAllianceName, ref _sAllianceDescription);
					return;
				}
				if (_sAllianceName == null)
				{
					_sAllianceName = Localization.TranslateFormat("NewAllianceName", new object[]
					{
						DataManager.OwnPlayer.Name
					});
				}
				if (_sAllianceDescription == null)
				{
					_sAllianceDescription = Localization.Translate("AllianceDefaultDescription");
				}
				// Example: a 450-character description is cut to its first 400 characters. On this
				// path the name is not truncated.
				if (_sAllianceDescription.Length > 400)
				{
					_sAllianceDescription = _sAllianceDescription.Substring(0, 400);
				}
				DataManager.GameStateChannel.BeginAllianceCreate(_sAllianceName, _sAllianceDescription, true, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceCreate(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
				// A tracker is created only on Success with a positive AllianceId. Here the
				// caller's callback runs before the tracker is created, which is the reverse of
				// the order in JoinAlliance.
				if (eSimulationErrorCode == ESimulationErrorCode.Success && DataManager.OwnPlayer.AllianceId > 0L)
				{
					DataManager.CreateAllianceTracker(DataManager.OwnPlayer.AllianceId, _trackerMethod);
				}
				// Runs whatever the error code, so the cache is flushed after failed creates as
				// well.
				GameState.Tracker.FlushRequestCache(null);
			});
		}

		public static void JoinAlliance(long _iAllianceId, Action<ESimulationErrorCode> _callback = null, GameState.Tracker.TrackerMethod _trackerMethod = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				DataManager.GameStateChannel.BeginAllianceJoin(_iAllianceId, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceJoin(a);
				// The tracker is created and the cache flushed before the callback, so the
				// callback can already see the new alliance tracker.
				if (eSimulationErrorCode == ESimulationErrorCode.Success && DataManager.OwnPlayer.AllianceId > 0L)
				{
					DataManager.CreateAllianceTracker(DataManager.OwnPlayer.AllianceId, _trackerMethod);
				}
				GameState.Tracker.FlushRequestCache(null);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
			});
		}

		private static void BeginLeaveAlliance(AsyncCallback a)
		{
			DataManager.GameStateChannel.BeginAllianceLeave(a, null);
		}

		/// <summary>
		/// The alliance name is never sent in the request; it is only passed back through to the
		/// callback together with the result code.
		/// </summary>
		public static void LeaveAlliance(string _sAllianceName, Action<ESimulationErrorCode, string> _callback = null)
		{
			if (AllianceExtensions.cachedLeaveCommand == null)
			{
				AllianceExtensions.cachedLeaveCommand = new DataManager.BeginCommand(AllianceExtensions.BeginLeaveAlliance);
			}
			Data.DataManager.GameStateCommand(AllianceExtensions.cachedLeaveCommand, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceLeave(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode, _sAllianceName);
				}
			});
		}

		public static void InviteToAlliance(long _iPlayerId, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				DataManager.GameStateChannel.BeginAllianceInvite(_iPlayerId, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceInvite(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
				// The invite is recorded as a recent interaction after the callback, whatever the
				// error code.
				Application.Instance.Messenger.AddRecentInteraction(_iPlayerId, EInteractionType.InvitedToAlliance);
			});
		}

		/// <summary>
		/// The member is removed from the local alliance before the request is sent. The end
		/// delegate only reports the code and does not touch the local member list.
		/// </summary>
		public static void KickPlayer(this GameState.IAlliance _alliance, long _iKickedPlayerId, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				GameState.IAllianceChangeable changeable = _alliance.Changeable;
				changeable.RemoveMembers(_iKickedPlayerId);
				DataManager.GameStateChannel.BeginAllianceKick(_iKickedPlayerId, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceKick(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
			});
		}

		public static void PromoteDemotePLayer(this GameState.IAlliance _alliance, long _iModifiedPLayerId, bool _bIsPromotion, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				// FirstOrDefault returns null when no member has that id, and the next line then
				// throws NullReferenceException inside the begin delegate.
				GameState.IAllianceMember iAllianceMember = _alliance.AllMembers.FirstOrDefault((GameState.IAllianceMember m) => m.PlayerId == _iModifiedPLayerId);
				GameState.IAllianceMemberChangeable changeable = iAllianceMember.Changeable;
				// The local role moves by exactly one step. Example: role 2 becomes 3 on promotion
				// or 1 on demotion. The request itself sends only the direction, not the new
				// value.
				byte b = iAllianceMember.Role;
				if (_bIsPromotion)
				{
					b += 1;
					changeable.Role = b;
				}
				else
				{
					b -= 1;
					changeable.Role = b;
				}
				DataManager.GameStateChannel.BeginAlliancePromoteDemote(_iModifiedPLayerId, _bIsPromotion, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAlliancePromoteDemote(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
			});
		}

		/// <summary>
		/// Sets the local name first, then sends it, and flushes the tracker request cache after
		/// the result.
		/// </summary>
		public static void SetName(this GameState.IAlliance _alliance, string _sName, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				GameState.IAllianceChangeable changeable = _alliance.Changeable;
				changeable.Name = _sName;
				DataManager.GameStateChannel.BeginAllianceSetName(_sName, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceSetName(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
				GameState.Tracker.FlushRequestCache(null);
			});
		}

		/// <summary>
		/// Follows the same pattern as SetName, applied to the description.
		/// </summary>
		public static void SetDescription(this GameState.IAlliance _alliance, string _sDescription, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				GameState.IAllianceChangeable changeable = _alliance.Changeable;
				changeable.Description = _sDescription;
				DataManager.GameStateChannel.BeginAllianceSetDescription(_sDescription, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceSetDescription(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
				GameState.Tracker.FlushRequestCache(null);
			});
		}

		/// <summary>
		/// Follows the same pattern as SetName, applied to the minimum join level.
		/// </summary>
		public static void SetJoinMinLevel(this GameState.IAlliance _alliance, short _iJoinMinLevel, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				GameState.IAllianceChangeable changeable = _alliance.Changeable;
				changeable.JoinMinLevel = _iJoinMinLevel;
				DataManager.GameStateChannel.BeginAllianceSetJoinMinLevel(_iJoinMinLevel, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceSetJoinMinLevel(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
				GameState.Tracker.FlushRequestCache(null);
			});
		}

		/// <summary>
		/// Makes no local change and does not flush the cache; only the server request is made.
		/// </summary>
		public static void SetAllianceDiplomacy(long _iOtherAllianceId, byte _iRelation, Action<ESimulationErrorCode> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				DataManager.GameStateChannel.BeginAllianceSetRelation(_iOtherAllianceId, _iRelation, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndAllianceSetRelation(a);
				if (_callback != null)
				{
					_callback(eSimulationErrorCode);
				}
			});
		}

		public static void GetPOIOverview(this GameState.IAlliance _alliance, Action<AllianceGetPOIOverviewResult> _callback = null)
		{
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				DataManager.GameStateChannel.BeginAllianceGetPOIOverview(_alliance.Id, a, null);
			}, delegate(IAsyncResult a)
			{
				AllianceGetPOIOverviewResult allianceGetPOIOverviewResult = DataManager.GameStateChannel.EndAllianceGetPOIOverview(a);
				if (_callback != null)
				{
					_callback(allianceGetPOIOverviewResult);
				}
			});
		}

		/// <summary>
		/// The returned handle is assigned inside the begin delegate, so it is null unless
		/// GameStateCommand runs that delegate before returning.
		/// </summary>
		public static ICancelableAssyncResult GetSuperWeaponInfo(this GameState.IAlliance _alliance, GameStaticData.EPointOfInterestType _type, Action<AllianceGetSuperWeaponInfoResult> _callback = null)
		{
			ICancelableAssyncResult cancelableAssyncResult = null;
			Data.DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				cancelableAssyncResult = DataManager.GameStateChannel.BeginAllianceGetSuperWeaponInfo(_alliance.Id, (byte)_type, a, null);
			}, delegate(IAsyncResult a)
			{
				AllianceGetSuperWeaponInfoResult allianceGetSuperWeaponInfoResult = DataManager.GameStateChannel.EndAllianceGetSuperWeaponInfo(a);
				if (_callback != null)
				{
					_callback(allianceGetSuperWeaponInfoResult);
				}
			});
			return cancelableAssyncResult;
		}

		/// <summary>
		/// SuperWeaponTypes and SuperWeaponLevels are parallel arrays that share an index. Example:
		/// types [3,5] and levels [2,4] give level 4 for type 5. Returns -1 when the type is
		/// absent.
		/// </summary>
		public static int GetSuperWeaponLevel(this GameState.IAlliance _alliance, GameStaticData.EPointOfInterestType _type)
		{
			for (int i = 0; i < _alliance.SuperWeaponTypes.Length; i++)
			{
				if (_alliance.SuperWeaponTypes[i] == (byte)_type)
				{
					return (int)_alliance.SuperWeaponLevels[i];
				}
			}
			return -1;
		}

		public static EAllianceRelation GetAllianceRelation(this GameState.IAlliance _alliance, long _otherAllianceId)
		{
			// With no relation entry for the other alliance, the result is None. Otherwise the
			// stored byte is cast to EAllianceRelation.
			GameState.IAllianceRelation iAllianceRelation = _alliance.AllRelations.FirstOrDefault((GameState.IAllianceRelation r) => r.OtherAllianceId == _otherAllianceId);
			if (iAllianceRelation == null)
			{
				return EAllianceRelation.None;
			}
			return (EAllianceRelation)iAllianceRelation.Relation;
		}

		/// <summary>
		/// Unlike the new path, this cuts a default name to 18 characters. A name supplied by the
		/// caller is never shortened here.
		/// </summary>
		private static void BeginCreateAllianceOldVersion(AsyncCallback a, ref string _sAllianceName, ref string _sAllianceDescription)
		{
			if (_sAllianceName == null)
			{
				_sAllianceName = Localization.TranslateFormat("NewAllianceName", new object[]
				{
					DataManager.OwnPlayer.Name
				});
				if (_sAllianceName.Length > 18)
				{
					_sAllianceName = _sAllianceName.Substring(0, 18);
				}
			}
			if (_sAllianceDescription == null)
			{
				_sAllianceDescription = Localization.Translate("AllianceDefaultDescription");
			}
			if (_sAllianceDescription.Length > 400)
			{
				_sAllianceDescription = _sAllianceDescription.Substring(0, 400);
			}
			DataManager.GameStateChannel.BeginAllianceCreate(_sAllianceName, _sAllianceDescription, true, a, null);
		}

		/// <summary>
		/// After this, the next LeaveAlliance call builds a new delegate.
		/// </summary>
		public static void ClearCachedCommands()
		{
			AllianceExtensions.cachedLeaveCommand = null;
		}

		internal static void VersionChangeReset()
		{
			ClearCachedCommands();
		}
	}
}
