// Starts LethalMinExtras as the game does: the BepInEx stand-in loads the LethalMin stand-in and the plug-in, and
// the BepInEx log is printed as it goes.
// Usage: dotnet run --project examples/LethalMinExtras
if (ExtrasRound.StartGame() == null) return 1;
return 0;
