// Does the host's part, as Decal would: loads Spender into the stand-in and logs in, then plays the
// player's actions from standard input, one a line: "<control name> [n]".
using System;
using System.Linq;
using Decal.Adapter.Wrappers;
using Melreno.DecalDev.Plugins.XPender;

class Program
{
	static void Main()
	{
		Spender spender = new Spender();
		spender.Load();
		spender.Core.CharacterFilter.Login();
		Print(spender);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || !spender.Controls.ContainsKey(words[0]))
			{
				Console.WriteLine("No control is named \"" + line + "\"; skipped.");
				continue;
			}
			spender.Controls[words[0]].Use(words.Length > 1 ? int.Parse(words[1]) : 0);
			Print(spender);
		}
	}

	static void Print(Spender spender)
	{
		Console.WriteLine(string.Join(" ", spender.Controls.Where(control => control.Value is StaticWrapper)
			.Select(control => control.Key + "=" + ((StaticWrapper)control.Value).Text)));
	}
}
