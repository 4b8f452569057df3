// Starts RecedeMod as the game does: the BepInEx stand-in loads the plug-in, then the game's part of one round on
// Recede is played to the end of the day, and the BepInEx log is printed as it goes: the enemies pre-spawned with
// their existence times, a player on another timeline seen as an echo, and a player walking into the tesla coil.
// Usage: dotnet run --project examples/RecedeMod -- [map seed] [weather: None, Rainy, Eclipsed, ...]
using System;
using System.Linq;
using RecedeMod;
using UnityEngine;

int seed = args.Length > 0 ? int.Parse(args[0]) : 1234;
var weather = args.Length > 1 ? Enum.Parse<LevelWeatherType>(args[1], true) : LevelWeatherType.None;

if (RecedeRound.StartGame() == null) return 1;
var round = RecedeRound.Land(seed, weather);
var local = round.LocalPlayer.GetComponent<RecedePlayer>();
var remote = round.RemotePlayer.GetComponent<RecedePlayer>();
do World.RunFor(1f);
while (round.TimeOfDay.currentDayTimeStarted && remote.CurrentTimeline == local.CurrentTimeline);
Console.WriteLine($"[Host] {local.name} ({local.CurrentTimeline}) sees {remote.name} ({remote.CurrentTimeline}) drawn with {round.RemotePlayer.thisPlayerModel.material.name}");
Console.WriteLine($"[Host] {local.name} walks into the tesla coil");
round.LocalPlayer.transform.position = round.TeslaCoil.transform.position;
round.TeslaCoil.OnTriggerEnter(round.LocalPlayer.GetComponent<Collider>());
World.RunFor(1f);
Console.WriteLine($"[Host] {local.name}: dead {round.LocalPlayer.isPlayerDead} by {round.LocalPlayer.causeOfDeath}, heard {string.Join(", ", round.TeslaCoil.audioSource.PlayedClips.Select(c => c.name))}");
round.PlayDay();
UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(RecedeRound.SceneName);
return 0;
