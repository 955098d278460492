using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class GameNotifyEventFabric
{
	/// <summary>
	/// Values are compared only against each other when sorting the queue. AutoSellCarParts is 4700
	/// and FreeRaceCompensate is 4710, which keeps both between RankUp at 4500 and VIP at 5000.
	/// </summary>
	public enum EventPriority
	{
		/// <summary>
		/// Показ нового сюжета 
		/// </summary>
		StoryHint = 1000,

		/// <summary>
		/// Очень высокий приоритет для поп-ап "Левел-Ап".
		/// </summary>
		LevelUp = 3000,

		/// <summary>
		/// Поп-ап выдачи награды за достегнутую арену / место
		/// </summary>
		ChapterReward = 4000,

		/// <summary>
		/// Поп-ап Rank-up
		/// </summary>
		RankUp = 4500,

		/// <summary>
		/// Поп-ап продажи деталей
		/// </summary>
		AutoSellCarParts = RankUp + 200,

		/// <summary>
		/// Поп-ап компенсации за FreeRace
		/// </summary>
		FreeRaceCompensate = RankUp + 210,

		/// <summary>
		/// Очень высокий приоритет для поп-ап "VIP-пакет"
		/// </summary>
		VIP = 5000,

		/// <summary>
		/// Наименьший приоритет для поп-ап "Улучшение"
		/// </summary>
		Upgrade = 6000,

		/// <summary>
		/// Не самый высокий приоритет для поп-ап "SpecialOffer"
		/// </summary>
		SpecialOffer = 7000,

		/// <summary>
		/// Не самый высокий приоритет для поп-ап "ShowRaceChainWindow"
		/// </summary>
		RaceChain = 10000,
	}

	public static GameNotifyEvent Create(string typeName)
	{
		// Each case string must equal GetEventType of its class. A saved event whose type has no
		// case here is logged and then dropped during load.
		switch (typeName)
		{
			case "GameEvent_VIPEnd":
				return new GameEvent_VIPEnd();
			case "GameEvent_LevelUp":
				return new GameEvent_LevelUp();
			case "GameEvent_RankUp":
				return new GameEvent_RankUp();
			case "GameEvent_ChapterComplete":
				return new GameEvent_ChapterComplete();
			case "GameEvent_ShowRaceChainWindow":
				return new GameEvent_ShowRaceChainWindow();
			case "GameEvent_GameStoryHint":
				return new GameEvent_GameStoryHint();

			default:
				Debug.LogError("Unsupported GameNotifySaveData event type: " + typeName);
				return null;
		}
	}
}
