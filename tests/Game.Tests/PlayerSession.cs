using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Game.Tests
{
    // Runs the program (player/) in a process of its own, as a person would: typed commands in,
    // printed lines out. Each session has a save folder of its own, kept between its runs.
    public sealed class PlayerSession : IDisposable
    {
        public readonly string saveDirectory = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public string Run(params string[] commands)
        {
            return RunAs(null, null, saveDirectory, Path.Combine(saveDirectory, "server"), commands);
        }

        // One run of the program for a player whose sign-in id is playerId (the default one when
        // null), with its save folder and the server folder that other players may use too.
        public static string RunAs(string playerId, string playerName, string saveDirectory, string serverDirectory, params string[] commands)
        {
            using (Process process = Process.Start(StartInfo(playerId, playerName, saveDirectory, serverDirectory)))
            {
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        // One run of the program for the default player that is given its commands turn by turn, as
        // a player looks at the screen before the next move: next gets what the last turn printed
        // ("" before the first) and gives the next turn's commands, or null to end the run.
        public static void RunTurns(string saveDirectory, string serverDirectory, Func<string, string[]> next)
        {
            using (Process process = Process.Start(StartInfo(null, null, saveDirectory, serverDirectory)))
            {
                process.BeginErrorReadLine();
                string printed = "";
                for (string[] commands = next(printed); commands != null; commands = next(printed))
                {
                    // The program answers a command it does not know with a line, which ends the turn's output.
                    process.StandardInput.Write(string.Join("\n", commands) + "\nend-of-turn\n");
                    StringBuilder lines = new StringBuilder();
                    for (string line = process.StandardOutput.ReadLine(); line != "! unknown command end-of-turn"; line = process.StandardOutput.ReadLine())
                    {
                        lines.AppendLine(line ?? throw new InvalidOperationException("The program ended during a turn:\n" + lines));
                    }
                    printed = lines.ToString();
                }
                process.StandardInput.Close();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        private static ProcessStartInfo StartInfo(string playerId, string playerName, string saveDirectory, string serverDirectory)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["GAME_SAVE_DIR"] = saveDirectory;
            start.Environment["PLAYFAB_DATA_DIR"] = serverDirectory;
            if (playerId != null)
            {
                start.Environment["GAME_PLAYER_ID"] = playerId;
                start.Environment["GAME_PLAYER_NAME"] = playerName;
            }
            return start;
        }

        // The text shown by the element of that name in the last listing of that view by `show`.
        public static string Shown(string output, string view, string element)
        {
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int start = Array.LastIndexOf(lines, "[" + view + "]");
            for (int i = start + 1; start >= 0 && i < lines.Length && lines[i].StartsWith("  "); i++)
            {
                if (lines[i].StartsWith("  " + element + ": "))
                {
                    string text = lines[i].Substring(element.Length + 4);
                    // A text of several lines goes on in lines indented further.
                    for (i++; i < lines.Length && lines[i].StartsWith("    "); i++)
                    {
                        text += "\n" + lines[i].Substring(4);
                    }
                    return text;
                }
            }
            return null;
        }

        public void Dispose()
        {
            if (Directory.Exists(saveDirectory))
            {
                Directory.Delete(saveDirectory, true);
            }
        }
    }
}
