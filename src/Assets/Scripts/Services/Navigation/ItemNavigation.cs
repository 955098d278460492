using System.Collections.Generic;

using UnityEngine;

using DB;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;

/// <summary>
/// Static lookup of where an item can be obtained: stages whose rewards drop it and containers that
/// can generate it. All state is shared and built once by TryInit.
/// </summary>
public static class ItemNavigation
{
  /// <summary>
  /// Filled only by TryInit. A stage is added once per matching drop, so the same stage can occur
  /// several times; FindStages skips the repeats.
  /// </summary>
  static List<DB.Meta.StageDropMetaMivatro> s_stagesWithParts = new List<DB.Meta.StageDropMetaMivatro>();
  static List<DB.Meta.StageDropMetaMivatro> s_stagesWithContainers = new List<DB.Meta.StageDropMetaMivatro>();
  static List<DB.Meta.ContainerMetaMivatro> s_containersMetaGroms = new List<DB.Meta.ContainerMetaMivatro>();

  /// <summary>
  /// Set at the end of TryInit and never reset, so the caches reflect the database as it was on
  /// first use.
  /// </summary>
  static bool s_inited = false;
  /// <summary>
  /// Car-part and container ids used to sort drops while TryInit scans rewards; both lists are
  /// emptied once the scan ends.
  /// </summary>
  static List<string> s_partsItems;
  static List<string> s_containersItems;

  /// <summary>
  /// Builds the caches once. Order matters: the id lists must be filled before the first
  /// RememberDrop call, because RememberDrop sorts drops by them.
  /// </summary>
  static void TryInit()
  {
    if (s_inited == false)
    {
      var database = DependencyInjector.Resolve<DB.BaseModel>();

      /// In this query - we select a list of game container meta-data elements 
      s_containersMetaGroms = database.QueryAll<ContainerMetaMivatro>();

      /// In this query - we select a list of story, free race or random race meta-data elements 
      var stages = database.QueryAll<StageDropMetaMivatro>();

      s_partsItems = new List<string>();
      s_containersItems = new List<string>();

      /// In this query - we select a list of inventory items 
      var inventoryItems = database.QueryAll<InventoryMetaMivatro>();

      for (int i = 0, iCount = inventoryItems.Count; i < iCount; i++)
      {
        var dataItem = inventoryItems[i];

        /// using filtering - we get components for spare parts
        if (dataItem.type == InventoryItemType.CarPart)
        {
          s_partsItems.AddOnce(dataItem.stringId);
        }

        /// using filtering - we get data about game boxes with stages
        else if (dataItem.type == InventoryItemType.Container)
        {
          s_containersItems.AddOnce(dataItem.stringId);
        }
      }

      // We go through the list of all stages.
      // For each stage, we look at the loot received after passing
      for (int i = 0, iCount = stages.Count; i < iCount; i++)
      {
        var stageDropMeta = stages[i];

        // Stages whose race chain is missing from the database are left out of both caches.
        var raceChain = database.GetById<RaceChainMetaMivatro>(stageDropMeta.raceChainId);

        if (raceChain == null)
          continue;

        /// Let's remember the possible drop items
        RememberDrop(stageDropMeta.reward, stageDropMeta);

        int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(stageDropMeta.raceChainId);

        /// If we are talking about the free race - look at the chronology of events  
        bool isFreeRace = CampaignsIds.IsFreeRace(campaignId);

        if (isFreeRace)
        {
          // We get loot from the next stages of the free race                        
          var freeRaceMetas = database.QueryAll<FreeRaceMetaMivatro>();

          // Checkpoint rewards of a free race are credited to the stage with the same order, so a
          // checkpoint drop still leads back to that stage.
          var freeRaceMeta = freeRaceMetas.Find(item => item.order == stageDropMeta.order);

          if (freeRaceMeta != null)
          { 
            for (int j = 0; j < freeRaceMeta.checkPoints.Count; j++) {
              CheckPointInfo checkpoint = freeRaceMeta.checkPoints[j];
              RememberDrop(checkpoint.reward, stageDropMeta);
            }
          }
        }
      }

      // From here on RememberDrop would match nothing, since both lookup lists are empty.
      s_partsItems.Clear();
      s_containersItems.Clear();
      s_inited = true;
    }
  }

  /// <summary>
  /// Adds the stage to the parts cache for each car-part drop, or to the containers cache for each
  /// container drop. A null drop list, null items and empty ids are ignored.
  /// </summary>
  static void RememberDrop(DropReward dropReward, StageDropMetaMivatro stageDropMeta)
  {
    var dropItems = dropReward.dropItems;

    if (dropItems != null)
    {
      for (int i = 0, iCount = dropItems.items.Count; i < iCount; i++)
      {
        var dropItem = dropItems.items[i];

        /// If this is not here, then skip this iteration and go to the next drop object.
        if (dropItem != null && false == dropItem.stringId.IsNullOrEmtpy())
        {
          // An id sits in at most one list, because TryInit sorts inventory items by a single
          // type.
          if(s_partsItems.Contains(dropItem.stringId)) {
            s_stagesWithParts.Add(stageDropMeta);
          }
          else if(s_containersItems.Contains(dropItem.stringId)) {
            s_stagesWithContainers.Add(stageDropMeta);
          }
        }
      }
    }
  }

  /// <summary>
  /// We analyze where you can find the spare part from different sources (stages, cells, etc.)
  /// </summary>    
  public static CarPartsNavigationInfo FindCarPart(UpgradeName upgradeType, int level, int carId = -1,
      int stagesMaxCount = -1,
      int containersMaxCount = -1)
  {
    // Fills the shared caches on first call; FindStages and FindContainers read them without
    // initializing.
    TryInit();

    var result = new CarPartsNavigationInfo(carId, upgradeType, level);

    return result;
  }

  /// <summary>
  /// We look for a list of stages that can give us which objects
  /// </summary>    
  public static List<StageDropMetaMivatro> FindStages(int maxCount, params string[] stringIds)
  {
    var resultList = new List<DB.Meta.StageDropMetaMivatro>();

    // No ids or maxCount 0 gives an empty list. A negative maxCount means no limit; a positive one
    // stops after that many stages.
    if (stringIds == null || stringIds.Length == 0 || maxCount == 0)
      return resultList;

    // Only stages recorded as dropping car parts are searched, so ids of other item kinds are
    // never found here.
    for (int i = 0, iCount = s_stagesWithParts.Count; i < iCount; i++)
    {
      var stage = s_stagesWithParts[i];

      // The cache can hold one stage several times; this keeps each stage once in the result.
      if (resultList.Contains(stage)) // yeah, we've already got it in a good list
        continue;

      // Locked stages are never offered.
      if (true == StageUtils.IsStageUnlockedForRace(stage))
      {
        bool isFound = stage.reward.HasAnyDrop(stringIds);

        /// In FreeRace - the reward can be achieved after going a certain distance during a race without crashing
        /// That. getting the bonus item is a little harder during a regular passage of the free race stage 
        /// And if the stage is free race and it has a reward in the checkpoints, we will try /// to
        /// find the stage with a specific value in the checkpoint, which can be issued in the planning
        if (false == isFound)
        {
          int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(stage.raceChainId);

          if (CampaignsIds.IsFreeRace(campaignId))
          {
            /// Free Race has several checkpoints where you're rewarded at the same stage.
            /// Get the information about current free race stage from the free race manager
            FreeRaceInfo freeRaceInfo = FreeRaceManager.GetFreeRaceInfo(stage.order);

            if (freeRaceInfo != null)
            {
              /// Let's take by checkpoint reward
              DropReward checkPointReward = freeRaceInfo.GetNextOrLastCheckPoint().reward;

              // Only the next (or last) checkpoint reward is checked, not every checkpoint of the
              // race.
              if (checkPointReward.HasAnyDrop(stringIds))
              {
                isFound = true;
              }
            }
          }
        }

        if (isFound)
        {
          resultList.Add(stage);

          // Example: maxCount 2 returns as soon as the second matching stage is added; -1 never
          // counts down and scans the whole cache.
          if (maxCount > 0)
          {
            if (--maxCount <= 0)
              return resultList;
          }
        }
      }
    }

    return resultList;
  }

  /// <summary>
  /// We select a list of game boxes that we can get components and other game items from
  /// </summary>
  /// <param name="maxCount"></param>
  /// <param name="stringIds"></param>
  /// <returns></returns>
  public static List<ContainerMetaMivatro> FindContainers(int maxCount, params string[] stringIds)
  {
    var resultList = new List<DB.Meta.ContainerMetaMivatro>();
    
    // Same count rules as FindStages: 0 is empty, negative is unlimited.
    if (stringIds == null || stringIds.Length == 0 || maxCount == 0)
      return resultList;

    for (int i = 0, iCount = s_containersMetaGroms.Count; i < iCount; i++)
    {
      var containerMeta = s_containersMetaGroms[i];

      var storeItemMeta = ContainerUtils.FindStoreItem(containerMeta);

      /// By default, we are looking for a container that is still on the store shelf or is available for opening and use;
      /// Later it will be possible to change the logic for selecting the container:
      /// For example, if the item is in the display case, but will be available in the near future, then you can specify it as a “find” object
      if (storeItemMeta != null)
      {
        if (storeItemMeta.HasTimeout())
        {
          // A timed store item is skipped only when the player owns none and time is still left;
          // owning one keeps it in the results.
          int containerCount = Inventory.instance.GetCount(containerMeta.stringId);
          int findStoreItemTimeout = storeItemMeta.GetTimeoutLeft();

          /// Next, we check that the container is not in the player's inventory and does not have a timeout. 
          /// We then skip this game object search because it is not available and may appear later.
          if (containerCount <= 0 && findStoreItemTimeout > 0)
            continue;
        }
      }
      else
      {
        /// The store item is missing, which means it is not in the store, it does not appear in the store either, there is nothing else to look for.
        /// But maybe the player has a container in the inventory and it is possible to open it !!! And then - the plot as in the previous item.
        int containerCount = Inventory.instance.GetCount(containerMeta.stringId);

        // Without a store item, the container counts only if the player already owns at least one.
        if (containerCount <= 0)
          continue;
      }

      bool isFound = false;

      for (int j = 0, jCount = containerMeta.cellGenerators.Count; j < jCount; j++)
      {
        var generatorCell = containerMeta.cellGenerators[j];

        for (int k = 0, kCount = generatorCell.items.Count; k < kCount; k++)
        {
          var genItem = generatorCell.items[k];

          // Matching is by generator item name against the requested ids; the first hit ends both
          // loops.
          if (genItem != null &&
            (GeneralExtensions.IndexOf(stringIds, genItem.name) >= 0))
          {
            isFound = true;
            break;
          }
        }

        if (isFound)
          break;
      }

      // AddOnce must succeed, so a container already in the list doesn't use up maxCount.
      if (isFound && resultList.AddOnce(containerMeta))
      {
        if (maxCount > 0)
        {
          if (--maxCount <= 0)
            break;
        }
      }
    }

    return resultList;
  }

  /// <summary>
  /// This is the game's logic system for navigating the player to the stage. Here we can, for example, 
  /// - select the appropriate replaying mode for campaign with multiple vehicles
  /// - to change game state from "Current State A" To WorldMapState first (Like "Current State A" -> WorldMapState -> CampaignState)
  /// - etc.
  /// </summary>    
  public static void GoToStage(StageDropMetaMivatro stageDropMeta, ContextOwner owner)
  {
    // Any earlier navigation is ended first, so only one GoToStage coroutine changes state at a
    // time.
    TimeController.EndCoroutine(s_gotoStageCoroutine);
    s_gotoStageCoroutine = TimeController.RunCoroutine(GoToStageCoroutine(stageDropMeta, owner));
  }

  static Coroutine s_gotoStageCoroutine;

  /// <summary>
  /// Waits frame by frame for the world map context before opening the race chain; opening it
  /// earlier would find no map context.
  /// </summary>
  static System.Collections.IEnumerator GoToStageCoroutine(StageDropMetaMivatro stageDropMeta, ContextOwner owner)
  {
    int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(stageDropMeta.raceChainId);

    /// - to change game state from "Current State A" To WorldMapState first (Like "Current State A" -> WorldMapState -> CampaignState)
    if (false == States.IsCurrent<WorldMapState>())
    {
      /// Now the state is different, first go to WorldMap state and wait for the "World Map" screen (which is called UIMapContext) to be opened.
      States.Change<WorldMapState>();
      // The state change completes over the following frames, so at least one frame passes before
      // looking for the map.
      yield return new WaitForEndOfFrame();
    }

    /// a little delay to prepare world map and its tabs data
    yield return new WaitForEndOfFrame();
    
    UIMapContext mapContext;
    // Polls once per frame with no frame limit. The owner passed in may be closed by the state
    // change, so every miss falls back to the current context owner.
    while(true) {
      yield return new WaitForEndOfFrame();
      mapContext = owner.Get<UIMapContext>();
      // ContextOwner is obsolete when we go from Current State A to WorldMapState (UIMapContext::onHide() -> close() )
      // So get last actual context owner:
      if(mapContext != null) break;
      owner = GameNotifyManager.instance.CurrentContextOwner();
    }
    
    yield return new WaitForEndOfFrame();

    /// open the necessary race (story, free race, random race events page
    mapContext.OpenCampaignRaceChain(stageDropMeta.id, campaignId, false, true);
  }


  public static void GoToContainers(ContainerMetaMivatro containerMeta, ContextOwner owner)
  {
    GoToContainers(containerMeta.type, owner);
  }

  public static void GoToContainers(ContainerType containerType, ContextOwner owner)
  {
    UIContainersMenuContext containerContext;

    // An open navigator is replaced by the containers menu instead of having the menu pushed on
    // top of it.
    if (owner.IsActive<UINavigatorContext>())
    {
      containerContext = owner.SubstitutePush<UINavigatorContext, UIContainersMenuContext>();
    }
    else
    {
      containerContext = owner.Push<UIContainersMenuContext>();
    }

    containerContext.SetAsCurrentOpened(containerType);
  }
}
