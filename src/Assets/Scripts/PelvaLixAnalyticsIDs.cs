/*
 * Holds the string keys used for analytics as compile-time constants: category names, event names,
 * and the names of values sent with them. It also has a small private table that maps three of
 * those keys to dimension numbers. Callers read the constants directly. GetDimensionNumber is the
 * only method, and it returns a key's number or 0 when the key has no entry.
 */
using System.Collections.Generic;

public static class PelvaLixAnalyticsIDs
{
	/// <summary>
	/// These are const, so their values are copied into the calling code at compile time; after
	/// changing one, every assembly that uses it must be rebuilt.
	/// </summary>
	public const string CATEGORY_DEVICE = "Device";

	public const string CATEGORY_STAGE = "Stage";

	public const string CATEGORY_GAME = "Game";

	public const string CATEGORY_PURCHASES = "Purchases";

	public const string CATEGORY_UNLOCKS = "Unlocks";

	public const string CATEGORY_TUTORIAL = "Tutorial";

	public const string CATEGORY_SHOP = "Shop";

	public const string CATEGORY_ADS = "Ads";

	public const string CATEGORY_FUEL = "Fuel";

	public const string CATEGORY_COMPENSATOR = "Compensator";

	public const string CATEGORY_GACHA = "Gacha";

	public const string CATEGORY_VIP = "VIP";

	public const string CATEGORY_FREE_RACE = "FreeRace";

	/// <summary>
	/// Event keys are words joined by underscores. What other code receives is the string value,
	/// not the constant's name, and the two differ in places (EVENT_CAR_UNLOCKED is "Unlock_Car",
	/// EVENT_TOTAL_UPGRADES_LEVELS is "Total_Upgrade"), so search by value when matching data to
	/// code.
	/// </summary>
	public const string EVENT_QUALITY_SETTINGS = "Quality_Settings";

	/// <summary>
	/// This value is a fragment that starts with an underscore, not a whole key; it forms a key
	/// only when joined to other text, for example "Launch" + "_Add" gives "Launch_Add".
	/// </summary>
	public const string EVENT_ADDITIONAL_POSTFIX = "_Add";

	public const string EVENT_LAUNCH = "Launch";

	public const string EVENT_STATES = "States";

	public const string EVENT_PURCHASE_SUCCESSFUL = "Purchase_Success";

	public const string EVENT_PURCHASE_FAILED = "Purchase_Fail";

	public const string EVENT_PURCHASE_REQUESTED = "Purchase_Request";

	public const string EVENT_PURCHASE_FIRST_SUCCESS = "Purchase_First_Success";

	public const string EVENT_PURCHASE_FORCED = "Purchase_Forced";

	/// <summary>
	/// Composite format string: the {0} placeholder must be filled through string.Format before
	/// use, for example string.Format(EVENT_PURCHASE_SPECIAL, 3) gives
	/// "Special_Offer_Item_Purchase_3". Used as it is, the braces stay in the text.
	/// </summary>
	public const string EVENT_PURCHASE_SPECIAL = "Special_Offer_Item_Purchase_{0}";

	public const string EVENT_CASH_FREE_AD = "Cash_Free_Ad";

	/// <summary>
	/// The value ends with an underscore, so it is also a fragment; it needs a suffix joined after
	/// it to make a complete key.
	/// </summary>
	public const string EVENT_COMPENSATOR_PREFIX = "Compensator_";

	public const string EVENT_REWARDED_AD_CLICK = "Rewarded_Ad_Click";

	public const string EVENT_REWARDED_AD_RESULT = "Rewarded_Ad_Result";

	public const string EVENT_STAGE_START = "Stage_Start";

	public const string EVENT_STAGE_END = "Stage_End";

	public const string EVENT_STAGE_RESTART = "Stage_Restart";

	public const string EVENT_STAGE_RETRY = "Stage_Retry";

	public const string EVENT_BOOSTERS_START = "Boosters_Start";

	public const string EVENT_BOOSTERS_END = "Boosters_End";

	public const string EVENT_STAGE_UNIQUE_START = "Stage_Unique_Start";

	public const string EVENT_STAGE_UNIQUE_WON = "Stage_Unique_Won";

	public const string EVENT_STAGE_UNIQUE_ATTEMPTS = "Stage_Unique_Attempts";

	public const string EVENT_CAR_UNLOCKED = "Unlock_Car";

	public const string EVENT_CAR_UPGRADE = "Car_Upgrade";

	public const string EVENT_BUY_PARTS = "Buy_Parts";

	public const string EVENT_SUSTOMIZATION_COLOR = "Unlock_Customization_Item_Color";

	public const string EVENT_SUSTOMIZATION_BODY = "Unlock_Customization_Item_Body";

	public const string EVENT_SUSTOMIZATION_WHEELS = "Unlock_Customization_Item_Wheels";

	public const string EVENT_TOTAL_UPGRADES_LEVELS = "Total_Upgrade";

	public const string EVENT_TUTORIAL_START = "Tutorial_Start";

	public const string EVENT_TUTORIAL_FINISH = "Tutorial_Finish";

	public const string EVENT_TUTORIAL_LOST = "Tutorial_Lost";

	public const string EVENT_SKIP_TUTORIALS = "Skip_Tutorials";

	public const string EVENT_TUTORIALS_COMPLETED = "Tutorials_Completed";

	public const string EVENT_TUTORIAL_INTRO_STAGE = "Tutorial_Intro_Stage";

	public const string EVENT_TUTORIAL_INPUT_SCHEME = "Tutorial_Input_Scheme";

	public const string EVENT_TUTORIAL_STEER_TYPE = "Tutorial_Steer_Type";

	public const string EVENT_SHOP_ENTER = "Shop_Enter";

	public const string EVENT_SHOP_ENTER_SOFT = "Shop_Enter_Soft";

	public const string EVENT_SHOP_ENTER_HARD = "Shop_Enter_Hard";

	public const string EVENT_SHOP_ENTER_FUEL = "Shop_Enter_Fuel";

	/// <summary>
	/// These fuel values, and the container and inventory values below, have a lowercase second
	/// word ("Fuel_purchase", "Inventory_got"). Ordinary string comparison is case-sensitive, so
	/// "Fuel_Purchase" would not match.
	/// </summary>
	public const string EVENT_FUEL_REFUEL_TO_MAX = "Fuel_purchase";

	public const string EVENT_FUEL_UPGRADE_SIZE = "Fuel_max";

	public const string EVENT_FUEL_REFUEL_FOR_ADS = "Fuel_video";

	public const string EVENT_CONTAINER_USED = "Container_used";

	public const string EVENT_INVENTORY_ADD = "Inventory_got";

	public const string EVENT_INVENTORY_REMOVE = "Inventory_spent";

	public const string EVENT_VIP_GOLD = "VIP_Gold";

	public const string EVENT_VIP_SILVER = "VIP_Silver";

	public const string EVENT_VIP_BRONZE = "VIP_Bronze";

	public const string EVENT_VIP_BONUS = "VIP_Bonus";

	/// <summary>
	/// The constants from here on lack the EVENT_ and CATEGORY_ prefixes. The class treats all
	/// constants alike, so nothing here stops one kind of key being passed where another is
	/// expected.
	/// </summary>
	public const string DEVICE_MODEL = "Device_Model";

	public const string DEVICE_NAME = "Device_Name";

	public const string DEVICE_GPU = "Device_GPU";

	public const string DEVICE_QUALITY_DETECTED_LEVEL = "Device_Quality_Detected_Level";

	public const string DEVICE_QUALITY_CURRENT_LEVEL = "Device_Quality_Current_Level";

	public const string DEVICE_QUALITY_GFLOPS = "Device_Quality_Gflops";

	public const string DEVICE_QUALITY_AUTO_DETECTING = "Device_Quality_Auto_Detecting";

	public const string NUMBER_OF_LAUNCHES = "Number_Of_Launches";

	public const string TIME_FIRST_SESSION = "Time_First_Session";

	public const string TOTAL_RACES_PLAYED = "Total_Races_Played";

	public const string TOTAL_RACES_FINISHED = "Total_Races_Finished";

	public const string TOTAL_RACES_WON = "Total_Races_Won";

	public const string TOTAL_STAGES_COMPLETED = "Total_Stages_Completed";

	public const string TOTAL_STAGES_FINISHED = "Total_Stages_Finished";

	public const string ID = "ID";

	public const string TYPE = "Type";

	public const string WHEN = "When";

	public const string COUNT = "Count";

	public const string CAR_NAME = "Car_Name";

	public const string CARS_UNLOCKED = "Cars_Unlocked";

	public const string CHAPTER = "Chapter";

	public const string COINS_BEFORE = "Coins_Before";

	public const string COINS_AFTER = "Coins_After";

	public const string GOLDS_BEFORE = "Golds_Before";

	public const string GOLDS_AFTER = "Golds_After";

	public const string DAYS_SINCE_FIRST_LAUNCH = "Days_Since_First_Launch";

	public const string LAUNCHES_TO_FIRST_PURCHASE = "Launches_To_First_Purchase";

	public const string LAUNCHES_TO_FIRST_UNLOCK_CAR = "Launches_To_First_Unlock_Car";

	public const string LAUNCHES_TO_FIRST_CUSTOMIZATION = "Launches_To_First_Unlock_Customization";

	public const string LAUNCHES_TO_FIRST_UPGRADE = "Launches_To_First_Unlock_Upgrade";

	public const string USER_LEVEL = "User_Level";

	public const string LAST_TRY_RESULT = "Last_try_result";

	public const string TIME_SPENT = "Time_Spent";

	public const string COMPENSATOR_FACTOR = "Compensator_Factor";

	public const string REASON = "Reason";

	public const string PURCHASES_REQUESTED = "Purchases_Requested";

	public const string PURCHASES_SUCCESSFUL = "Purchases_Successful";

	public const string PURCHASES_FAILED = "Purchases_Failed";

	public const string PURCHASES_SUCCESSFUL_TO_REQUESTED = "Purchases_Successful_To_Requested";

	public const string PURCHASE_STATE = "Purchase_State";

	public const string BANNER_PURCHASED = "Banner_Purcased";

	public const string TUTORIAL_STEP_FINISH = "Tutorial_Step_Finish";

	public const string TUTORIAL_STEP_LOST = "Tutorial_Step_Lost";

	public const string TUTORIAL_STEP_START = "Tutorial_Step_Start";

	public const string TUTORIAL_INPUT_SCHEME_AUTO = "Tutorial_Input_Scheme_Auto";

	public const string TUTORIAL_INPUT_SCHEME_PEDALS = "Tutorial_Input_Scheme_Pedals";

	public const string TUTORIAL_INPUT_STEER_TILT = "Tutorial_Input_Steer_Tilt";

	public const string TUTORIAL_INPUT_STEER_ARROWS = "Tutorial_Input_Steer_Arrows";

	public const string UPGRADE_TURBO = "Turbo_Level";

	public const string UPGRADE_ECU_LEVEL = "ECU_Level";

	public const string UPGRADE_PISTON_LEVEL = "Piston_Level";

	public const string UPGRADE_EXHAUST_LEVEL = "Exhaust_Level";

	public const string UPGRADE_CRANKSHAFT_LEVEL = "Crankshaft_Level";

	public const string UPGRADE_DIFFERENTIAL_LEVEL = "Differential_Level";

	public const string UPGRADE_DAMPERS_LEVEL = "Dampers_Level";

	public const string UPGRADE_GEARBOX = "Gearbox_Level";

	public const string UPGRADE_ANTIROLL = "Antiroll_Level";

	public const string DETAIL_BUY = "Detail_Buy";

	/// <summary>
	/// This value holds a space where the other multi-word keys use underscores; write it exactly
	/// as shown when matching.
	/// </summary>
	public const string RACE_TYPE = "Race Type";

	/// <summary>
	/// The values of STAGE_MODE, STAGE_TYPE and STAGE_NAME are repeated as literals in
	/// m_customDimensions. If one is changed here and not there, GetDimensionNumber returns 0 for
	/// it.
	/// </summary>
	public const string STAGE_MODE = "Stage_Mode";

	public const string STAGE_TYPE = "Stage_Type";

	public const string STAGE_NAME = "Stage_Name";

	public const string CAMPAIGN = "Campaign";

	public const string STAGE_BOOSTERS = "Stage_Boosters";

	public const string RESULT = "Result";

	public const string NUMBER_OF_STAGE_START = "Number_Of_Stage_Start";

	public const string NUMBER_OF_STAGE_RESULT_SUCCESS = "Number_Of_Stage_Result_Success";

	public const string NUMBER_OF_STAGE_RESULT_FAIL = "Number_Of_Stage_Result_Fail";

	public const string NUMBER_OF_STAGE_RESULT_LEFT = "Number_Of_Stage_Result_Left";

	public const string FREE_RACE_ORDER = "Order";

	public const string FREE_RACE_PROGRESS_VALUE = "Progress_Value";

	public const string FREE_RACE_PROGRESS_MAX = "Progress_Max";

	public const string FREE_RACE_PROGRESS_RATIO = "Progress_Ratio";

	public const string FREE_RACE_NEW_RECORD = "New_Record";

	public const string VIP_ACTIVATION_TIME = "Activation_Time";

	/// <summary>
	/// Another fragment, to be joined after other text: "7" + "_Days" gives "7_Days".
	/// VIP_DURATION_INFINITY, by contrast, is a complete value.
	/// </summary>
	public const string VIP_DURATION_DAYS_POSTFIX = "_Days";

	public const string VIP_DURATION_INFINITY = "Infinity";

	public const string VIP_BONUS_TYPE = "Bonus_Type";

	public const string VIP_BOUGHT_TYPE = "Bought_Type";

	public const string BOOSTER_TYPE_STAGE = "Booster_Type_Stage";

	public const string BOOSTER_TYPE = "Booster_Type";

	public const string NUMBER_OF_CLICKS = "Number_Of_Clicks";

	public const string VIDEO_TYPE = "Video_Type";

	/// <summary>
	/// Maps three keys to dimension numbers 1 to 3, using literals equal to the STAGE_TYPE,
	/// STAGE_NAME and STAGE_MODE values. It is private and static, built once when the class is
	/// first used, and nothing in the class adds to it.
	/// </summary>
	private static Dictionary<string, int> m_customDimensions = new Dictionary<string, int>
	{
		{ "Stage_Type", 1 },
		{ "Stage_Name", 2 },
		{ "Stage_Mode", 3 }
	};

	/// <summary>
	/// Checks for the key, then reads its number; an absent key gives 0, so 0 means no dimension.
	/// For example, "Stage_Name" gives 2 and "Result" gives 0. Matching is ordinal and
	/// case-sensitive, so "stage_name" also gives 0, and a null key makes ContainsKey throw
	/// ArgumentNullException.
	/// </summary>
	public static int GetDimensionNumber(string key)
	{
		return m_customDimensions.ContainsKey(key) ? m_customDimensions[key] : 0;
	}
}
