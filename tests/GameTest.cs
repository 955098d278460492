using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // Starts the game as a player does (the start in example/, in its own process: one launch, one player) and feeds it
    // the user's input lines; returns what it printed (the log and the `screen` output).
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// Not readonly because NewDevice replaces it.
        /// </summary>
        private string m_dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        // the server stand-in's users, kept across this test's launches only
        private readonly string m_serverDataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        protected string Play(params string[] input)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "Example.dll");
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = m_dataPath;
            // The server's users stay in one file across all launches of this test.
            info.Environment[GameServer.Server.DATA_PATH_VARIABLE] = Path.Combine(m_serverDataPath, "users.json");
            using (Process process = Process.Start(info))
            {
                // Stderr is read in the background while stdout is read to the end. Otherwise the
                // child could block on a full stderr pipe.
                var error = process.StandardError.ReadToEndAsync();
                // "quit" is appended so the game exits after the last input line.
                foreach (string line in input.Concat(new[] { "quit" })) process.StandardInput.WriteLine(line);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                // After 2 minutes a hung game is killed, and whatever it printed is still
                // returned.
                if (!process.WaitForExit(120000)) process.Kill();
                return output + error.Result;
            }
        }

        // A new player's first launch plays the intro race: the steering choice, the nitro tip, the finish, the results; then the
        // story's first garage visit (its monologue, the car tiles it points at), back out of the tiles and the garage, and back
        // from the campaign map that the won stage opens on the world map.
        protected static readonly string[] IntroRace =
        {
            "frames 300", "click UIInputSchemeTutor.OnArrowsSteering", "frames 200", "click UITutorFadeContext.OnCloseFader",
            "frames 300", "click UITutorFadeContext.OnCloseFader", "frames 1300", "click UIRaceResultsDetailed.OnTapToContinue",
            "frames 200", "key escape", "frames 100", "click UITutorMonologuePanelContext.OnTap", "frames 200", "click UITutorMonologuePanelContext.OnTap",
            "frames 100", "click btnCarTiles", "frames 100", "key escape", "frames 30", "key escape", "frames 30", "key escape",
        };

        // Plays the input as a player past the intro race does, from the world map.
        protected string PlayAfterIntro(params string[] input)
        {
            return Play(IntroRace.Concat(input).ToArray());
        }

        // The lines that `screen` printed last.
        protected static string[] LastScreen(string output)
        {
            string[] lines = output.Split('\n');
            // With no "> scene " line, FindLastIndex gives -1 and Skip skips nothing.
            int start = Array.FindLastIndex(lines, l => l.StartsWith("> scene "));
            // Lines are taken up to the first line that isn't `screen` output. The '\r' is trimmed
            // so EndsWith and exact matches work with Windows line ends.
            return lines.Skip(start).TakeWhile(l => l.StartsWith("> ")).Select(l => l.TrimEnd('\r')).ToArray();
        }

        // The next launch is another device's: a new player's folder, the same server (and the same local accounts).
        protected void NewDevice()
        {
            // Only the player's folder is replaced; the server's file is kept.
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
            m_dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
            if (Directory.Exists(m_serverDataPath)) Directory.Delete(m_serverDataPath, true);
        }
    }
}
