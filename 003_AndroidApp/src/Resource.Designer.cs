#pragma warning disable 1591

namespace AndroidApp {
	
	
	/// <summary>
	///  Resource    класс. Auto-generated
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public partial class Animation {
			
			public const int abc_fade_in = 2130968576;
			public const int abc_fade_out = 2130968577;
			public const int abc_slide_in_bottom = 2130968578;
			public const int abc_slide_in_top = 2130968579;
			public const int abc_slide_out_bottom = 2130968580;
			public const int abc_slide_out_top = 2130968581;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Attribute {
			
			public const int actionBarDivider = 2130771988;
			public const int actionBarItemBackground = 2130771989;
			public const int actionBarSize = 2130771987;
			public const int actionBarSplitStyle = 2130771985;
			public const int actionBarStyle = 2130771984;
			public const int actionBarTabBarStyle = 2130771981;
			public const int actionBarTabStyle = 2130771980;
			public const int actionBarTabTextStyle = 2130771982;
			public const int actionBarWidgetTheme = 2130771986;
			public const int actionButtonStyle = 2130771995;
			public const int actionDropDownStyle = 2130772044;
			public const int actionLayout = 2130772051;
			public const int actionMenuTextAppearance = 2130771990;
			public const int actionMenuTextColor = 2130771991;
			public const int actionModeBackground = 2130772033;
			public const int actionModeCloseButtonStyle = 2130772032;
			public const int actionModeCloseDrawable = 2130772035;
			public const int actionModeCopyDrawable = 2130772037;
			public const int actionModeCutDrawable = 2130772036;
			public const int actionModeFindDrawable = 2130772041;
			public const int actionModePasteDrawable = 2130772038;
			public const int actionModePopupWindowStyle = 2130772043;
			public const int actionModeSelectAllDrawable = 2130772039;
			public const int actionModeShareDrawable = 2130772040;
			public const int actionModeSplitBackground = 2130772034;
			public const int actionModeStyle = 2130772031;
			public const int actionModeWebSearchDrawable = 2130772042;
			public const int actionOverflowButtonStyle = 2130771983;
			public const int actionProviderClass = 2130772053;
			public const int actionViewClass = 2130772052;
			public const int activityChooserViewStyle = 2130772081;
			public const int adSize = 2130772083;
			public const int adSizes = 2130772084;
			public const int adUnitId = 2130772085;
			public const int auxiliary_view_position = 2130772119;
			public const int background = 2130772020;
			public const int backgroundSplit = 2130772022;
			public const int backgroundStacked = 2130772021;
			public const int buttonBarButtonStyle = 2130771997;
			public const int buttonBarStyle = 2130771996;
			public const int buyButtonAppearance = 2130772107;
			public const int buyButtonHeight = 2130772104;
			public const int buyButtonText = 2130772106;
			public const int buyButtonWidth = 2130772105;
			public const int cameraBearing = 2130772087;
			public const int cameraTargetLat = 2130772088;
			public const int cameraTargetLng = 2130772089;
			public const int cameraTilt = 2130772090;
			public const int cameraZoom = 2130772091;
			public const int confirm_logout = 2130772121;
			public const int customNavigationLayout = 2130772023;
			public const int disableChildrenWhenDisabled = 2130772057;
			public const int displayOptions = 2130772013;
			public const int divider = 2130772019;
			public const int dividerHorizontal = 2130772000;
			public const int dividerPadding = 2130772059;
			public const int dividerVertical = 2130771999;
			public const int dropDownListViewStyle = 2130772006;
			public const int dropdownListPreferredItemHeight = 2130772045;
			public const int environment = 2130772101;
			public const int expandActivityOverflowButtonDrawable = 2130772080;
			public const int externalRouteEnabledDrawable = 2130771968;
			public const int foreground_color = 2130772115;
			public const int fragmentMode = 2130772103;
			public const int fragmentStyle = 2130772102;
			public const int height = 2130772011;
			public const int homeAsUpIndicator = 2130771992;
			public const int homeLayout = 2130772024;
			public const int horizontal_alignment = 2130772120;
			public const int hs__acceptButtonIconColor = 2130772139;
			public const int hs__actionBarCompatTextColorPrimary = 2130772168;
			public const int hs__actionButtonIconColor = 2130772133;
			public const int hs__actionButtonNotificationIconColor = 2130772134;
			public const int hs__actionButtonNotificationTextColor = 2130772135;
			public const int hs__actionbarCompatItemBaseStyle = 2130772166;
			public const int hs__actionbarCompatProgressIndicatorStyle = 2130772167;
			public const int hs__actionbarCompatTitleStyle = 2130772165;
			public const int hs__adminChatBubbleColor = 2130772145;
			public const int hs__attachScreenshotActionButtonIcon = 2130772151;
			public const int hs__attachScreenshotButtonIconColor = 2130772143;
			public const int hs__buttonCompoundDrawableIconColor = 2130772136;
			public const int hs__chatBubbleAdminBackground = 2130772157;
			public const int hs__chatBubbleSeparatorColor = 2130772132;
			public const int hs__chatBubbleUserBackground = 2130772158;
			public const int hs__contactUsButtonStyle = 2130772162;
			public const int hs__contentSeparatorColor = 2130772130;
			public const int hs__conversationActionButtonIcon = 2130772153;
			public const int hs__conversationNotificationActionButtonIcon = 2130772154;
			public const int hs__csatDialogBackgroundColor = 2130772147;
			public const int hs__downloadAttachmentButtonIconColor = 2130772148;
			public const int hs__faqFooterSeparatorColor = 2130772131;
			public const int hs__faqHelpfulButtonStyle = 2130772163;
			public const int hs__faqHelpfulButtonTextColor = 2130772141;
			public const int hs__faqUnhelpfulButtonStyle = 2130772164;
			public const int hs__faqUnhelpfulButtonTextColor = 2130772142;
			public const int hs__faqsFooterBackgroundColor = 2130772128;
			public const int hs__faqsListItemStyle = 2130772161;
			public const int hs__faqsPagerTabStripIndicatorColor = 2130772127;
			public const int hs__faqsPagerTabStripStyle = 2130772160;
			public const int hs__launchAttachmentButtonIconColor = 2130772149;
			public const int hs__messagesTextColor = 2130772129;
			public const int hs__rejectButtonIconColor = 2130772140;
			public const int hs__reviewButtonIconColor = 2130772144;
			public const int hs__searchActionButtonIcon = 2130772152;
			public const int hs__searchHighlightColor = 2130772150;
			public const int hs__searchOnNewConversationDoneActionButtonIcon = 2130772156;
			public const int hs__selectableItemBackground = 2130772159;
			public const int hs__sendMessageButtonActiveIconColor = 2130772138;
			public const int hs__sendMessageButtonIconColor = 2130772137;
			public const int hs__startConversationActionButtonIcon = 2130772155;
			public const int hs__userChatBubbleColor = 2130772146;
			public const int icon = 2130772017;
			public const int iconifiedByDefault = 2130772063;
			public const int indeterminateProgressStyle = 2130772026;
			public const int initialActivityCount = 2130772079;
			public const int isLightTheme = 2130772062;
			public const int is_cropped = 2130772126;
			public const int itemPadding = 2130772028;
			public const int listChoiceBackgroundIndicator = 2130772049;
			public const int listPopupWindowStyle = 2130772007;
			public const int listPreferredItemHeight = 2130772001;
			public const int listPreferredItemHeightLarge = 2130772003;
			public const int listPreferredItemHeightSmall = 2130772002;
			public const int listPreferredItemPaddingLeft = 2130772004;
			public const int listPreferredItemPaddingRight = 2130772005;
			public const int login_text = 2130772122;
			public const int logo = 2130772018;
			public const int logout_text = 2130772123;
			public const int mapType = 2130772086;
			public const int maskedWalletDetailsBackground = 2130772110;
			public const int maskedWalletDetailsButtonBackground = 2130772112;
			public const int maskedWalletDetailsButtonTextAppearance = 2130772111;
			public const int maskedWalletDetailsHeaderTextAppearance = 2130772109;
			public const int maskedWalletDetailsLogoImageType = 2130772114;
			public const int maskedWalletDetailsLogoTextColor = 2130772113;
			public const int maskedWalletDetailsTextAppearance = 2130772108;
			public const int mediaRouteButtonStyle = 2130771969;
			public const int mediaRouteConnectingDrawable = 2130771971;
			public const int mediaRouteOffDrawable = 2130771970;
			public const int mediaRouteOnDrawable = 2130771972;
			public const int navigationMode = 2130772012;
			public const int object_id = 2130772116;
			public const int object_type = 2130772117;
			public const int paddingEnd = 2130772030;
			public const int paddingStart = 2130772029;
			public const int panelMenuListTheme = 2130772048;
			public const int panelMenuListWidth = 2130772047;
			public const int popupMenuStyle = 2130772046;
			public const int popupPromptView = 2130772056;
			public const int preset_size = 2130772125;
			public const int progressBarPadding = 2130772027;
			public const int progressBarStyle = 2130772025;
			public const int prompt = 2130772054;
			public const int queryHint = 2130772064;
			public const int searchDropdownBackground = 2130772065;
			public const int searchResultListItemHeight = 2130772074;
			public const int searchViewAutoCompleteTextView = 2130772078;
			public const int searchViewCloseIcon = 2130772066;
			public const int searchViewEditQuery = 2130772070;
			public const int searchViewEditQueryBackground = 2130772071;
			public const int searchViewGoIcon = 2130772067;
			public const int searchViewSearchIcon = 2130772068;
			public const int searchViewTextField = 2130772072;
			public const int searchViewTextFieldRight = 2130772073;
			public const int searchViewVoiceIcon = 2130772069;
			public const int selectableItemBackground = 2130771998;
			public const int showAsAction = 2130772050;
			public const int showDividers = 2130772058;
			public const int spinnerDropDownItemStyle = 2130772061;
			public const int spinnerMode = 2130772055;
			public const int spinnerStyle = 2130772060;
			public const int style = 2130772118;
			public const int subtitle = 2130772014;
			public const int subtitleTextStyle = 2130772016;
			public const int textAllCaps = 2130772082;
			public const int textAppearanceLargePopupMenu = 2130771993;
			public const int textAppearanceListItem = 2130772008;
			public const int textAppearanceListItemSmall = 2130772009;
			public const int textAppearanceSearchResultSubtitle = 2130772076;
			public const int textAppearanceSearchResultTitle = 2130772075;
			public const int textAppearanceSmallPopupMenu = 2130771994;
			public const int textColorSearchUrl = 2130772077;
			public const int theme = 2130772100;
			public const int title = 2130772010;
			public const int titleTextStyle = 2130772015;
			public const int tooltip_mode = 2130772124;
			public const int uiCompass = 2130772092;
			public const int uiRotateGestures = 2130772093;
			public const int uiScrollGestures = 2130772094;
			public const int uiTiltGestures = 2130772095;
			public const int uiZoomControls = 2130772096;
			public const int uiZoomGestures = 2130772097;
			public const int useViewLifecycle = 2130772098;
			public const int windowActionBar = 2130771973;
			public const int windowActionBarOverlay = 2130771974;
			public const int windowFixedHeightMajor = 2130771979;
			public const int windowFixedHeightMinor = 2130771977;
			public const int windowFixedWidthMajor = 2130771976;
			public const int windowFixedWidthMinor = 2130771978;
			public const int windowSplitActionBar = 2130771975;
			public const int zOrderOnTop = 2130772099;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Boolean {
			
			public const int abc_action_bar_embed_tabs_pre_jb = 2131165184;
			public const int abc_action_bar_expanded_action_views_exclusive = 2131165185;
			public const int abc_config_actionMenuItemAllCaps = 2131165189;
			public const int abc_config_allowActionMenuItemTextWithIcon = 2131165188;
			public const int abc_config_showMenuShortcutsWhenKeyboardPresent = 2131165187;
			public const int abc_split_action_bar_is_narrow = 2131165186;
			public const int limit_to_single_line = 2131165190;
			
			static Boolean() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
		
		public partial class Color {
			
			public const int abc_search_url_text_holo = 2131230816;
			public const int abc_search_url_text_normal = 2131230720;
			public const int abc_search_url_text_pressed = 2131230722;
			public const int abc_search_url_text_selected = 2131230721;
			public const int com_facebook_blue = 2131230746;
			public const int com_facebook_button_background_color = 2131230747;
			public const int com_facebook_button_background_color_disabled = 2131230748;
			public const int com_facebook_button_background_color_pressed = 2131230749;
			public const int com_facebook_button_like_background_color_selected = 2131230750;
			public const int com_facebook_button_login_silver_background_color = 2131230751;
			public const int com_facebook_button_login_silver_background_color_pressed = 2131230752;
			public const int com_facebook_button_send_background_color = 2131230753;
			public const int com_facebook_button_send_background_color_pressed = 2131230754;
			public const int com_facebook_likeboxcountview_border_color = 2131230755;
			public const int com_facebook_likeboxcountview_text_color = 2131230756;
			public const int com_facebook_likeview_text_color = 2131230757;
			public const int com_facebook_share_button_text_color = 2131230758;
			public const int common_action_bar_splitter = 2131230732;
			public const int common_signin_btn_dark_text_default = 2131230723;
			public const int common_signin_btn_dark_text_disabled = 2131230725;
			public const int common_signin_btn_dark_text_focused = 2131230726;
			public const int common_signin_btn_dark_text_pressed = 2131230724;
			public const int common_signin_btn_default_background = 2131230731;
			public const int common_signin_btn_light_text_default = 2131230727;
			public const int common_signin_btn_light_text_disabled = 2131230729;
			public const int common_signin_btn_light_text_focused = 2131230730;
			public const int common_signin_btn_light_text_pressed = 2131230728;
			public const int common_signin_btn_text_dark = 2131230817;
			public const int common_signin_btn_text_light = 2131230818;
			public const int hs__accept_button_icon_dark = 2131230759;
			public const int hs__accept_button_icon_light = 2131230760;
			public const int hs__actionbar_compat_background_dark = 2131230761;
			public const int hs__actionbar_compat_background_light = 2131230762;
			public const int hs__actionbar_compat_background_light_dark_actionbar = 2131230763;
			public const int hs__actionbar_compat_text_primary_dark = 2131230764;
			public const int hs__actionbar_compat_text_primary_light = 2131230765;
			public const int hs__actionbutton_icon_dark = 2131230766;
			public const int hs__actionbutton_icon_light = 2131230767;
			public const int hs__actionbutton_notification_icon_dark = 2131230768;
			public const int hs__actionbutton_notification_icon_light = 2131230769;
			public const int hs__actionbutton_notification_text_dark = 2131230770;
			public const int hs__actionbutton_notification_text_light = 2131230771;
			public const int hs__admin_chat_bubble_dark = 2131230772;
			public const int hs__admin_chat_bubble_light = 2131230773;
			public const int hs__attach_screenshot_button_icon_dark = 2131230774;
			public const int hs__attach_screenshot_button_icon_light = 2131230775;
			public const int hs__button_compound_drawable_icon_dark = 2131230776;
			public const int hs__button_compound_drawable_icon_light = 2131230777;
			public const int hs__chat_bubble_separator_dark = 2131230778;
			public const int hs__chat_bubble_separator_light = 2131230779;
			public const int hs__csat_dialog_background_color_dark = 2131230780;
			public const int hs__csat_dialog_background_color_light = 2131230781;
			public const int hs__download_attachment_button_icon_dark = 2131230782;
			public const int hs__download_attachment_button_icon_light = 2131230783;
			public const int hs__faq_footer_separator_dark = 2131230784;
			public const int hs__faq_footer_separator_light = 2131230785;
			public const int hs__launch_attachment_button_icon_dark = 2131230786;
			public const int hs__launch_attachment_button_icon_light = 2131230787;
			public const int hs__messages_text_dark = 2131230788;
			public const int hs__messages_text_light = 2131230789;
			public const int hs__question_footer_background_dark = 2131230790;
			public const int hs__question_footer_background_light = 2131230791;
			public const int hs__question_helpful_button_text_dark = 2131230792;
			public const int hs__question_helpful_button_text_light = 2131230793;
			public const int hs__question_unhelpful_button_text_dark = 2131230794;
			public const int hs__question_unhelpful_button_text_light = 2131230795;
			public const int hs__questions_pagertabstrip_background_dark = 2131230796;
			public const int hs__questions_pagertabstrip_background_light = 2131230797;
			public const int hs__questions_pagertabstrip_indicator_dark = 2131230798;
			public const int hs__questions_pagertabstrip_indicator_light = 2131230799;
			public const int hs__questions_pagertabstrip_text_dark = 2131230800;
			public const int hs__questions_pagertabstrip_text_light = 2131230801;
			public const int hs__reject_button_icon_dark = 2131230802;
			public const int hs__reject_button_icon_light = 2131230803;
			public const int hs__review_button_icon_dark = 2131230804;
			public const int hs__review_button_icon_light = 2131230805;
			public const int hs__search_highlight_color_dark = 2131230806;
			public const int hs__search_highlight_color_light = 2131230807;
			public const int hs__send_message_button_active_icon_dark = 2131230808;
			public const int hs__send_message_button_active_icon_light = 2131230809;
			public const int hs__send_message_button_icon_dark = 2131230810;
			public const int hs__send_message_button_icon_light = 2131230811;
			public const int hs__separator_dark = 2131230812;
			public const int hs__separator_light = 2131230813;
			public const int hs__user_chat_bubble_dark = 2131230814;
			public const int hs__user_chat_bubble_light = 2131230815;
			public const int wallet_bright_foreground_disabled_holo_light = 2131230738;
			public const int wallet_bright_foreground_holo_dark = 2131230733;
			public const int wallet_bright_foreground_holo_light = 2131230739;
			public const int wallet_dim_foreground_disabled_holo_dark = 2131230735;
			public const int wallet_dim_foreground_holo_dark = 2131230734;
			public const int wallet_dim_foreground_inverse_disabled_holo_dark = 2131230737;
			public const int wallet_dim_foreground_inverse_holo_dark = 2131230736;
			public const int wallet_highlighted_text_holo_dark = 2131230743;
			public const int wallet_highlighted_text_holo_light = 2131230742;
			public const int wallet_hint_foreground_holo_dark = 2131230741;
			public const int wallet_hint_foreground_holo_light = 2131230740;
			public const int wallet_holo_blue_light = 2131230744;
			public const int wallet_link_text_light = 2131230745;
			public const int wallet_primary_text_holo_light = 2131230819;
			public const int wallet_secondary_text_holo_dark = 2131230820;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Dimension {
			
			public const int abc_action_bar_default_height = 2131296258;
			public const int abc_action_bar_icon_vertical_padding = 2131296259;
			public const int abc_action_bar_progress_bar_size = 2131296266;
			public const int abc_action_bar_stacked_max_height = 2131296265;
			public const int abc_action_bar_stacked_tab_max_width = 2131296257;
			public const int abc_action_bar_subtitle_bottom_margin = 2131296263;
			public const int abc_action_bar_subtitle_text_size = 2131296261;
			public const int abc_action_bar_subtitle_top_margin = 2131296262;
			public const int abc_action_bar_title_text_size = 2131296260;
			public const int abc_action_button_min_width = 2131296264;
			public const int abc_config_prefDialogWidth = 2131296256;
			public const int abc_dropdownitem_icon_width = 2131296272;
			public const int abc_dropdownitem_text_padding_left = 2131296270;
			public const int abc_dropdownitem_text_padding_right = 2131296271;
			public const int abc_panel_menu_list_width = 2131296267;
			public const int abc_search_view_preferred_width = 2131296269;
			public const int abc_search_view_text_min_width = 2131296268;
			public const int activity_horizontal_margin = 2131296296;
			public const int activity_vertical_margin = 2131296297;
			public const int com_facebook_likeboxcountview_border_radius = 2131296277;
			public const int com_facebook_likeboxcountview_border_width = 2131296278;
			public const int com_facebook_likeboxcountview_caret_height = 2131296279;
			public const int com_facebook_likeboxcountview_caret_width = 2131296280;
			public const int com_facebook_likeboxcountview_text_padding = 2131296281;
			public const int com_facebook_likeboxcountview_text_size = 2131296282;
			public const int com_facebook_likeview_edge_padding = 2131296283;
			public const int com_facebook_likeview_internal_padding = 2131296284;
			public const int com_facebook_likeview_text_size = 2131296285;
			public const int com_facebook_profilepictureview_preset_size_large = 2131296286;
			public const int com_facebook_profilepictureview_preset_size_normal = 2131296287;
			public const int com_facebook_profilepictureview_preset_size_small = 2131296288;
			public const int com_facebook_share_button_compound_drawable_padding = 2131296289;
			public const int com_facebook_share_button_padding_bottom = 2131296290;
			public const int com_facebook_share_button_padding_left = 2131296291;
			public const int com_facebook_share_button_padding_right = 2131296292;
			public const int com_facebook_share_button_padding_top = 2131296293;
			public const int com_facebook_share_button_text_size = 2131296294;
			public const int com_facebook_tooltip_horizontal_padding = 2131296295;
			public const int dialog_fixed_height_major = 2131296275;
			public const int dialog_fixed_height_minor = 2131296276;
			public const int dialog_fixed_width_major = 2131296273;
			public const int dialog_fixed_width_minor = 2131296274;
			public const int hs__actionbar_compat_button_home_width = 2131296298;
			public const int hs__actionbar_compat_button_width = 2131296299;
			public const int hs__actionbar_compat_height = 2131296300;
			public const int hs__actionbar_compat_icon_vertical_padding = 2131296301;
			public const int hs__button_padding_right = 2131296302;
			public const int hs__content_wrapper_padding = 2131296303;
			public const int hs__content_wrapper_top_padding = 2131296304;
			public const int hs__faqs_sync_status_height = 2131296305;
			public const int hs__listPreferredItemHeightSmall = 2131296306;
			public const int hs__listPreferredItemPaddingBottom = 2131296307;
			public const int hs__listPreferredItemPaddingLeft = 2131296308;
			public const int hs__listPreferredItemPaddingRight = 2131296309;
			public const int hs__listPreferredItemPaddingTop = 2131296310;
			public const int hs__marginLeft = 2131296311;
			public const int hs__msgActionButtonPadding = 2131296312;
			public const int hs__msgPreferredItemPaddingBottom = 2131296313;
			public const int hs__msgPreferredItemPaddingLeft = 2131296314;
			public const int hs__msgPreferredItemPaddingRight = 2131296315;
			public const int hs__msgPreferredItemPaddingTop = 2131296316;
			public const int hs__msg_timestamp_alpha = 2131296317;
			public const int hs__msg_timestamp_padding = 2131296318;
			public const int hs__question_text_padding = 2131296319;
			public const int hs__tablet_dialog_horizontal_scale = 2131296321;
			public const int hs__tablet_dialog_vertical_scale = 2131296322;
			public const int hs__textSizeSmall = 2131296320;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public partial class Drawable {
			
			public const int abc_ab_bottom_solid_dark_holo = 2130837504;
			public const int abc_ab_bottom_solid_light_holo = 2130837505;
			public const int abc_ab_bottom_transparent_dark_holo = 2130837506;
			public const int abc_ab_bottom_transparent_light_holo = 2130837507;
			public const int abc_ab_share_pack_holo_dark = 2130837508;
			public const int abc_ab_share_pack_holo_light = 2130837509;
			public const int abc_ab_solid_dark_holo = 2130837510;
			public const int abc_ab_solid_light_holo = 2130837511;
			public const int abc_ab_stacked_solid_dark_holo = 2130837512;
			public const int abc_ab_stacked_solid_light_holo = 2130837513;
			public const int abc_ab_stacked_transparent_dark_holo = 2130837514;
			public const int abc_ab_stacked_transparent_light_holo = 2130837515;
			public const int abc_ab_transparent_dark_holo = 2130837516;
			public const int abc_ab_transparent_light_holo = 2130837517;
			public const int abc_cab_background_bottom_holo_dark = 2130837518;
			public const int abc_cab_background_bottom_holo_light = 2130837519;
			public const int abc_cab_background_top_holo_dark = 2130837520;
			public const int abc_cab_background_top_holo_light = 2130837521;
			public const int abc_ic_ab_back_holo_dark = 2130837522;
			public const int abc_ic_ab_back_holo_light = 2130837523;
			public const int abc_ic_cab_done_holo_dark = 2130837524;
			public const int abc_ic_cab_done_holo_light = 2130837525;
			public const int abc_ic_clear = 2130837526;
			public const int abc_ic_clear_disabled = 2130837527;
			public const int abc_ic_clear_holo_light = 2130837528;
			public const int abc_ic_clear_normal = 2130837529;
			public const int abc_ic_clear_search_api_disabled_holo_light = 2130837530;
			public const int abc_ic_clear_search_api_holo_light = 2130837531;
			public const int abc_ic_commit_search_api_holo_dark = 2130837532;
			public const int abc_ic_commit_search_api_holo_light = 2130837533;
			public const int abc_ic_go = 2130837534;
			public const int abc_ic_go_search_api_holo_light = 2130837535;
			public const int abc_ic_menu_moreoverflow_normal_holo_dark = 2130837536;
			public const int abc_ic_menu_moreoverflow_normal_holo_light = 2130837537;
			public const int abc_ic_menu_share_holo_dark = 2130837538;
			public const int abc_ic_menu_share_holo_light = 2130837539;
			public const int abc_ic_search = 2130837540;
			public const int abc_ic_search_api_holo_light = 2130837541;
			public const int abc_ic_voice_search = 2130837542;
			public const int abc_ic_voice_search_api_holo_light = 2130837543;
			public const int abc_item_background_holo_dark = 2130837544;
			public const int abc_item_background_holo_light = 2130837545;
			public const int abc_list_divider_holo_dark = 2130837546;
			public const int abc_list_divider_holo_light = 2130837547;
			public const int abc_list_focused_holo = 2130837548;
			public const int abc_list_longpressed_holo = 2130837549;
			public const int abc_list_pressed_holo_dark = 2130837550;
			public const int abc_list_pressed_holo_light = 2130837551;
			public const int abc_list_selector_background_transition_holo_dark = 2130837552;
			public const int abc_list_selector_background_transition_holo_light = 2130837553;
			public const int abc_list_selector_disabled_holo_dark = 2130837554;
			public const int abc_list_selector_disabled_holo_light = 2130837555;
			public const int abc_list_selector_holo_dark = 2130837556;
			public const int abc_list_selector_holo_light = 2130837557;
			public const int abc_menu_dropdown_panel_holo_dark = 2130837558;
			public const int abc_menu_dropdown_panel_holo_light = 2130837559;
			public const int abc_menu_hardkey_panel_holo_dark = 2130837560;
			public const int abc_menu_hardkey_panel_holo_light = 2130837561;
			public const int abc_search_dropdown_dark = 2130837562;
			public const int abc_search_dropdown_light = 2130837563;
			public const int abc_spinner_ab_default_holo_dark = 2130837564;
			public const int abc_spinner_ab_default_holo_light = 2130837565;
			public const int abc_spinner_ab_disabled_holo_dark = 2130837566;
			public const int abc_spinner_ab_disabled_holo_light = 2130837567;
			public const int abc_spinner_ab_focused_holo_dark = 2130837568;
			public const int abc_spinner_ab_focused_holo_light = 2130837569;
			public const int abc_spinner_ab_holo_dark = 2130837570;
			public const int abc_spinner_ab_holo_light = 2130837571;
			public const int abc_spinner_ab_pressed_holo_dark = 2130837572;
			public const int abc_spinner_ab_pressed_holo_light = 2130837573;
			public const int abc_tab_indicator_ab_holo = 2130837574;
			public const int abc_tab_selected_focused_holo = 2130837575;
			public const int abc_tab_selected_holo = 2130837576;
			public const int abc_tab_selected_pressed_holo = 2130837577;
			public const int abc_tab_unselected_pressed_holo = 2130837578;
			public const int abc_textfield_search_default_holo_dark = 2130837579;
			public const int abc_textfield_search_default_holo_light = 2130837580;
			public const int abc_textfield_search_right_default_holo_dark = 2130837581;
			public const int abc_textfield_search_right_default_holo_light = 2130837582;
			public const int abc_textfield_search_right_selected_holo_dark = 2130837583;
			public const int abc_textfield_search_right_selected_holo_light = 2130837584;
			public const int abc_textfield_search_selected_holo_dark = 2130837585;
			public const int abc_textfield_search_selected_holo_light = 2130837586;
			public const int abc_textfield_searchview_holo_dark = 2130837587;
			public const int abc_textfield_searchview_holo_light = 2130837588;
			public const int abc_textfield_searchview_right_holo_dark = 2130837589;
			public const int abc_textfield_searchview_right_holo_light = 2130837590;
			public const int com_facebook_button_background = 2130837591;
			public const int com_facebook_button_icon = 2130837592;
			public const int com_facebook_button_like_background = 2130837593;
			public const int com_facebook_button_like_icon_selected = 2130837594;
			public const int com_facebook_button_login_silver_background = 2130837595;
			public const int com_facebook_button_send_background = 2130837596;
			public const int com_facebook_button_send_icon = 2130837597;
			public const int com_facebook_close = 2130837598;
			public const int com_facebook_profile_picture_blank_portrait = 2130837599;
			public const int com_facebook_profile_picture_blank_square = 2130837600;
			public const int com_facebook_tooltip_black_background = 2130837601;
			public const int com_facebook_tooltip_black_bottomnub = 2130837602;
			public const int com_facebook_tooltip_black_topnub = 2130837603;
			public const int com_facebook_tooltip_black_xout = 2130837604;
			public const int com_facebook_tooltip_blue_background = 2130837605;
			public const int com_facebook_tooltip_blue_bottomnub = 2130837606;
			public const int com_facebook_tooltip_blue_topnub = 2130837607;
			public const int com_facebook_tooltip_blue_xout = 2130837608;
			public const int common_signin_btn_icon_dark = 2130837609;
			public const int common_signin_btn_icon_disabled_dark = 2130837610;
			public const int common_signin_btn_icon_disabled_focus_dark = 2130837611;
			public const int common_signin_btn_icon_disabled_focus_light = 2130837612;
			public const int common_signin_btn_icon_disabled_light = 2130837613;
			public const int common_signin_btn_icon_focus_dark = 2130837614;
			public const int common_signin_btn_icon_focus_light = 2130837615;
			public const int common_signin_btn_icon_light = 2130837616;
			public const int common_signin_btn_icon_normal_dark = 2130837617;
			public const int common_signin_btn_icon_normal_light = 2130837618;
			public const int common_signin_btn_icon_pressed_dark = 2130837619;
			public const int common_signin_btn_icon_pressed_light = 2130837620;
			public const int common_signin_btn_text_dark = 2130837621;
			public const int common_signin_btn_text_disabled_dark = 2130837622;
			public const int common_signin_btn_text_disabled_focus_dark = 2130837623;
			public const int common_signin_btn_text_disabled_focus_light = 2130837624;
			public const int common_signin_btn_text_disabled_light = 2130837625;
			public const int common_signin_btn_text_focus_dark = 2130837626;
			public const int common_signin_btn_text_focus_light = 2130837627;
			public const int common_signin_btn_text_light = 2130837628;
			public const int common_signin_btn_text_normal_dark = 2130837629;
			public const int common_signin_btn_text_normal_light = 2130837630;
			public const int common_signin_btn_text_pressed_dark = 2130837631;
			public const int common_signin_btn_text_pressed_light = 2130837632;
			public const int hs__action_attach = 2130837633;
			public const int hs__action_back = 2130837634;
			public const int hs__action_cancel = 2130837635;
			public const int hs__action_download = 2130837636;
			public const int hs__action_launch = 2130837637;
			public const int hs__action_new_picture = 2130837638;
			public const int hs__action_no = 2130837639;
			public const int hs__action_review = 2130837640;
			public const int hs__action_search = 2130837641;
			public const int hs__action_yes = 2130837642;
			public const int hs__actionbar_compat_item_focused = 2130837643;
			public const int hs__actionbar_compat_item_pressed = 2130837644;
			public const int hs__actionbar_compat_selectable_item_background = 2130837645;
			public const int hs__actionbar_compat_shadow = 2130837646;
			public const int hs__attach_screenshot_action_button = 2130837647;
			public const int hs__chat = 2130837648;
			public const int hs__chat_bubble_admin = 2130837649;
			public const int hs__chat_bubble_user = 2130837650;
			public const int hs__chat_new = 2130837651;
			public const int hs__chat_new_icon = 2130837652;
			public const int hs__chat_notif = 2130837653;
			public const int hs__edit_text_compat_background = 2130837654;
			public const int hs__logo = 2130837655;
			public const int hs__notification_badge = 2130837656;
			public const int hs__report_issue = 2130837657;
			public const int hs__screenshot_clear = 2130837658;
			public const int hs__search_on_conversation_done = 2130837659;
			public const int hs__send = 2130837660;
			public const int hs__text_field_compat_activated = 2130837661;
			public const int hs__text_field_compat_default = 2130837662;
			public const int hs__text_field_compat_disabled = 2130837663;
			public const int hs__text_field_compat_disabled_focused = 2130837664;
			public const int hs__text_field_compat_focused = 2130837665;
			public const int hs__warning = 2130837666;
			public const int ic_plusone_medium_off_client = 2130837667;
			public const int ic_plusone_small_off_client = 2130837668;
			public const int ic_plusone_standard_off_client = 2130837669;
			public const int ic_plusone_tall_off_client = 2130837670;
			public const int Icon = 2130837671;
			public const int messenger_bubble_large_blue = 2130837672;
			public const int messenger_bubble_large_white = 2130837673;
			public const int messenger_bubble_small_blue = 2130837674;
			public const int messenger_bubble_small_white = 2130837675;
			public const int messenger_button_blue_bg_round = 2130837676;
			public const int messenger_button_blue_bg_selector = 2130837677;
			public const int messenger_button_send_round_shadow = 2130837678;
			public const int messenger_button_white_bg_round = 2130837679;
			public const int messenger_button_white_bg_selector = 2130837680;
			public const int mr_ic_audio_vol = 2130837681;
			public const int mr_ic_media_route_connecting_holo_dark = 2130837682;
			public const int mr_ic_media_route_connecting_holo_light = 2130837683;
			public const int mr_ic_media_route_disabled_holo_dark = 2130837684;
			public const int mr_ic_media_route_disabled_holo_light = 2130837685;
			public const int mr_ic_media_route_holo_dark = 2130837686;
			public const int mr_ic_media_route_holo_light = 2130837687;
			public const int mr_ic_media_route_off_holo_dark = 2130837688;
			public const int mr_ic_media_route_off_holo_light = 2130837689;
			public const int mr_ic_media_route_on_0_holo_dark = 2130837690;
			public const int mr_ic_media_route_on_0_holo_light = 2130837691;
			public const int mr_ic_media_route_on_1_holo_dark = 2130837692;
			public const int mr_ic_media_route_on_1_holo_light = 2130837693;
			public const int mr_ic_media_route_on_2_holo_dark = 2130837694;
			public const int mr_ic_media_route_on_2_holo_light = 2130837695;
			public const int mr_ic_media_route_on_holo_dark = 2130837696;
			public const int mr_ic_media_route_on_holo_light = 2130837697;
			public const int notification_appicon = 2130837698;
			public const int powered_by_google_dark = 2130837699;
			public const int powered_by_google_light = 2130837700;
			public const int splash = 2130837701;
			public const int error = 2130837702;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			public const int action_bar = 2131427393;
			public const int action_bar_activity_content = 2131427329;
			public const int action_bar_container = 2131427392;
			public const int action_bar_overlay_layout = 2131427396;
			public const int action_bar_root = 2131427391;
			public const int action_bar_subtitle = 2131427400;
			public const int action_bar_title = 2131427399;
			public const int action_context_bar = 2131427394;
			public const int action_menu_divider = 2131427330;
			public const int action_menu_presenter = 2131427331;
			public const int action_mode_close_button = 2131427401;
			public const int activity_chooser_view_content = 2131427402;
			public const int additional_feedback = 2131427442;
			public const int admin_message = 2131427463;
			public const int always = 2131427345;
			public const int automatic = 2131427386;
			public const int beginning = 2131427352;
			public const int book_now = 2131427368;
			public const int bottom = 2131427380;
			public const int box_count = 2131427377;
			public const int button = 2131427378;
			public const int button_containers = 2131427485;
			public const int button_separator = 2131427464;
			public const int buyButton = 2131427364;
			public const int buy_now = 2131427369;
			public const int buy_with_google = 2131427370;
			public const int center = 2131427383;
			public const int change = 2131427486;
			public const int checkbox = 2131427410;
			public const int classic = 2131427371;
			public const int collapseActionView = 2131427346;
			public const int com_facebook_body_frame = 2131427427;
			public const int com_facebook_button_xout = 2131427429;
			public const int com_facebook_fragment_container = 2131427425;
			public const int com_facebook_login_activity_progress_bar = 2131427426;
			public const int com_facebook_tooltip_bubble_view_bottom_pointer = 2131427431;
			public const int com_facebook_tooltip_bubble_view_text_body = 2131427430;
			public const int com_facebook_tooltip_bubble_view_top_pointer = 2131427428;
			public const int csat_dislike_msg = 2131427446;
			public const int csat_like_msg = 2131427447;
			public const int csat_message = 2131427445;
			public const int csat_view_stub = 2131427456;
			public const int default_activity_button = 2131427405;
			public const int dialog = 2131427350;
			public const int disableHome = 2131427339;
			public const int display_always = 2131427387;
			public const int divider = 2131427443;
			public const int dropdown = 2131427351;
			public const int edit_query = 2131427413;
			public const int end = 2131427353;
			public const int expand_activities_button = 2131427403;
			public const int expanded_menu = 2131427409;
			public const int file_details = 2131427461;
			public const int file_info = 2131427462;
			public const int grayscale = 2131427372;
			public const int holo_dark = 2131427359;
			public const int holo_light = 2131427360;
			public const int home = 2131427328;
			public const int homeAsUp = 2131427340;
			public const int horizontal_divider = 2131427484;
			public const int hs__action_add_conversation = 2131427507;
			public const int hs__action_done = 2131427509;
			public const int hs__action_faq_helpful = 2131427474;
			public const int hs__action_faq_unhelpful = 2131427475;
			public const int hs__action_report_issue = 2131427510;
			public const int hs__action_search = 2131427508;
			public const int hs__actionbar_compat = 2131427432;
			public const int hs__actionbar_compat_home = 2131427434;
			public const int hs__actionbar_compat_item_refresh_progress = 2131427334;
			public const int hs__actionbar_compat_title = 2131427335;
			public const int hs__actionbar_compat_up = 2131427433;
			public const int hs__attach_screenshot = 2131427506;
			public const int hs__confirmation = 2131427453;
			public const int hs__contactUsContainer = 2131427473;
			public const int hs__contact_us_btn = 2131427478;
			public const int hs__conversationDetail = 2131427465;
			public const int hs__conversation_icon = 2131427435;
			public const int hs__customViewContainer = 2131427480;
			public const int hs__email = 2131427468;
			public const int hs__faqs_fragment = 2131427449;
			public const int hs__fragment_holder = 2131427438;
			public const int hs__fullscreen_custom_content = 2131427498;
			public const int hs__helpful_text = 2131427479;
			public const int hs__helpshiftActivityFooter = 2131427450;
			public const int hs__messageText = 2131427459;
			public const int hs__messagesList = 2131427452;
			public const int hs__newConversationFooter = 2131427439;
			public const int hs__new_conversation = 2131427454;
			public const int hs__new_conversation_btn = 2131427457;
			public const int hs__notification_badge = 2131427436;
			public const int hs__pager_tab_strip = 2131427482;
			public const int hs__question = 2131427476;
			public const int hs__questionContent = 2131427471;
			public const int hs__question_container = 2131427469;
			public const int hs__question_fragment = 2131427470;
			public const int hs__root = 2131427437;
			public const int hs__screenshot = 2131427466;
			public const int hs__searchResultActivity = 2131427489;
			public const int hs__search_button = 2131427496;
			public const int hs__search_query = 2131427494;
			public const int hs__search_query_clear = 2131427495;
			public const int hs__sectionContainer = 2131427492;
			public const int hs__sectionFooter = 2131427493;
			public const int hs__sections_pager = 2131427481;
			public const int hs__sendMessageBtn = 2131427460;
			public const int hs__unhelpful_text = 2131427477;
			public const int hs__username = 2131427467;
			public const int hs__webViewParent = 2131427472;
			public const int hs__webview_main_content = 2131427499;
			public const int hybrid = 2131427356;
			public const int icon = 2131427407;
			public const int ifRoom = 2131427347;
			public const int image = 2131427404;
			public const int inline = 2131427381;
			public const int large = 2131427389;
			public const int left = 2131427384;
			public const int like_status = 2131427441;
			public const int listMode = 2131427336;
			public const int list_item = 2131427406;
			public const int match_parent = 2131427366;
			public const int media_route_control_frame = 2131427504;
			public const int media_route_disconnect_button = 2131427505;
			public const int media_route_list = 2131427501;
			public const int media_route_volume_layout = 2131427502;
			public const int media_route_volume_slider = 2131427503;
			public const int messenger_send_button = 2131427500;
			public const int middle = 2131427354;
			public const int monochrome = 2131427373;
			public const int never = 2131427348;
			public const int never_display = 2131427388;
			public const int none = 2131427355;
			public const int normal = 2131427337;
			public const int open_graph = 2131427374;
			public const int option_text = 2131427448;
			public const int page = 2131427375;
			public const int production = 2131427361;
			public const int progress_circular = 2131427332;
			public const int progress_horizontal = 2131427333;
			public const int progress_indicator = 2131427497;
			public const int radio = 2131427412;
			public const int ratingBar = 2131427440;
			public const int relativeLayout1 = 2131427458;
			public const int report_issue = 2131427488;
			public const int right = 2131427385;
			public const int sandbox = 2131427362;
			public const int satellite = 2131427357;
			public const int screenshotPreview = 2131427483;
			public const int search_badge = 2131427415;
			public const int search_bar = 2131427414;
			public const int search_button = 2131427416;
			public const int search_close_btn = 2131427421;
			public const int search_edit_frame = 2131427417;
			public const int search_go_btn = 2131427423;
			public const int search_mag_icon = 2131427418;
			public const int search_plate = 2131427419;
			public const int search_result_message = 2131427491;
			public const int search_src_text = 2131427420;
			public const int search_voice_btn = 2131427424;
			public const int selectionDetails = 2131427365;
			public const int send = 2131427487;
			public const int send_anyway_button = 2131427490;
			public const int shortcut = 2131427411;
			public const int showCustom = 2131427341;
			public const int showHome = 2131427342;
			public const int showTitle = 2131427343;
			public const int small = 2131427390;
			public const int split_action_bar = 2131427395;
			public const int standard = 2131427379;
			public const int strict_sandbox = 2131427363;
			public const int submit = 2131427444;
			public const int submit_area = 2131427422;
			public const int tabMode = 2131427338;
			public const int terrain = 2131427358;
			public const int textView1 = 2131427455;
			public const int title = 2131427408;
			public const int top = 2131427382;
			public const int top_action_bar = 2131427397;
			public const int unknown = 2131427376;
			public const int up = 2131427398;
			public const int useLogo = 2131427344;
			public const int user_message = 2131427451;
			public const int withText = 2131427349;
			public const int wrap_content = 2131427367;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			public const int abc_max_action_buttons = 2131361792;
			public const int google_play_services_version = 2131361793;
			public const int hs__chat_max_lines = 2131361794;
			public const int hs__conversation_detail_lines = 2131361795;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Layout {
			
			public const int abc_action_bar_decor = 2130903040;
			public const int abc_action_bar_decor_include = 2130903041;
			public const int abc_action_bar_decor_overlay = 2130903042;
			public const int abc_action_bar_home = 2130903043;
			public const int abc_action_bar_tab = 2130903044;
			public const int abc_action_bar_tabbar = 2130903045;
			public const int abc_action_bar_title_item = 2130903046;
			public const int abc_action_bar_view_list_nav_layout = 2130903047;
			public const int abc_action_menu_item_layout = 2130903048;
			public const int abc_action_menu_layout = 2130903049;
			public const int abc_action_mode_bar = 2130903050;
			public const int abc_action_mode_close_item = 2130903051;
			public const int abc_activity_chooser_view = 2130903052;
			public const int abc_activity_chooser_view_include = 2130903053;
			public const int abc_activity_chooser_view_list_item = 2130903054;
			public const int abc_expanded_menu_layout = 2130903055;
			public const int abc_list_menu_item_checkbox = 2130903056;
			public const int abc_list_menu_item_icon = 2130903057;
			public const int abc_list_menu_item_layout = 2130903058;
			public const int abc_list_menu_item_radio = 2130903059;
			public const int abc_popup_menu_item_layout = 2130903060;
			public const int abc_search_dropdown_item_icons_2line = 2130903061;
			public const int abc_search_view = 2130903062;
			public const int abc_simple_decor = 2130903063;
			public const int com_facebook_activity_layout = 2130903064;
			public const int com_facebook_login_fragment = 2130903065;
			public const int com_facebook_tooltip_bubble = 2130903066;
			public const int EditBox = 2130903067;
			public const int hs__actionbar_compat = 2130903068;
			public const int hs__actionbar_compat_home = 2130903069;
			public const int hs__actionbar_indeterminate_progress = 2130903070;
			public const int hs__badge_layout = 2130903071;
			public const int hs__conversation = 2130903072;
			public const int hs__csat_dialog = 2130903073;
			public const int hs__csat_holder = 2130903074;
			public const int hs__csat_view = 2130903075;
			public const int hs__faqs = 2130903076;
			public const int hs__local_msg_request_screenshot = 2130903077;
			public const int hs__messages_fragment = 2130903078;
			public const int hs__messages_list_footer = 2130903079;
			public const int hs__msg_attachment_generic = 2130903080;
			public const int hs__msg_attachment_image = 2130903081;
			public const int hs__msg_confirmation_box = 2130903082;
			public const int hs__msg_confirmation_status = 2130903083;
			public const int hs__msg_request_screenshot = 2130903084;
			public const int hs__msg_review_accepted = 2130903085;
			public const int hs__msg_review_request = 2130903086;
			public const int hs__msg_screenshot_status = 2130903087;
			public const int hs__msg_txt_admin = 2130903088;
			public const int hs__msg_txt_user = 2130903089;
			public const int hs__new_conversation_fragment = 2130903090;
			public const int hs__no_faqs = 2130903091;
			public const int hs__question = 2130903092;
			public const int hs__question_fragment = 2130903093;
			public const int hs__questions_list = 2130903094;
			public const int hs__screenshot_preview = 2130903095;
			public const int hs__search_list_footer = 2130903096;
			public const int hs__search_result_activity = 2130903097;
			public const int hs__search_result_footer = 2130903098;
			public const int hs__search_result_header = 2130903099;
			public const int hs__section = 2130903100;
			public const int hs__simple_list_item_1 = 2130903101;
			public const int hs__simple_list_item_3 = 2130903102;
			public const int hs__simple_search_view = 2130903103;
			public const int hs__video_loading_progress = 2130903104;
			public const int hs__webview_custom_content = 2130903105;
			public const int Main = 2130903106;
			public const int messenger_button_send_blue_large = 2130903107;
			public const int messenger_button_send_blue_round = 2130903108;
			public const int messenger_button_send_blue_small = 2130903109;
			public const int messenger_button_send_white_large = 2130903110;
			public const int messenger_button_send_white_round = 2130903111;
			public const int messenger_button_send_white_small = 2130903112;
			public const int mr_media_route_chooser_dialog = 2130903113;
			public const int mr_media_route_controller_dialog = 2130903114;
			public const int mr_media_route_list_item = 2130903115;
			public const int support_simple_spinner_dropdown_item = 2130903116;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			public const int hs__actionbar_indeterminate_progress = 2131558400;
			public const int hs__add_conversation_menu = 2131558401;
			public const int hs__faqs_fragment = 2131558402;
			public const int hs__messages_menu = 2131558403;
			public const int hs__search_on_conversation = 2131558404;
			public const int hs__show_conversation = 2131558405;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class Plurals {
			
			public const int hs__csat_rating_value = 2131492864;
			public const int hs__notification_content_title = 2131492865;
			
			static Plurals() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals() {
			}
		}
		
		public partial class String {
			
			public const int ApplicationName = 2131034273;
			public const int abc_action_bar_home_description = 2131034119;
			public const int abc_action_bar_up_description = 2131034120;
			public const int abc_action_menu_overflow_description = 2131034121;
			public const int abc_action_mode_done = 2131034118;
			public const int abc_activity_chooser_view_see_all = 2131034128;
			public const int abc_activitychooserview_choose_application = 2131034127;
			public const int abc_searchview_description_clear = 2131034124;
			public const int abc_searchview_description_query = 2131034123;
			public const int abc_searchview_description_search = 2131034122;
			public const int abc_searchview_description_submit = 2131034125;
			public const int abc_searchview_description_voice = 2131034126;
			public const int abc_shareactionprovider_share_with = 2131034130;
			public const int abc_shareactionprovider_share_with_application = 2131034129;
			public const int com_facebook_image_download_unknown_error = 2131034158;
			public const int com_facebook_internet_permission_error_message = 2131034159;
			public const int com_facebook_internet_permission_error_title = 2131034160;
			public const int com_facebook_like_button_liked = 2131034161;
			public const int com_facebook_like_button_not_liked = 2131034162;
			public const int com_facebook_loading = 2131034163;
			public const int com_facebook_loginview_cancel_action = 2131034164;
			public const int com_facebook_loginview_log_in_button = 2131034165;
			public const int com_facebook_loginview_log_in_button_long = 2131034166;
			public const int com_facebook_loginview_log_out_action = 2131034167;
			public const int com_facebook_loginview_log_out_button = 2131034168;
			public const int com_facebook_loginview_logged_in_as = 2131034169;
			public const int com_facebook_loginview_logged_in_using_facebook = 2131034170;
			public const int com_facebook_send_button_text = 2131034171;
			public const int com_facebook_share_button_text = 2131034172;
			public const int com_facebook_tooltip_default = 2131034173;
			public const int common_google_play_services_enable_button = 2131034142;
			public const int common_google_play_services_enable_text = 2131034141;
			public const int common_google_play_services_enable_title = 2131034140;
			public const int common_google_play_services_error_notification_requested_by_msg = 2131034135;
			public const int common_google_play_services_install_button = 2131034139;
			public const int common_google_play_services_install_text_phone = 2131034137;
			public const int common_google_play_services_install_text_tablet = 2131034138;
			public const int common_google_play_services_install_title = 2131034136;
			public const int common_google_play_services_invalid_account_text = 2131034148;
			public const int common_google_play_services_invalid_account_title = 2131034147;
			public const int common_google_play_services_needs_enabling_title = 2131034134;
			public const int common_google_play_services_network_error_text = 2131034146;
			public const int common_google_play_services_network_error_title = 2131034145;
			public const int common_google_play_services_notification_needs_installation_title = 2131034132;
			public const int common_google_play_services_notification_needs_update_title = 2131034133;
			public const int common_google_play_services_notification_ticker = 2131034131;
			public const int common_google_play_services_unknown_issue = 2131034149;
			public const int common_google_play_services_unsupported_date_text = 2131034152;
			public const int common_google_play_services_unsupported_text = 2131034151;
			public const int common_google_play_services_unsupported_title = 2131034150;
			public const int common_google_play_services_update_button = 2131034153;
			public const int common_google_play_services_update_text = 2131034144;
			public const int common_google_play_services_update_title = 2131034143;
			public const int common_signin_button_text = 2131034154;
			public const int common_signin_button_text_long = 2131034155;
			public const int googleplaygames_appid = 2131034274;
			public const int hs__attach_btn = 2131034175;
			public const int hs__attach_screenshot_btn = 2131034176;
			public const int hs__ca_msg = 2131034177;
			public const int hs__change_btn = 2131034178;
			public const int hs__chat_hint = 2131034179;
			public const int hs__confirmation_footer_msg = 2131034180;
			public const int hs__confirmation_msg = 2131034181;
			public const int hs__contact_us_btn = 2131034182;
			public const int hs__conversation_detail_error = 2131034183;
			public const int hs__conversation_end_msg = 2131034184;
			public const int hs__conversation_header = 2131034185;
			public const int hs__conversation_started_message = 2131034186;
			public const int hs__could_not_open_attachment_msg = 2131034187;
			public const int hs__could_not_reach_support_msg = 2131034188;
			public const int hs__cr_msg = 2131034189;
			public const int hs__csat_additonal_feedback_message = 2131034190;
			public const int hs__csat_dislike_message = 2131034191;
			public const int hs__csat_like_message = 2131034192;
			public const int hs__csat_message = 2131034193;
			public const int hs__csat_option_message = 2131034194;
			public const int hs__csat_ratingbar = 2131034195;
			public const int hs__csat_submit_toast = 2131034196;
			public const int hs__data_not_found_msg = 2131034197;
			public const int hs__default_notification_content_title = 2131034198;
			public const int hs__dm_video_loading = 2131034199;
			public const int hs__done_btn = 2131034200;
			public const int hs__email_hint = 2131034201;
			public const int hs__email_required_hint = 2131034202;
			public const int hs__empty_section = 2131034203;
			public const int hs__faq_header = 2131034204;
			public const int hs__faq_helpful_msg = 2131034205;
			public const int hs__faq_unhelpful_msg = 2131034206;
			public const int hs__faqs_search_footer = 2131034207;
			public const int hs__faqs_updating = 2131034208;
			public const int hs__faqs_updation_failure = 2131034209;
			public const int hs__faqs_uptodate = 2131034210;
			public const int hs__feedback_button = 2131034211;
			public const int hs__file_not_found_msg = 2131034212;
			public const int hs__file_type_audio = 2131034213;
			public const int hs__file_type_csv = 2131034214;
			public const int hs__file_type_ms_office = 2131034215;
			public const int hs__file_type_pdf = 2131034216;
			public const int hs__file_type_rtf = 2131034217;
			public const int hs__file_type_text = 2131034218;
			public const int hs__file_type_unknown = 2131034219;
			public const int hs__file_type_video = 2131034220;
			public const int hs__help_header = 2131034221;
			public const int hs__invalid_description_error = 2131034222;
			public const int hs__invalid_email_error = 2131034223;
			public const int hs__mark_helpful_toast = 2131034224;
			public const int hs__mark_no = 2131034225;
			public const int hs__mark_unhelpful_toast = 2131034226;
			public const int hs__mark_yes = 2131034227;
			public const int hs__mark_yes_no_question = 2131034228;
			public const int hs__network_error_msg = 2131034229;
			public const int hs__network_unavailable_msg = 2131034230;
			public const int hs__new_conversation_btn = 2131034231;
			public const int hs__new_conversation_header = 2131034232;
			public const int hs__new_conversation_hint = 2131034233;
			public const int hs__notification_content_text = 2131034234;
			public const int hs__privacy_policy = 2131034235;
			public const int hs__question_header = 2131034236;
			public const int hs__question_helpful_message = 2131034237;
			public const int hs__question_unhelpful_message = 2131034238;
			public const int hs__rate_button = 2131034239;
			public const int hs__remove_screenshot_btn = 2131034240;
			public const int hs__review_accepted_message = 2131034241;
			public const int hs__review_btn = 2131034242;
			public const int hs__review_close_button = 2131034243;
			public const int hs__review_dialog_msg = 2131034244;
			public const int hs__review_dialog_negative_btn = 2131034245;
			public const int hs__review_dialog_neutral_btn = 2131034246;
			public const int hs__review_dialog_positive_btn = 2131034247;
			public const int hs__review_message = 2131034248;
			public const int hs__review_request_message = 2131034249;
			public const int hs__review_title = 2131034250;
			public const int hs__rsc_progress_msg = 2131034251;
			public const int hs__screen_type = 2131034252;
			public const int hs__screenshot_add = 2131034253;
			public const int hs__screenshot_cloud_attach_error = 2131034254;
			public const int hs__screenshot_limit_error = 2131034255;
			public const int hs__screenshot_remove = 2131034256;
			public const int hs__screenshot_sent_msg = 2131034257;
			public const int hs__screenshot_upload_error_msg = 2131034258;
			public const int hs__search_footer = 2131034259;
			public const int hs__search_hint = 2131034260;
			public const int hs__search_result_message = 2131034261;
			public const int hs__search_result_title = 2131034262;
			public const int hs__search_title = 2131034263;
			public const int hs__send_anyway = 2131034264;
			public const int hs__send_msg_btn = 2131034265;
			public const int hs__sending_fail_msg = 2131034266;
			public const int hs__sending_msg = 2131034267;
			public const int hs__solved_btn = 2131034268;
			public const int hs__submit_conversation_btn = 2131034269;
			public const int hs__unsolved_btn = 2131034270;
			public const int hs__username_blank_error = 2131034271;
			public const int hs__username_hint = 2131034272;
			public const int library_name = 2131034157;
			public const int messenger_send_button_text = 2131034174;
			public const int mr_media_route_button_content_description = 2131034114;
			public const int mr_media_route_chooser_searching = 2131034116;
			public const int mr_media_route_chooser_title = 2131034115;
			public const int mr_media_route_controller_disconnect = 2131034117;
			public const int mr_system_route_name = 2131034112;
			public const int mr_user_route_category_name = 2131034113;
			public const int wallet_buy_button_place_holder = 2131034156;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			public const int HSActionBarCompatBackground = 2131099817;
			public const int HSActionBarCompatBackground_Dark = 2131099818;
			public const int HSActionBarCompatBackground_Light = 2131099819;
			public const int HSActionBarCompatBackground_LightDarkActionBar = 2131099820;
			public const int HSActionBarCompatItemBase = 2131099821;
			public const int HSActionBarCompatProgressIndicator = 2131099822;
			public const int HSActionBarCompatTitle = 2131099823;
			public const int HSActionBarCompatTitle_Dark = 2131099824;
			public const int HSActionBarCompatTitle_Light = 2131099825;
			public const int HSDivider = 2131099826;
			public const int HSEditTextCompat = 2131099827;
			public const int Helpshift = 2131099828;
			public const int Helpshift_Compat_Theme_Dark = 2131099829;
			public const int Helpshift_Compat_Theme_Light = 2131099830;
			public const int Helpshift_Compat_Theme_Light_DarkActionBar = 2131099831;
			public const int Helpshift_Style = 2131099832;
			public const int Helpshift_Style_ContactUsButton = 2131099833;
			public const int Helpshift_Style_FaqHelpfulButton = 2131099834;
			public const int Helpshift_Style_FaqUnhelpfulButton = 2131099835;
			public const int Helpshift_Style_FaqsListItem = 2131099836;
			public const int Helpshift_Style_QuestionsPagerTabStrip = 2131099837;
			public const int Helpshift_Theme_Activity = 2131099838;
			public const int Helpshift_Theme_Base = 2131099839;
			public const int Helpshift_Theme_Dark = 2131099840;
			public const int Helpshift_Theme_Dialog = 2131099841;
			public const int Helpshift_Theme_Light = 2131099842;
			public const int Helpshift_Theme_Light_DarkActionBar = 2131099843;
			public const int MessengerButton = 2131099796;
			public const int MessengerButton_Blue = 2131099797;
			public const int MessengerButton_Blue_Large = 2131099798;
			public const int MessengerButton_Blue_Small = 2131099799;
			public const int MessengerButton_White = 2131099800;
			public const int MessengerButton_White_Large = 2131099801;
			public const int MessengerButton_White_Small = 2131099802;
			public const int MessengerButtonText = 2131099803;
			public const int MessengerButtonText_Blue = 2131099804;
			public const int MessengerButtonText_Blue_Large = 2131099805;
			public const int MessengerButtonText_Blue_Small = 2131099806;
			public const int MessengerButtonText_White = 2131099807;
			public const int MessengerButtonText_White_Large = 2131099808;
			public const int MessengerButtonText_White_Small = 2131099809;
			public const int TextAppearance_AppCompat_Base_CompactMenu_Dialog = 2131099751;
			public const int TextAppearance_AppCompat_Base_SearchResult = 2131099761;
			public const int TextAppearance_AppCompat_Base_SearchResult_Subtitle = 2131099763;
			public const int TextAppearance_AppCompat_Base_SearchResult_Title = 2131099762;
			public const int TextAppearance_AppCompat_Base_Widget_PopupMenu_Large = 2131099757;
			public const int TextAppearance_AppCompat_Base_Widget_PopupMenu_Small = 2131099758;
			public const int TextAppearance_AppCompat_Light_Base_SearchResult = 2131099764;
			public const int TextAppearance_AppCompat_Light_Base_SearchResult_Subtitle = 2131099766;
			public const int TextAppearance_AppCompat_Light_Base_SearchResult_Title = 2131099765;
			public const int TextAppearance_AppCompat_Light_Base_Widget_PopupMenu_Large = 2131099759;
			public const int TextAppearance_AppCompat_Light_Base_Widget_PopupMenu_Small = 2131099760;
			public const int TextAppearance_AppCompat_Light_SearchResult_Subtitle = 2131099705;
			public const int TextAppearance_AppCompat_Light_SearchResult_Title = 2131099704;
			public const int TextAppearance_AppCompat_Light_Widget_PopupMenu_Large = 2131099700;
			public const int TextAppearance_AppCompat_Light_Widget_PopupMenu_Small = 2131099701;
			public const int TextAppearance_AppCompat_SearchResult_Subtitle = 2131099703;
			public const int TextAppearance_AppCompat_SearchResult_Title = 2131099702;
			public const int TextAppearance_AppCompat_Widget_ActionBar_Menu = 2131099678;
			public const int TextAppearance_AppCompat_Widget_ActionBar_Subtitle = 2131099658;
			public const int TextAppearance_AppCompat_Widget_ActionBar_Subtitle_Inverse = 2131099660;
			public const int TextAppearance_AppCompat_Widget_ActionBar_Title = 2131099657;
			public const int TextAppearance_AppCompat_Widget_ActionBar_Title_Inverse = 2131099659;
			public const int TextAppearance_AppCompat_Widget_ActionMode_Subtitle = 2131099682;
			public const int TextAppearance_AppCompat_Widget_ActionMode_Subtitle_Inverse = 2131099684;
			public const int TextAppearance_AppCompat_Widget_ActionMode_Title = 2131099681;
			public const int TextAppearance_AppCompat_Widget_ActionMode_Title_Inverse = 2131099683;
			public const int TextAppearance_AppCompat_Widget_Base_ActionBar_Menu = 2131099736;
			public const int TextAppearance_AppCompat_Widget_Base_ActionBar_Subtitle = 2131099738;
			public const int TextAppearance_AppCompat_Widget_Base_ActionBar_Subtitle_Inverse = 2131099740;
			public const int TextAppearance_AppCompat_Widget_Base_ActionBar_Title = 2131099737;
			public const int TextAppearance_AppCompat_Widget_Base_ActionBar_Title_Inverse = 2131099739;
			public const int TextAppearance_AppCompat_Widget_Base_ActionMode_Subtitle = 2131099733;
			public const int TextAppearance_AppCompat_Widget_Base_ActionMode_Subtitle_Inverse = 2131099735;
			public const int TextAppearance_AppCompat_Widget_Base_ActionMode_Title = 2131099732;
			public const int TextAppearance_AppCompat_Widget_Base_ActionMode_Title_Inverse = 2131099734;
			public const int TextAppearance_AppCompat_Widget_Base_DropDownItem = 2131099749;
			public const int TextAppearance_AppCompat_Widget_DropDownItem = 2131099685;
			public const int TextAppearance_AppCompat_Widget_PopupMenu_Large = 2131099698;
			public const int TextAppearance_AppCompat_Widget_PopupMenu_Small = 2131099699;
			public const int TextAppearance_Widget_AppCompat_Base_ExpandedMenu_Item = 2131099750;
			public const int TextAppearance_Widget_AppCompat_ExpandedMenu_Item = 2131099692;
			public const int Theme_AppCompat = 2131099771;
			public const int Theme_AppCompat_Base_CompactMenu = 2131099783;
			public const int Theme_AppCompat_Base_CompactMenu_Dialog = 2131099784;
			public const int Theme_AppCompat_CompactMenu = 2131099776;
			public const int Theme_AppCompat_CompactMenu_Dialog = 2131099777;
			public const int Theme_AppCompat_DialogWhenLarge = 2131099774;
			public const int Theme_AppCompat_Light = 2131099772;
			public const int Theme_AppCompat_Light_DarkActionBar = 2131099773;
			public const int Theme_AppCompat_Light_DialogWhenLarge = 2131099775;
			public const int Theme_Base = 2131099778;
			public const int Theme_Base_AppCompat = 2131099780;
			public const int Theme_Base_AppCompat_Dialog_FixedSize = 2131099787;
			public const int Theme_Base_AppCompat_Dialog_Light_FixedSize = 2131099788;
			public const int Theme_Base_AppCompat_DialogWhenLarge = 2131099785;
			public const int Theme_Base_AppCompat_DialogWhenLarge_Base = 2131099789;
			public const int Theme_Base_AppCompat_Light = 2131099781;
			public const int Theme_Base_AppCompat_Light_DarkActionBar = 2131099782;
			public const int Theme_Base_AppCompat_Light_DialogWhenLarge = 2131099786;
			public const int Theme_Base_AppCompat_Light_DialogWhenLarge_Base = 2131099790;
			public const int Theme_Base_Light = 2131099779;
			public const int Theme_IAPTheme = 2131099791;
			public const int Theme_MediaRouter = 2131099650;
			public const int Theme_MediaRouter_Light = 2131099651;
			public const int Theme_Splash = 2131099844;
			public const int WalletFragmentDefaultButtonTextAppearance = 2131099794;
			public const int WalletFragmentDefaultDetailsHeaderTextAppearance = 2131099793;
			public const int WalletFragmentDefaultDetailsTextAppearance = 2131099792;
			public const int WalletFragmentDefaultStyle = 2131099795;
			public const int Widget_AppCompat_ActionBar = 2131099652;
			public const int Widget_AppCompat_ActionBar_Solid = 2131099654;
			public const int Widget_AppCompat_ActionBar_TabBar = 2131099669;
			public const int Widget_AppCompat_ActionBar_TabText = 2131099675;
			public const int Widget_AppCompat_ActionBar_TabView = 2131099672;
			public const int Widget_AppCompat_ActionButton = 2131099663;
			public const int Widget_AppCompat_ActionButton_CloseMode = 2131099665;
			public const int Widget_AppCompat_ActionButton_Overflow = 2131099667;
			public const int Widget_AppCompat_ActionMode = 2131099679;
			public const int Widget_AppCompat_ActivityChooserView = 2131099708;
			public const int Widget_AppCompat_AutoCompleteTextView = 2131099706;
			public const int Widget_AppCompat_Base_ActionBar = 2131099710;
			public const int Widget_AppCompat_Base_ActionBar_Solid = 2131099712;
			public const int Widget_AppCompat_Base_ActionBar_TabBar = 2131099721;
			public const int Widget_AppCompat_Base_ActionBar_TabText = 2131099727;
			public const int Widget_AppCompat_Base_ActionBar_TabView = 2131099724;
			public const int Widget_AppCompat_Base_ActionButton = 2131099715;
			public const int Widget_AppCompat_Base_ActionButton_CloseMode = 2131099717;
			public const int Widget_AppCompat_Base_ActionButton_Overflow = 2131099719;
			public const int Widget_AppCompat_Base_ActionMode = 2131099730;
			public const int Widget_AppCompat_Base_ActivityChooserView = 2131099769;
			public const int Widget_AppCompat_Base_AutoCompleteTextView = 2131099767;
			public const int Widget_AppCompat_Base_DropDownItem_Spinner = 2131099745;
			public const int Widget_AppCompat_Base_ListPopupWindow = 2131099753;
			public const int Widget_AppCompat_Base_ListView_DropDown = 2131099747;
			public const int Widget_AppCompat_Base_ListView_Menu = 2131099752;
			public const int Widget_AppCompat_Base_PopupMenu = 2131099755;
			public const int Widget_AppCompat_Base_ProgressBar = 2131099742;
			public const int Widget_AppCompat_Base_ProgressBar_Horizontal = 2131099741;
			public const int Widget_AppCompat_Base_Spinner = 2131099743;
			public const int Widget_AppCompat_DropDownItem_Spinner = 2131099688;
			public const int Widget_AppCompat_Light_ActionBar = 2131099653;
			public const int Widget_AppCompat_Light_ActionBar_Solid = 2131099655;
			public const int Widget_AppCompat_Light_ActionBar_Solid_Inverse = 2131099656;
			public const int Widget_AppCompat_Light_ActionBar_TabBar = 2131099670;
			public const int Widget_AppCompat_Light_ActionBar_TabBar_Inverse = 2131099671;
			public const int Widget_AppCompat_Light_ActionBar_TabText = 2131099676;
			public const int Widget_AppCompat_Light_ActionBar_TabText_Inverse = 2131099677;
			public const int Widget_AppCompat_Light_ActionBar_TabView = 2131099673;
			public const int Widget_AppCompat_Light_ActionBar_TabView_Inverse = 2131099674;
			public const int Widget_AppCompat_Light_ActionButton = 2131099664;
			public const int Widget_AppCompat_Light_ActionButton_CloseMode = 2131099666;
			public const int Widget_AppCompat_Light_ActionButton_Overflow = 2131099668;
			public const int Widget_AppCompat_Light_ActionMode_Inverse = 2131099680;
			public const int Widget_AppCompat_Light_ActivityChooserView = 2131099709;
			public const int Widget_AppCompat_Light_AutoCompleteTextView = 2131099707;
			public const int Widget_AppCompat_Light_Base_ActionBar = 2131099711;
			public const int Widget_AppCompat_Light_Base_ActionBar_Solid = 2131099713;
			public const int Widget_AppCompat_Light_Base_ActionBar_Solid_Inverse = 2131099714;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabBar = 2131099722;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabBar_Inverse = 2131099723;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabText = 2131099728;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabText_Inverse = 2131099729;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabView = 2131099725;
			public const int Widget_AppCompat_Light_Base_ActionBar_TabView_Inverse = 2131099726;
			public const int Widget_AppCompat_Light_Base_ActionButton = 2131099716;
			public const int Widget_AppCompat_Light_Base_ActionButton_CloseMode = 2131099718;
			public const int Widget_AppCompat_Light_Base_ActionButton_Overflow = 2131099720;
			public const int Widget_AppCompat_Light_Base_ActionMode_Inverse = 2131099731;
			public const int Widget_AppCompat_Light_Base_ActivityChooserView = 2131099770;
			public const int Widget_AppCompat_Light_Base_AutoCompleteTextView = 2131099768;
			public const int Widget_AppCompat_Light_Base_DropDownItem_Spinner = 2131099746;
			public const int Widget_AppCompat_Light_Base_ListPopupWindow = 2131099754;
			public const int Widget_AppCompat_Light_Base_ListView_DropDown = 2131099748;
			public const int Widget_AppCompat_Light_Base_PopupMenu = 2131099756;
			public const int Widget_AppCompat_Light_Base_Spinner = 2131099744;
			public const int Widget_AppCompat_Light_DropDownItem_Spinner = 2131099689;
			public const int Widget_AppCompat_Light_ListPopupWindow = 2131099694;
			public const int Widget_AppCompat_Light_ListView_DropDown = 2131099691;
			public const int Widget_AppCompat_Light_PopupMenu = 2131099696;
			public const int Widget_AppCompat_Light_Spinner_DropDown_ActionBar = 2131099687;
			public const int Widget_AppCompat_ListPopupWindow = 2131099693;
			public const int Widget_AppCompat_ListView_DropDown = 2131099690;
			public const int Widget_AppCompat_ListView_Menu = 2131099697;
			public const int Widget_AppCompat_PopupMenu = 2131099695;
			public const int Widget_AppCompat_ProgressBar = 2131099662;
			public const int Widget_AppCompat_ProgressBar_Horizontal = 2131099661;
			public const int Widget_AppCompat_Spinner_DropDown_ActionBar = 2131099686;
			public const int Widget_MediaRouter_Light_MediaRouteButton = 2131099649;
			public const int Widget_MediaRouter_MediaRouteButton = 2131099648;
			public const int com_facebook_button = 2131099810;
			public const int com_facebook_button_like = 2131099811;
			public const int com_facebook_button_send = 2131099812;
			public const int com_facebook_button_share = 2131099813;
			public const int com_facebook_loginview_default_style = 2131099814;
			public const int com_facebook_loginview_silver_style = 2131099815;
			public const int tooltip_bubble_text = 2131099816;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] ActionBar = new int[] {
				2130772010,
				2130772011,
				2130772012,
				2130772013,
				2130772014,
				2130772015,
				2130772016,
				2130772017,
				2130772018,
				2130772019,
				2130772020,
				2130772021,
				2130772022,
				2130772023,
				2130772024,
				2130772025,
				2130772026,
				2130772027,
				2130772028};
			
			public const int ActionBar_background = 10;
			public const int ActionBar_backgroundSplit = 12;
			public const int ActionBar_backgroundStacked = 11;
			public const int ActionBar_customNavigationLayout = 13;
			public const int ActionBar_displayOptions = 3;
			public const int ActionBar_divider = 9;
			public const int ActionBar_height = 1;
			public const int ActionBar_homeLayout = 14;
			public const int ActionBar_icon = 7;
			public const int ActionBar_indeterminateProgressStyle = 16;
			public const int ActionBar_itemPadding = 18;
			public const int ActionBar_logo = 8;
			public const int ActionBar_navigationMode = 2;
			public const int ActionBar_progressBarPadding = 17;
			public const int ActionBar_progressBarStyle = 15;
			public const int ActionBar_subtitle = 4;
			public const int ActionBar_subtitleTextStyle = 6;
			public const int ActionBar_title = 0;
			public const int ActionBar_titleTextStyle = 5;
			
			public static int[] ActionBarLayout = new int[] {
				16842931};
			
			public const int ActionBarLayout_android_layout_gravity = 0;
			
			public static int[] ActionBarWindow = new int[] {
				2130771973,
				2130771974,
				2130771975,
				2130771976,
				2130771977,
				2130771978,
				2130771979};
			
			public const int ActionBarWindow_windowActionBar = 0;
			public const int ActionBarWindow_windowActionBarOverlay = 1;
			public const int ActionBarWindow_windowFixedHeightMajor = 6;
			public const int ActionBarWindow_windowFixedHeightMinor = 4;
			public const int ActionBarWindow_windowFixedWidthMajor = 3;
			public const int ActionBarWindow_windowFixedWidthMinor = 5;
			public const int ActionBarWindow_windowSplitActionBar = 2;
			
			public static int[] ActionMenuItemView = new int[] {
				16843071};
			
			public const int ActionMenuItemView_android_minWidth = 0;
			
			public static int[] ActionMenuView;
			
			public static int[] ActionMode = new int[] {
				2130772011,
				2130772015,
				2130772016,
				2130772020,
				2130772022};
			
			public const int ActionMode_background = 3;
			public const int ActionMode_backgroundSplit = 4;
			public const int ActionMode_height = 0;
			public const int ActionMode_subtitleTextStyle = 2;
			public const int ActionMode_titleTextStyle = 1;
			
			public static int[] ActivityChooserView = new int[] {
				2130772079,
				2130772080};
			
			public const int ActivityChooserView_expandActivityOverflowButtonDrawable = 1;
			public const int ActivityChooserView_initialActivityCount = 0;
			
			public static int[] AdsAttrs = new int[] {
				2130772083,
				2130772084,
				2130772085};
			
			public const int AdsAttrs_adSize = 0;
			public const int AdsAttrs_adSizes = 1;
			public const int AdsAttrs_adUnitId = 2;
			
			public static int[] CompatTextView = new int[] {
				2130772082};
			
			public const int CompatTextView_textAllCaps = 0;
			
			public static int[] HelpshiftTheme_Activity = new int[] {
				2130772127,
				2130772128,
				2130772129,
				2130772130,
				2130772131,
				2130772132,
				2130772133,
				2130772134,
				2130772135,
				2130772136,
				2130772137,
				2130772138,
				2130772139,
				2130772140,
				2130772141,
				2130772142,
				2130772143,
				2130772144,
				2130772145,
				2130772146,
				2130772147,
				2130772148,
				2130772149,
				2130772150,
				2130772151,
				2130772152,
				2130772153,
				2130772154,
				2130772155,
				2130772156,
				2130772157,
				2130772158,
				2130772159,
				2130772160,
				2130772161,
				2130772162,
				2130772163,
				2130772164};
			
			public const int HelpshiftTheme_Activity_hs__acceptButtonIconColor = 12;
			public const int HelpshiftTheme_Activity_hs__actionButtonIconColor = 6;
			public const int HelpshiftTheme_Activity_hs__actionButtonNotificationIconColor = 7;
			public const int HelpshiftTheme_Activity_hs__actionButtonNotificationTextColor = 8;
			public const int HelpshiftTheme_Activity_hs__adminChatBubbleColor = 18;
			public const int HelpshiftTheme_Activity_hs__attachScreenshotActionButtonIcon = 24;
			public const int HelpshiftTheme_Activity_hs__attachScreenshotButtonIconColor = 16;
			public const int HelpshiftTheme_Activity_hs__buttonCompoundDrawableIconColor = 9;
			public const int HelpshiftTheme_Activity_hs__chatBubbleAdminBackground = 30;
			public const int HelpshiftTheme_Activity_hs__chatBubbleSeparatorColor = 5;
			public const int HelpshiftTheme_Activity_hs__chatBubbleUserBackground = 31;
			public const int HelpshiftTheme_Activity_hs__contactUsButtonStyle = 35;
			public const int HelpshiftTheme_Activity_hs__contentSeparatorColor = 3;
			public const int HelpshiftTheme_Activity_hs__conversationActionButtonIcon = 26;
			public const int HelpshiftTheme_Activity_hs__conversationNotificationActionButtonIcon = 27;
			public const int HelpshiftTheme_Activity_hs__csatDialogBackgroundColor = 20;
			public const int HelpshiftTheme_Activity_hs__downloadAttachmentButtonIconColor = 21;
			public const int HelpshiftTheme_Activity_hs__faqFooterSeparatorColor = 4;
			public const int HelpshiftTheme_Activity_hs__faqHelpfulButtonStyle = 36;
			public const int HelpshiftTheme_Activity_hs__faqHelpfulButtonTextColor = 14;
			public const int HelpshiftTheme_Activity_hs__faqUnhelpfulButtonStyle = 37;
			public const int HelpshiftTheme_Activity_hs__faqUnhelpfulButtonTextColor = 15;
			public const int HelpshiftTheme_Activity_hs__faqsFooterBackgroundColor = 1;
			public const int HelpshiftTheme_Activity_hs__faqsListItemStyle = 34;
			public const int HelpshiftTheme_Activity_hs__faqsPagerTabStripIndicatorColor = 0;
			public const int HelpshiftTheme_Activity_hs__faqsPagerTabStripStyle = 33;
			public const int HelpshiftTheme_Activity_hs__launchAttachmentButtonIconColor = 22;
			public const int HelpshiftTheme_Activity_hs__messagesTextColor = 2;
			public const int HelpshiftTheme_Activity_hs__rejectButtonIconColor = 13;
			public const int HelpshiftTheme_Activity_hs__reviewButtonIconColor = 17;
			public const int HelpshiftTheme_Activity_hs__searchActionButtonIcon = 25;
			public const int HelpshiftTheme_Activity_hs__searchHighlightColor = 23;
			public const int HelpshiftTheme_Activity_hs__searchOnNewConversationDoneActionButtonIcon = 29;
			public const int HelpshiftTheme_Activity_hs__selectableItemBackground = 32;
			public const int HelpshiftTheme_Activity_hs__sendMessageButtonActiveIconColor = 11;
			public const int HelpshiftTheme_Activity_hs__sendMessageButtonIconColor = 10;
			public const int HelpshiftTheme_Activity_hs__startConversationActionButtonIcon = 28;
			public const int HelpshiftTheme_Activity_hs__userChatBubbleColor = 19;
			
			public static int[] LinearLayoutICS = new int[] {
				2130772019,
				2130772058,
				2130772059};
			
			public const int LinearLayoutICS_divider = 0;
			public const int LinearLayoutICS_dividerPadding = 2;
			public const int LinearLayoutICS_showDividers = 1;
			
			public static int[] MapAttrs = new int[] {
				2130772086,
				2130772087,
				2130772088,
				2130772089,
				2130772090,
				2130772091,
				2130772092,
				2130772093,
				2130772094,
				2130772095,
				2130772096,
				2130772097,
				2130772098,
				2130772099};
			
			public const int MapAttrs_cameraBearing = 1;
			public const int MapAttrs_cameraTargetLat = 2;
			public const int MapAttrs_cameraTargetLng = 3;
			public const int MapAttrs_cameraTilt = 4;
			public const int MapAttrs_cameraZoom = 5;
			public const int MapAttrs_mapType = 0;
			public const int MapAttrs_uiCompass = 6;
			public const int MapAttrs_uiRotateGestures = 7;
			public const int MapAttrs_uiScrollGestures = 8;
			public const int MapAttrs_uiTiltGestures = 9;
			public const int MapAttrs_uiZoomControls = 10;
			public const int MapAttrs_uiZoomGestures = 11;
			public const int MapAttrs_useViewLifecycle = 12;
			public const int MapAttrs_zOrderOnTop = 13;
			
			public static int[] MediaRouteButton = new int[] {
				16843071,
				16843072,
				2130771968};
			
			public const int MediaRouteButton_android_minWidth = 0;
			public const int MediaRouteButton_android_minHeight = 1;
			public const int MediaRouteButton_externalRouteEnabledDrawable = 2;
			
			public static int[] MenuGroup = new int[] {
				16842766,
				16842960,
				16843156,
				16843230,
				16843231,
				16843232};
			
			public const int MenuGroup_android_checkableBehavior = 5;
			public const int MenuGroup_android_enabled = 0;
			public const int MenuGroup_android_id = 1;
			public const int MenuGroup_android_menuCategory = 3;
			public const int MenuGroup_android_orderInCategory = 4;
			public const int MenuGroup_android_visible = 2;
			
			public static int[] MenuItem = new int[] {
				16842754,
				16842766,
				16842960,
				16843014,
				16843156,
				16843230,
				16843231,
				16843233,
				16843234,
				16843235,
				16843236,
				16843237,
				16843375,
				2130772050,
				2130772051,
				2130772052,
				2130772053};
			
			public const int MenuItem_actionLayout = 14;
			public const int MenuItem_actionProviderClass = 16;
			public const int MenuItem_actionViewClass = 15;
			public const int MenuItem_android_alphabeticShortcut = 9;
			public const int MenuItem_android_checkable = 11;
			public const int MenuItem_android_checked = 3;
			public const int MenuItem_android_enabled = 1;
			public const int MenuItem_android_icon = 0;
			public const int MenuItem_android_id = 2;
			public const int MenuItem_android_menuCategory = 5;
			public const int MenuItem_android_numericShortcut = 10;
			public const int MenuItem_android_onClick = 12;
			public const int MenuItem_android_orderInCategory = 6;
			public const int MenuItem_android_title = 7;
			public const int MenuItem_android_titleCondensed = 8;
			public const int MenuItem_android_visible = 4;
			public const int MenuItem_showAsAction = 13;
			
			public static int[] MenuView = new int[] {
				16842926,
				16843052,
				16843053,
				16843054,
				16843055,
				16843056,
				16843057,
				16843829};
			
			public const int MenuView_android_headerBackground = 4;
			public const int MenuView_android_horizontalDivider = 2;
			public const int MenuView_android_itemBackground = 5;
			public const int MenuView_android_itemIconDisabledAlpha = 6;
			public const int MenuView_android_itemTextAppearance = 1;
			public const int MenuView_android_preserveIconSpacing = 7;
			public const int MenuView_android_verticalDivider = 3;
			public const int MenuView_android_windowAnimationStyle = 0;
			
			public static int[] SearchView = new int[] {
				16843039,
				16843296,
				16843364,
				2130772063,
				2130772064};
			
			public const int SearchView_android_imeOptions = 2;
			public const int SearchView_android_inputType = 1;
			public const int SearchView_android_maxWidth = 0;
			public const int SearchView_iconifiedByDefault = 3;
			public const int SearchView_queryHint = 4;
			
			public static int[] Spinner = new int[] {
				16842927,
				16843125,
				16843126,
				16843362,
				16843436,
				16843437,
				2130772054,
				2130772055,
				2130772056,
				2130772057};
			
			public const int Spinner_android_dropDownHorizontalOffset = 4;
			public const int Spinner_android_dropDownSelector = 1;
			public const int Spinner_android_dropDownVerticalOffset = 5;
			public const int Spinner_android_dropDownWidth = 3;
			public const int Spinner_android_gravity = 0;
			public const int Spinner_android_popupBackground = 2;
			public const int Spinner_disableChildrenWhenDisabled = 9;
			public const int Spinner_popupPromptView = 8;
			public const int Spinner_prompt = 6;
			public const int Spinner_spinnerMode = 7;
			
			public static int[] Theme = new int[] {
				2130772044,
				2130772045,
				2130772046,
				2130772047,
				2130772048,
				2130772049};
			
			public const int Theme_actionDropDownStyle = 0;
			public const int Theme_dropdownListPreferredItemHeight = 1;
			public const int Theme_listChoiceBackgroundIndicator = 5;
			public const int Theme_panelMenuListTheme = 4;
			public const int Theme_panelMenuListWidth = 3;
			public const int Theme_popupMenuStyle = 2;
			
			public static int[] Theme_HelpshiftCompat = new int[] {
				2130772165,
				2130772166,
				2130772167,
				2130772168};
			
			public const int Theme_HelpshiftCompat_hs__actionbarCompatTitleStyle = 0;
			public const int Theme_HelpshiftCompat_hs__actionbarCompatItemBaseStyle = 1;
			public const int Theme_HelpshiftCompat_hs__actionbarCompatProgressIndicatorStyle = 2;
			public const int Theme_HelpshiftCompat_hs__actionBarCompatTextColorPrimary = 3;
			
			public static int[] View = new int[] {
				16842970,
				2130772029,
				2130772030};
			
			public const int View_android_focusable = 0;
			public const int View_paddingEnd = 2;
			public const int View_paddingStart = 1;
			
			public static int[] WalletFragmentOptions = new int[] {
				2130772100,
				2130772101,
				2130772102,
				2130772103};
			
			public const int WalletFragmentOptions_environment = 1;
			public const int WalletFragmentOptions_fragmentMode = 3;
			public const int WalletFragmentOptions_fragmentStyle = 2;
			public const int WalletFragmentOptions_theme = 0;
			
			public static int[] WalletFragmentStyle = new int[] {
				2130772104,
				2130772105,
				2130772106,
				2130772107,
				2130772108,
				2130772109,
				2130772110,
				2130772111,
				2130772112,
				2130772113,
				2130772114};
			
			public const int WalletFragmentStyle_buyButtonAppearance = 3;
			public const int WalletFragmentStyle_buyButtonHeight = 0;
			public const int WalletFragmentStyle_buyButtonText = 2;
			public const int WalletFragmentStyle_buyButtonWidth = 1;
			public const int WalletFragmentStyle_maskedWalletDetailsBackground = 6;
			public const int WalletFragmentStyle_maskedWalletDetailsButtonBackground = 8;
			public const int WalletFragmentStyle_maskedWalletDetailsButtonTextAppearance = 7;
			public const int WalletFragmentStyle_maskedWalletDetailsHeaderTextAppearance = 5;
			public const int WalletFragmentStyle_maskedWalletDetailsLogoImageType = 10;
			public const int WalletFragmentStyle_maskedWalletDetailsLogoTextColor = 9;
			public const int WalletFragmentStyle_maskedWalletDetailsTextAppearance = 4;
			
			public static int[] com_facebook_like_view = new int[] {
				2130772115,
				2130772116,
				2130772117,
				2130772118,
				2130772119,
				2130772120};
			
			public const int com_facebook_like_view_auxiliary_view_position = 4;
			public const int com_facebook_like_view_foreground_color = 0;
			public const int com_facebook_like_view_horizontal_alignment = 5;
			public const int com_facebook_like_view_object_id = 1;
			public const int com_facebook_like_view_object_type = 2;
			public const int com_facebook_like_view_style = 3;
			
			public static int[] com_facebook_login_view = new int[] {
				2130772121,
				2130772122,
				2130772123,
				2130772124};
			
			public const int com_facebook_login_view_confirm_logout = 0;
			public const int com_facebook_login_view_login_text = 1;
			public const int com_facebook_login_view_logout_text = 2;
			public const int com_facebook_login_view_tooltip_mode = 3;
			
			public static int[] com_facebook_profile_picture_view = new int[] {
				2130772125,
				2130772126};
			
			public const int com_facebook_profile_picture_view_is_cropped = 1;
			public const int com_facebook_profile_picture_view_preset_size = 0;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
