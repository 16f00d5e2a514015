/*
 * Opens and closes the resource and points tooltips of the main UI from static click handlers. A
 * resource click recomputes the main base's aspects, fills a tooltip data object for the clicked
 * resource and opens it at the click point. A points click toggles one slide-out window per key in
 * a shared open/closed dictionary and closes every other listed window, making all proxy changes
 * inside a NUI update callback. Control names depend on whether the unit bar window is open, so
 * UnitBarWindowOpen and UnitBarWindowName must be set before a click is handled, and Init must
 * have filled the dictionary keys.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;
using GameStaticData;
using SyraLin.Localization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;

namespace Frontend.UI.Util
{
	public class ResourceTooltipManager
	{
		/// <summary>
		/// Prefix for control names while the unit bar window is open; see Name.
		/// </summary>
		public static string UnitBarWindowName = "";
		/// <summary>
		/// Open state for each slide-out window, keyed by the control path suffix; the handlers
		/// only show or hide windows whose keys are in here.
		/// </summary>
		private static Dictionary<string, bool> s_dSLideOutWindowState = new Dictionary<string, bool>();
		/// <summary>
		/// Makes Name choose between the unit bar prefix and "MainWindow", and decides whether the
		/// tactical points window is addressed.
		/// </summary>
		private static bool s_bUnitBarWindowOpen = false;
		
		public static void Init()
		{
			// Starts all three slide-outs closed; these three keys are the only windows the points
			// handlers address.
			s_dSLideOutWindowState = new Dictionary<string, bool>();
			s_dSLideOutWindowState[".SupportPoints.PointsToolTip"] = false;
			s_dSLideOutWindowState[".CommandPoints.PointsToolTip"] = false;
			s_dSLideOutWindowState[".TacticalPoints.PointsToolTip"] = false;
		}
		
		/// <summary>
		/// Handles a click on a resource bar icon: _sSource picks the resource, and
		/// _eventProperties must carry ButtonEventData, whose X and Y place the tooltip.
		/// </summary>
		public static void HandleResourceToolTipClick(string _sSource, EventProperties _eventProperties)
		{
			Application o_rApplication = Application.Instance;
			BaseView o_rBaseView = o_rApplication.BaseView;
	
			// Any open context window and the current selection are cleared before the tooltip
			// opens.
			o_rBaseView.UI.CloseContextWindow(false);
			o_rBaseView.SelectedEntity = null;
	
			GameState.IBase o_rBaseMain = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
			// Aspects are recomputed before any GetAspectValue read below, so the per-hour and
			// storage numbers reflect the current base state.
			o_rBaseMain.ComputeAspects();
	
			Windows.Main.BasicToolTipResourceData oResourceData = new Windows.Main.BasicToolTipResourceData();
			// Default heading; only the coolant case replaces it.
			oResourceData.ProductionPerHourTitle = Localization.Translate("Production");
			string sTitle = "";
			// A source that matches no case opens the tooltip with an empty title and default
			// data.
			switch(_sSource)
			{
				case ".ResourceGrindingToolTip":
					sTitle = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource));
					// The per-hour rate is the base aspect plus the building aspect, e.g. 120 + 30
					// shows 150.
					oResourceData.ResPerHour = o_rBaseMain.GetAspectValue(EAspectType.GrindProductionPerHour) + o_rBaseMain.GetAspectValue(EAspectType.GrindProductionPerHourBuilding);
					oResourceData.ResStorage = o_rBaseMain.GetAspectValue(EAspectType.GrindStorage);
					oResourceData.ResourceIcon = MDResourceType.GetIcon(EResourceType.GrindResource);
					oResourceData.Description = Localization.DynamicTranslate(MDResourceType.GetDescription(EResourceType.GrindResource));
				break;
				
				case ".ResourceProgressionToolTip":
					sTitle = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.ProgressResource));
					oResourceData.ResPerHour = o_rBaseMain.GetAspectValue(EAspectType.ProgressProductionPerHour) + o_rBaseMain.GetAspectValue(EAspectType.ProgressProductionPerHourBuilding);
					oResourceData.ResStorage = o_rBaseMain.GetAspectValue(EAspectType.ProgressStorage);
					oResourceData.ResourceIcon = MDResourceType.GetIcon(EResourceType.ProgressResource);
					oResourceData.Description = Localization.DynamicTranslate(MDResourceType.GetDescription(EResourceType.ProgressResource));
				break;
				
				case ".ResourceSpeedUpToolTip":
					sTitle = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.SpeedupResource));
					oResourceData.ResPerHour = o_rBaseMain.GetAspectValue(EAspectType.SpeedupProductionPerHour) + o_rBaseMain.GetAspectValue(EAspectType.SpeedupProductionPerHourBuilding);
					oResourceData.ResStorage = o_rBaseMain.GetAspectValue(EAspectType.SpeedupStorage);
					oResourceData.ResourceIcon = MDResourceType.GetIcon(EResourceType.SpeedupResource);
					oResourceData.Description = Localization.DynamicTranslate(MDResourceType.GetDescription(EResourceType.SpeedupResource));
				break;
				
				// Premium gets only a title and a description; its rate, storage and icon keep
				// their defaults.
				case ".ResourceCurrencyToolTip":
					sTitle = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium));
					oResourceData.Description = Localization.DynamicTranslate(MDResourceType.GetDescription(EResourceType.Premium));
				break;
				
				case ".ResourceCoolantToolTip":
				{
					sTitle = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Coolant));
					oResourceData.ResPerHour = o_rBaseMain.GetAspectValue(EAspectType.CoolantProductionPerHour);
					oResourceData.ResStorage = o_rBaseMain.GetAspectValue(EAspectType.CoolantStorage);
					oResourceData.ResourceIcon = MDResourceType.GetIcon(EResourceType.Coolant);
					oResourceData.Description = Localization.DynamicTranslate(MDResourceType.GetDescription(EResourceType.Coolant));

					oResourceData.ProductionPerHourTitle = Localization.Translate("CoolantProduction");

					// Bonus storage from the player's resource building capacity unlock; it stays
					// 0 when the unlock ID is 0 or below, or when the item grants no coolant
					// storage.
					int iAdditionalStorage = 0;
					int iResourceBuildingCapacityUnlockID = DataManager.OwnPlayer.ResourceBuildingCapacityUnlock;

					if (iResourceBuildingCapacityUnlockID > 0)
					{
						MDResourceBuildingStorageItem oMDResourceBuildingStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(iResourceBuildingCapacityUnlockID);
						iAdditionalStorage = oMDResourceBuildingStorageItem.CoolantStorage;

						if(iAdditionalStorage > 0)
						{
							oResourceData.BonusStorage = iAdditionalStorage;
						}
					}
					// The live coolant amount comes from the main window's display info, evaluated
					// at the current server step.
					long iNowAtServerStepTime = DataManager.GetCurrentServerStep();
					ResourceInfo oResourceInfo = Application.Instance.MainUI.MainWindow.ResourceToDisplayInfo[EResourceType.Coolant].Info;
					double iCurrentResource = oResourceInfo.GetValue(iNowAtServerStepTime);

					// Capacity includes the bonus, e.g. with storage 1000 and bonus 200, the
					// warning shows at 1200 or more but not at 1000.
					if (iCurrentResource >= oResourceData.ResStorage + iAdditionalStorage)
					{
						oResourceData.StorageFullWarning = Localization.Translate("Warning - Coolant storage is full");
					}
				}
				break;
			}
	
			// The cast assumes the event came from a button; any other data type throws
			// InvalidCastException.
			ButtonEventData oButtonEventData = (ButtonEventData)_eventProperties.Data;
	
			// Coordinates are made relative to the main window centre, e.g. a click at X 900 with
			// a centre at 640 gives 260.
			float fTooltipX = oButtonEventData.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
			float fTooltipY = oButtonEventData.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
	
			o_rApplication.MainUI.OpenBasicToolTip(Windows.Main.EBasicToolTipType.Resource, fTooltipX, fTooltipY, sTitle, oResourceData, Windows.Main.EBasicToolTipPosition.BottomLeft);
		}
		
		
		/// <summary>
		/// Toggles the clicked points slide-out and closes every other listed one, all within a
		/// single UI update.
		/// </summary>
		public static void HandlePointsTooltipClick(string _sSource)
		{
			Application.Instance.BaseView.UI.CloseContextWindow(false);
			Application.Instance.BaseView.SelectedEntity = null;
			// The loop enumerates this copy's keys while writing to the shared dictionary, so the
			// collection being enumerated is never modified.
			Dictionary<string, bool> dTemp = new Dictionary<string, bool>(s_dSLideOutWindowState);
			
			GameState.IBase o_rBaseMain = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
			o_rBaseMain.ComputeAspects();
			
			NuiManager.Instance.SendUpdate((factory) => 
			{
				WindowProxy oWindowProxy;
				foreach(string s_rWindowName in dTemp.Keys)
				{
					// The tactical window is only addressed under the unit bar prefix; while the
					// unit bar is closed it is left untouched.
					if(s_rWindowName == ".TacticalPoints.PointsToolTip" && !s_bUnitBarWindowOpen)
						continue;
				
					// Name, then the key, then "@" addresses the window, e.g.
					// "MainWindow.SupportPoints.PointsToolTip@"; child controls append their own
					// names after the "@".
					oWindowProxy = factory.Create<WindowProxy>(Name + s_rWindowName + "@");
					if(_sSource == s_rWindowName)
					{
						// A second click on an open slide-out closes it.
						if(s_dSLideOutWindowState[s_rWindowName] == true)
						{
							oWindowProxy.IsOpened	= false;
							s_dSLideOutWindowState[s_rWindowName]					= false;
						}
						else
						{
							oWindowProxy.IsOpened	= true;
							s_dSLideOutWindowState[s_rWindowName]					= true;
							
							string sTitle			= "";
							string sLimit			= "";
							string sDescription 	= "";
							string sIcon			= "";
							// Stays 0 for tactical points, which then show an empty limit text.
							double iMaximumStorage	= 0;
							
							switch(_sSource)
							{
								case ".CommandPoints.PointsToolTip":
									sTitle = Localization.Translate("CommandPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("CommandPointsTooltipDescriptionText");
									sIcon = "IconCommandPoints";
									iMaximumStorage = DataManager.OwnPlayer.CommandPointResourceMaxStorage;
									sLimit = "Limit: 60";//Legacy CommandPoints don't show max storage, but 60.
									break;
								case ".SupportPoints.PointsToolTip":
									sTitle = Localization.Translate("SupportPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("SupportPointsTooltipDescriptionText");
									sIcon = "IconSupportPoints";
									iMaximumStorage = DataManager.OwnPlayer.SupportPointResourceMaxStorage;
									break;
								case ".TacticalPoints.PointsToolTip":
									sTitle = Localization.Translate("TacticalPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("TacticalPointsTooltipDescriptionText");
									sIcon = "IconTacticalPoints";
									break;
							}
							
							LabelProxy oTitle			= factory.Create<LabelProxy>(Name + s_rWindowName + "@lblTitle");
							oTitle.Text = sTitle;

							// A positive maximum overwrites any preset limit, so command points
							// show "Limit: 60" only when their max storage is 0 or less.
							if(iMaximumStorage > 0)
							{
								sLimit = Localization.TranslateFormat("PointsMaxX", Numbers.Format(iMaximumStorage, Numbers.ERoundingMode.Ceiling));
							}
							
							LabelProxy oLimit =	factory.Create<LabelProxy>(Name + s_rWindowName + "@lblLimit");
							oLimit.Text = sLimit;
							
							LabelProxy oDescription 	= factory.Create<LabelProxy>(Name + s_rWindowName + "@lblDescription");
							oDescription.Text = sDescription;
							
							BitmapProxy oIcon 			= factory.Create<BitmapProxy>(Name + s_rWindowName + "@bmpType");
							oIcon.Texture = sIcon;
							
						}
					}
					else
					{
						// Every other listed window is closed, whatever its previous state.
						oWindowProxy.IsOpened	= false;
						s_dSLideOutWindowState[s_rWindowName]					= false;
					}
				}
			});
		}

		/// <summary>
		/// Same toggle as HandlePointsTooltipClick, but it fills only the title and description and
		/// leaves the limit and icon controls as they were.
		/// </summary>
		public static void HandleTextToolTipClick(string _sSource)
		{
			Application.Instance.BaseView.UI.CloseContextWindow(false);
			Application.Instance.BaseView.SelectedEntity = null;
			Dictionary<string, bool> dTemp = new Dictionary<string, bool>(s_dSLideOutWindowState);
			
			GameState.IBase o_rBaseMain = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
			o_rBaseMain.ComputeAspects();
			
			NuiManager.Instance.SendUpdate((factory) => 
			{
				WindowProxy oWindowProxy;
				foreach(string s_rWindowName in dTemp.Keys)
				{
					if(s_rWindowName == ".TacticalPoints.PointsToolTip" && !s_bUnitBarWindowOpen)
						continue;
				
					oWindowProxy = factory.Create<WindowProxy>(Name + s_rWindowName + "@");
					if(_sSource == s_rWindowName)
					{
						if(s_dSLideOutWindowState[s_rWindowName] == true)
						{
							oWindowProxy.IsOpened	= false;
							s_dSLideOutWindowState[s_rWindowName]					= false;
						}
						else
						{
							oWindowProxy.IsOpened	= true;
							s_dSLideOutWindowState[s_rWindowName]					= true;
							
							string sTitle			= "";
							string sDescription 	= "";
							switch(_sSource)
							{
								case ".CommandPoints.PointsToolTip":
									sTitle = Localization.Translate("CommandPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("CommandPointsTooltipDescriptionText");
									break;
								case ".SupportPoints.PointsToolTip":
									sTitle = Localization.Translate("SupportPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("SupportPointsTooltipDescriptionText");
									break;
								case ".TacticalPoints.PointsToolTip":
									sTitle = Localization.Translate("TacticalPointsTooltipDescriptionTitle");
									sDescription = Localization.Translate("TacticalPointsTooltipDescriptionText");
									break;
							}
							
							LabelProxy oTitle				= factory.Create<LabelProxy>(Name + s_rWindowName + "@lblTitle");
							oTitle.Text = sTitle;
							
							LabelProxy oDescription 	= factory.Create<LabelProxy>(Name + s_rWindowName + "@lblDescription");
							oDescription.Text = sDescription;
						}
					}
					else
					{
						oWindowProxy.IsOpened	= false;
						s_dSLideOutWindowState[s_rWindowName]					= false;
					}
				}
			});
		}
		
		/// <summary>
		/// Closes only the given slide-out, and only if it is recorded as open; the tactical window
		/// is not skipped here, so it is addressed under whichever prefix Name returns.
		/// </summary>
		public static void CloseTextToolTipClick(string _sSource)
		{
			Dictionary<string, bool> dTemp = new Dictionary<string, bool>(s_dSLideOutWindowState);
			
			NuiManager.Instance.SendUpdate((factory) => 
			{
				foreach(string s_rWindowName in dTemp.Keys)
				{
					// A proxy is created for every key, but IsOpened is only set on the matching
					// open one.
					WindowProxy oWindowProxy	= factory.Create<WindowProxy>(Name + s_rWindowName + "@");
					if(_sSource == s_rWindowName && s_dSLideOutWindowState[s_rWindowName] == true)
					{
						oWindowProxy.IsOpened	= false;
						s_dSLideOutWindowState[s_rWindowName]					= false;
					}
				}
			});
		}

		/// <summary>
		/// Closes every slide-out that the snapshot taken before the update records as open.
		/// </summary>
		public static void CloseResourceToolTips()
		{
			Dictionary<string, bool> dTemp = new Dictionary<string, bool>(s_dSLideOutWindowState);
			
			NuiManager.Instance.SendUpdate((factory) => 
			{
				foreach(string s_rWindowName in dTemp.Keys)
				{
					// Reads the snapshot, so windows already closed at call time get no proxy.
					if(dTemp[s_rWindowName])
					{
						WindowProxy oWindowProxy	= factory.Create<WindowProxy>(Name + s_rWindowName + "@");
						oWindowProxy.IsOpened		= false;
						s_dSLideOutWindowState[s_rWindowName] = false;
					}
				}
			});
		}
		

		/// <summary>
		/// Write-only; set it whenever the unit bar window opens or closes, so that Name and the
		/// tactical skip use the right prefix.
		/// </summary>
		public static bool UnitBarWindowOpen
		{
			set { s_bUnitBarWindowOpen = value; }
		}

		/// <summary>
		/// Control-name prefix: "MainWindow" while the unit bar is closed, otherwise
		/// UnitBarWindowName.
		/// </summary>
		private static string Name
		{
			get
			{
				if (!s_bUnitBarWindowOpen)
					return "MainWindow";
				return UnitBarWindowName;
			}
		}

		/// <summary>
		/// Leaves the dictionary null, so ResetStatics or Init must run before any handler, because
		/// each handler copies it.
		/// </summary>
		public static void ClearStatics()
		{
			s_bUnitBarWindowOpen = false;
			s_dSLideOutWindowState = null;
			UnitBarWindowName = null;
		}

		/// <summary>
		/// Restores an empty dictionary; the slide-out keys return only when Init runs again, and
		/// until then the points handlers address no windows.
		/// </summary>
		public static void ResetStatics()
		{
			UnitBarWindowName = "";
			s_dSLideOutWindowState = new Dictionary<string, bool>();
			s_bUnitBarWindowOpen = false;
		}

		/// <summary>
		/// These attributes keep the JIT from inlining or optimizing this method, so the increment
		/// runs as its own call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter++;
		}

		/// <summary>
		/// Version change teardown: drops all state via ClearStatics.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ClearStatics();
		}

		/// <summary>
		/// Restores empty defaults after a version change.
		/// </summary>
		internal static void VersionChangeRestart()
		{
			ResetStatics();
		}

		/// <summary>
		/// Counts this reset on VersionManager's shared counter.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
