using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Example;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the program, as the start in example/ runs it: a fresh launch scene, booted to
    /// the main menu, with its saved settings in a folder of its own. Two sessions on the same
    /// folder are a restart.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        // Every session's save folder lies under one folder that goes when the test run ends.
        private static readonly string Root = Directory.CreateTempSubdirectory("game-tests").FullName;
        private readonly TextWriter _console = Console.Out;
        public readonly StringWriter Output = new StringWriter();
        public readonly Launcher Launcher;
        public readonly string DataDir;

        static GameSession()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
        }

        public static string NewDataDir()
        {
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        public GameSession(string dataDir = null)
        {
            DataDir = dataDir ?? NewDataDir();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            // A new process starts without the game's singletons.
            foreach (Type type in new[] { typeof(TelroDor.Global), typeof(TelroDor.NowGameData), typeof(TelroDor.TimerManager), typeof(TelroDor.SimplePool) })
            {
                type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            GameFramework.Utility.Random.SetSeed(0);
            AndroidJavaObject.AdsReady = false;
            AndroidJavaObject.Received.Clear();
            Console.SetOut(Output);
            Launcher = new Launcher(Output);
            Launcher.Boot();
            Launcher.Wait(2f);
        }

        /// <summary>Runs typed commands, one a line, and returns the output they printed.</summary>
        public string Run(params string[] commands)
        {
            int start = Output.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                Launcher.Run(command);
            }
            return Output.ToString().Substring(start);
        }

        /// <summary>The saved settings as the program left them in its folder.</summary>
        public Dictionary<string, string> Saved()
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(DataDir, "settings.json")));
        }

        public string Screen()
        {
            return Launcher.Screen();
        }

        /// <summary>The current battle, or null on the menus.</summary>
        public TelroDor.Game Game
        {
            get { return ((TelroDor.ProcedureMain)TelroDor.GameEntry.Procedure.CurrentProcedure).GetGame(); }
        }

        public TelroDor.Player Player
        {
            get { return Game.GetScene() != null ? Game.GetScene().GetPlayer() : null; }
        }

        /// <summary>From the main menu into a battle with the free tool taken.</summary>
        public void StartBattle()
        {
            Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn", "click SelectMapPanel/EnterBtn",
                "wait 1", "click GetToolPanel/NoVideoBtn");
        }

        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(_console);
        }
    }
}
