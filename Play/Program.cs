// The start: builds the scene, then reads one command a line and prints what a player would see
// and hear after each, until the input ends or the game quits.
using System;

var scene = new Play.Scene();
Console.WriteLine(scene.Status());
string line;
while (!scene.Quit && (line = Console.ReadLine()) != null) Console.WriteLine(scene.Do(line));
