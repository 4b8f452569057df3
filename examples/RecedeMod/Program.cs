// Starts RecedeMod as the game does: the BepInEx stand-in loads the plug-in, then the game's part of one round on
// Recede is played to the end of the day, and the BepInEx log is printed as it goes.
// Usage: dotnet run --project examples/RecedeMod -- [map seed] [weather: None, Rainy, Eclipsed, ...]
using System;

int seed = args.Length > 0 ? int.Parse(args[0]) : 1234;
var weather = args.Length > 1 ? Enum.Parse<LevelWeatherType>(args[1], true) : LevelWeatherType.None;

if (RecedeRound.StartGame() == null) return 1;
var round = RecedeRound.Land(seed, weather);
round.PlayDay();
UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(RecedeRound.SceneName);
return 0;
