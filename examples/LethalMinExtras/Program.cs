// Starts LethalMinExtras as the game does: the BepInEx stand-in loads the LethalMin stand-in and the plug-in; then
// one round: a Posy, a Candypop Bud and a Nectar Egg are placed, Pikmin and the player play their part, and the
// BepInEx log is printed as it goes.
// Usage: dotnet run --project examples/LethalMinExtras -- [seed] [days spent]
using System;
using System.Linq;
using UnityEngine;

int seed = args.Length > 0 ? int.Parse(args[0]) : 1234;
int days = args.Length > 1 ? int.Parse(args[1]) : 3;

if (ExtrasRound.StartGame() == null) return 1;
var round = ExtrasRound.Land(seed, days);
void Say(string what) => Console.WriteLine($"[Host {World.Time,7:0.00}s] {what}");

World.RunFor(1f);
Say($"The soft body's cloth pins {round.SoftBody.GetComponent<Cloth>().coefficients.Count(c => c.maxDistance == 0f)} of its 10 vertices");
if (round.Bud != null)
{
    Say($"The Candypop Bud is {round.Bud.TransformType.PikminName}, open: {round.Bud.GetComponent<Animator>().GetBool("Open")}; a Pikmin of another type walks into it");
    round.WalkInto(round.Bud);
    World.RunFor(8f);
    Say($"Pikmin of the bud's type: {UnityEngine.Object.FindObjectsOfType<LethalMin.PikminAI>().Count(p => p.pikminType == round.Bud.TransformType)}");
}
while (round.Pellet == null) World.RunFor(1f);
Say($"The Posy holds a {round.Pellet.GetComponent<LethalMin.PikminItemSettings>().PerferedType.PikminName} pellet");
World.RunFor(LethalMinExtras.LethalMinExtras.PosyCycleInterval * 2);
Say($"The pellet cycled to {round.Pellet.GetComponent<LethalMin.PikminItemSettings>().PerferedType.PikminName}; 3 Pikmin latch on, the player hits the Posy");
round.Latch(round.Pellet.GetComponentInChildren<LethalMin.PikminLatchTrigger>(), 3);
round.ShovelHit(round.Posy);
while (!round.Pellet.GetComponent<LethalMin.PikminItem>().HasArrived) World.RunFor(0.5f);
Say($"The Posy died; its pellet lies at {round.Pellet.transform.position}, grabbable: {round.Pellet.grabbable}");
Say("3 Pikmin latch onto the Nectar Egg, the player hits it");
round.Latch(round.Egg.GetComponentInChildren<LethalMin.PikminLatchTrigger>(), 3);
round.ShovelHit(round.Egg);
while (round.Egg != null) World.RunFor(0.5f);
World.RunFor(1f);
Say($"The egg broke; its nectar lies at {round.Nectar.transform.position}");
World.RunFor(5f);
Say($"Pikmin grown by nectar: {UnityEngine.Object.FindObjectsOfType<LethalMin.PikminAI>().Count(p => p.CurrentGrowthStage == p.MaxGrowthStage)}; drinks left: {(round.Nectar != null ? round.Nectar.DrinksLeft : 0)}");
return 0;
