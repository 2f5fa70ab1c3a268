/*
 * A new game and its reload are checked across two starts on one save folder. The first start
 * stops at the start popup, adds currency and sticks through debug console commands, then clicks
 * play and runs through the wake-up cutscene. The second start on the same folder must load that
 * save. Exceptions the game logs are collected by a handler on Debug.Logged throughout, and the
 * test fails if any were logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIVEREX.Currency;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.MainMenu;
using MIVEREX.SaveLoading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace MIVEREX.Tests
{
    public class StartTests : IDisposable
    {
        readonly string _saveFolder = GameFixture.NewSaveFolder();
        readonly List<string> _exceptions = new List<string>();

        /// <summary>
        /// The handler sits on a static event, so Dispose removes it; otherwise this instance would
        /// keep collecting logs from later tests.
        /// </summary>
        public StartTests() => UnityEngine.Debug.Logged += OnLogged;

        public void Dispose()
        {
            UnityEngine.Debug.Logged -= OnLogged;
            GameFixture.Stop();
            if (Directory.Exists(_saveFolder))
                Directory.Delete(_saveFolder, true);
        }

        void OnLogged(LogType type, string message)
        {
            if (type == LogType.Exception)
                _exceptions.Add(message);
        }

        static int Sticks()
        {
            ItemDefinition stick = ItemDatabase.FindItemSettingsByName("Stick").Definition;
            // Sums stick counts over the main storage slots. The == true comparison makes empty
            // slots, whose Item is null, count as no match.
            return InventoryController.MainStorageSlotStates.Where(slot => slot.Item?.Definition.Equals(stick) == true).Sum(slot => slot.ContainedItemCount);
        }

        [Fact]
        public void NewGameWakesUpWritesTheFirstSaveAndTheNextStartLoadsIt()
        {
            GameFixture.Start(_saveFolder, clickPlay: false);
            Assert.True(SaveLoadingController.StartingNewSave);
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<StartGamePopup>());
            int exp = CurrencyController.GetCurrencyAmount(CurrencyType.Exp);
            int sticks = Sticks();
            // The console answers with an empty string when a command succeeds, so any text here
            // means it failed.
            Assert.Equal("", GameFixture.Type("currencyadd 0 5"));
            Assert.Equal("", GameFixture.Type("additem Stick 2"));

            GameObject savingIndicator = GameFixture.Field<GameObject>(UnityEngine.Object.FindAnyObjectByType<SaveLoadingView>(), "savingIndicator");
            Assert.False(savingIndicator.activeSelf);

            Assert.True(GameFixture.ClickPlay());
            Engine.Frame(GameFixture.FRAME);
            // The frame after play writes SaveData.json, and the saving indicator shows while the
            // wake-up cutscene holds input.
            Assert.True(File.Exists(Path.Combine(_saveFolder, "SaveData.json")));
            Assert.True(savingIndicator.activeSelf);
            Assert.True(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.Cutscene));

            // The wake-up cutscene, its fades and the 2.5 s wake-up: then only the gameplay region is left.
            Engine.Run(10f);
            Assert.False(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.Cutscene));
            Assert.False(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.WakeUp));
            Assert.True(MIVEREX.Input.IsRegionOnStack(MIVEREX.Input.InputRegion.Main));
            Assert.False(savingIndicator.activeSelf);
            GameFixture.Stop();

            GameFixture.Start(_saveFolder);
            Assert.False(SaveLoadingController.StartingNewSave);
            Assert.Null(UnityEngine.Object.FindAnyObjectByType<StartGamePopup>());
            // The reload must bring back the 5 Exp and 2 sticks added before the first save.
            Assert.Equal(exp + 5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal(sticks + 2, Sticks());
            Assert.Empty(_exceptions);
        }
    }
}
