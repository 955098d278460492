/*
 * Checks that the core built by StartCore serves database rows and keeps saved progress. It covers
 * lookups by id, by predicate and of whole tables, and money written out then read back by a
 * separate SaveDataManager, including when one entry holds broken JSON.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DB.Meta;
using DI;
using SaveData;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The database and the saved progress that the Start scene loads.
    public class CoreDataTest : CoreTest
    {
        [Fact]
        public void TableRowsAreReadByIdAndByQuery()
        {
            StartCore();
            var model = DependencyInjector.Resolve<BaseModel>();

            PlayerCarMetaMivatro car = model.GetById<PlayerCarMetaMivatro>(2);
            Assert.Equal("Coupe RS", car.name);
            // A predicate lookup on prefabName returns the same row as the id lookup.
            Assert.Equal(car, model.Get<PlayerCarMetaMivatro>(c => c.prefabName == "car_02"));
            // FindById gives null for an id with no row.
            Assert.Null(model.FindById<PlayerCarMetaMivatro>(999));
            Assert.Equal(3, model.QueryAll<PlayerCarMetaMivatro>().Count);
            Assert.Equal(5000, model.Get<StageMetaMivatro>(s => s.raceChainId == 5000 && s.order == 1).raceChainId);
        }

        [Fact]
        public void MoneyAddedSurvivesASaveAndAReload()
        {
            StartCore();
            var money = DependencyInjector.Resolve<MoneyManager>();
            int before = money.totalMoney;

            Assert.True(money.AddMoney(250));
            Assert.True(money.SubGold(2));
            // Frames pass so the new balances are saved before a second manager reads them back.
            Engine.RunFrames(170);

            var reloaded = new SaveDataManager(new CryptoPlayerPrefsSerializer("change me!"));
            reloaded.LoadAllSavedData();
            Assert.Equal(before + 250, reloaded.Get<MoneySaveData>().money);
            Assert.Equal(money.totalGold, reloaded.Get<MoneySaveData>().gold);
        }

        [Fact]
        public void ABrokenSaveEntryStartsAfresh()
        {
            StartCore();
            var money = DependencyInjector.Resolve<MoneyManager>();
            int start = money.totalMoney;
            money.AddMoney(100);
            Engine.RunFrames(170);

            // Overwrites the money entry, stored under the type's full name, with JSON cut off
            // midway.
            ObscuredPrefs.SetString(typeof(MoneySaveData).FullName, "{ \"money\": ");
            var reloaded = new SaveDataManager(new CryptoPlayerPrefsSerializer("change me!"));
            reloaded.LoadAllSavedData();
            // The broken entry comes back as a fresh one with the starting balance, losing the 100
            // added; other entries, such as the cars, still load.
            Assert.Equal(start, reloaded.Get<MoneySaveData>().money);
            Assert.True(reloaded.Get<PlayerCarsSaveData>() != null);
        }
    }
}
