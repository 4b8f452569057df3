// The level's enemies in the round on Recede (RecedeRound.cs): Nutcrackers that come out of the vents inside,
// Manticoils that fly outside by day, the vents and the outside nodes; once the round has started, RoundManager
// begins spawning enemies, as the game does when the ship lands.
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public partial class RecedeRound
{
    public EnemyType Nutcracker, Manticoil;

    partial void AddEnemies()
    {
        Nutcracker = MakeEnemy<NutcrackerEnemyAI>("Nutcracker", false);
        Manticoil = MakeEnemy<DoublewingAI>("Manticoil", true);
        Level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = Nutcracker, rarity = 100 });
        Level.DaytimeEnemies.Add(new SpawnableEnemyWithRarity { enemyType = Manticoil, rarity = 100 });
        RoundManager.allEnemyVents = new[] { -20f, 20f }.Select(x => MakePoint("EnemyVent", x, -60f).AddComponent<EnemyVent>()).ToArray();
        RoundManager.outsideAINodes = new[] { -60f, 0f, 60f }.Select(x => MakePoint("OutsideAINode", x, 80f)).ToArray();
    }

    partial void AfterLanding() => RoundManager.BeginEnemySpawning();

    static GameObject MakePoint(string name, float x, float z)
    {
        var point = new GameObject(name);
        point.transform.position = new Vector3(x, 0f, z);
        return point;
    }

    static EnemyType MakeEnemy<T>(string name, bool outside) where T : EnemyAI
    {
        var type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = name;
        type.enemyPrefab = World.BuildAsset(() => new GameObject(name, typeof(NetworkObject), typeof(Animator), typeof(MeshRenderer), typeof(BoxCollider), typeof(AudioSource), typeof(T)));
        type.enemyPrefab.GetComponent<MeshRenderer>().material = new Material { name = name };
        var ai = type.enemyPrefab.GetComponent<T>();
        ai.enemyType = type;
        ai.isOutside = outside;
        ai.creatureAnimator = ai.GetComponent<Animator>();
        return type;
    }
}
