using System;
using UnityEngine;

// The host: registers the scenes, opens the first one and runs frames on the commands typed on standard input.
string scene = "TitleScene";
int seed = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--scene") scene = args[i + 1];
    if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
}
UnityEngine.Random.InitState(seed);
Scenes.Register();
Host.LoadScene(scene);
string line;
while ((line = Console.ReadLine()) != null && Commands.Run(line)) { }
